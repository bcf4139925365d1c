// The game's A/B-tested settings with their defaults.
public static class ABVariables
{
    // Seconds per grab regenerated while playing and while away.
    public static readonly ABVariable<float> ONLINE_REGEN_RATE = new ABVariable<float>("RegenRate_Online", 50f);
    /// <summary>
    /// At these defaults a player gains 72 grabs an hour while playing (3600 / 50) and 4 an hour
    /// while away (3600 / 900).
    /// </summary>
    public static readonly ABVariable<float> OFFLINE_REGEN_RATE = new ABVariable<float>("RegenRate_Offline", 900f);
    public static readonly ABVariable<int> STARTING_GRAB_AMOUNT = new ABVariable<int>("StartingGrabAmount", 20);
    public static readonly ABVariable<int> STARTING_GRAB_LIMIT = new ABVariable<int>("StartingGrabLimit", 20);
    public static readonly ABVariable<int> SPACE_MACHINE_UNLOCK_LEVEL = new ABVariable<int>("SpaceMachineUnlockLevel", 50);
    public static readonly ABVariable<bool> SPACE_PURCHASE_BUTTON_PROMPT_ENABLED = new ABVariable<bool>("SpacePurchaseButtonPromptEnabled", true);
    public static readonly ABVariable<int> INCENTIVIZED_REWARD_AMOUNT = new ABVariable<int>("Incentivized_RewardAmount", 6);
    public static readonly ABVariable<int> AD_SYSTEM_BUSY_TIMEOUT = new ABVariable<int>("AdSystemBusyTimeout", 6);
    public static readonly ABVariable<int> GLOBAL_INTERSTITIAL_COOLDOWN = new ABVariable<int>("Interstitials_GlobalCooldown", 120);
    public static readonly ABVariable<int> GLOBAL_INTERSTITIAL_MAX_PER_SESSION = new ABVariable<int>("Interstitials_GlobalMaxPerSession", 4);
    public static readonly ABVariable<int> IDLE_INTERSTITIAL_TIME = new ABVariable<int>("Interstitials_Idle_IdleTime", 90);
    public static readonly ABVariable<bool> STANDALONE_APPLOVIN_ENABLED = new ABVariable<bool>("AppLovinStandaloneVideo", false);
    /// <summary>
    /// Private, so it is read only through MetricsLevel.
    /// </summary>
    private static readonly ABVariable<int> METRICS_LEVEL = new ABVariable<int>("CoreTech_MetricsLevel", 30);

    // Seconds before an offer can be bought again.
    private const float IAP_COOLDOWN = 300f;

    public static MetricsLevel MetricsLevel
    {
        // A C# enum cast accepts any int, so the stored value comes back as a MetricsLevel
        // unchanged.
        get { return (MetricsLevel)METRICS_LEVEL.Value; }
    }

    /// <summary>
    /// The offer name isn't consulted: every offer gets the same 300-second, five-minute cooldown.
    /// </summary>
    public static float get_iap_cooldown(string offer_name)
    {
        return IAP_COOLDOWN;
    }

    // The level a prize line unlocks at: by default the first.
    public static int get_prizeline_level_unlocked(string prize_line_name)
    {
        // The prize line name isn't consulted; every line unlocks at level 1.
        return 1;
    }

    public static bool get_interstitial_placement_enabled(string placement_name)
    {
        // Every placement name gets the same answers from these three methods: enabled, needing
        // only level 1, and without video.
        return true;
    }

    public static int get_interstitial_placement_min_level_required(string placement_name)
    {
        return 1;
    }

    public static bool is_interstitial_placement_video_enabled(string placement_name)
    {
        return false;
    }
}
