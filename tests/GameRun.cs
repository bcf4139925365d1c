using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// The tests share the game's statics, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A run of the game through Host on a data folder of the test's own, with the game's log kept.
public class GameRun : IDisposable
{
    public readonly string m_data_path = Path.Combine(Path.GetTempPath(), "claw_test_" + Guid.NewGuid().ToString("N"));
    public readonly StringBuilder m_log = new StringBuilder();

    public GameRun()
    {
        EngineHost.log = line => m_log.AppendLine(line);
    }

    // Starts the game (Boot, Loading, then the scene it loads) and returns what the screen shows.
    public string start()
    {
        Host.start(m_data_path);
        return Host.screen();
    }

    // Runs frames until the scene of that name is loaded and started, for at most seconds; true if it is.
    public bool wait_for(string scene, float seconds)
    {
        for (float t = 0f; t < seconds && Application.loadedLevelName != scene; t += EngineHost.frame_time)
        {
            EngineHost.step();
        }
        // The scene's behaviours start in the frame after its load.
        EngineHost.step();
        return Application.loadedLevelName == scene;
    }

    // Saves the moment hours from now under key + "_top"/"_bot" (a time split as TimeHelper does) with the other
    // PlayerPrefs set since the last quit, for the next start.
    public void save_time(string key, double hours)
    {
        long ticks = DateTime.Now.AddHours(hours).Ticks;
        PlayerPrefs.SetInt(key + "_top", (int)(ticks >> 32));
        PlayerPrefs.SetInt(key + "_bot", (int)ticks);
        PlayerPrefs.Save();
    }

    // A saved int, -1 when there is none.
    public static int saved(string key)
    {
        return PlayerPrefs.GetInt(key, -1);
    }

    public void Dispose()
    {
        Directory.Delete(m_data_path, true);
    }
}
