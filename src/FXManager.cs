/*
 * Singleton that owns one particle emitter per effect type and switches them on at fixed or given
 * positions. init must run first: it caches each serialized object's ParticleEmitter and default
 * emission range in arrays indexed by FXTypes. The activate_fx overloads that take a type or a
 * position move the shared object and enable it with a lifetime that update counts down, stopping
 * emission at zero. The clone variants enable a new instance that update never tracks.
 */
using UnityEngine;

public class FXManager : MonoBehaviour
{
    /// <summary>
    /// Values start at 0 with FX_PUZZLE so they index the arrays directly; NUM_FX_TYPES (8) sizes
    /// them and FX_NONE falls outside.
    /// </summary>
    public enum FXTypes
    {
        FX_NONE = -1,

        FX_PUZZLE,
        FX_LEVEL_UP,
        FX_COIN_COLLECTED,
        FX_ITEM_COLLECTED,
        FX_SPECIAL_ITEM,
        FX_EXPLOSION,
        FX_HEAVY_PICKUP,
        FX_VERY_HEAVY_PICKUP,

        NUM_FX_TYPES
    };

	#region Static Data	
	#endregion

	#region Serialized Data
	
	[SerializeField]
	private GameObject m_puzzle_fx = null;
	[SerializeField]
    private GameObject m_level_fx = null;
	[SerializeField]
	private GameObject m_item_collected_fx = null;
	[SerializeField]
	private GameObject m_coin_collected_fx = null;
	[SerializeField]
	private GameObject m_special_item_fx = null;
	[SerializeField]
	private GameObject m_explosion_fx = null;
	[SerializeField]
	private GameObject m_heavy_pickup_fx = null;
	[SerializeField]
	private GameObject m_very_heavy_pickup_fx = null;

	/// <summary>
	/// Fixed spot used by find_position for level-up effects.
	/// </summary>
	[SerializeField]
    private Transform m_center_position = null;

	/// <summary>
	/// Shared by the item-collected and coin-collected effects.
	/// </summary>
	[SerializeField]
	private Transform m_item_collected_position = null;
	#endregion

	#region Instance Data
	private static FXManager s_instance = null;

	/// <summary>
	/// Filled by init, one slot per FXTypes value, in step with the other arrays below.
	/// </summary>
	private ParticleEmitter[] m_fx_array;

	private float[] m_default_min_emission;
	private float[] m_default_max_emission;

	/// <summary>
	/// Seconds left per effect; update counts down only slots whose m_uses_time_to_live entry is
	/// true.
	/// </summary>
	private float[] m_time_to_live;
	private bool[] m_uses_time_to_live;

	#endregion

	#region Inherited Methods

	public void Awake()
	{
		// The first instance wins; later ones only log.
		if (!s_instance)
		{
			s_instance = this;
		}
		else
		{
			Debug.LogError("More than one SoundManager in scene");
		}
	}

	#endregion

	#region Static Methods

	//============================================================================
	public static FXManager get_instance()
	{
		return s_instance;
	}
	#endregion

	#region Instanced Methods

	//============================================================================
	public void init()
	{
		int num_fx = (int)FXTypes.NUM_FX_TYPES;
		m_fx_array = new ParticleEmitter[num_fx];
		m_time_to_live = new float[num_fx];
		m_uses_time_to_live = new bool[num_fx];
		m_default_min_emission = new float[num_fx];
		m_default_max_emission = new float[num_fx];

		// The length is always NUM_FX_TYPES here, so this branch runs, and each serialized effect
		// needs a ParticleEmitter since its emission values are read at once.
		if(m_fx_array.Length > 0)
		{
			int array_index = (int)FXTypes.FX_PUZZLE;
			m_fx_array[array_index] = m_puzzle_fx.GetComponent<ParticleEmitter>();
			m_time_to_live[array_index] = 0.0f;
			// Puzzle and special item are not time-limited, so update never switches them off.
			m_uses_time_to_live[array_index] = false;
			// Defaults are captured before any override so enable_fx can restore them later.
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_SPECIAL_ITEM;
			m_fx_array[array_index] = m_special_item_fx.GetComponent<ParticleEmitter>();
			m_time_to_live[array_index] = 0.0f;
			m_uses_time_to_live[array_index] = false;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_LEVEL_UP;
			m_fx_array[array_index] = m_level_fx.GetComponent<ParticleEmitter>();
            m_time_to_live[array_index] = 0.0f;
			// The remaining six types are time-limited; with 0 left, the first update call stops
			// their emission until enable_fx sets a lifetime.
			m_uses_time_to_live[array_index] = true;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_COIN_COLLECTED;
			m_fx_array[array_index] = m_coin_collected_fx.GetComponent<ParticleEmitter>();
            m_time_to_live[array_index] = 0.0f;
			m_uses_time_to_live[array_index] = true;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_ITEM_COLLECTED;
			m_fx_array[array_index] = m_item_collected_fx.GetComponent<ParticleEmitter>();
			m_time_to_live[array_index] = 0.0f;
			m_uses_time_to_live[array_index] = true;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_EXPLOSION;
			m_fx_array[array_index] = m_explosion_fx.GetComponent<ParticleEmitter>();
			m_time_to_live[array_index] = 0.0f;
			m_uses_time_to_live[array_index] = true;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_HEAVY_PICKUP;
			m_fx_array[array_index] = m_heavy_pickup_fx.GetComponent<ParticleEmitter>();
			m_time_to_live[array_index] = 0.0f;
			m_uses_time_to_live[array_index] = true;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;

			array_index = (int)FXTypes.FX_VERY_HEAVY_PICKUP;
			m_fx_array[array_index] = m_very_heavy_pickup_fx.GetComponent<ParticleEmitter>();
			m_time_to_live[array_index] = 0.0f;
			m_uses_time_to_live[array_index] = true;
			m_default_min_emission[array_index] = m_fx_array[array_index].minEmission;
			m_default_max_emission[array_index] = m_fx_array[array_index].maxEmission;
		}
		else
		{
			Debug.LogError("Unable to cache Particle Emitters");
		}
	}

	//============================================================================
	public float get_default_min_emission(FXTypes fx_type)
	{
		int fx_index = (int)fx_type;

		// Out-of-range types, as judged by MathHelper.within, log an error and yield 0.
		if(MathHelper.within(fx_index, 0, m_default_min_emission.Length))
		{
			return m_default_min_emission[fx_index];
		}
		
		Debug.LogError("Default min Emission out of bounds");
		return 0.0f;
	}

	//============================================================================
	public float get_default_max_emission(FXTypes fx_type)
	{
		int fx_index = (int)fx_type;
		
		if(MathHelper.within(fx_index, 0, m_default_max_emission.Length))
		{
			return m_default_max_emission[fx_index];
		}
		
		Debug.LogError("Default max Emission out of bounds");
		return 0.0f;
	}

	//============================================================================
	public void update()
	{
		float dt = Time.deltaTime;

		// A mismatch only logs; the loop still runs over m_time_to_live.
		if(m_time_to_live.Length != m_uses_time_to_live.Length)
		{
			Debug.LogError("Time to live arrays are out of sync");
		}

		// This lowercase update is not Unity's Update message, so countdowns advance only when
		// some caller invokes it each frame.
		for(int i = 0; i < m_time_to_live.Length; ++i)
        {   
			if(m_uses_time_to_live[i])
			{
				m_time_to_live[i] -= dt;
				// For example a lifetime of 2.0 at 60 frames per second drops about 0.0167 per
				// call and stops after roughly 120 calls; the slot is then clamped to 0.
				if(m_time_to_live[i] <= 0.0f)
				{
					m_time_to_live[i] = 0.0f;
					// Only emit is cleared; enabled stays true.
					m_fx_array[i].emit = false;
				}
			}
        }
	}

	//============================================================================
	public void activate_fx(FXTypes fx_type, float time_to_live = 0.0f, float override_min_emission = 0.0f, float override_max_emission = 0.0f)
    {
		// find_position handles only level-up, item and coin types; any other type logs an error
		// and uses the origin.
		Vector3 position = find_position(fx_type);
		GameObject fx = get_fx_with_type(fx_type);

		if(fx)
		{
			// Moves the shared object, so activating the same type again relocates an effect that
			// is still running.
			fx.transform.position = position;
		}
		
		enable_fx(fx_type, true, time_to_live, override_min_emission, override_max_emission);
    }

	//============================================================================
	public void activate_fx(FXTypes fx_type, Vector3 position, float time_to_live = 0.0f, float override_min_emission = 0.0f, float override_max_emission = 0.0f)
	{
		GameObject fx = get_fx_with_type(fx_type);

		if(fx)
		{
			fx.transform.position = position;
		}
		
		enable_fx(fx_type, true, time_to_live, override_min_emission, override_max_emission);
	}

	//============================================================================
	public void clone_and_activate_fx(FXTypes fx_type, Vector3 position)
	{
		GameObject fx = get_fx_with_type(fx_type);
		// A new copy each call; this class keeps no reference to it, so update never stops or
		// removes it.
		GameObject fx_clone = (GameObject)Object.Instantiate(fx);
		if(fx_clone)
		{
			fx_clone.transform.position = position;
		}

		enable_fx_clone(fx_clone, true);
	}

	//============================================================================
	public void activate_fx(FXTypes fx_type, Transform attach_to_object)
	{
		GameObject fx = get_fx_with_type(fx_type);
		GameObject fx_clone = (GameObject)Object.Instantiate(fx);
		if(fx_clone)
		{
			// Parented first, then placed at the target's world position, so the clone follows
			// attach_to_object from then on; the two zero assignments are replaced by the last
			// line.
			fx_clone.transform.parent = attach_to_object;
			fx_clone.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			fx_clone.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
			fx_clone.transform.position = attach_to_object.transform.position;
		}

		enable_fx_clone(fx_clone, true);
	}

	#endregion

	#region Private Methods
	//============================================================================
	private void enable_fx(FXTypes fx_type, bool on_off = true, float override_time_to_live = 0.0f, float override_min_emission = 0.0f, float override_max_emission = 0.0f)
	{
		int fx_index = (int)fx_type;

		if(MathHelper.within(fx_index, 0, m_fx_array.Length))
		{
			m_fx_array[fx_index].enabled = on_off;
	        m_fx_array[fx_index].emit = on_off;

	        if (on_off)
	        {   
	            // A positive override wins; otherwise the emitter's maxEnergy is used. For example
	            // override 0 and maxEnergy 1.5 give 1.5 seconds before update stops emission.
	            if (override_time_to_live > 0)
	            {
	                m_time_to_live[fx_index] = override_time_to_live;
	            }
	            else
	            {
					m_time_to_live[fx_index] = m_fx_array[fx_index].maxEnergy;
	            }

				// Overrides last only until the next activation; a later call passing 0 restores
				// the cached default.
				if(override_min_emission > 0)
				{
					m_fx_array[fx_index].minEmission = override_min_emission;
				}
				else
				{
					m_fx_array[fx_index].minEmission = m_default_min_emission[fx_index];
				}

				if(override_max_emission > 0)
				{
					m_fx_array[fx_index].maxEmission = override_max_emission;
				}
				else
				{
					m_fx_array[fx_index].maxEmission = m_default_max_emission[fx_index];
				}
	        }
	        else
	        {
				// Zero makes update treat the slot as expired.
				m_time_to_live[fx_index] = 0.0f;
	        }
		}
    }

	//============================================================================
	private void enable_fx_clone(GameObject fx_obj_clone, bool on_off = true)
	{
		ParticleEmitter fx = fx_obj_clone.GetComponent<ParticleEmitter>();
		// A clone with no ParticleEmitter is left as instantiated.
		if(fx)
		{
			fx.enabled = on_off;
			fx.emit = on_off;
		}
	}

	//============================================================================
	private Vector3 find_position(FXTypes fx_type)
	{
		switch (fx_type)
		{
		case FXTypes.FX_LEVEL_UP:
                return m_center_position.position;
		case FXTypes.FX_ITEM_COLLECTED:
			return m_item_collected_position.position;
		case FXTypes.FX_COIN_COLLECTED:
			return m_item_collected_position.position;
		default:
			Debug.LogError("Unhandle find position");
			return new Vector3(0.0f, 0.0f, 0.0f);
		}	
	}

	//============================================================================
	private GameObject get_fx_with_type(FXTypes fx_type)
	{
		// FX_NONE and NUM_FX_TYPES fall to the default and give null.
		switch(fx_type)
		{
		case FXTypes.FX_PUZZLE:
			return m_puzzle_fx;
		case FXTypes.FX_LEVEL_UP:
			return m_level_fx;
		case FXTypes.FX_COIN_COLLECTED:
			return m_coin_collected_fx;
		case FXTypes.FX_ITEM_COLLECTED:
			return m_item_collected_fx;
		case FXTypes.FX_SPECIAL_ITEM:
			return m_special_item_fx;
		case FXTypes.FX_EXPLOSION:
			return m_explosion_fx;
		case FXTypes.FX_HEAVY_PICKUP:
			return m_heavy_pickup_fx;
		case FXTypes.FX_VERY_HEAVY_PICKUP:
			return m_very_heavy_pickup_fx;
		default:
			return null;
		}
	}

	#endregion
}
