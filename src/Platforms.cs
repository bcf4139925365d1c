// The platform and store this build is for. Android on Google Play by default; `dotnet build -p:Store=Amazon`
// defines AMAZON (and -p:Store=AmazonUnlocked also AMAZON_UNLOCKED) for the Amazon store builds.
public static class Platforms
{
#if UNITY_ANDROID
    public static readonly Platform platform = Platform.Android;
#else
    public static readonly Platform platform = Platform.STANDALONE;
#endif

#if AMAZON
    public static readonly bool IsAmazon = true;
#else
    public static readonly bool IsAmazon = false;
#endif

#if AMAZON_UNLOCKED
    public static readonly bool IsAmazonUnlocked = true;
#else
    public static readonly bool IsAmazonUnlocked = false;
#endif
}
