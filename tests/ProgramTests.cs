/*
 * Runs the console program in-process inside a fresh temporary working folder, feeding typed
 * commands through Console.In and capturing Console.Out. The first session waits, shows the screen
 * and quits, leaving a save under data. The second session finds that save and opens on the main
 * menu instead of the arcade machine.
 */
using System;
using System.IO;
using Xunit;

// The console program started as README says, with a short typed session, twice.
public class ProgramTests
{
    /// <summary>
    /// Swaps the console's reader and writer for one session and returns all that Main printed.
    /// </summary>
    static string run_program(string typed)
    {
        TextReader typed_in = Console.In;
        TextWriter shown_out = Console.Out;
        StringWriter shown = new StringWriter();
        Console.SetIn(new StringReader(typed));
        Console.SetOut(shown);
        try
        {
            Program.Main(new string[0]);
        }
        finally
        {
            // Restored in finally, so later tests keep the real console even when Main throws.
            Console.SetIn(typed_in);
            Console.SetOut(shown_out);
        }
        return shown.ToString();
    }

    [Fact]
    public void first_run_fills_the_machine_and_quit_saves_then_the_next_run_opens_the_menu()
    {
        string folder = Path.Combine(Path.GetTempPath(), "claw_program_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string before = Directory.GetCurrentDirectory();
        // The save is checked at folder/data/save0.dat, so each test starts with an empty working
        // folder and no earlier save.
        Directory.SetCurrentDirectory(folder);
        try
        {
            string first = run_program("wait 3\nscreen\nquit\n");
            Assert.Contains("[Host] scene Loading", first);
            Assert.Contains("scene: Clawz_Arcade", first);
            Assert.Contains("GrabCount: 20", first);
            Assert.Matches("items: .*Coin", first);
            Assert.True(File.Exists(Path.Combine(folder, "data", "save0.dat")));

            // Reads the save the first run left, so this run opens on the menu.
            string second = run_program("screen\n");
            Assert.Contains("scene: Clawz_MainScreen", second);
        }
        finally
        {
            Directory.SetCurrentDirectory(before);
            Directory.Delete(folder, true);
        }
    }
}
