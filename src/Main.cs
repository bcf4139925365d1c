/*
 * Bootstraps and runs one machine scene. Awake prepares the save system, and Start fetches every
 * singleton manager, logs any that are missing, initialises them in a fixed order, loads saved
 * data and finishes with post-init steps. Update drives the per-frame managers between
 * InputHelper's pre and post updates and shows timed help tips for the prize claw. Saving happens
 * on application quit, on pause and before leaving for the main screen. It is refused until
 * load_instance has run, so defaults set up during init never overwrite stored progress. The scene
 * number keys most saved data and picks the logged load-time event.
 */
using UnityEngine;

public class Main : MonoBehaviour 
{
	// Make sure number comes after Boot in the BuildSettings Scenes
	[SerializeField] private int m_scene_number;

	private GameClawz m_game;
	private Player m_player;
	private LevelManager m_level_manager;
	private BonusManager m_bonus_manager;
	private PuzzleManager m_puzzle_manager;
	private MissionSystemBase m_mission_manager;
	private PrizeClawManager m_prize_claw_manager;
	private CollectionSetManager m_collection_set_manager;
	private MessageManager m_message_manager;
	private GameUIManager m_game_ui_manager;
	private LinkBtnManager m_link_btn_manager;
	private SoundManager m_sound_manager;
	private FXManager m_fx_manager;
	private Spawner m_spawner;
	private JoystickManager m_joystick_manager;
	private MachineFrameManager m_machine_frame_manager;
	private PuzzleFrameManager m_puzzle_frame_manager;
	private AchievementSystem m_achievement_system;

	//UUID of the user; a unique identifier used for metrics and other tracking purposes
	public static string s_user_id = string.Empty;

	/// <summary>
	/// In-game time captured at the end of Start; the two help delays below are measured from it.
	/// </summary>
	private float m_start_time;
	
	[SerializeField]
	private float m_time_before_moved_help = 30f;
	[SerializeField]
	private float m_time_before_grab_help = 45f;

	// This is to make sure the app only quits once.
	private bool m_quitting_to_main = false;
	private bool m_has_loaded_data = false;

	void Awake()
	{ 		
		m_game = gameObject.GetComponent<GameClawz>();
		
		if( !m_game )
		{
			Debug.LogError( "Game Script needs to be on same object as Main!" );
		}

		// Done in Awake so the save system is ready before Start reads from it in load_instance.
		SaveSystem.initialize();
	}

	// Use this for initialization
	void Start()
	{
		// Turns off autorotation in all four orientations, so the screen stays in its current
		// orientation.
		lock_iphone_keyboard();

		m_player = Player.get_instance();
		m_spawner = Spawner.get_instance();
		m_fx_manager = FXManager.get_instance();
		m_bonus_manager = BonusManager.get_instance();
		m_level_manager = LevelManager.get_instance();
		m_sound_manager = SoundManager.get_instance();
		m_puzzle_manager = PuzzleManager.get_instance();
		m_game_ui_manager = GameUIManager.get_instance();
		m_link_btn_manager = LinkBtnManager.get_instance();
		m_message_manager = MessageManager.get_instance();
		m_mission_manager = MissionSystemBase.get_instance();
		m_prize_claw_manager = PrizeClawManager.get_instance();
		m_collection_set_manager = CollectionSetManager.get_instance();
		m_joystick_manager = JoystickManager.get_instance();
		m_machine_frame_manager  = MachineFrameManager.get_instance();
		m_puzzle_frame_manager = PuzzleFrameManager.get_instance();
		m_achievement_system = AchievementSystem.Instance;

		GameBase.s_is_quitting_to_main = false;
		
		if(m_player == null)
		{
			Debug.LogError( "Player not in scene!" );
		}

		if(m_level_manager == null)
		{
			Debug.LogError( "LevelManager not in scene!" );
		}

		if(m_game_ui_manager == null)
		{
			Debug.LogError( "Game_UI_Manager not in scene!" );
		}

		if(m_link_btn_manager == null)
		{
			Debug.LogError( "LinkBtnManager not in scene!" );
		}

		if(m_collection_set_manager == null)
		{
			Debug.LogError( "Collection Set Manager not in scene!" );
		}

		if(m_puzzle_manager == null)
		{
			Debug.LogError("Puzzle Manager not in scene!" );
		}
		
		if(m_bonus_manager == null)
		{
			Debug.LogError("Bonus Manager not in scene!");
		}
		
		if(m_mission_manager == null)
		{
			Debug.LogError("Mission Manager not in scene!");
		}
		
		if(m_spawner == null)
		{
			Debug.LogError( "Spawner not in scene!" );
		}
		
		if(m_sound_manager == null)
		{
			Debug.LogError( "SoundManager not in scene!" );
		}

		if(m_prize_claw_manager == null)
		{
			Debug.LogError("PrizeClawManager not in scene!");
		}

		if(m_message_manager == null)
		{
			Debug.LogError("MessageManager not in scene!");
		}
		
		if(m_fx_manager == null)
		{
			Debug.LogError("FXManager not in scene!");
		}

		if(m_joystick_manager == null)
		{
			Debug.LogError("JoystickManager not in the scene");
		}
		
		if(m_machine_frame_manager == null)
		{
			Debug.LogError("MachineFrameManager is not in the scene");
		}
		
		if(m_puzzle_frame_manager == null)
		{
			Debug.LogError("PuzzleFrameManager is not in the scene");
		}
		
		if(m_achievement_system == null)
		{
			Debug.LogError("Achievement system is not in the scene");
		}

		// Init order matters: the game is set up before the player, because the player's init
		// reads the consumable limit and start values from it.
		if(m_sound_manager) m_sound_manager.init();
		if(m_game) m_game.init(m_scene_number, m_spawner, m_player, m_prize_claw_manager, m_joystick_manager);
		if(m_player) m_player.init(m_level_manager, m_link_btn_manager, 
								   m_game.get_consumable_limit(), m_game.get_consumable_start());
		if(m_prize_claw_manager) m_prize_claw_manager.init(m_player, m_game_ui_manager);
		if(m_collection_set_manager) m_collection_set_manager.init(m_spawner, m_game);
		if(m_puzzle_manager) m_puzzle_manager.init(m_spawner, m_game);
		if(m_spawner) 
		{
			// When the game reports zero runs on this machine, stored spawner files are cleared
			// right after spawner init and before load_instance reads spawner data.
			m_spawner.init();

			//Delete all Spawner files if this is the first time this machine has been played on this device.
			if((null != m_game) && (0 == m_game.get_number_of_runs()))
			{
				m_spawner.check_and_delete_files();
			}
		}
		
		if(m_fx_manager) m_fx_manager.init();
		if(m_bonus_manager) m_bonus_manager.init(m_collection_set_manager, m_player, m_prize_claw_manager);
		if(m_mission_manager) m_mission_manager.init();
		if(m_joystick_manager) m_joystick_manager.init(m_game_ui_manager);
		if(m_machine_frame_manager) m_machine_frame_manager.init();
		if(m_level_manager) m_level_manager.init();
		if(m_achievement_system) m_achievement_system.init();

		// Saved data is loaded only after every manager's init, and before the metrics, ad and UI
		// setup below, which then see the restored player.
		load_instance();
		
		// Set Player instance in Metrics as soon as the player is loaded
		CentralMetricsHandler.Instance.set_player_instance(m_player);
		AdSystemForPrizeClaw.set_player_level_changed_event(m_player);


		// quit_to_main is handed over as a callback, so the UI can start the same guarded exit
		// used elsewhere.
		if(m_game_ui_manager) m_game_ui_manager.init(m_game, m_player, m_level_manager, m_puzzle_manager, quit_to_main);
		if(m_link_btn_manager) m_link_btn_manager.init(m_player);
		if(m_message_manager) m_message_manager.init();
		if(m_collection_set_manager) m_collection_set_manager.post_init();
		if(m_mission_manager) m_mission_manager.post_init();
		
		if(m_game) 
		{
			m_game.check_versioning();
			m_game.post_init(m_spawner);
			m_game.fill_world(m_player, m_collection_set_manager);

			// Check if this set is started
			if( 0 == m_game.get_number_of_runs() )
			{
				// Set to Midnight tomorrow as the game has just started
				TimeHelper.TimeStruct time_struct = TimeHelper.get_midnight_tomorrow();
				// The midnight value is split into two ints because PlayerPrefs stores only 32-bit
				// integers; the streak counter restarts at zero.
				PlayerPrefs.SetInt("midnight_top", time_struct.top_half);
				PlayerPrefs.SetInt("midnight_bot", time_struct.bottom_half);
				PlayerPrefs.SetInt("days_in_a_row", 0);
			}

			m_start_time = GameClawz.get_in_game_time();
		}

		PerformanceMonitor.end_load_timer();
		// A zero run count logs a first-time load event; otherwise the scene number is cast
		// straight to the event enum, so scene numbers must line up with those event values.
		if( 0 == m_game.get_number_of_runs() )
		{
			PerformanceMonitor.log_load_time(PerformanceMonitor.SceneChangeEvents.FIRST_TIME_LOAD);
		}
		else
		{
			PerformanceMonitor.log_load_time((PerformanceMonitor.SceneChangeEvents) m_scene_number);
		}

		Debug.Log( "----- Main init finished -----" );
	}

	// Update is called once per frame
	void Update()
	{
		InputHelper.pre_update();

		if(m_game)
		{
			m_game.update(m_player, m_puzzle_manager, m_collection_set_manager, m_bonus_manager, m_game_ui_manager);

			// Check to see if player still needs help on using the prize claw
			if(m_prize_claw_manager)
			{
				// With m_start_time 10 and a 30 second delay, the not-moved tip appears once
				// in-game time passes 40. It is followed by set_moved_once, which pairs with the
				// has_moved_once check that gates it. The grab tip works the same way with its own
				// delay.
				if(!m_prize_claw_manager.has_moved_once() && 
				   GameClawz.get_in_game_time() > (m_start_time + m_time_before_moved_help))
				{
					m_game_ui_manager.display_help_message(HelpTipItem.HelpItemTypes.NOT_MOVED);
					m_prize_claw_manager.set_moved_once();
				}

				if(!m_prize_claw_manager.has_grabbed_once() && 
				   GameClawz.get_in_game_time() > (m_start_time + m_time_before_grab_help))
				{
					m_game_ui_manager.display_help_message(HelpTipItem.HelpItemTypes.NOT_GRABBED);
					m_prize_claw_manager.set_grabbed_once();
				}
			}
		}
		
		// These managers update after the game each frame and before InputHelper.post_update
		// closes the frame's input.
		if(m_bonus_manager) m_bonus_manager.update(m_game, m_game_ui_manager);
		if(m_puzzle_manager) m_puzzle_manager.update();
		if(m_game_ui_manager) m_game_ui_manager.update(m_player, m_bonus_manager, m_game, m_joystick_manager);
		if(m_fx_manager) m_fx_manager.update();
		
		InputHelper.post_update();
	}

	void OnApplicationQuit()
	{
		// Saving is skipped inside save_instance if loading never finished.
		save_instance();

		PerformanceMonitor.log_average_fps();
	}

	void OnApplicationPause(bool pause)
	{
		if(pause)
		{
			// On pause the data is saved first, then an open options panel is dismissed and its
			// active flag cleared so the UI state agrees with the panel.
			save_instance();

			// Close any open UIPanels
			if(m_game_ui_manager && m_game_ui_manager.is_options_panel_active())
			{
				UIPanelManager panel_mgr = UIPanelManager.instance;
				
				if( panel_mgr )
				{
					panel_mgr.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
					m_game_ui_manager.set_options_panel_active(false);
				}
			}

			PerformanceMonitor.log_average_fps();
		}
		else if(m_player && m_game_ui_manager)
		{
			// If the player is offline when they return, send them back to the main screen
			if( GameBase.check_regen_consumables(m_scene_number) )
			{
				//Quit to main (and fill world will move the player to the main menu
				//on the next load).
				if(m_game_ui_manager) m_game_ui_manager.quit_to_main();
				// On resume, if check_regen_consumables returns true, the managers are told to
				// quit and the loading scene is started toward the main screen without saving
				// again. m_quitting_to_main is then set so that quit_to_main does nothing
				// afterwards.
				if(m_link_btn_manager) m_link_btn_manager.quit_to_main();
				if(m_achievement_system) m_achievement_system.quit_to_main();
				if(m_mission_manager) m_mission_manager.quit_to_main();
				// Zero marks this exit as coming from a resume rather than from the player leaving
				// the machine, which quit_to_main records as 1.
				PlayerPrefs.SetInt("Main::coming_from_machine", 0);

				PlayerPrefs.SetString("LoadingScreen::SceneToLoad", "Clawz_MainScreen");
				Application.LoadLevelAsync("Loading");
				m_quitting_to_main = true;
			}
			else
			{
				//Otherwise dismiss the panel manager immediately to avoid graphical glitches and touch the resume
				//button to reset the world.
				PopUpPanelManager pop_up_panel_mgr = m_game_ui_manager.get_pop_up_panel_manager();

				// Otherwise pop-ups are dismissed immediately and the UI resumes from the pause.
				if (pop_up_panel_mgr)
				{
					pop_up_panel_mgr.DismissImmediate();
				}

				m_game_ui_manager.return_from_pause();
			}
		}
	}

	public void quit_to_main()
	{
		// The flag makes repeated calls a no-op once a scene load has started, so data is saved
		// and managers are told to quit only once.
		if(!m_quitting_to_main)
		{
			save_instance();

			if(m_game_ui_manager)m_game_ui_manager.quit_to_main();
			if(m_link_btn_manager) m_link_btn_manager.quit_to_main();
			if(m_achievement_system) m_achievement_system.quit_to_main();
			if(m_mission_manager) m_mission_manager.quit_to_main();
			GameBase.s_is_quitting_to_main = true;
			PlayerPrefs.SetInt("Main::coming_from_machine", 1);
			// The loading scene reads this key to know which scene to load next; the load timer
			// starts here so the next scene's Start can end it.
			PlayerPrefs.SetString("LoadingScreen::SceneToLoad", "Clawz_MainScreen");

			PerformanceMonitor.start_load_timer();
			Application.LoadLevelAsync("Loading");
			m_quitting_to_main = true;
		}
	}

	public void save_instance()
	{
		// Do not save any data unless the Main load_instance_data function has been called
		// to ensure that no data that has not yet been loaded is saved.
		if( !m_has_loaded_data )
		{
			return;
		}

		//Save the last time the player logged off of the game.
		Player.set_log_off_time(m_scene_number);
		
		// Store the last scene played for future use
		SaveSystem.set_int("LstScn", m_scene_number);
		
		// Store the scene that this machine is assigned to
		SaveSystem.set_int("Main::last_machine_played",  m_scene_number);
		
		// The user id is saved under the same key load_instance reads it from.
		SaveSystem.set_string("UUID::", s_user_id);
	
		// Make sure all scripts are loaded
		if(m_player) m_player.save_instance_data( m_scene_number );
		if(m_mission_manager) m_mission_manager.save_instance_data( m_scene_number );
		if(m_collection_set_manager) m_collection_set_manager.save_instance_data( m_scene_number );
		if(m_puzzle_manager) m_puzzle_manager.save_instance_data( m_scene_number );
		if(m_spawner) m_spawner.save_instance_data( m_scene_number );
		if(m_prize_claw_manager) m_prize_claw_manager.save_instance_data( m_scene_number );
		if(m_joystick_manager) m_joystick_manager.save_instance_data( m_scene_number );
		if(m_machine_frame_manager) m_machine_frame_manager.save_instance_data( m_scene_number );
		if(m_puzzle_frame_manager) m_puzzle_frame_manager.save_instance_data( m_scene_number );
		if(m_bonus_manager) m_bonus_manager.save_instance_data( m_scene_number );
		if(m_game_ui_manager) m_game_ui_manager.save_instance_data( m_scene_number );
		if(m_link_btn_manager) m_link_btn_manager.save_instance_data();
		if(m_game) m_game.save_instance_data( m_scene_number );
		if(m_sound_manager) m_sound_manager.save_instance_data();
		// Achievement data uses a prefix built from the scene number, for example "scene3::" for
		// scene 3, matching load_instance.
		if(m_achievement_system) m_achievement_system.save_instance_data("scene" + m_scene_number + "::");
	
		// after saving all the local metric values save them
		CentralMetricsHandler.Instance.save_data();

		// Let's save our game state after saving all our values.
		SaveSystem.save_game_state();
	}

	public void load_instance()
	{
		// An empty string is used when no id has been saved yet.
		s_user_id = SaveSystem.get_string("UUID::", string.Empty);

		// Make sure all scripts are loaded
		if(m_player) m_player.load_instance_data( m_bonus_manager, m_game, m_scene_number );
		if(m_collection_set_manager) m_collection_set_manager.load_instance_data( m_scene_number );
		if(m_puzzle_manager) m_puzzle_manager.load_instance_data( m_scene_number );
		if(m_prize_claw_manager) m_prize_claw_manager.load_instance_data( m_scene_number );
		if(m_joystick_manager) m_joystick_manager.load_instance_data( m_scene_number );
		if(m_machine_frame_manager) m_machine_frame_manager.load_instance_data( m_scene_number );
		if(m_puzzle_frame_manager) m_puzzle_frame_manager.load_instance_data( m_scene_number );
		if(m_bonus_manager) m_bonus_manager.load_instance_data( m_scene_number );
		if(m_game) m_game.load_instance_data( m_scene_number );
		if(m_game_ui_manager) m_game_ui_manager.load_instance_data( m_scene_number );
		if(m_link_btn_manager) m_link_btn_manager.load_instance_data();
		if(m_sound_manager) m_sound_manager.load_instance_data();
		// The spawner is loaded after the game, since it takes the game's run count, which is read
		// here without a null check on the game.
		if(m_spawner) m_spawner.load_instance_data( m_scene_number, m_game.get_number_of_runs());
		if(m_mission_manager) m_mission_manager.load_instance_data( m_scene_number );
		if(m_achievement_system) m_achievement_system.load_instance_data("scene" + m_scene_number + "::");
		
		// Only from here on does save_instance write anything.
		m_has_loaded_data = true;
	}

	private void lock_iphone_keyboard()
	{
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToLandscapeLeft = false;
	}

	public void rotate_camera_right()
	{
		// Rotation steps one position at a time, LEFT to NORMAL to RIGHT. The stored state changes
		// only when rotate_camera returns true, and rotating right while already RIGHT does
		// nothing.
		if(GameClawz.CameraState.LEFT == m_rotated_state)
		{
			if(m_game.rotate_camera(GameClawz.CameraState.NORMAL))
			{
				m_rotated_state = GameClawz.CameraState.NORMAL;
			}
		}
		else if(GameClawz.CameraState.NORMAL == m_rotated_state)
		{
			if(m_game.rotate_camera(GameClawz.CameraState.RIGHT))
			{
				m_rotated_state = GameClawz.CameraState.RIGHT;
			}
		}
	}

	public void rotate_camera_left()
	{
		// Mirror of rotate_camera_right: RIGHT steps back to NORMAL, NORMAL goes to LEFT, and LEFT
		// stays put.
		if(GameClawz.CameraState.RIGHT == m_rotated_state)
		{
			if(m_game.rotate_camera(GameClawz.CameraState.NORMAL))
			{
				m_rotated_state = GameClawz.CameraState.NORMAL;
			}
		}
		else if(GameClawz.CameraState.NORMAL == m_rotated_state)
		{
			if(m_game.rotate_camera(GameClawz.CameraState.LEFT))
			{
				m_rotated_state = GameClawz.CameraState.LEFT;
			}
		}
	}

	private GameClawz.CameraState m_rotated_state;

	public int get_scene_number()
	{
		return m_scene_number;
	}

}
