// How much the studio's systems write to the log.
public enum LogLevel
{
    Log,
    Verbose
}
