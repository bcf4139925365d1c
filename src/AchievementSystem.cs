/*
 * Singleton that owns the achievements on its child objects and passes save, load and quit calls
 * to each of them. init starts GameCircle, load_instance_data collects the children and restores
 * them, and save_instance_data and quit_to_main forward to whatever was collected. Off the gated
 * platform nothing is collected, so save and quit then do nothing.
 */
using UnityEngine;

public class AchievementSystem : MonoBehaviour
{
    #region Static properties
    public static AchievementSystem Instance
    {
        get { return s_instance; }
    }
    #endregion

    #region Serialized data
    #endregion

    #region Instance data
    private Achievement[] m_achievements;
	private static AchievementSystem s_instance = null;
	#endregion


	#region Intanced methods
	//============================================================================
	private void Awake()
	{
		// The first instance wins; a later one only logs, and Instance keeps returning the first.
		if (!s_instance)
		{
			s_instance = this;
		}
		else
		{
			Debug.LogError("More than one Achievement System in scene!");
		}
	}

	//============================================================================
	public void init()
	{
		if(Platforms.IsAmazon && !Platforms.IsAmazonUnlocked)
		{
			// A saved value of 1 tells GameCircle.init it has run before; the flag is written
			// once, after the first launch.
			bool game_circle_has_launched_before = 
				SaveSystem.get_int("has_game_circle_launched_before",0) == 1 ? true : false;
			GameCircle.init(game_circle_has_launched_before, false, true, false);
			if(!game_circle_has_launched_before)
			{
				SaveSystem.set_int("has_game_circle_launched_before", 1);
			}
		}
	}

    //============================================================================
    public void save_instance_data(string key_prefix = null)
    {
        if (key_prefix == null)
            key_prefix = string.Empty;
		// Null until load_instance_data has run on the gated platform.
		if(m_achievements != null)
		{
			for(int i = 0; i < m_achievements.Length; ++i)
			{
				m_achievements[i].save_instance_data(key_prefix);
			}
		}
    }

	//============================================================================
	public void quit_to_main()
	{
		if(m_achievements != null)
		{
			for(int i = 0; i < m_achievements.Length; ++i)
			{
				m_achievements[i].on_application_quit();
			}
		}
	}

	//============================================================================
    public void load_instance_data(string key_prefix = null)
    {
        if (key_prefix == null)
            key_prefix = string.Empty;

		if(Platforms.IsAmazon && !Platforms.IsAmazonUnlocked)
		{
			// Children are gathered here rather than in Awake, so collection happens only on the
			// gated platform and is redone on every load; each child's load then calls its own
			// init.
			m_achievements = gameObject.GetComponentsInChildren<Achievement>();
			if(m_achievements != null)
			{
				for(int i = 0; i < m_achievements.Length; ++i)
				{
					m_achievements[i].load_instance_data(key_prefix);
				}
			}
		}
    }
	#endregion
}
