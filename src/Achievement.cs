/*
 * Base component for one achievement: a serialized name, GameCircle id and two descriptions, plus
 * an achieved flag that subclasses set. Subclasses supply subscription (init), completion, save,
 * load and quit handling, and AchievementSystem calls save, load and quit on every child
 * achievement it has collected. Online calls are made only when Platforms.IsAmazon is true and
 * Platforms.IsAmazonUnlocked is false.
 */
using UnityEngine;

public abstract class Achievement : MonoBehaviour
{
	#region Properties

	public string Name { get { return m_name; } }
	/// <summary>
	/// Empty unless that same platform check passes, so callers elsewhere never get the GameCircle
	/// id.
	/// </summary>
	public string AchievementID { get { return Platforms.IsAmazon && !Platforms.IsAmazonUnlocked ? m_game_circle_id : string.Empty; } }
	public string LockedDescription { get { return m_locked_description; } }
	public string UnlockedDescription { get { return m_unlocked_description; } }
    public bool Achieved { get { return m_achieved; } }

	#endregion

	#region Serialized data

	[SerializeField]
	protected string m_name        = string.Empty;

	[SerializeField]
	protected string m_game_circle_id        = string.Empty;

	[SerializeField]
	protected string m_locked_description        = string.Empty;

	[SerializeField]
	protected string m_unlocked_description    = string.Empty;

	#endregion

	#region Instance data

	/// <summary>
	/// Not serialized; subclasses set it from saved data in load_instance_data or from progress
	/// updates.
	/// </summary>
	protected bool m_achieved = false;

	#endregion

	#region Instanced methods

	//============================================================================
	protected abstract void init();

	//============================================================================
	protected abstract void on_complete();

    //============================================================================
	public abstract void save_instance_data(string key_prefix = null);

    //============================================================================
	public abstract void load_instance_data(string key_prefix = null);

	//============================================================================
	public abstract void on_application_quit();


	//============================================================================
	protected void load_completed_icon()
	{
		// Subclasses call this from on_complete; the icon is fetched only under the same platform
		// condition as AchievementID.
		if(Platforms.IsAmazon && !Platforms.IsAmazonUnlocked)
		{
			GameCircle.loadIcon(m_game_circle_id);
		}
	}

	#endregion
}
