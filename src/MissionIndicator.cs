/*
 * Base for mission indicators, pairing the object's active state with a ForceDeactivate flag so
 * the indicator stays off until enable is called.
 */
using UnityEngine;

public class MissionIndicator : MonoBehaviour 
{
	private ForceDeactivate m_force_deactivate;

	public virtual void init()
	{
		m_force_deactivate = gameObject.AddComponent<ForceDeactivate>();

		if (m_force_deactivate)
		{
			m_force_deactivate.stay_disabled = true;
		}
		else
		{
			Debug.Log("Could not add a ForceDeactivate component to MissionIndicator.");
		}
	}

	// Use this for initialization
	void Awake() 
	{
		// init is virtual, so a subclass's override runs here from Awake.
		init();
	}

	public virtual void enable()
	{
		if (m_force_deactivate)
		{
			// The flag is cleared before activation and set after deactivation.
			m_force_deactivate.stay_disabled = false;
		}

		gameObject.SetActiveRecursively(true);
	}

	public virtual void disable()
	{
		gameObject.SetActiveRecursively(false);

		if (m_force_deactivate)
		{
			m_force_deactivate.stay_disabled = true;
		}
	}
}
