// Stand-in for the ad service's reward record, handed to OnRewardGrantedEvent when a rewarded video completes.
public struct RewardGrantedInfo
{
	public string m_placement_id;
	public string m_provider_name;
	public int m_reward_amount;
}
