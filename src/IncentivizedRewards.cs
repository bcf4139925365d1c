/*
 * Grants grabs when the ad system reports a reward. Offer-wall placements and one named provider
 * pass through the reported amount; any other positive report pays the tested fixed amount
 * instead. On the main or loading screen the grabs go straight into the save for the last machine
 * played; in any other scene they go to the live Player, if there is one.
 */
using UnityEngine;

public class IncentivizedRewards : MonoBehaviour {

	/// <summary>
	/// The amount of points to be awarded when video incentive ad play completes.
	/// </summary>
	private static int VIDEO_AD_REWARD = 6;
	void Start () {
		AdSystem.OnRewardGrantedEvent += incentivized_reward_listener;
	}

	private void incentivized_reward_listener( ref RewardGrantedInfo info ) {
		if( info.m_placement_id == "offer_wall" || info.m_provider_name == "Tapjoy" ) {
			give_reward( info.m_reward_amount );
		}
		else {
			// On this path only whether the reported amount is positive matters, not its size.
			if( info.m_reward_amount > 0 ) {
				give_reward( ABVariables.INCENTIVIZED_REWARD_AMOUNT.Value );
			}
		}
	}
	
	private void give_reward( int points ) {
		// Zero or negative amounts grant nothing on either path.
		if( points > 0 ) {
			if( Application.loadedLevelName.Contains( "MainScreen" ) ||
			   Application.loadedLevelName.Contains( "Loading" )) {
				int machine_id = SaveSystem.get_int( "Main::last_machine_played", 0 );
				// Uses 20 when the machine has no saved count; for machine 1 with nothing saved, 6
				// points stores 26 under "scene1::m_current_consumable_count".
				int existing_count = SaveSystem.get_int( "scene"+machine_id+"::m_current_consumable_count", 20 );
				int modified_count = points + existing_count;
				SaveSystem.set_int( "scene"+machine_id+"::m_current_consumable_count", modified_count );
				// Reports the amount added, not the new total.
				Singleton<CentralMetricsHandler>.Instance.on_grabs_gained_listener( points, Player.GrabRewardType.FreeGrabs );
			}
			else {
				Player player_script = Player.get_instance();
				if( player_script != null )
					player_script.increment_current_consumable( points, false, Player.GrabRewardType.FreeGrabs );
			}
		}
	}
}
