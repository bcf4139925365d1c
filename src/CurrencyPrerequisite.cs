/*
 * Met when a player exists and its bonus currency is at least the configured minimum, e.g. 50
 * against 50; otherwise unmet.
 */
using UnityEngine;

public class CurrencyPrerequisite : MissionPrerequisite
{
    [SerializeField] int m_currency_minimum;

    public override bool is_prerequisite_met()
    {
        Player player = Player.get_instance();
        if(player)
        {
            return player.get_current_bonus_currency() >= m_currency_minimum;
        }
        return false;
    }
}
