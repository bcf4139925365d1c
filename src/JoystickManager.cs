/*
 * Keeps one active on-screen joystick and turns first-finger touch drags into joystick tilts. It
 * also maps rank numbers to accuracy, XP and energy values. update is called from outside each
 * frame. It advances a 0-to-1 timer that the joystick animates against and sums the touch delta
 * since the touch began. Once the drag passes a dead zone, the normalized direction reorients the
 * joystick; otherwise the joystick is centered. toggle_joystick swaps between the serialized
 * default joystick and clones of unlockable prefabs, and the chosen index is saved and reloaded
 * per scene, so init must run first to make a joystick current.
 */
using UnityEngine;
using System;

public class JoystickManager : MonoBehaviour 
{
	/// <summary>
	/// Squared once into m_touch_drag_dead_zone_sqr so update can compare against sqrMagnitude
	/// without a square root: 10 becomes 100.
	/// </summary>
	private const float TOUCH_DRAG_DEAD_ZONE = 10.0f;
	private const string ANDROID_OPT1_KOREAN = "LGE LG-SU370";		// Optimus One on Korean LG.
	private const string ANDROID_OPT1_AMERICAN = "LGE LG-P500h";	// Optimus One on US LG.
	/// <summary>
	/// Set by the first Awake; a later instance only logs an error and leaves this pointing at the
	/// first.
	/// </summary>
	private static JoystickManager s_instance = null;
	
	[SerializeField]
	private Joystick 			m_default_joystick;
	[SerializeField]
	private JoystickParent[] 	m_unlockable_joysticks;
	/// <summary>
	/// Either m_default_joystick or the child joystick of an instantiated unlockable prefab.
	/// </summary>
	private Joystick 			m_current_joystick;
	
	/// <summary>
	/// -1 means the default joystick is in use; otherwise the index into m_unlockable_joysticks of
	/// the cloned prefab.
	/// </summary>
	private int 				m_current_joystick_index = -1;
	
	// Arbitrary values that set accuracy, xp increase, and energy regen based on rank selected.
	[SerializeField]
	private float[] 			m_accuracy_rank_values;
	[SerializeField]
	private float[] 			m_xp_increase_rank_values;
	[SerializeField]
	private float[] 			m_energy_regen_rank_values;
	
	/// <summary>
	/// This flag and the angle below are passed straight through to Joystick.reorient_joystick on
	/// every drag.
	/// </summary>
	[SerializeField]
	private bool 				m_y_is_up 				= true;
	[SerializeField]
	private float 				m_max_angle_of_rotation = 30.0f;
	/// <summary>
	/// Rate at which m_timer climbs: at 3.0 the timer goes from 0 to 1 in about a third of a
	/// second.
	/// </summary>
	[SerializeField] 
	private float 				m_time_step 		    = 3.0f;
	
	/// <summary>
	/// Starts at 1 so no joystick animation runs until the first reorient or center resets it to 0.
	/// </summary>
	private float 				m_timer 			    = 1.0f;
	/// <summary>
	/// Sum of touch deltas since the current touch began.
	/// </summary>
	private Vector2				m_delta_position 	    = Vector2.zero;
	private float 				m_touch_drag_dead_zone_sqr = JoystickManager.TOUCH_DRAG_DEAD_ZONE * JoystickManager.TOUCH_DRAG_DEAD_ZONE;
	
	public void Awake()
	{
		if( !s_instance )
		{
			s_instance = this;	
		}
		else
		{
			Debug.LogError( "More than one PrizeClawManager in scene!" );
		}
	}
	
	public void Start()
	{
		// On the two device models in the constants the dead zone becomes 0, so any nonzero
		// accumulated drag reorients the joystick.
		if( SystemInfo.deviceModel == ANDROID_OPT1_KOREAN 
		 || SystemInfo.deviceModel == ANDROID_OPT1_AMERICAN )
		{
			this.m_touch_drag_dead_zone_sqr = 0;
		}
	}
	
	public static JoystickManager get_instance()
	{
		return s_instance;
	}
	
	public void init( GameUIManager game_ui_manager )
	{
		// Without a default joystick the method returns before init and before any panel delegates
		// are registered.
		this.m_current_joystick = this.m_default_joystick;
		if( !this.m_current_joystick )
		{
			Debug.LogError( "No Joystick hooked up to manager!" );
			return;
		}
		this.m_current_joystick.init();
		
		// Renderers show on the main panel and hide on the prize, puzzle and help panels, and
		// center_joystick is registered for PANEL_ALL.
		if( game_ui_manager )
		{
			game_ui_manager.register_panel_change_delegate( this.turn_on_joystick_renderer, GameUIManager.PanelChange.PANEL_MAIN );
			game_ui_manager.register_panel_change_delegate( this.turn_off_joystick_renderer, GameUIManager.PanelChange.PANEL_PRIZE );
			game_ui_manager.register_panel_change_delegate( this.turn_off_joystick_renderer, GameUIManager.PanelChange.PANEL_PUZZLE );
			game_ui_manager.register_panel_change_delegate( this.turn_off_joystick_renderer, GameUIManager.PanelChange.PANEL_HELP );
			game_ui_manager.register_panel_change_delegate( this.center_joystick, GameUIManager.PanelChange.PANEL_ALL );
		}
	}
	
	public void update( bool accepting_input )
	{
		// The joystick receives the timer after it is raised, so the last step can pass 1: 0.95
		// plus 3 times 0.033 gives 1.049.
		if( this.m_timer < 1.0f )
		{
			this.m_timer += this.m_time_step * Time.deltaTime;
			
			if( this.m_current_joystick )
			{
				this.m_current_joystick.update( this.m_timer );
			}
		}
		
		if( accepting_input 
		 && InputHelper.get_touch_count() > 0 )
		{
			// The delta is added before the phase check, so on Began the sum is cleared right
			// after and that frame's movement is discarded.
			this.m_delta_position += InputHelper.get_touch_delta_position(0);
			
			if( InputHelper.get_touch_phase(0) == TouchPhase.Began )
			{
				this.m_delta_position = Vector2.zero;
			}
			else if( InputHelper.get_touch_phase(0) == TouchPhase.Moved )
			{
				// Example: an accumulated (6, 8) has squared length 100, not above 100, so the
				// joystick recenters; (6, 9) gives 117 and reorients toward about (0.55, 0.83).
				if( Mathf.Abs( this.m_delta_position.sqrMagnitude ) > this.m_touch_drag_dead_zone_sqr )
				{
					Vector2 normalized_delta_position = this.m_delta_position;
					normalized_delta_position.Normalize();
					this.reorient_joystick( normalized_delta_position.x, normalized_delta_position.y );
				}
				else
				{
					this.center_joystick();
				}
			}
			else if( InputHelper.get_touch_phase(0) == TouchPhase.Ended )
			{
				// Lifting the finger recenters; the accumulated delta is cleared only when the
				// next touch begins.
				this.center_joystick();
			}
		}
	}
	
	public Vector2 get_move_direction()
	{
		if( this.m_current_joystick )
		{
			return this.m_current_joystick.get_move_direction();
		}
		
		return new Vector2( 0, 0 );
	}
	
	/// <summary>
	/// An index that passes the MathHelper.within check and has a prefab switches to a fresh clone
	/// of that prefab. An index that fails the check returns to the default. An outgoing clone is
	/// destroyed, while the default is only deactivated so it can be reused.
	/// </summary>
	public void toggle_joystick( int index )
	{
		// An empty unlockable array blocks every switch, even back to the default.
		if( ( this.m_unlockable_joysticks != null )
		 && ( this.m_unlockable_joysticks.Length == 0 ) )
		{
			return;
		}
		
		// Requests for the active index return before anything is destroyed or created.
		if( this.m_current_joystick_index == index )
		{
			return;
		}
		
		if( MathHelper.within( index, 0, this.m_unlockable_joysticks.Length ) )
		{
			if( this.m_unlockable_joysticks[index] )
			{
				if( this.m_current_joystick_index == index )
				{
	                UnityEngine.Object.Destroy( this.m_current_joystick.get_parent() );
					this.m_current_joystick 				 = this.m_default_joystick;
               		this.m_current_joystick.get_parent().SetActiveRecursively(true);
					this.m_current_joystick_index = -1;
				}
				else 
				{
					if( this.m_current_joystick_index != -1 )
					{
			            UnityEngine.Object.Destroy( this.m_current_joystick.get_parent() );
					}
					else 
					{
						this.m_current_joystick.get_parent().SetActiveRecursively(false);
					}
					
			        // The clone is parented under this manager and its local transform reset, so
			        // it sits at the manager's origin with unit scale whatever the prefab's own
			        // transform was.
			        JoystickParent new_joystick_parent = (JoystickParent)UnityEngine.Object.Instantiate( m_unlockable_joysticks[index] );
			
			        new_joystick_parent.transform.parent 		= this.gameObject.transform;
			        new_joystick_parent.transform.localRotation = Quaternion.identity;
			        new_joystick_parent.transform.localPosition = Vector3.zero;
			        new_joystick_parent.transform.localScale    = Vector3.one;

			        this.m_current_joystick 					= new_joystick_parent.get_joystick();
					this.m_current_joystick_index 		 		= index;
				}
			}
		}
		else
		{
			// The current object is destroyed only when it is a clone, never the default itself.
			if( this.m_current_joystick && this.m_current_joystick != this.m_default_joystick )
			{
	            UnityEngine.Object.Destroy( this.m_current_joystick.get_parent() );
			}
				
			this.m_current_joystick 				 = this.m_default_joystick;
       		this.m_current_joystick.get_parent().SetActiveRecursively(true);
			this.m_current_joystick_index = -1;
		}
		
		// Runs after every path that passes the early returns, so a fresh clone or the reactivated
		// default is always initialized.
		this.m_current_joystick.init();
	}
	
	public int get_current_joystick_idx()
	{
		return this.m_current_joystick_index;
	}
	
	public Joystick get_current_joystick()
	{
		return this.m_current_joystick;
	}
	
	/// <summary>
	/// Returns null when no joystick is set, so callers must check before use.
	/// </summary>
	public TextMesh get_current_consumable_counter()
	{
		if( this.m_current_joystick )
		{
			return this.m_current_joystick.get_consumable_count();
		}
		
		return null;
	}
	
	public void set_current_consumable_timer( float normalized_position )
	{
		if( this.m_current_joystick )
		{
			this.m_current_joystick.set_consumable_timer( normalized_position );
		}
	}
	
	public void save_instance_data( int scene )
	{
		// The key embeds the scene number so each scene keeps its own choice; scene 2 writes under
		// JoystickwManager::scene_2::current_joystick.
		SaveSystem.set_int( "JoystickwManager::scene_" + scene + "::current_joystick", m_current_joystick_index );
	}
	
	public void load_instance_data( int scene )
	{
		// Falls back to the current index when nothing is stored, and toggle_joystick then returns
		// early because the index matches.
		int cur_joystick = SaveSystem.get_int("JoystickwManager::scene_" + scene + "::current_joystick", this.m_current_joystick_index);
		this.toggle_joystick( cur_joystick );
	}
	
	private void reorient_joystick( float delta_x, float delta_y )
	{
		if( this.m_current_joystick )
		{
			this.m_current_joystick.reorient_joystick( delta_x, delta_y, this.m_y_is_up, this.m_max_angle_of_rotation );
			// Resetting the timer to 0 restarts the joystick animation that update steps toward 1.
			this.m_timer = 0;
		}
	}
	
	public void center_joystick()
	{
		if( this.m_current_joystick )
		{
			this.m_current_joystick.center_joystick();
			this.m_timer = 0;
		}
	}
	
	public void set_joystick_hidden( bool hidden )
	{
		UnityHelper.set_renderer_recursively( this.transform, !hidden );
	}
	
	private void turn_off_joystick_renderer()
	{
		UnityHelper.set_renderer_recursively( this.transform, false );
	}

	private void turn_on_joystick_renderer()
	{
		UnityHelper.set_renderer_recursively( this.transform, true );
	}
		
	// Accessors and Mutators for joystick rank values.
	public float get_current_joystick_accuracy()
	{
		if( this.m_current_joystick )
		{
			// Without a joystick accuracy is neutral 1.0; with one, its rank is looked up in the
			// accuracy table.
			return get_accuracy_rank_value( m_current_joystick.get_accuracy_rank() );
		}
		
		return 1.0f;
	}
	
	public JoystickParent get_unlockable_joystick( int index )
	{
		// Logs and returns null for an empty array or an index at or past its end.
		if( this.m_unlockable_joysticks.Length == 0 )
		{
			Debug.Log( "Unlockable joysticks is empty." );
			return null;
		}
		
		if( index >= this.m_unlockable_joysticks.Length )
		{
			Debug.LogError( "Index is larger than unlockable joysticks." );
			return null;
		}
		
		return this.m_unlockable_joysticks[index];
	}
	
	public float get_accuracy_rank_value( int rank )
	{ 
		if( this.m_accuracy_rank_values.Length == 0 )
		{
			Debug.Log( "Accuracy rank values not set up." );
			return 0.0f;
		}
		
		// Ranks are 1-based, so rank 1 reads element 0; an empty table or a rank the range check
		// rejects yields 0.
		int index = (rank - 1);
		if( ! MathHelper.within( index, 0, this.m_accuracy_rank_values.Length ) )
		{
			Debug.Log( "Accuracy rank out of bounds at index " + index );
			return 0.0f;
		}
		
		return this.m_accuracy_rank_values[index];
	}
	
	public float get_xp_increase_rank_value( int rank )
	{
		if( this.m_xp_increase_rank_values.Length == 0 )
		{
			Debug.Log( "XP increase rank values not set up." );
			return 0.0f;
		}
		
		int index = ( rank - 1 );
		if( ! MathHelper.within( index, 0, this.m_xp_increase_rank_values.Length ) )
		{
			Debug.Log( "XP Increase rank out of bounds at index " + index );
			return 0.0f;
		}
		
		// Turns a percentage into a multiplier: a stored 25 returns 1.25. A negative entry counts
		// as no bonus and returns 1.0, while a missing table or an out-of-range rank still returns
		// 0.
		float xp_increase = this.m_xp_increase_rank_values[index];
		if( xp_increase < 0 )
		{
			Debug.Log( "XP increase value for rank " + rank + " is negative." );
			return 1.0f;
		}
		
		return 1.0f + xp_increase / 100.0f;
	}
	
	public float get_energy_regen_rank_value( int rank )
	{
		if( this.m_energy_regen_rank_values.Length == 0 )
		{
			Debug.Log( "Energy regen rank values not set up." );
			return 0.0f;
		}
		
		// Same 1-based lookup as accuracy, returning the raw table value.
		int index = ( rank - 1 );
		if( ! MathHelper.within( index, 0, this.m_energy_regen_rank_values.Length ) )
		{
			Debug.Log( "Energy regen rank out of bounds at index " + index );
			return 0.0f;
		}
		
		return this.m_energy_regen_rank_values[index];
	}
};
