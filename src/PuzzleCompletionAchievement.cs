/*
 * Counter achievement tied to one puzzle index. init completes it when the puzzle manager already
 * reports enough completions, and otherwise subscribes to that puzzle's complete event, removing
 * the subscription on completion or quit.
 */
using UnityEngine;

public class PuzzleCompletionAchievement : CounterAchievement
{

	#region Serialized Data

	/// <summary>
	/// Passed unchanged to every PuzzleManager call.
	/// </summary>
	[SerializeField]
	private int m_puzzle_index = -1;

	#endregion

	#region Inherited Methods

	//============================================================================
	protected override void init()
	{
		if (!m_achieved)
		{
			PuzzleManager puzzleManager = PuzzleManager.get_instance();
			if (puzzleManager)
			{
				if(puzzleManager.get_times_puzzle_completed(m_puzzle_index) >= m_target_progress)
				{
					// Adding the full target from any start reaches the cap: current 2, target 5
					// gives min(5,7)=5.
					update_counter_progress(m_target_progress);
				}
				else
				{
					// Later events add to the restored progress; the reported completion count is
					// not copied in.
					puzzleManager.register_on_puzzle_complete_event(update_counter_progress, m_puzzle_index);
				}
			}
		}
	}

	//============================================================================
	protected override void on_complete()
	{
		PuzzleManager puzzleManager = PuzzleManager.get_instance();
		if (puzzleManager)
		{
			puzzleManager.unregister_on_puzzle_complete_event(update_counter_progress, m_puzzle_index);
		}
		load_completed_icon();
    }

	//============================================================================
	public override void on_application_quit ()
	{
		PuzzleManager puzzleManager = PuzzleManager.get_instance();
		if (puzzleManager)
		{
			puzzleManager.unregister_on_puzzle_complete_event(update_counter_progress, m_puzzle_index);
		}
	}

	#endregion

}
