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

    public void Dispose()
    {
        Directory.Delete(m_data_path, true);
    }
}
