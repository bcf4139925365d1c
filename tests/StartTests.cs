using UnityEngine;
using Xunit;

// J1: the start, from Boot through Loading to the first machine or the main menu.
public class StartTests
{
    [Fact]
    public void first_run_plays_the_first_machine_and_a_later_run_opens_the_menu()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Assert.Equal("Clawz_Arcade", Application.loadedLevelName);
            Assert.Contains("[Host] scene Loading", run.m_log.ToString());
            Host.quit();

            run.start();
            Assert.Equal("Clawz_MainScreen", Application.loadedLevelName);
        }
    }
}
