/*
 * Met when the player's level is at least the configured level, so level 5 meets 5; a missing
 * player logs an error and counts as unmet.
 */
using UnityEngine;

public class LevelPrerequisite : MissionPrerequisite
{
    [SerializeField] int m_level_prerequisite;

    public override bool is_prerequisite_met()
    {
        Player player = Player.get_instance();
        if(player)
        {
            return m_level_prerequisite <= player.get_current_level();
        }
        else
        {
            Debug.LogError("Player is not hooked up properly");
        }
        return false;
    }

	/// <summary>
	/// Sort comparison by required level; null sorts before any non-null value.
	/// </summary>
	public static int compare_level_prerequisites(LevelPrerequisite a, LevelPrerequisite b)
	{
		if(a == null)
		{
			if(b == null)
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}
		if(b == null)
		{
			return 1;
		}
	
		if(a.m_level_prerequisite < b.m_level_prerequisite)
			return -1;
		else if(a.m_level_prerequisite > b.m_level_prerequisite)
			return 1;
		else
			return 0;
	}
}
