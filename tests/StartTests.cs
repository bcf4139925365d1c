using UnityEngine;
using Xunit;

// The start, from Boot through Loading to the first machine or the main menu.
public class StartTests
{
    [Fact]
    public void first_run_shows_the_loading_hint_and_dots_then_plays_the_first_machine()
    {
        using (GameRun run = new GameRun())
        {
            // The Loading screen shows its hint and dots while the first machine loads.
            Host.boot(run.m_data_path);
            Assert.True(run.wait_for("Loading", 30f));
            EngineHost.run(0.6f);
            string loading = Host.screen();
            Assert.Contains("HintText: ", loading);
            Assert.Contains("LoadingDots: .", loading);
            Assert.True(run.wait_for("Clawz_Arcade", 2f));
        }
    }

    [Fact]
    public void a_stored_scene_to_load_is_loaded_once()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            PlayerPrefs.SetString("LoadingScreen::SceneToLoad", "Clawz_Arcade");
            PlayerPrefs.Save();

            run.start();
            Assert.Equal("Clawz_Arcade", Application.loadedLevelName);
            Assert.Equal("", PlayerPrefs.GetString("LoadingScreen::SceneToLoad", null));
            Host.quit();

            run.start();
            Assert.Equal("Clawz_MainScreen", Application.loadedLevelName);
        }
    }
}
