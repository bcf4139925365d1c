// Stand-in for the ad service's front (banners, interstitials, rewarded videos). No ad network is reached: each
// request is logged, an ad is "shown and closed" at once, and the events the game listens to are raised in the
// order a real ad raises them. An interstitial covers the game as on a phone: the app pauses under it and comes
// back as it closes, on the next frame.
using System;
using UnityEngine;

public static class AdSystem
{
	// The handler of a granted reward gets the reward by reference, as the service hands it over.
	public delegate void RewardGrantedDelegate( ref RewardGrantedInfo info );

	public static event Action OnInterstitialDisplayedEvent;
	public static event Action OnInterstitialDismissedEvent;
	public static event Action OnInterstitialFailedEvent;
	public static event Action OnIncentivizedDisplayedEvent;
	public static event Action OnIncentivizedDismissedEvent;
	public static event Action OnIncentivizedFailedEvent;
	public static event RewardGrantedDelegate OnRewardGrantedEvent;

	// The placement shown by quit_game before the app closes; empty shows none.
	public static string quit_interstitial_placement = string.Empty;

	private static AdSystemBannerPosition s_banner_position = AdSystemBannerPosition.Bottom;
	private static float s_busy_timeout;
	private static string s_profile = string.Empty;
	private static string s_banner = string.Empty;
	private static bool s_banner_shown;
	private static bool s_interstitial_active;

	public static AdSystemBannerPosition banner_position
	{
		get { return s_banner_position; }
		set
		{
			s_banner_position = value;
			Debug.Log( "[AdSystem] banner_position = " + value );
		}
	}

	// Seconds the service waits for a provider before it gives up on an ad. Ads here are shown at once, so no wait
	// reaches it.
	public static float AdSystemBusyTimeout
	{
		get { return s_busy_timeout; }
		set
		{
			s_busy_timeout = value;
			Debug.Log( "[AdSystem] AdSystemBusyTimeout = " + value );
		}
	}

	// The profile names the ad setup; one ending in ".NoAds" holds no banners and no interstitials.
	public static void request_profile( string profile )
	{
		s_profile = profile;
		Debug.Log( "[AdSystem] request_profile(" + profile + ")" );
	}

	public static void enable_banner( string banner )
	{
		s_banner = banner;
		Debug.Log( "[AdSystem] enable_banner(" + banner + ")" );
	}

	public static void show_banner()
	{
		if( no_ads() )
		{
			Debug.Log( "[AdSystem] show_banner() refused: profile " + s_profile + " has no ads" );
			return;
		}
		s_banner_shown = true;
		Debug.Log( "[AdSystem] show_banner() " + s_banner + " at " + s_banner_position );
	}

	public static void hide_banner()
	{
		s_banner_shown = false;
		Debug.Log( "[AdSystem] hide_banner()" );
	}

	public static void next_banner()
	{
		Debug.Log( "[AdSystem] next_banner() " + ( s_banner_shown ? "rotates the shown banner" : "no banner shown" ));
	}

	public static bool is_interstitial_active()
	{
		return s_interstitial_active;
	}

	// The ad opens, the app pauses under it, and on the next frame the app comes back and the ad is Dismissed. Under
	// a no-ads profile it fails.
	public static void show_interstitial( string placement )
	{
		if( no_ads() )
		{
			Debug.Log( "[AdSystem] show_interstitial(" + placement + ") failed: profile " + s_profile + " has no ads" );
			raise( OnInterstitialFailedEvent );
			return;
		}
		Debug.Log( "[AdSystem] show_interstitial(" + placement + ")" );
		s_interstitial_active = true;
		raise( OnInterstitialDisplayedEvent );
		ServiceAnswer.next_frame( "AdSystem", () =>
		{
			EngineHost.pause( true );
			EngineHost.pause( false );
			s_interstitial_active = false;
			raise( OnInterstitialDismissedEvent );
		});
	}

	// The video plays to its end: Displayed, the reward for the placement (one completed view; the game decides
	// what it pays), then Dismissed.
	public static void show_incentivized( string placement )
	{
		Debug.Log( "[AdSystem] show_incentivized(" + placement + ")" );
		raise( OnIncentivizedDisplayedEvent );
		RewardGrantedInfo info = new RewardGrantedInfo();
		info.m_placement_id = placement;
		info.m_provider_name = "AdSystem";
		info.m_reward_amount = 1;
		if( OnRewardGrantedEvent != null )
		{
			OnRewardGrantedEvent( ref info );
		}
		raise( OnIncentivizedDismissedEvent );
	}

	// Shows the quit placement, if one is set, and closes the app.
	public static void quit_game()
	{
		Debug.Log( "[AdSystem] quit_game() with placement '" + quit_interstitial_placement + "'" );
		if( !string.IsNullOrEmpty( quit_interstitial_placement ))
		{
			show_interstitial( quit_interstitial_placement );
		}
		Application.Quit();
	}

	private static bool no_ads()
	{
		return s_profile.EndsWith( ".NoAds" );
	}

	private static void raise( Action handlers )
	{
		if( handlers != null )
		{
			handlers();
		}
	}
}
