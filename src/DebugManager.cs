// Holds the log level the studio's systems write at.
public static class DebugManager
{
    public static LogLevel LogLevel { get; set; }
}
