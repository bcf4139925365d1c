/*
 * Case study that lets a new case be drawn only in the first session: it asks GameClawz when that
 * game is running, and otherwise compares the saved grab count with a threshold.
 */
using UnityEngine;

public class CaseStudyPrizeClawFirstSession : CaseStudy
{
	#region Serialized Data

	[SerializeField]
	private int m_first_session_grabs_definition = 50;
	
	#endregion

	#region Inherited Methods
	
	//============================================================================
	public override bool are_case_study_conditions_met()
	{
		GameClawz game = GameBase.get_instance() as GameClawz;
		if(game)
		{
			return game.is_first_session();
		}
		else
		{
			// With the default of 50, a saved count of 49 qualifies and 50 does not; the restore
			// path keeps the base rule.
			if(SaveSystem.get_int("PrizeClawManager::times_grabbed", 0) < m_first_session_grabs_definition)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	#endregion
}
