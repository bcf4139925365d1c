/*
 * Runs one claw-machine scene, driven by the owner calling init, then post_init, then update every
 * frame. update turns joystick input to match the current camera view and passes it to
 * PrizeClawManager. It also advances the how-to-move hand tutorial and starts a world refill
 * through the Spawner after enough items are acquired. It also rolls for puzzle pieces on a timer,
 * advances a static in-game clock only while the main panel is open, and animates any camera
 * shake. Camera rotation runs as a coroutine guarded by a lock that enable_rotate_camera releases.
 * The scripted-prize index and puzzle timer are saved per scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameClawz : GameBase
{
	/// <summary>
	/// Once a decaying shake magnitude falls to this value or below, update stops shaking and snaps
	/// that camera back to its cached rest position.
	/// </summary>
	private const float SHAKE_EPSILON = 0.001f;
	
	/// <summary>
	/// Weight per item class, passed to PrizeClawManager by init; both VERY_LIGHT and LIGHT read
	/// light_weight.
	/// </summary>
	[System.Serializable]
	public class ItemWeightDefinitions
	{
		public float light_weight = 1150;
		public float medium_weight = 1350;
		public float heavy_weight =  1800;
		public float very_heavy_weight = 2600;
	}
	[SerializeField] protected ItemWeightDefinitions m_item_weight_definitions;
	[SerializeField] private JoystickManager m_joystick_manager;
	[SerializeField] private Camera[] m_cameras;
	[SerializeField] private GameObject m_camera_rotation_point;
	[SerializeField] private GameObject[] m_camera_rotation_objects_to_hide;
	[SerializeField] private ForceDeactivate m_camera_rotation_left_object;
	[SerializeField] private ForceDeactivate m_camera_rotation_right_object;
	[SerializeField] private ForceDeactivate m_camera_rotation_left_text_object;
	[SerializeField] private ForceDeactivate m_camera_rotation_right_text_object;
	[SerializeField] private PackedSprite m_how_to_move_animation;
	[SerializeField] private Transform m_how_to_move_grab_transform;
	[SerializeField] private Transform m_prize_box_transform;
	
	
	/// <summary>
	/// rotate_camera has no case for TOP, so it falls to the default zero rotation, but the
	/// coroutine still stores TOP as the target state.
	/// </summary>
	public enum CameraState
	{
		NORMAL = 0,
		LEFT,
		RIGHT,
		TOP,
	}
	
	/// <summary>
	/// is_first_session stays true while the lifetime grab count is below this.
	/// </summary>
	[SerializeField] private int m_total_grabs_for_first_session = 50;
	/// <summary>
	/// Number of acquired items, counted by on_item_acquired_listener, after which update starts
	/// another fill_world.
	/// </summary>
	[SerializeField] private int m_prize_grabs_between_fill_worlds = 5;
	[SerializeField] private float m_fill_time_delta = 0.25f; // Time between items spawning when refilling
	[SerializeField] private float m_shake_half_life = 1.0f; // Half-amplitude every <half-life> seconds
	[SerializeField] private float m_shake_period = 0.1f; // Period of the oscillation
	/// <summary>
	/// Set in init to 0.5^(1/half_life), so magnitude * base^seconds halves once per half-life;
	/// with half-life 1 the base is 0.5, and after 2 s a shake is at a quarter of its start.
	/// </summary>
	private float m_shake_exp_base = 0.5f;
	
	[SerializeField] private bool m_wait_for_puzzle_spawning = false;
	/// <summary>
	/// Seconds between puzzle rolls once the first puzzle has been completed at least once; the two
	/// "first" fields below apply until then.
	/// </summary>
	[SerializeField] private float m_time_between_puzzle_spawn_checks = 480.0f;
	[SerializeField] private int m_percent_chance_to_spawn_puzzle_piece = 20;
	[SerializeField] private float m_time_for_first_between_puzzle_spawn_checks = 300.0f;
	[SerializeField] private int m_percent_chance_for_first_to_spawn_puzzle_piece = 30;
	/// <summary>
	/// Prizes spawned in array order before random prizes are used;
	/// m_current_index_of_prize_to_spawn walks this list and is saved and restored per scene.
	/// </summary>
	[SerializeField] private ItemBase[] m_list_of_prizes_to_spawn;
	private int m_current_index_of_prize_to_spawn = 0;
	
	// Stores mission specific items to spawn at the beginning of the game
	private Queue<MissionSpecificItem> m_mission_specific_items_to_spawn = new Queue<MissionSpecificItem>();

	/// <summary>
	/// Accumulates Time.deltaTime, so it also counts time spent outside the main panel; saved per
	/// scene.
	/// </summary>
	private float m_puzzle_spawn_timer = 0.0f;
	
	/// <summary>
	/// These three arrays run in parallel by index, filled from the spawner's coin array in
	/// post_init and read by create_coin.
	/// </summary>
	private int[] m_coin_values;
	private int[] m_coin_spawn_weights;
	private int[] m_coin_level_unlocked;
	
	/// <summary>
	/// Indexed by the ItemBase.ItemWeight enum.
	/// </summary>
	private float[] m_item_weights;

	private Spawner m_spawner;
	
	/// <summary>
	/// All per-camera arrays below match m_cameras in length; the cached position is the rest point
	/// that shake offsets are taken around.
	/// </summary>
	private Vector3[] m_cached_camera_positions;
	private Vector3[] m_camera_shake_targets;
	private Vector3[] m_camera_shake_velocity;
	private bool[] m_camera_is_shaking;
	private float[] m_shake_magnitude;
	private float[] m_shake_start_time;
	
	private PrizeClawManager m_prize_claw_manager;
	
	// A helper class to store mission specific items
	public class MissionSpecificItem
	{
		public ItemBase.ItemType item_type;
		public int collection_id = -1;
		public MissionSpecificItem(int id,  ItemBase.ItemType type)
		{
			collection_id = id;
			item_type = type;
		}
		
	};
	
	/// <summary>
	/// Raised by the item-acquired event and reset by update after it calls fill_world.
	/// </summary>
	private int m_fill_world_prize_count = 0;
	/// <summary>
	/// True while the rotation objects are hidden, which update uses to disable the joystick.
	/// </summary>
	private bool m_rotating_camera = false;
	private bool m_pulsating_rotate_arrows_for_tutorial = false;

	/// <summary>
	/// Clock for gameplay timing; advances only on frames where the main panel is active, so
	/// wait_for_in_game_seconds pauses while menus are open.
	/// </summary>
	private static float s_in_game_time = 0;
	//keep track of this seperate because we need to handle situations where
	//the game is paused (timescale is set to 0)
	private static float s_in_game_delta_time = 0;
	/// <summary>
	/// Static so other code can ask, via is_camera_rotating, whether a turn is in progress without
	/// a reference to this object.
	/// </summary>
	private static bool s_is_cam_rotating = false;
	
	// Camera rotation
	private CameraState m_camera_target_state = CameraState.NORMAL;

	// Spawn Pausing
	private bool m_spawning_paused = false;
	
	/// <summary>
	/// Set by the rotation coroutine and disable_rotate_camera, cleared only by
	/// enable_rotate_camera; while set, rotate_camera returns false.
	/// </summary>
	private bool m_rotate_camera_lock = false;
	/// <summary>
	/// Makes arrow pulses run one at a time, so a pulse never captures a scale that is already
	/// enlarged as its base.
	/// </summary>
	private bool m_pulse_view_arrows_lock = false;
	/// <summary>
	/// Stops fill_world from starting a second refill coroutine while one is still running.
	/// </summary>
	private bool m_fill_world_coroutine_running = false;
	/// <summary>
	/// Counts finished refills; zero on the first run's first fill marks the random prize call as
	/// the very first one.
	/// </summary>
	private int m_number_of_fills = 0;
	
	/// <summary>
	/// Must run before post_init and update: it allocates the shake arrays that update indexes and
	/// subscribes to the item-acquired event that drives refills.
	/// </summary>
	public void init(int scene_number, Spawner spawner, Player player, PrizeClawManager prize_claw_manager, JoystickManager joystick_manager)
	{
		base.init(scene_number);
		
		m_joystick_manager = joystick_manager;

		m_prize_claw_manager = prize_claw_manager;
		
		m_spawner = spawner;

		// Sized by the ITEM_WEIGHT_SIZE entry so every weight enum value has a slot.
		m_item_weights = new float[(int)ItemBase.ItemWeight.ITEM_WEIGHT_SIZE];
		m_item_weights[(int)ItemBase.ItemWeight.VERY_LIGHT] = m_item_weight_definitions.light_weight;
		m_item_weights[(int)ItemBase.ItemWeight.LIGHT] = m_item_weight_definitions.light_weight;
		m_item_weights[(int)ItemBase.ItemWeight.MEDIUM] = m_item_weight_definitions.medium_weight;
		m_item_weights[(int)ItemBase.ItemWeight.HEAVY] = m_item_weight_definitions.heavy_weight;
		m_item_weights[(int)ItemBase.ItemWeight.VERY_HEAVY] = m_item_weight_definitions.very_heavy_weight;
		
		// m_number_of_runs comes from GameBase; zero marks the player's first log-on.
		if(m_number_of_runs == 0)
		{
			MainMenu.process_first_log_on();	
		}
		
		if(m_prize_claw_manager)
		{
			m_prize_claw_manager.init_item_weights(m_item_weights);	
		}
		
		ItemBase.on_item_acquired_event += on_item_acquired_listener;

		if(m_cameras != null)
		{
			m_cached_camera_positions = new Vector3[m_cameras.Length];
			m_camera_shake_targets = new Vector3[m_cameras.Length];
			m_camera_shake_velocity = new Vector3[m_cameras.Length];
			m_camera_is_shaking = new bool[m_cameras.Length];
			m_shake_magnitude = new float[m_cameras.Length];
			m_shake_start_time = new float[m_cameras.Length];
			// Computed once here, so a half-life changed later in the Inspector takes effect only
			// on the next init.
			m_shake_exp_base = Mathf.Pow(0.5f, 1.0f / m_shake_half_life);
			
			for(int i = 0; i < m_cameras.Length; ++i)
			{
				if(m_cameras[i])
				{
					m_cached_camera_positions[i] = m_cameras[i].transform.position;
					m_camera_shake_targets[i] = m_cameras[i].transform.position;
					m_camera_shake_velocity[i] = Vector3.zero;
					m_camera_is_shaking[i] = false;
					m_shake_magnitude[i] = 0.0f;
					m_shake_start_time[i] = 0.0f;
				}
				else
				{
					Debug.LogError("Camera " + i + " not set up correctly in GameClawz!");
				}
			}
		}
		else
		{
			Debug.LogError("Cameras not set up correctly in GameClawz!");
		}
		
		if(m_camera_rotation_point)
		{
			// Parents this object under the rotation point, so the rotation coroutine turning that
			// point also turns everything under this object.
			transform.parent = m_camera_rotation_point.transform;	
		}

		activate_how_to_move_and_grab_animation();

		// First arrow pulse after 5 seconds, then one every 60 seconds, until the tutorial pulsing
		// cancels it.
		InvokeRepeating("pulse_view_arrows", 5.0f, 60.0f);
	}
	
	/// <summary>
	/// Copies coin identifiers, spawn chances and unlock levels out of the spawner. It then ties
	/// the hand tutorial to panel changes: shown on the main panel, hidden on help, prize, puzzle
	/// and shop.
	/// </summary>
	public void post_init(Spawner spawner)
	{
		if(spawner)
		{
			ItemBase[] coin_array = spawner.get_coin_array();
		
			m_coin_values = new int[coin_array.Length];
			m_coin_spawn_weights = new int[coin_array.Length];
			m_coin_level_unlocked = new int[coin_array.Length];
			
			for(int i = 0; i < coin_array.Length; ++i)
			{
				m_coin_values[i] = coin_array[i].get_item_identifier();
				m_coin_spawn_weights[i] = coin_array[i].get_percent_chance();
				m_coin_level_unlocked[i] = coin_array[i].get_level_unlocked();
			}
		}
		
		GameUIManager ui_mgr = GameUIManager.get_instance();
		if(ui_mgr)
		{
			ui_mgr.register_panel_change_delegate(activate_how_to_move_and_grab_animation, GameUIManager.PanelChange.PANEL_MAIN);
			ui_mgr.register_panel_change_delegate(deactivate_how_to_move_and_grab_animation, GameUIManager.PanelChange.PANEL_HELP);
			ui_mgr.register_panel_change_delegate(deactivate_how_to_move_and_grab_animation, GameUIManager.PanelChange.PANEL_PRIZE);
			ui_mgr.register_panel_change_delegate(deactivate_how_to_move_and_grab_animation, GameUIManager.PanelChange.PANEL_PUZZLE);
			ui_mgr.register_panel_change_delegate(deactivate_how_to_move_and_grab_animation, GameUIManager.PanelChange.PANEL_SHOP);
		}
	}

	/// <summary>
	/// Shows the hand tutorial only while the player has neither moved nor grabbed this game,
	/// starting in the swipe phase: children named with "swipe" on, those with "tap" off.
	/// </summary>
	private void activate_how_to_move_and_grab_animation()
	{
		if(!m_prize_claw_manager.has_grabbed_this_game() && !m_prize_claw_manager.has_moved_this_game())
		{
			m_how_to_move_animation.gameObject.active = true;
			if(m_how_to_move_animation && m_how_to_move_animation.gameObject.active)
			{	//first time sequence, tap instructions
				foreach(Transform child in m_how_to_move_animation.transform)
				{
					if(child.name.ToLowerInvariant().Contains("tap"))
					{
						child.gameObject.active = false;
					}
					else if(child.name.ToLowerInvariant().Contains("swipe"))
					{
						child.gameObject.active = true;
					}
				}
			}
			m_how_to_move_animation.gameObject.animation.Play();
		}
	}

	/// <summary>
	/// Hides the hand and all its children and stops its sprite animation; the panel delegates or
	/// the later grab re-trigger it.
	/// </summary>
	private void deactivate_how_to_move_and_grab_animation()
	{
		m_how_to_move_animation.gameObject.SetActiveRecursively(false);
		m_how_to_move_animation.StopAnim();
	}
	
	// PUBLIC INTERFACE
	public void update(Player player, PuzzleManager puzzle_manager, CollectionSetManager collection_set_manager, BonusManager bonus_manager, GameUIManager game_ui_mgr)
	{
		// Stays true when there is no UI manager, so the joystick keeps working without one.
		bool joystick_and_move_enabled = true;
		
		// Only update the joystick and moving if the menu is closed
		base.update(player);
		if(m_joystick_manager)
		{
			if(game_ui_mgr)
			{	
				// Input is blocked unless the main panel is open, no camera turn is in progress
				// and the bonus manager allows the joystick.
				joystick_and_move_enabled = game_ui_mgr.is_main_panel_active() && !m_rotating_camera && !bonus_manager.is_joystick_disabled();
			}

			m_joystick_manager.update(joystick_and_move_enabled);
			
			if(m_prize_claw_manager)
			{
				Vector2 move = m_joystick_manager.get_move_direction();				
				// Rotates input a quarter turn to match the rotated view: LEFT maps (x,y) to
				// (y,-x), so pushing right (1,0) becomes (0,-1); RIGHT maps (x,y) to (-y,x), so
				// (1,0) becomes (0,1).
				if(m_camera_target_state == CameraState.LEFT)
				{
					float old_x = move.x;
					move.x = move.y;
					move.y = -old_x;
				}
				else if(m_camera_target_state == CameraState.RIGHT)
				{
					float old_x = move.x;
					move.x = -move.y;
					move.y = old_x;
				}
				
				m_prize_claw_manager.update(move, bonus_manager);
			}
			// Tutorial steps: while "HandTapMove" plays and the player has moved, switch to
			// "HandTapping", show the tap child and move the hand to the grab point; once a grab
			// happens during "HandTapping", hide it.
			if(m_how_to_move_animation && m_how_to_move_animation.gameObject.active)
			{
				if(m_how_to_move_animation.gameObject.animation.IsPlaying("HandTapMove") && m_prize_claw_manager.has_moved_this_game())
				{
					m_how_to_move_animation.animation.Play("HandTapping");
					foreach(Transform child in m_how_to_move_animation.transform)
					{
						if(child.name.ToLowerInvariant().Contains("tap"))
						{
							child.gameObject.active = true;
							if(m_how_to_move_grab_transform)
							{
								m_how_to_move_animation.transform.position = m_how_to_move_grab_transform.position;
							}
						}
						else if(child.name.ToLowerInvariant().Contains("swipe"))
						{
							child.gameObject.active = false;
						}
					}
				}
				else if(m_prize_claw_manager.has_grabbed_this_game() && m_how_to_move_animation.gameObject.animation.IsPlaying("HandTapping"))
				{
					deactivate_how_to_move_and_grab_animation();
				}
			}
		}
		
		// Check how many prizes have been grabbed since last fill world
		if(m_fill_world_prize_count >= m_prize_grabs_between_fill_worlds)
		{
			// The counter is reset even when a refill is already running and fill_world does
			// nothing, so these grabs do not carry over.
			fill_world(Player.get_instance(), collection_set_manager);
			m_fill_world_prize_count = 0;
		}
		
		// We check to see if we need to spawn a puzzle piece here. spawn conditions are as follows:
		// 1. We have waited enough time since the last check
		// 2. If waiting is required, at least one piece has been collected already
		// 3. The random chance succeeds
		m_puzzle_spawn_timer += Time.deltaTime;
		
		// Defaults for a player who has already completed the first puzzle.
		float time_to_wait = m_time_between_puzzle_spawn_checks;
		int percent_chance_to_check = m_percent_chance_to_spawn_puzzle_piece;

		// Until puzzle index 0 has been completed once, the first-time interval and chance apply.
		if(puzzle_manager.get_times_puzzle_completed_by_position_in_array(0) == 0)
		{
			time_to_wait = m_time_for_first_between_puzzle_spawn_checks;
			percent_chance_to_check = m_percent_chance_for_first_to_spawn_puzzle_piece;	
		}

		if(m_puzzle_spawn_timer > time_to_wait)
		{
			// Reset before the other checks, so a blocked or failed roll still costs one full
			// interval.
			m_puzzle_spawn_timer = 0;
			if(!m_wait_for_puzzle_spawning || (puzzle_manager.get_num_pieces_collected(0) > 0))
			{
				// Random.Range with int arguments excludes the maximum and gives 0 to 99, so a
				// chance of 20 succeeds for the 20 values 0 to 19.
				if(Random.Range(0, 100) < percent_chance_to_check)
				{
					create_puzzle_piece(puzzle_manager);
				}
			}
		}
	
		if(game_ui_mgr && game_ui_mgr.is_main_panel_active())
		{
			// Delta is zeroed off the main panel so callers of get_in_game_delta_time see no time
			// pass in menus.
			s_in_game_delta_time = Time.deltaTime;
			s_in_game_time += s_in_game_delta_time;
		}
		else
		{
			s_in_game_delta_time = 0.0f;
		}
		
		// Update camera shaking
		for(int i = 0; i < m_cameras.Length; ++i)
		{
			if(m_camera_is_shaking[i])
			{
				if(m_shake_magnitude[i] > SHAKE_EPSILON)
				{
					// A new random target is chosen only once the camera reaches the previous one;
					// Unity's Vector3 == compares approximately. The magnitude first decays by
					// base^(seconds since last retarget); with base 0.5 and 0.5 s elapsed it drops
					// to about 0.71 of its value.
					if(m_camera_shake_targets[i] == m_cameras[i].transform.position)
					{
						m_shake_magnitude[i] *= Mathf.Pow(m_shake_exp_base, Time.time - m_shake_start_time[i]);
						m_shake_start_time[i] = Time.time;
						m_camera_shake_targets[i] = m_cached_camera_positions[i] + Random.insideUnitSphere * m_shake_magnitude[i];
					}
					
					// SmoothDamp eases toward the target over roughly one shake period and keeps
					// its velocity in the per-camera array between frames.
					m_cameras[i].transform.position = Vector3.SmoothDamp(m_cameras[i].transform.position, m_camera_shake_targets[i], ref m_camera_shake_velocity[i], m_shake_period);
				}
				else
				{
					// Shake finished: restore the rest position and clear all state so the next
					// shake_camera starts clean.
					m_cameras[i].transform.position = m_cached_camera_positions[i];
					m_camera_shake_targets[i] = m_cached_camera_positions[i];
					m_camera_shake_velocity[i] = Vector3.zero;
					m_camera_is_shaking[i] = false;
					m_shake_magnitude[i] = 0.0f;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true when a turn was started, or false when there is no rotation point or the lock
	/// is held. LEFT and RIGHT set the target state at once so input remapping switches at the
	/// start of the turn; NORMAL keeps the old state until the coroutine ends.
	/// </summary>
	public bool rotate_camera(CameraState camera_target_state)
	{
		if(m_camera_rotation_point)
		{
			Quaternion final_destination = Quaternion.identity;
			if (!m_rotate_camera_lock)
			{
				switch(camera_target_state)
				{
				case CameraState.NORMAL:
					set_active_camera_rotation_objects(false);
					final_destination = Quaternion.Euler(Vector3.zero);
					break;
				case CameraState.LEFT:
					final_destination = Quaternion.Euler(new Vector3(0, 90.0f, 0));			
					set_active_camera_rotation_objects(false);
					m_camera_target_state = camera_target_state;
					break;
				case CameraState.RIGHT:
					final_destination = Quaternion.Euler(new Vector3(0, -90.0f, 0));		
					set_active_camera_rotation_objects(false);	
					m_camera_target_state = camera_target_state;					
					break;
				default:
					final_destination = Quaternion.Euler(Vector3.zero);
					break;	
				}
			
				// Every turn lasts one second.
				StartCoroutine(rotate_camera_coroutine(final_destination, camera_target_state, 1.0f));
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Takes the lock on its first run, before any yield, so turns cannot overlap. t grows by
	/// fixedDeltaTime/slerp_time per fixed step; with 0.02 and 1.0 that is about 50 steps. The
	/// rotation is then snapped to the exact destination before restoring the objects and releasing
	/// the lock.
	/// </summary>
	private IEnumerator rotate_camera_coroutine(Quaternion final_destination, CameraState camera_target_state, float slerp_time)
	{
		if (m_rotate_camera_lock)
		{
			yield break;
		}
		s_is_cam_rotating = true;
		m_rotate_camera_lock = true;
		
		
		Quaternion start = m_camera_rotation_point.transform.localRotation;
		
		for(float t = 0; t < 1.0f; )
		{
			yield return new WaitForFixedUpdate();	
			m_camera_rotation_point.transform.localRotation = Quaternion.Slerp(start, final_destination, t);
			t += Time.fixedDeltaTime / slerp_time;
		}

		m_camera_rotation_point.transform.localRotation = final_destination;
		
		m_camera_target_state = camera_target_state;
		set_active_camera_rotation_objects(true);
		enable_rotate_camera();

		s_is_cam_rotating = false;
	}
	
	/// <summary>
	/// Sets ForceDeactivate's stay_disabled flag to the opposite of visibility, along with the
	/// active state.
	/// </summary>
	private void view_rotate_arrow(ForceDeactivate arrow, bool on_flag)
	{
		if(arrow)
		{
			arrow.stay_disabled = !on_flag;
			arrow.gameObject.active = on_flag;
		}
	}

	/// <summary>
	/// Shows only the arrows for turns still possible: both from NORMAL, only right from LEFT, only
	/// left from RIGHT, and none changed for TOP. The lock is released even when there is no UI
	/// manager.
	/// </summary>
	public void enable_rotate_camera()
	{
		GameUIManager ui_mgr = GameUIManager.get_instance();
		if(ui_mgr)
		{
			switch(m_camera_target_state)
			{
			case CameraState.NORMAL:
				view_rotate_arrow(m_camera_rotation_right_object, true);
				view_rotate_arrow(m_camera_rotation_right_text_object, true);
				view_rotate_arrow(m_camera_rotation_left_object, true);
				view_rotate_arrow(m_camera_rotation_left_text_object, true);
				break;
			case CameraState.LEFT:
				view_rotate_arrow(m_camera_rotation_right_object, true);
				view_rotate_arrow(m_camera_rotation_right_text_object, true);
				view_rotate_arrow(m_camera_rotation_left_object, false);
				view_rotate_arrow(m_camera_rotation_left_text_object, false);
				break;
			case CameraState.RIGHT:
				view_rotate_arrow(m_camera_rotation_right_object, false);
				view_rotate_arrow(m_camera_rotation_right_text_object, false);
				view_rotate_arrow(m_camera_rotation_left_object, true);
				view_rotate_arrow(m_camera_rotation_left_text_object, true);
				break;
			}
		}
		
		m_rotate_camera_lock = false;
	}
	
	/// <summary>
	/// Locks rotation and hides all four arrow objects until enable_rotate_camera runs.
	/// </summary>
	public void disable_rotate_camera()
	{
		m_rotate_camera_lock = true;
		view_rotate_arrow (m_camera_rotation_right_object, false);
		view_rotate_arrow (m_camera_rotation_right_text_object, false);
		view_rotate_arrow (m_camera_rotation_left_object, false);
		view_rotate_arrow (m_camera_rotation_left_text_object, false);
	}
	
	/// <summary>
	/// Called by name through InvokeRepeating and by the tutorial coroutine.
	/// </summary>
	private void pulse_view_arrows()
	{
		StartCoroutine(pulse_view_arrows_coroutine());	
	}

	/// <summary>
	/// Waits for any running pulse, then scales both arrows up by 25% and back. Each half advances
	/// t by fixedDeltaTime*4 per fixed step, so it takes about 0.25 s. The captured starting scale
	/// is restored exactly at the end.
	/// </summary>
	IEnumerator pulse_view_arrows_coroutine()
	{
		while(m_pulse_view_arrows_lock)
		{
			yield return new WaitForFixedUpdate();
		}

		m_pulse_view_arrows_lock = true;
		
		Vector3 initial_scale_left = m_camera_rotation_left_object.transform.localScale;
		Vector3 initial_scale_right = m_camera_rotation_right_object.transform.localScale;
		
		Vector3 target_scale_left = initial_scale_left * 1.25f;
		Vector3 target_scale_right = initial_scale_right * 1.25f;
		
		for(float t = 0; t < 1.0f; t += Time.fixedDeltaTime * 4)
		{
			m_camera_rotation_left_object.transform.localScale = Vector3.Lerp(initial_scale_left, target_scale_left, t);
			m_camera_rotation_right_object.transform.localScale = Vector3.Lerp(initial_scale_right, target_scale_right, t);
			yield return new WaitForFixedUpdate();
		}
		
		m_camera_rotation_left_object.transform.localScale = target_scale_left;
		m_camera_rotation_right_object.transform.localScale = target_scale_right;
		
		for(float t = 0; t < 1.0f; t += Time.fixedDeltaTime * 4)
		{
			m_camera_rotation_left_object.transform.localScale = Vector3.Lerp(target_scale_left, initial_scale_left, t);
			m_camera_rotation_right_object.transform.localScale = Vector3.Lerp(target_scale_right, initial_scale_right, t);
			yield return new WaitForFixedUpdate();
		}
		
		m_camera_rotation_left_object.transform.localScale = initial_scale_left;
		m_camera_rotation_right_object.transform.localScale = initial_scale_right;
		
		m_pulse_view_arrows_lock = false;
	}
	
	/// <summary>
	/// With false: hides the listed objects, marks a turn in progress, dismisses any popup other
	/// than the mission-complete one, hides the joystick and blocks grabs. With true: reverses
	/// these, but unhides the joystick only if the main panel is open.
	/// </summary>
	private void set_active_camera_rotation_objects(bool set_active)
	{
		m_rotating_camera = !set_active;
		foreach(GameObject object_to_hide in m_camera_rotation_objects_to_hide)
		{
			if(object_to_hide != null)
			{
				object_to_hide.active = set_active;	
			}
		}
		GameUIManager ui_mgr = GameUIManager.get_instance();
		if(!set_active && ui_mgr)
		{
			PopUpPanelManager popup_panel_manager = ui_mgr.get_pop_up_panel_manager();
			if(popup_panel_manager && popup_panel_manager.CurrentPanel != ui_mgr.get_mission_complete_screen().get_panel())
			{
				popup_panel_manager.Dismiss();
			}
		}
		if(m_joystick_manager)
		{
			if(!set_active || (set_active && ui_mgr.is_main_panel_active()))
			{
				m_joystick_manager.set_joystick_hidden(!set_active);
			}
		}
		if(m_prize_claw_manager)
		{
			m_prize_claw_manager.set_grab_allowed(set_active);
		}
	}
	
	public static float get_in_game_time()
	{
		return s_in_game_time;
	}
	
	/// <summary>
	/// Zero on frames when the main panel was not active or update did not run.
	/// </summary>
	public static float get_in_game_delta_time()
	{
		return s_in_game_delta_time;
	}

	public static bool is_camera_rotating()
	{
		return s_is_cam_rotating;
	}

	public Transform get_prize_box_transform()
	{
		return m_prize_box_transform;	
	}

	/// <summary>
	/// Yields each frame until the in-game clock has moved forward by how_long, so time spent in
	/// menus does not count.
	/// </summary>
	public IEnumerator wait_for_in_game_seconds(float how_long)
	{
		float end_timestamp = s_in_game_time + how_long;
		while(s_in_game_time < end_timestamp)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Acts only while the current UI panel's name contains "puzzle". It restarts that camera's
	/// shake at the given magnitude, replacing any shake in progress, and logs errors for a bad
	/// index or a non-positive magnitude.
	/// </summary>
	public void shake_camera(int index, float magnitude)
	{
		GameUIManager ui_mgr = GameUIManager.get_instance();
		if(ui_mgr && ui_mgr.CurrentPanel.name.ToLower().Contains("puzzle"))
		{
			if (index.within(0, m_cameras.Length))
			{
				if(magnitude > 0.0f)
				{
					m_camera_is_shaking[index] = true;
					m_shake_magnitude[index] = magnitude;
					m_shake_start_time[index] = Time.time;
				}
				else
				{
					Debug.LogError("shake_camera called with non-positive magnitude " + magnitude);
				}
			}
			else
			{
				Debug.LogError("shake_camera called with invalid index (" + index + "/" + m_cameras.Length + ")");
			}
		}
	}
	
	/// <summary>
	/// No-op while a refill is already running.
	/// </summary>
	public void fill_world(Player player, CollectionSetManager collection_set_manager)
	{
		if(!m_fill_world_coroutine_running)
		{
			StartCoroutine(fill_world_coroutine(player, collection_set_manager));
		}
	}
	
	/// <summary>
	/// Spawns one object every m_fill_time_delta seconds until the spawner reports its maximum
	/// count. Only the first attempt while the queue is non-empty goes to the mission queue, even
	/// if that attempt spawns nothing. Paused iterations still wait, so the loop keeps polling
	/// until unpaused.
	/// </summary>
	private IEnumerator fill_world_coroutine(Player player, CollectionSetManager collection_set_manager)
	{
		m_fill_world_coroutine_running = true;
		bool spawned_once_from_list = false;
		if(m_spawner)
		{
			while(m_spawner.get_number_of_spawns() < m_spawner.get_max_number_of_spawns())
			{	
				if(!m_spawning_paused)
				{
					if(m_mission_specific_items_to_spawn.Count > 0 && spawned_once_from_list == false)
					{
						create_mission_specific_object();
						spawned_once_from_list = true;
					}
					else
					{
						create_random_object(player, collection_set_manager);
					}
				}
				yield return new WaitForSeconds(m_fill_time_delta);
			}
		}
		m_number_of_fills++;
		m_fill_world_coroutine_running = false;
	}
	
	public void set_spawning_paused(bool paused)
	{
		m_spawning_paused = paused;
	}
	
	/// <summary>
	/// When a prize slot is free, scripted prizes come first in order, then random prizes from the
	/// collection manager. Otherwise it tries a special item, then falls back to a coin. Returns
	/// null if nothing was spawned.
	/// </summary>
	private GameObject create_random_object(Player player, CollectionSetManager collection_set_manager)
	{
		if (!m_spawner)
		{
			Debug.LogError("Spawner not hooked up in GameClawz!");
			return null;
		}
		
		if(m_spawner.can_spawn_prize())
		{
			if(m_current_index_of_prize_to_spawn < m_list_of_prizes_to_spawn.Length)
			{
				return m_spawner.spawn_from_prefab(m_list_of_prizes_to_spawn[m_current_index_of_prize_to_spawn++]);
			}
			else if(collection_set_manager)
			{
				// The second flag is true only on the first run's first refill.
				return collection_set_manager.create_random_prize(true, m_number_of_runs == 0 && m_number_of_fills == 0);
			}
		}
		else
		{
			if(m_spawner.can_spawn_special_item())
			{
				return m_spawner.spawn_special_item(-1, true);
			}
			else
			{
				return create_coin(player, true);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Peeks at the head request and dequeues it only when a spawn succeeds, so a request the
	/// spawner cannot take yet stays first for a later refill.
	/// </summary>
	private GameObject create_mission_specific_object()
	{
		if (!m_spawner)
		{
			Debug.LogError("Spawner not hooked up in GameClawz!");
			return null;
		}
		
		GameObject ret = null;
		
		if(m_mission_specific_items_to_spawn.Count > 0)
		{
			MissionSpecificItem item_to_spawn = m_mission_specific_items_to_spawn.Peek();
			if(item_to_spawn != null)
			{
				if(item_to_spawn.item_type == ItemBase.ItemType.ITEM_PRIZE && m_spawner.can_spawn_prize())
				{
					// Rarity is drawn evenly across all RarityTypes values below SIZE.
					ret = m_spawner.spawn_prize(item_to_spawn.collection_id, (CollectionSetManager.RarityTypes)Random.Range(0, (int)CollectionSetManager.RarityTypes.SIZE), true);
				}
				else if(item_to_spawn.item_type == ItemBase.ItemType.ITEM_SPECIAL_ITEM && m_spawner.can_spawn_special_item())
				{
					ret = m_spawner.spawn_special_item(-1, true);
				}
			}
		}
		
		if(ret != null)
		{
			m_mission_specific_items_to_spawn.Dequeue();
		}
		
		return ret;
	}
	
	private void create_puzzle_piece(PuzzleManager puzzle_manager)
	{
		if(m_spawner && m_spawner.can_spawn_puzzle_piece() && puzzle_manager)
		{
			puzzle_manager.spawn_puzzle_piece(true);
		}
	}
	
	/// <summary>
	/// Picks a coin by weight among those unlocked at the player's level. Example: weights
	/// [50,30,20], unlock levels [1,1,5], level 3 gives a total of 80; a roll of 65 is at least 50,
	/// leaving 15, which is below 30, so index 1 is spawned.
	/// </summary>
	public GameObject create_coin(Player player, bool use_limit)
	{
		if(player && m_spawner && m_coin_spawn_weights != null && m_coin_spawn_weights.Length > 0)
		{
			int total_weight = 0;
			int player_level = player.get_current_level();

			for(int i = 0; i < m_coin_spawn_weights.Length; ++i)
			{
				if(player_level >= m_coin_level_unlocked[i])
				{
					total_weight += m_coin_spawn_weights[i];
				}
			}
			
			// With a total of zero Random.Range returns 0, no coin is unlocked, the loop runs to
			// the end, and the index check below returns null.
			int weight = Random.Range(0, total_weight);
			int index = 0;
			for(; index < m_coin_spawn_weights.Length; ++index)
			{
				if(player_level >= m_coin_level_unlocked[index])
				{
					if(weight >= m_coin_spawn_weights[index])
					{
						weight -= m_coin_spawn_weights[index];
					}
					else
					{
						break;
					}
				}
			}
			if(index < m_coin_values.Length)
			{
				return m_spawner.spawn_coin(m_coin_values[index], use_limit);
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns -1 for an index outside the coin table.
	/// </summary>
	public int get_coin_value_from_index(int index)
	{
		if(!index.within(0, m_coin_values.Length))
		{
			return -1;	
		}
		
		return m_coin_values[index];
	}
	
	/// <summary>
	/// One-time unlock guarded by a saved flag: shows the unlock message and gives scene 1 the
	/// starting grab amount. It also tells the shop screen, if present.
	/// </summary>
	public void activate_second_machine()
	{
		if(SaveSystem.get_int("machine_two_unlocked", 0) == 0)
		{
			MessageManager.display_message_static(MessageManager.MessageTypes.MSG_SPACE_MACHINE_UNLOCKED);
			SaveSystem.set_int("machine_two_unlocked", 1);
			SaveSystem.set_int("scene1::m_current_consumable_count", ABVariables.STARTING_GRAB_AMOUNT.Value);
			
			GameUIManager ui_mgr = GameUIManager.get_instance();
			if(ui_mgr)
			{
				ShopScreen shop_screen = ui_mgr.get_shop_screen();
				if(shop_screen)
				{
					shop_screen.second_machine_unlocked();	
				}
			}
		}
	}
	
	public bool is_second_machine_unlocked()
	{
		return (SaveSystem.get_int("machine_two_unlocked", 0) != 0);
	}

	private void on_item_acquired_listener(ItemBase item_collected)
	{
		m_fill_world_prize_count++;
	}	
	
	public void save_instance_data(int scene)
	{
		// Keys include the scene number so each machine keeps its own prize index and puzzle
		// timer.
		SaveSystem.set_int("GameClaws_" + scene + "::current_index_of_prize_to_spawn", m_current_index_of_prize_to_spawn);
		SaveSystem.set_float("GameClaws_" + scene + "::m_puzzle_spawn_timer", m_puzzle_spawn_timer);
	}
	
	public void load_instance_data(int scene)
	{
		// Negative saved indices are clamped to 0; a missing key keeps the current index.
		m_current_index_of_prize_to_spawn = Mathf.Max(SaveSystem.get_int("GameClaws_" + scene + "::current_index_of_prize_to_spawn", m_current_index_of_prize_to_spawn), 0);
		m_puzzle_spawn_timer = SaveSystem.get_float("GameClaws_" + scene + "::m_puzzle_spawn_timer", 0.0f);
	}
	
	protected override void update_version(float from_version, float to_version)
	{
		base.update_version(from_version, to_version);
		
		Player player = Player.get_instance();
		// Players upgrading at level 50 or higher get the second machine unlocked as part of the
		// version update.
		if(player && player.get_current_level() >= 50)
		{
			activate_second_machine();
		}	
		
	}
	
	// If you want to play the pulse animation used for introducing the rotation of the
	// world when tapped.  This means the player can see how he can rotate the camera
	// around
	public void pulsate_rotate_buttons_for_tutorial()
	{
		// Stops the periodic pulse so the tutorial loop below is the only source;
		// stop_pulsating_rotate_buttons_for_tutorial restarts it.
		CancelInvoke("pulse_view_arrows");
		m_pulsating_rotate_arrows_for_tutorial = true;
		StartCoroutine("pulsate_rotate_buttons_for_tutorial_coroutine");		
	}
	
	public void stop_pulsating_rotate_buttons_for_tutorial()
	{
		m_pulsating_rotate_arrows_for_tutorial = false;
		InvokeRepeating("pulse_view_arrows", 5.0f, 60.0f);
	}
	
	private IEnumerator pulsate_rotate_buttons_for_tutorial_coroutine()
	{
		// Starts a pulse every 1.1 s, which is longer than a pulse of about 0.5 s, until the flag
		// is cleared.
		while(m_pulsating_rotate_arrows_for_tutorial)
		{
			pulse_view_arrows();
			yield return new WaitForSeconds(1.1f);	
		}
	}
	
	// Adds an item from mission to list of items to spawn at the start of a game
	public void add_item_to_mission_specific_items_queue(int collection_id, ItemBase.ItemType type)
	{
		// Requests are served in order, one per refill, by create_mission_specific_object.
		m_mission_specific_items_to_spawn.Enqueue(new MissionSpecificItem(collection_id, type));
	}

	public void clear_mission_specific_items_queue()
	{
		m_mission_specific_items_to_spawn.Clear();
	}
	
	/// <summary>
	/// Uses the live grab count when a claw manager exists, otherwise the saved count.
	/// </summary>
	public override bool is_first_session()
	{
		if(m_prize_claw_manager)
		{
			return m_prize_claw_manager.get_times_grabbed() < m_total_grabs_for_first_session;
		}
		
		return SaveSystem.get_int("PrizeClawManager::times_grabbed", 0) < m_total_grabs_for_first_session;	
	}
	
	/// <summary>
	/// Returns "ArcadeMachine" for scene 0 and "SpaceMachine" for scene 1, or "UnknownMachine" when
	/// there is no instance or the scene is unknown.
	/// </summary>
	public static string get_machine_name()
	{
		string name = "UnknownMachine";
		GameClawz instance = (GameClawz)GameBase.get_instance();
		if(instance)
		{
			name = instance.get_machine_name_internal();
		}
		return name;
	}
	
	private string get_machine_name_internal()
	{
		int scene_number = get_scene_number();
		if(scene_number == 0)
		{
			return "ArcadeMachine";	
		}
		else if(scene_number == 1)
		{
			return "SpaceMachine";	
		}
		Debug.LogError("Unknown scene number: " + scene_number);
		
		return "UnknownMachine";
	}
}
