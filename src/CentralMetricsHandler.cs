/*
 * Collects gameplay statistics and forwards analytics events. init loads the saved per-level
 * counters and subscribes to game-wide events, and set_player_instance subscribes to one player's
 * XP, level, currency and grab events. The listeners add to two ProgressionStats buckets. The
 * per-level bucket is reported and cleared on level-up. The session bucket is reported and cleared
 * on pause or quit. Every event passes through track_event, which first refreshes the global
 * machine, level, coin and grab fields that Metrics attaches. A few milestones are also sent to
 * AppsFlyer.
 */
using UnityEngine;
using System.Collections.Generic;

public class CentralMetricsHandler : Singleton< CentralMetricsHandler >
{
	/// <summary>
	/// Integer counters kept for one level and, separately, for one session. A new instance starts
	/// every counter at zero.
	/// </summary>
	private class ProgressionStats
	{
		public int CoinsEarned;
		public int XPEarned;
		public int GrabsEarned;
		public int PrizesCollected;
		public int ValidPurchases;
		public int OfferwallRewards;
	}

	// Event Data Constants
	private const string NAME_KEY = "Name";
	/// <summary>
	/// These keys name fields inside one event's data map.
	/// </summary>
	private const string TYPE_KEY = "Type";
	private const string STATUS_KEY = "Status";
	private const string MACHINE_KEY = "Machine";
	private const string MACHINE_LEVEL_KEY = "MachineLevel";
	private const string COIN_BALANCE_KEY = "CoinBalance";
	private const string GRAB_BALANCE_KEY = "GrabBalance";
	private const string WEIGHT_KEY = "Weight";
	private const string CLAW_KEY = "Claw";
	private const string JOYSTICK_KEY = "Joystick";
	private const string COLLECTION_NAME_KEY = "CollectionName";
	private const string COLLECTION_TYPE_KEY = "CollectionType";
	private const string TIMES_COLLECTED_KEY = "TimesCollected";
	private const string TIMES_TRADED_KEY = "TimesTraded";
	private const string SCREEN_NAME_KEY = "ScreenName";
	private const string BUTTON_NAME_KEY = "ButtonName";

	// Stats keys
	private const string COINS_KEY = "Coins";
	/// <summary>
	/// These keys label the counters in level-progress and session-end reports.
	/// </summary>
	private const string XP_KEY = "XP";
	private const string GRABS_KEY = "Grabs";
	private const string PRIZES_KEY = "Prizes";
	private const string IAP_KEY = "IAP";
	private const string OFFERWALL_GRABS_KEY = "OfferwallGrabs";

	// Save data constants
	private const string CURRENT_LEVEL_COINS_EARNED_SAVE_KEY = "Metrics.CurrentLevelCoinsEarned";
	/// <summary>
	/// Storage keys for the per-level counters, so they carry over between runs. Session counters
	/// are not stored.
	/// </summary>
	private const string CURRENT_LEVEL_XP_EARNED_SAVE_KEY = "Metrics.CurrentLevelXPEarned";
	private const string CURRENT_LEVEL_GRABS_EARNED_SAVE_KEY = "Metrics.CurrentLevelGrabsEarned";
	private const string CURRENT_LEVEL_PRIZES_COLLECTED_SAVE_KEY = "Metrics.CurrentLevelPrizesCollected";
	private const string CURRENT_LEVEL_PURCHASES_MADE_SAVE_KEY = "Metrics.CurrentLevelValidPurchases";
	private const string CURRENT_LEVEL_OFFERWALL_REWARDS_SAVE_KEY = "Metrics.CurrentLevelOfferwallRewards";

	// Other constants
	private const int ENGAGEMENT_MISSION_ONE_LEVEL_NUMBER = 11;
	/// <summary>
	/// Mission identifier 11, 1 and 9 map to tutorial points 3, 8 and 11. Level-up tracking uses
	/// the three level identifiers as both the level to match and the point to report.
	/// </summary>
	private const int ENGAGEMENT_MISSION_TWO_LEVEL_NUMBER = 1;
	private const int ENGAGEMENT_MISSION_THREE_LEVEL_NUMBER = 9;
	private const int ENGAGEMENT_MISSION_ONE_IDENTIFIER = 3;
	private const int ENGAGEMENT_MISSION_TWO_IDENTIFIER = 8;
	private const int ENGAGEMENT_MISSION_THREE_IDENTIFIER = 11;
	private const int ENGAGEMENT_LEVEL_ONE_IDENTIFIER = 5;
	private const int ENGAGEMENT_LEVEL_TWO_IDENTIFIER = 11;
	private const int ENGAGEMENT_LEVEL_THREE_IDENTIFIER = 21;

	/// <summary>
	/// Guards init so that the static and singleton events are subscribed only once.
	/// </summary>
	private bool m_is_initialized = false;
	private ProgressionStats m_per_level_stats = new ProgressionStats();
	private ProgressionStats m_per_session_stats = new ProgressionStats();

	/// <summary>
	/// A second call returns at once. Saved counters are loaded before the listeners are attached,
	/// so no event can add to counters that are then overwritten.
	/// </summary>
	public void init()
	{
		if(m_is_initialized)
		{
			return;
		}

		load_data();

		InternalBanner.OnTouchedBannerEvent += on_touched_banner_listener;
		IAPManager.Instance.on_purchase_successful_event += on_purchase_successful_listener;
		MissionBase.on_mission_completed_event += on_mission_completed_listener;
		CollectionSetManager.on_prize_collected_event += on_prize_collected_listener;
		CollectionSetManager.on_prize_line_collected_event += on_prize_line_collected_listener;
		CollectionSet.on_tier_traded_in_event += on_tier_traded_in_listener;
		PuzzleManager.on_puzzle_completed_event += on_puzzle_completed_listener;
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;

		m_is_initialized = true;
	}

	/// <summary>
	/// There is no guard here. Passing the same player twice subscribes twice, and then each XP,
	/// coin and grab is counted twice.
	/// </summary>
	public void set_player_instance(Player player)
	{
		player.on_xp_gained_event += on_xp_gained_listener;
		player.on_level_changed_event += on_level_changed_listener;
		player.on_currency_earned_event += on_currency_earned_listener;
		player.on_currency_spent_event += on_currency_spent_listener;
		player.on_grabs_gained_event += on_grabs_gained_listener;
		refresh_global_game_data();
	}

	/// <summary>
	/// Falls back to empty strings when no Player exists yet, so events sent early still carry
	/// every global key.
	/// </summary>
	public void refresh_global_game_data()
	{
		string level = string.Empty;
		string coins = string.Empty;
		string grabs = string.Empty;

		Player player = Player.get_instance();
		if(player != null)
		{
			level = player.get_current_level().ToString();
			coins = player.get_current_bonus_currency().ToString();
			grabs = player.get_current_consumable_count().ToString();
		}

		Metrics.add_global_event_data(MACHINE_KEY, GameClawz.get_machine_name());
		Metrics.add_global_event_data(MACHINE_LEVEL_KEY, level);
		Metrics.add_global_event_data(COIN_BALANCE_KEY, coins);
		Metrics.add_global_event_data(GRAB_BALANCE_KEY, grabs);
	}

	/// <summary>
	/// Refreshes the global fields first, so each event reports balances as they are at the moment
	/// it is sent.
	/// </summary>
	public void track_event(MetricEventData event_data, MetricsLevel level = MetricsLevel.EVENT)
	{
		refresh_global_game_data();
		Metrics.track_event(event_data, level);
	}

	private void load_data()
	{
		m_per_level_stats.CoinsEarned = SaveSystem.get_int(CURRENT_LEVEL_COINS_EARNED_SAVE_KEY, 0);
		m_per_level_stats.XPEarned = SaveSystem.get_int(CURRENT_LEVEL_XP_EARNED_SAVE_KEY, 0);
		m_per_level_stats.GrabsEarned = SaveSystem.get_int(CURRENT_LEVEL_GRABS_EARNED_SAVE_KEY, 0);
		m_per_level_stats.PrizesCollected = SaveSystem.get_int(CURRENT_LEVEL_PRIZES_COLLECTED_SAVE_KEY, 0);
		m_per_level_stats.ValidPurchases = SaveSystem.get_int(CURRENT_LEVEL_PURCHASES_MADE_SAVE_KEY, 0);
		m_per_level_stats.OfferwallRewards = SaveSystem.get_int(CURRENT_LEVEL_OFFERWALL_REWARDS_SAVE_KEY, 0);
	}

	/// <summary>
	/// Writes only the per-level bucket. This class does not call it itself, so the counters
	/// persist only when a caller does.
	/// </summary>
	public void save_data()
	{
		SaveSystem.set_int(CURRENT_LEVEL_COINS_EARNED_SAVE_KEY, m_per_level_stats.CoinsEarned);
		SaveSystem.set_int(CURRENT_LEVEL_XP_EARNED_SAVE_KEY, m_per_level_stats.XPEarned);
		SaveSystem.set_int(CURRENT_LEVEL_GRABS_EARNED_SAVE_KEY, m_per_level_stats.GrabsEarned);
		SaveSystem.set_int(CURRENT_LEVEL_PRIZES_COLLECTED_SAVE_KEY, m_per_level_stats.PrizesCollected);
		SaveSystem.set_int(CURRENT_LEVEL_PURCHASES_MADE_SAVE_KEY, m_per_level_stats.ValidPurchases);
		SaveSystem.set_int(CURRENT_LEVEL_OFFERWALL_REWARDS_SAVE_KEY, m_per_level_stats.OfferwallRewards);
	}

	private void on_touched_banner_listener(AppType app_type)
	{
		refresh_global_game_data();
	}

	public void track_item_collection(string item_name, ItemBase item, string collection_type, string collection_name)
	{
		// Reads the item's type and weight, so item must be non-null. A collection_type or
		// collection_name that is null goes into the map unchanged.
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ NAME_KEY, item_name },
			{ TYPE_KEY, get_item_type_string(item.get_item_type()) },
			{ WEIGHT_KEY, get_item_weight_string(item.get_item_weight() ) },
			{ COLLECTION_TYPE_KEY, collection_type },
			{ COLLECTION_NAME_KEY, collection_name },
		};

		track_event(new MetricEventData( "Collect", "Items", map ) );
	}

	public void track_claw_results(string claw_name, string joystick_name, string item_collected_name, ItemBase item, bool grab_successful)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ CLAW_KEY, claw_name },
			{ JOYSTICK_KEY, joystick_name },
			{ NAME_KEY, item_collected_name },
			{ TYPE_KEY, get_item_type_string(item.get_item_type()) },
			{ WEIGHT_KEY, get_item_weight_string(item.get_item_weight()) },
			{ STATUS_KEY, grab_successful.ToString() },
		};

		// This is the only event here built with the two-argument MetricEventData constructor,
		// which takes no category string.
		track_event(new MetricEventData( "ClawResults", map ) );
	}

	/// <summary>
	/// Turns item types into report labels; ITEM_SPECIAL_ITEM is reported as "Gem", and any
	/// unlisted type gives an empty string.
	/// </summary>
	private string get_item_type_string(ItemBase.ItemType item_type)
	{
		switch(item_type)
		{
		case ItemBase.ItemType.ITEM_COIN:
		{
			return "Coin";
		}
		case ItemBase.ItemType.ITEM_PRIZE:
		{
			return "Prize";
		}
		case ItemBase.ItemType.ITEM_PUZZLE:
		{
			return "Puzzle";
		}
		case ItemBase.ItemType.ITEM_SPECIAL_ITEM:
		{
			return "Gem";
		}
		default:
		{
			return string.Empty;
		}
		}
	}

	/// <summary>
	/// Any weight outside the five listed values is reported as an empty string.
	/// </summary>
	private string get_item_weight_string(ItemBase.ItemWeight item_weight)
	{
		switch(item_weight)
		{
		case ItemBase.ItemWeight.VERY_LIGHT:
		{
			return "VeryLight";
		}
		case ItemBase.ItemWeight.LIGHT:
		{
			return "Light";
		}
		case ItemBase.ItemWeight.MEDIUM:
		{
			return "Medium";
		}
		case ItemBase.ItemWeight.HEAVY:
		{
			return "Heavy";
		}
		case ItemBase.ItemWeight.VERY_HEAVY:
		{
			return "VeryHeavy";
		}
		default:
		{
			return string.Empty;
		}
		}
	}

	public void track_power_usage(string power_name)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ TYPE_KEY, power_name },
		};

		track_event(new MetricEventData( "Used", "Power", map ) );
	}

	public void track_ui_button_pressed(string screen_name, string button_name)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ SCREEN_NAME_KEY, screen_name },
			{ BUTTON_NAME_KEY, button_name },
		};

		track_event(new MetricEventData( "ButtonPressed", "UI", map ) );
	}

	/// <summary>
	/// Counts purchases in both buckets; the offer itself is not recorded.
	/// </summary>
	private void on_purchase_successful_listener(IAPOffer offer)
	{
		m_per_level_stats.ValidPurchases++;
		m_per_session_stats.ValidPurchases++;
	}

	/// <summary>
	/// Always sends MissionCompleted at LEVEL first. The AppsFlyer milestone follows only for a
	/// tutorial mission with an identifier in the table, so an early return never cancels the main
	/// event.
	/// </summary>
	private void on_mission_completed_listener(string mission_type, int xp_value, int coin_value, int grab_value, int energy_value)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ TYPE_KEY, mission_type },
		};

		track_event(new MetricEventData("MissionCompleted", "Progression", map ), MetricsLevel.LEVEL );

		MissionSystemBase mission_system = MissionSystemBase.get_instance();
		if(mission_system == null)
		{
			return;
		}

		if(!mission_system.is_current_mission_tutorial())
		{
			return;
		}

		MissionBase mission = mission_system.get_current_mission();
		if(mission == null)
		{
			return;
		}

		int mission_num = mission.get_mission_identifier ();

		string metric_point = string.Empty;
		switch(mission_num)
		{
		// For example, a tutorial mission with identifier 1 sends "TutorialMission8Complete", and
		// identifier 11 sends "TutorialMission3Complete".
		case ENGAGEMENT_MISSION_ONE_LEVEL_NUMBER:
		{
			metric_point = ENGAGEMENT_MISSION_ONE_IDENTIFIER.ToString ();
			break;
		}
		case ENGAGEMENT_MISSION_TWO_LEVEL_NUMBER:
		{
			metric_point = ENGAGEMENT_MISSION_TWO_IDENTIFIER.ToString ();
			break;
		}
		case ENGAGEMENT_MISSION_THREE_LEVEL_NUMBER:
		{
			metric_point = ENGAGEMENT_MISSION_THREE_IDENTIFIER.ToString ();
			break;
		}
		}

		if(!string.IsNullOrEmpty(metric_point))
		{
			AppsFlyer.track_event("TutorialMission" + metric_point + "Complete");
		}
	}

	/// <summary>
	/// Adds amount, not one, so one event may raise the prize count by several.
	/// </summary>
	private void on_prize_collected_listener(Prize prize, int amount)
	{
		m_per_level_stats.PrizesCollected += amount;
		m_per_session_stats.PrizesCollected += amount;
	}

	private void on_prize_line_collected_listener(string prizeline_name, int new_tier)
	{
		// TIMES_COLLECTED is sent empty here, unlike puzzle completion, which fills it in.
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ COLLECTION_NAME_KEY, prizeline_name },
			{ TIMES_COLLECTED_KEY, string.Empty },
			{ COLLECTION_TYPE_KEY, "Prizeline" },
		};

		track_event(new MetricEventData( "Completed", "Collection", map ), MetricsLevel.LEVEL );
	}

	private void on_puzzle_completed_listener(string puzzle_name, int num_times_completed)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ COLLECTION_NAME_KEY, puzzle_name },
			{ TIMES_COLLECTED_KEY, num_times_completed.ToString() },
			{ COLLECTION_TYPE_KEY, "Puzzle" },
		};

		track_event(new MetricEventData( "Completed", "Collection", map ), MetricsLevel.LEVEL );
	}

	private void on_tier_traded_in_listener(string prizeline_name, int new_tier, int num_times_traded_in)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ COLLECTION_NAME_KEY, prizeline_name },
			{ TIMES_TRADED_KEY, num_times_traded_in.ToString() },
			{ COLLECTION_TYPE_KEY, "Prizeline" },
		};

		track_event(new MetricEventData( "Traded", "Collection", map ), MetricsLevel.LEVEL );
	}

	/// <summary>
	/// The cast drops fractions, so 2.9 XP adds 2. Only xp_gained is used.
	/// </summary>
	public void on_xp_gained_listener(float xp_gained, float previous_xp_amount, float new_xp_amount_before_leveling_up, float current_xp_amount, float xp_to_next_level)
	{
		m_per_level_stats.XPEarned += (int)xp_gained;
		m_per_session_stats.XPEarned += (int)xp_gained;
	}

	/// <summary>
	/// Replaces the running XP count with the player's own total for the level that just ended.
	/// </summary>
	private void on_level_changed_listener(int new_level, int xp_earned_over_last_level)
	{
		m_per_level_stats.XPEarned = xp_earned_over_last_level;

		// The map is built from the counters before they are cleared, so the LevelUp event reports
		// the finished level.
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ COINS_KEY, m_per_level_stats.CoinsEarned.ToString() },
			{ XP_KEY, m_per_level_stats.XPEarned.ToString() },
			{ GRABS_KEY, m_per_level_stats.GrabsEarned.ToString() },
			{ PRIZES_KEY, m_per_level_stats.PrizesCollected.ToString() },
			{ IAP_KEY, m_per_level_stats.ValidPurchases.ToString() },
			{ OFFERWALL_GRABS_KEY, m_per_level_stats.OfferwallRewards.ToString() },
		};

		track_event(new MetricEventData( "LevelUp", "Progression", map ), MetricsLevel.LEVEL_UP );

		// Clears the per-level bucket only. The session bucket keeps counting through level-ups.
		m_per_level_stats = new ProgressionStats();

		string metric_point = string.Empty;
		switch(new_level)
		{
		// For example, reaching level 11 sends "Level11Reached". Levels 5 and 21 work the same
		// way, and other levels send nothing.
		case ENGAGEMENT_LEVEL_ONE_IDENTIFIER:
		{
			metric_point = ENGAGEMENT_LEVEL_ONE_IDENTIFIER.ToString();
			break;
		}
		case ENGAGEMENT_LEVEL_TWO_IDENTIFIER:
		{
			metric_point = ENGAGEMENT_LEVEL_TWO_IDENTIFIER.ToString();
			break;
		}
		case ENGAGEMENT_LEVEL_THREE_IDENTIFIER:
		{
			metric_point = ENGAGEMENT_LEVEL_THREE_IDENTIFIER.ToString();
			break;
		}
		}

		if(!string.IsNullOrEmpty(metric_point))
		{
			AppsFlyer.track_event("Level" + metric_point + "Reached");
		}
	}

	/// <summary>
	/// Reports per-level progress without clearing it, then reports and clears the session bucket.
	/// start_new_session_on_next_resume is not read.
	/// </summary>
	private void on_application_pause_listener(bool start_new_session_on_next_resume)
	{
		track_level_progress_at_session_end(false);
		track_session_end_stats(false);
	}

	/// <summary>
	/// Only a new session is reported, together with SessionManager's running count of sessions.
	/// </summary>
	private void on_application_resume_listener(bool new_session)
	{
		if(new_session)
		{
			AppsFlyer.track_event("SessionStart", SessionManager.num_sessions_played);
		}
	}

	/// <summary>
	/// Same reports as a pause, with Type set to "Quit".
	/// </summary>
	private void on_application_quit_listener()
	{
		track_level_progress_at_session_end(true);
		track_session_end_stats(true);
	}

	/// <summary>
	/// Reports the per-level counters so far but leaves them in place, so the later LevelUp still
	/// includes them.
	/// </summary>
	private void track_level_progress_at_session_end(bool triggered_from_application_quit)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ COINS_KEY, m_per_level_stats.CoinsEarned.ToString() },
			{ XP_KEY, m_per_level_stats.XPEarned.ToString() },
			{ GRABS_KEY, m_per_level_stats.GrabsEarned.ToString() },
			{ PRIZES_KEY, m_per_level_stats.PrizesCollected.ToString() },
			{ IAP_KEY, m_per_level_stats.ValidPurchases.ToString() },
			{ OFFERWALL_GRABS_KEY, m_per_level_stats.OfferwallRewards.ToString() },
			{ TYPE_KEY, triggered_from_application_quit ? "Quit" : "Pause" },
		};

		track_event(new MetricEventData( "LevelProgress", "Progression", map ), MetricsLevel.EVENT );
	}

	private void track_session_end_stats(bool triggered_from_application_quit)
	{
		Dictionary< string, string > map = new Dictionary<string, string>()
		{
			{ COINS_KEY, m_per_session_stats.CoinsEarned.ToString() },
			{ XP_KEY, m_per_session_stats.XPEarned.ToString() },
			{ GRABS_KEY, m_per_session_stats.GrabsEarned.ToString() },
			{ PRIZES_KEY, m_per_session_stats.PrizesCollected.ToString() },
			{ IAP_KEY, m_per_session_stats.ValidPurchases.ToString() },
			{ OFFERWALL_GRABS_KEY, m_per_session_stats.OfferwallRewards.ToString() },
			{ TYPE_KEY, triggered_from_application_quit ? "Quit" : "Pause" },
		};

		track_event(new MetricEventData( "SessionEnd", "Progression", map ), MetricsLevel.EVENT );

		// Clearing after the report means each session-end event covers only what was earned since
		// the last pause or quit.
		m_per_session_stats = new ProgressionStats();
	}

	/// <summary>
	/// Adds the coins to both buckets and sends the amount as the event value, with the source type
	/// in the map.
	/// </summary>
	public void on_currency_earned_listener(int coins_earned, string earn_source_type)
	{
		m_per_level_stats.CoinsEarned += coins_earned;
		m_per_session_stats.CoinsEarned += coins_earned;

		Dictionary<string, string> map = new Dictionary<string, string>()
		{
			{ TYPE_KEY, earn_source_type },
		};
		
		track_event(new MetricEventData("CoinsEarned", "Resources", map, coins_earned ), MetricsLevel.LEVEL );
	}

	/// <summary>
	/// Spending is reported but not counted in either bucket.
	/// </summary>
	private void on_currency_spent_listener(int coins_spent, string spend_source_type, string item_bought)
	{
		Dictionary<string, string> map = new Dictionary<string, string>()
		{
			{ NAME_KEY, item_bought },
			{ TYPE_KEY, spend_source_type },
		};
		
		track_event(new MetricEventData("CoinsSpent", "Resources", map, coins_spent ), MetricsLevel.LEVEL );
	}

	public void on_grabs_gained_listener(int grabs_gained, Player.GrabRewardType reward_type)
	{
		// A zero or negative grab count sends nothing and changes no counter.
		if(grabs_gained <= 0)
		{
			return;
		}

		m_per_level_stats.GrabsEarned += grabs_gained;
		m_per_session_stats.GrabsEarned += grabs_gained;

		// Unlisted reward types keep this label.
		string grab_type = "Unknown_Reward";
		switch(reward_type)
		{
		case Player.GrabRewardType.OfflineRegen:
		{
			grab_type = "OfflineRegen";
			break;
		}
		case Player.GrabRewardType.OnlineRegen:
		{
			grab_type = "OnlineRegen";
			break;
		}
		case Player.GrabRewardType.DailyBonus:
		{
			grab_type = "DailyBonus";
			break;
		}
		case Player.GrabRewardType.LevelUp:
		{
			grab_type = "LevelReward";
			break;
		}
		case Player.GrabRewardType.Mission:
		{
			grab_type = "MissionReward";
			break;
		}
		case Player.GrabRewardType.Prizeline:
		{
			grab_type = "PrizelineReward";
			break;
		}
		case Player.GrabRewardType.Gem:
		{
			grab_type = "Gems";
			break;
		}
		case Player.GrabRewardType.IAP:
		{
			// Reports IAP grabs under the label "IAP", reusing the stats key string.
			grab_type = IAP_KEY;
			break;
		}
		case Player.GrabRewardType.FreeGrabs:
		{
			grab_type = "FreeGrabs";
			// Free grabs also count toward OfferwallRewards in both buckets, on top of
			// GrabsEarned, so 5 free grabs add 5 to each counter.
			m_per_level_stats.OfferwallRewards += grabs_gained;
			m_per_session_stats.OfferwallRewards += grabs_gained;
			break;
		}
		}

		Dictionary<string, string> map = new Dictionary<string, string>()
		{
			{ TYPE_KEY, grab_type },
		};
		
		track_event(new MetricEventData("GrabsEarned", "Resources", map, grabs_gained ), MetricsLevel.LEVEL );
	}

}
