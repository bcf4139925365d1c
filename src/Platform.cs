// The platforms the game is built for.
public enum Platform
{
    Android,
    iPhone,
    iPad,
    STANDALONE
}
