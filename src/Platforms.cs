// The platform and store this build is for. Android on Google Play by default; `dotnet build -p:Store=Amazon`
// defines AMAZON (and -p:Store=AmazonUnlocked also AMAZON_UNLOCKED) for the Amazon store builds.
public static class Platforms
{
#if UNITY_ANDROID
    public static readonly Platform platform = Platform.Android;
#else
    public static readonly Platform platform = Platform.STANDALONE;
#endif

    // Not readonly: a test sets it after the engine's boot to run the Amazon build's paths on this build.
#if AMAZON
    public static bool IsAmazon = true;
#else
    public static bool IsAmazon = false;
#endif

#if AMAZON_UNLOCKED
    public static readonly bool IsAmazonUnlocked = true;
#else
    public static readonly bool IsAmazonUnlocked = false;
#endif
}
