/*
 * Decides when banners and interstitial ads may show. Start requests an ad profile built from the
 * platform and purchase state, subscribes to session, ad, banner and touch events, enables the
 * default banner, and loads the idle time and the highest saved level. Every interstitial request
 * passes through can_show_interstitial, which checks a global cooldown, a per-session cap, the
 * placement's enabled flag and its minimum level. The cooldown, count and level are static and
 * shared across instances. The ad listeners pause the idle timer and arm the cooldown, and Update
 * fires the idle placement once no touch has reset the counter for long enough.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdSystemForPrizeClaw : MonoBehaviour {
	public const string DEFAULT_INTERSTITIAL = "default";
	public const string DEFAULT_BANNER = "default";
	public const string MORE_GAMES_INTERSTITIAL = "more_games";
	public const float SECONDS_BETWEEN_INTERSTITIALS = 120f;
	public const string BEDROOM_LEVEL_SAVE_KEY = "scene0::m_current_level";
	public const string SPACE_LEVEL_SAVE_KEY = "scene1::m_current_level";

	public enum InterstitialPlacements {
		SwitchMachines,
		OutOfGrabs,
		GameLaunch,
		GameQuit,
		Idle
	}

	/// <summary>
	/// Holds the name that each placement sends to AdSystem and ABVariables; can_show_interstitial
	/// rejects any placement that has no entry here.
	/// </summary>
	private static readonly Dictionary<InterstitialPlacements, string> PLACEMENT_ENUM_TO_NAMES = new Dictionary<InterstitialPlacements, string>() {
		{ InterstitialPlacements.SwitchMachines, "switch_machine" },
		{ InterstitialPlacements.OutOfGrabs, "out_of_grabs" },
		{ InterstitialPlacements.GameLaunch, "game_launch" },
		{ InterstitialPlacements.GameQuit, "game_quit" },
		{ InterstitialPlacements.Idle, "idle" }
	};

	private static bool s_ads_disabled = false;
	private static bool s_device_level_too_low = false;
	private static bool s_can_show_banners = false;
	/// <summary>
	/// Time.time until which non-quit interstitials are blocked; at 0 the first request passes.
	/// </summary>
	private static float s_time_until_interstitial_can_show = 0f;

	private bool m_idle_timer_paused;
	private float m_idle_interstitial_counter;

	/// <summary>
	/// Set only when show_interstitial(string) hands a placement to AdSystem; the displayed
	/// listener counts the display and arms the cooldown only while this is non-empty, then clears
	/// it.
	/// </summary>
	private static string s_last_placement_shown = string.Empty;
	private static int s_interstitial_display_count = 0;
	private static int s_highest_level = 1;
	/// <summary>
	/// Stays at int.MaxValue until Start reads the tested value, so Update can't fire an idle
	/// interstitial before that.
	/// </summary>
	private static int s_idle_interstitial_time = int.MaxValue;

	void Start() {
		if( Debug.isDebugBuild ) {
			DebugManager.LogLevel = LogLevel.Verbose;
		}
		refresh_ad_profile();
		AdSystem.banner_position = AdSystemBannerPosition.Bottom;
		// On low-performance devices show_banner never shows a banner.
		s_device_level_too_low = ( ScalabilityManager.current_device_category_static == ScalabilityManager.DeviceCategories.LowPerformance );

		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		AdSystem.OnInterstitialDisplayedEvent += on_interstitial_displayed_listener;
		AdSystem.OnInterstitialDismissedEvent += on_interstitial_dismissed_listener;
		AdSystem.OnInterstitialFailedEvent += on_interstitial_failed_listener;
		AdSystem.OnIncentivizedDisplayedEvent += on_incentivized_displayed_listener;
		AdSystem.OnIncentivizedDismissedEvent += on_incentivized_dismissed_listener;
		AdSystem.OnIncentivizedFailedEvent += on_incentivized_failed_listener;
		InternalBanner.OnTouchedBannerEvent += on_internal_banner_touched;
		InputManager.OnTouchResultEvent += on_touched_event_listener;

		AdSystem.enable_banner( DEFAULT_BANNER );
		s_idle_interstitial_time = ABVariables.IDLE_INTERSTITIAL_TIME.Value;
		// Seeds the level gate from both machines' saved levels, using 1 when a key is absent;
		// saved levels of 3 and 7 give 7.
		s_highest_level = Mathf.Max( SaveSystem.get_int( BEDROOM_LEVEL_SAVE_KEY, 1 ), SaveSystem.get_int( SPACE_LEVEL_SAVE_KEY, 1 ));
	}

	public static void set_player_level_changed_event( Player player ) {
		player.on_level_changed_event += on_level_changed_listener;
	}

	private static void on_level_changed_listener( int new_level, int xp_earned_over_last_level ) {
		// Max keeps the highest level, so a lower new level never lowers the gate.
		s_highest_level = Mathf.Max( s_highest_level, new_level );
	}

	/// <summary>
	/// Builds the profile name. An unlocked Amazon build with ads disabled gives
	/// "PrizeClaw.AmazonUnlocked.NoAds", and a platform matching none of the branches gets just
	/// "PrizeClaw", plus ".NoAds" if ads are disabled.
	/// </summary>
	public static void refresh_ad_profile() {
		string profile = "PrizeClaw";
		if( Platforms.platform == Platform.Android ) {
			if( Platforms.IsAmazon ) {
				profile += ".Amazon";
				if( Platforms.IsAmazonUnlocked ) {
					profile += "Unlocked";
				}
			}
			else {
				profile += ".GooglePlay";
			}
		}
		else if( Platforms.platform == Platform.iPhone ) {
			profile += ".iPhone";
		}
		else if( Platforms.platform == Platform.iPad ) {
			profile += ".iPad";
		}

		if( s_ads_disabled ) {
			profile += ".NoAds";
		}
		AdSystem.request_profile( profile );
	}

	private void on_application_resume_listener( bool start_new_session ) {
		m_idle_timer_paused = false;
		// Only a new session resets the per-session interstitial count; a plain resume keeps it.
		if( start_new_session ) {
			s_interstitial_display_count = 0;
		}
	}

	private void on_application_pause_listener( bool session_ending ) {
		TimeUtility.save_date_with_key( "logoff_time", DateTime.Now );
	}

	public static void set_can_show_banners( bool can_show ) {
		s_can_show_banners = can_show;
	}

	public static void show_banner() {
		if( !s_device_level_too_low && s_can_show_banners ) {
			AdSystem.show_banner();
		}
	}

	public static void hide_banner() {
		AdSystem.hide_banner();
	}

	public static void disable_ads() {
		s_ads_disabled = true;
		refresh_ad_profile();
		AdSystem.hide_banner();
	}

	public static void show_interstitial( InterstitialPlacements placement ) {
		if( can_show_interstitial( placement )) {
			string placement_name = PLACEMENT_ENUM_TO_NAMES[ placement ];
			// When video is enabled, "out_of_grabs" becomes "out_of_grabs_video" and is checked
			// and sent under that name.
			if( ABVariables.is_interstitial_placement_video_enabled( placement_name )) {
				placement_name += "_video";
			}

			if( placement != InterstitialPlacements.GameQuit ) {
				show_interstitial( placement_name );
			}
			else {
				// The quit placement goes to AdSystem.quit_game instead, so s_last_placement_shown
				// isn't set and a quit ad doesn't arm the cooldown or add to the count.
				AdSystem.quit_interstitial_placement = placement_name;
				AdSystem.quit_game();
			}
		}
	}

	private static void show_interstitial( string placement ) {
		if( string.IsNullOrEmpty( placement )) {
			return;
		}
		s_last_placement_shown = placement;
		// Stops the pause and resume around the ad from starting a new session; the dismissed and
		// failed listeners set it back to true.
		SessionManager.start_new_session_on_resume = false;
		Singleton<CentralMetricsHandler>.Instance.refresh_global_game_data();
		AdSystem.show_interstitial( placement );
	}

	public static bool can_show_interstitial( InterstitialPlacements placement ) {
		// GameQuit skips the cooldown and the session cap but still needs its placement enabled
		// and its level met.
		if( placement != InterstitialPlacements.GameQuit ) {
			// If an ad displayed at Time.time 100 with a cooldown of 120, requests are refused up
			// to and including 220.
			if( Time.time <= s_time_until_interstitial_can_show ) {
				return false;
			}
			// Blocks once the count reaches the configured maximum.
			if( s_interstitial_display_count >= ABVariables.GLOBAL_INTERSTITIAL_MAX_PER_SESSION.Value ) {
				return false;
			}
		}

		// Guards the dictionary lookups below against an unmapped placement.
		if( !PLACEMENT_ENUM_TO_NAMES.ContainsKey( placement )) {
			return false;
		}

		if( !ABVariables.get_interstitial_placement_enabled( PLACEMENT_ENUM_TO_NAMES[ placement ] )) {
			return false;
		}

		int min_level_required = ABVariables.get_interstitial_placement_min_level_required( PLACEMENT_ENUM_TO_NAMES[ placement ] );
		// A required level of 5 with a highest level of 4 refuses the ad; a required level of 4
		// allows it.
		if( min_level_required > s_highest_level ) {
			return false;
		}
		return true;
	}

	private void on_interstitial_displayed_listener() {
		// The idle counter stops while an ad is on screen, so the ad's own time doesn't lead to
		// another idle ad.
		m_idle_timer_paused = true;
		if( !string.IsNullOrEmpty( s_last_placement_shown )) {
			s_time_until_interstitial_can_show = Time.time + ABVariables.GLOBAL_INTERSTITIAL_COOLDOWN.Value;
			++s_interstitial_display_count;
			s_last_placement_shown = string.Empty;
		}
	}

	private void on_interstitial_dismissed_listener() {
		SessionManager.start_new_session_on_resume = true;
		m_idle_timer_paused = false;
	}

	private void on_interstitial_failed_listener() {
		SessionManager.start_new_session_on_resume = true;
		m_idle_timer_paused = false;
		s_last_placement_shown = string.Empty;
	}

	private void on_incentivized_displayed_listener() {
		SessionManager.start_new_session_on_resume = true;
		m_idle_timer_paused = true;
	}

	private void on_incentivized_dismissed_listener() {
		SessionManager.start_new_session_on_resume = true;
		m_idle_timer_paused = false;
	}

	private void on_incentivized_failed_listener() {
		SessionManager.start_new_session_on_resume = true;
		m_idle_timer_paused = false;
	}

	private void on_internal_banner_touched( AppType data ) {
		// Only the offline case is handled here; a touch while connected does nothing in this
		// listener.
		if( !NetworkStateManager.isConnected ) {
			GameUIManager game_ui_manager = GameUIManager.get_instance();
			if( game_ui_manager != null ) {
				game_ui_manager.display_no_internet_connection_message();
			}
		}
	}

	void Update() {
		if( !m_idle_timer_paused ) {
			m_idle_interstitial_counter += Time.deltaTime;
			// With an idle time of 60, the counter fires once it passes 60 s. It resets to 0
			// whether or not the ad is allowed, so the next try waits another full period.
			if( m_idle_interstitial_counter > s_idle_interstitial_time ) {
				m_idle_interstitial_counter = 0f;
				show_interstitial( InterstitialPlacements.Idle );
			}
		}
	}

	private void on_touched_event_listener( List<TouchResult> touch_results ) {
		// Any touch restarts the idle countdown.
		m_idle_interstitial_counter = 0f;
	}
}
