/*
 * A/B test whose variants are the Case components on its children. init collects the cases, and
 * load_profile_case either restores the saved case id from PlayerPrefs or, when none is saved,
 * draws a new one, saves it and raises on_new_ab_case_event. get_selected_case returns the chosen
 * case and loads on demand. Every public path first checks the platform filter, and the loaded
 * flag limits loading to once per instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaseStudy : MonoBehaviour
{
	#region Static Data

	/// <summary>
	/// Static, so one subscriber hears every study; the arguments are the metrics key and the
	/// chosen case's metrics value.
	/// </summary>
	public static event System.Action<string, string> on_new_ab_case_event;

	#endregion

	#region Serialized Data

	[SerializeField]
	private string m_case_study_name = string.Empty;

	[SerializeField]
	private string m_metrics_key = string.Empty;

	[SerializeField]
	private string m_player_pref_key = string.Empty;
	
	[SerializeField]
	private Platform[] m_affected_platforms;

	/// <summary>
	/// Used only when Platforms.IsAmazon is true, in place of m_affected_platforms.
	/// </summary>
	[SerializeField]
	private bool m_affects_amazon = false;

	#endregion
	
	#region Instance Data

	private List<Case> m_all_cases = new List<Case>();
	private Case m_my_case = null;
	/// <summary>
	/// Set at the start of load_profile_case, so a failed load still counts as loaded and m_my_case
	/// stays null.
	/// </summary>
	private bool m_loaded_profile_case = false;

	#endregion
	
	#region Inherited Methods

	//============================================================================
	public void init()
	{
		Case[] results = GetComponentsInChildren<Case>();
		if(results.Length == 0)
		{
			Debug.LogError(gameObject.name+": no Case components found!");
		}
		foreach(Case c in results)
		{
			m_all_cases.Add(c);
		}
	}

	#endregion

	#region Instanced Methods
	
	//============================================================================
	private bool is_case_correct_platform()
	{
		// On the gated platform only m_affects_amazon decides; the array is not read.
		if(Platforms.IsAmazon)
		{
			return m_affects_amazon;
		}
		
		if(m_affected_platforms.Length == 0)
		   return true;
		
		for(int i = 0; i < m_affected_platforms.Length; ++i)
		{
			if(m_affected_platforms[i] == Platforms.platform)
			{
				return true;
			}
		}
		return false;
	}
	
	//============================================================================
	public string get_case_study_name()
	{
		return m_case_study_name;
	}
	
	//============================================================================
	public string get_metrics_key()
	{
		return m_metrics_key;
	}
	
	//============================================================================
	public Case get_selected_case()
	{
		if(!is_case_correct_platform())
			return null;
		if(!did_load_profile_case())
		{
			Debug.LogWarning(gameObject.name+": Trying to get profile without calling load first");
			// Loads on demand instead of failing, so this first call may draw and save a new case.
			load_profile_case();
		}
		return m_my_case;
	}

	//============================================================================
	private bool did_load_profile_case()
	{
		return m_loaded_profile_case;
	}

	//============================================================================
	private void send_event()
	{
		if(!is_case_correct_platform())
			return;
		if(!did_load_profile_case())
		{
			Debug.LogError("Trying to get profile without calling load first");
			return;
		}
		// With no listener or no chosen case nothing is sent.
		if(m_my_case && on_new_ab_case_event != null)
		{
			on_new_ab_case_event.Invoke(m_metrics_key, m_my_case.m_metrics_value);
		}
	}

	//============================================================================
	private bool save_profile_case()
	{
		if(!is_case_correct_platform())
			return false;
		if(!did_load_profile_case())
		{
			Debug.LogError("Trying to save profile without calling load first");
			return false;
		}
		if(!m_my_case)
		{
			Debug.LogError("m_my_case is null");
			return false;
		}
		if(m_player_pref_key.Length == 0)
		{
			Debug.LogError("m_player_pref_key is empty");
			return false;
		}
		PlayerPrefs.SetInt(m_player_pref_key, m_my_case.m_playerpref_id);
		return true;
	}
	
	//============================================================================
	public bool load_profile_case()
	{
		if(!is_case_correct_platform())
			return false;
		// A repeat call never redraws; it reports whether a case is already held.
		if(did_load_profile_case())
		{
			Debug.LogError(gameObject.name+": Trying to load profile more than once");
			return m_my_case != null;
		}
		m_loaded_profile_case = true;
		// With a saved key, the id is restored only while conditions still hold, and an id
		// matching no child gives false without drawing again; with no key, a new case is drawn
		// when conditions are met.
		if(PlayerPrefs.HasKey(m_player_pref_key))
		{
			if(are_case_study_conditions_still_met())
			{
				Case result = get_case(PlayerPrefs.GetInt(m_player_pref_key, -1));
				if(result != null)
				{
					m_my_case = result;
					return true;
				}
			}
		}
		else
		{
			if(are_case_study_conditions_met())
			{
				generate_new_profile_case();
				// Returns true once a draw was attempted; m_my_case can still be null if the draw
				// picked no case.
				return true;
			}
		}
		return false;
	}

	//============================================================================
	private Case get_case(int id)
	{
		// First case with a matching id wins, so duplicate ids resolve to the earlier child.
		for(int i = 0; i < m_all_cases.Count; ++i)
		{
			if(id == m_all_cases[i].m_playerpref_id)
			{
				return m_all_cases[i];
			}
		}
		
		return null;
	}

	//============================================================================
	public virtual bool are_case_study_conditions_met()
	{
		// Both hooks allow assignment by default; subclasses override them to narrow it.
		return true;
	}
	public virtual bool are_case_study_conditions_still_met()
	{
		return true;
	}

	//============================================================================
	private void generate_new_profile_case()
	{
		Case newCase = create_profile_case();
		if(!newCase)
		{
			return;
		}

		m_my_case = newCase;
		
		// Persists the id, then notifies listeners; each step has its own early-return checks.
		save_profile_case();
		send_event();
	}

	//============================================================================
	private Case create_profile_case()
	{
		// Random.Range with int bounds excludes 100, so the draw is 0 to 99. With weights 30 and
		// 70 and a draw of 45: 45-30=15 is not below 0, then 15-70=-55 picks the second case. If
		// the weights sum to less than 100, high draws fall through to the error and null.
		int procValue = UnityEngine.Random.Range(0, 100);

		for(int i = 0; i < m_all_cases.Count; ++i)
		{
			procValue -= m_all_cases[i].m_proc_chance;
			if(procValue < 0)
			{
				return m_all_cases[i];
			}
		}
		Debug.LogError(gameObject.name+": random generation failed", gameObject);
		return null;
	}
	
	//============================================================================
	public virtual void patch_code()
	{
	}

	#endregion

}
