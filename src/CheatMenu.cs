/*
 * Draws a paged IMGUI list of debug cheat buttons and runs the cheat that is picked. Start builds
 * one CheatItem list for the main screen and one for play scenes; a global cheat is a single
 * instance placed in both lists. OnGUI picks a list from the loaded scene name, scales the layout
 * from 320x480 through a shared GUI matrix, and draws one page with hide, back and next buttons.
 * Each cheat method fetches a game singleton, checks that it exists and calls into it. Unity calls
 * OnGUI only while this component is enabled, and CheatButton and the hide button switch that
 * flag. The symbol defined here keeps this file's calls to the Conditional CodeProfiler methods in
 * the build.
 */
#define PROFILING_ENABLED

using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq; //For profiling
using CoreTech;

public class CheatMenu : MonoBehaviour
{
	//==================================
private readonly Vector3 FPS_POSITION_MAIN_MENU = new Vector3( 1.55f, 18.8f, -2.0f );
/// <summary>
/// Placements for the 3D FPS text. The main menu and Loading scenes use the first position with
/// character size 0.5. Every other scene uses this position, this tilt and size 0.023.
/// </summary>
private readonly Vector3 FPS_POSITION_GAME_SCENE = new Vector3( -0.137f, 0.132f, -8.53f );
private readonly Quaternion FPS_ROTATION_GAME_SCENE = new Quaternion( 0.2f, 0.0f, 0.0f, 1.0f );
/// <summary>
/// Reference layout size. Start divides the real screen size by it to build the GUI scale, so every
/// rect in OnGUI is in these units.
/// </summary>
private readonly Vector2 TARGET_RESOLUTION = new Vector2( 320.0f, 480.0f );
/// <summary>
/// Top-left of the first button in reference units. Each drawn item moves the cursor down by its
/// height plus PADDING, so 34-unit rows start at y 55, 94, 133 and so on.
/// </summary>
private readonly Vector2 MENU_ORIGIN = new Vector2( 5.0f, 55.0f );

private const float FPS_CHARACTER_SIZE_MAIN_MENU = 0.5f;
private const float FPS_CHARACTER_SIZE_GAME_SCENE = 0.023f;
private const float PADDING = 5.0f;
/// <summary>
/// Counts every button on a page, including the hide button and any back or next button, not only
/// cheats.
/// </summary>
private const int MAX_BUTTONS_PER_PAGE = 10;

//==================================
// Inspector fields.
	[SerializeField]
	private FPSDisplay m_fps_display = null;

	// Lists of valid cheats.
	private List<CheatItem> m_main_screen_cheat_list = null;
	/// <summary>
	/// Play-scene cheats. A global cheat appears here and in the main-screen list as the same
	/// CheatItem instance.
	/// </summary>
	private List<CheatItem> m_play_screen_cheat_list = null;
	
	// Other buttons.
	private CheatItem m_hide_menu_button = null;
	private CheatItem m_back_button = null;
	private CheatItem m_next_button = null;
	/// <summary>
	/// Zero-based page of the current list. It is reset on each scene load and cannot go below zero
	/// because previous_page clamps it.
	/// </summary>
	private int m_current_page = 0;

	//====================================================================================
	private static Matrix4x4 s_screen_matrix = Matrix4x4.identity;

	//====================================================================================
	void Start()
	{
		// Store info.
		s_screen_matrix = Matrix4x4.TRS( Vector3.zero, // Translation
												 Quaternion.identity, // Rotation
												 new Vector3(Screen.width / TARGET_RESOLUTION.x, Screen.height/TARGET_RESOLUTION.y, 1.0f ));
		// The GUI scale is fixed once here. On a 640x960 screen it doubles both axes, so a 154x34
		// button covers 308x68 pixels. Both lists must exist before the create_* calls below add
		// to them.
		m_main_screen_cheat_list = new List<CheatItem>();
		m_play_screen_cheat_list = new List<CheatItem>();
		// OnGUI draws these three outside the lists. Their actions change only this component's
		// enabled flag or its page.
		m_hide_menu_button = new CheatItem("[Hide Menu]", hide_cheat_menu );
		m_back_button = new CheatItem("<- Back", previous_page );
		m_next_button = new CheatItem("Next ->", next_page );
		

		// Setup main screen cheats.
		create_game_cheat( "Next Banner", delegate
			{
				AdSystem.next_banner();
			} );
		create_main_menu_cheat( "Unlock Machines", unlock_machines );

		create_main_menu_cheat( "Gen 500 Fake Packets", delegate
			{
				generate_fake_metrics_packets( 500 );
			} );
		
		// Game scene cheats.
		// ---------------------
		// Energy
		create_game_cheat( "+10 Energy", delegate
			{
				add_energy( 10 );
			} );
		create_game_cheat( "+500 Energy", delegate
			{
				add_energy( 500 );
			} );

		// Coins
		create_game_cheat( "+100 Coins", delegate
			{
				add_coins( 100 );
			} );
		create_game_cheat( "+1000 Coins", delegate
			{
				add_coins( 1000 );
			} );
		
		// Grabs
		create_game_cheat( "+1 Grab", delegate
			{
				add_grabs( 1 );
			} );
		create_game_cheat( "+10 Grabs", delegate
			{
				add_grabs( 10 );
			} );
		create_game_cheat( "+100 Grabs", delegate
			{
				add_grabs( 100 );
			} );
		
		// XP
		create_game_cheat( "+10 XP", delegate
			{
				give_xp( 10.0f );
			} );
		create_game_cheat( "+100 XP", delegate
			{
				give_xp( 100.0f );
			} );

		// Level
		create_game_cheat( "Level +1", delegate
			{
				level_up( 1 );
			} );
		create_game_cheat( "Level +5", delegate
			{
				level_up( 5 );
			} );

		create_game_cheat( "Spawn Each Gem", spawn_each_gem );
		create_game_cheat( "Spawn Puzzle Piece", spawn_puzzle_piece );
		create_game_cheat("Complete Mission", complete_mission );
		create_game_cheat("Complete Puzzle", complete_current_puzzle );
		create_game_cheat( "Unlock Shop Items", unlock_shop_items );
        
        // Added only when Platforms.IsAmazonUnlocked is true at Start; as a global cheat it joins
        // both lists.
        if (Platforms.IsAmazonUnlocked)
        {
            create_global_cheat("Clear IAP Cooldowns", clear_iap_cooldowns);
        }

		// Prizes
		create_game_cheat( "+1 Doll Prizes", delegate
			{
				add_1_of_prizeline( "Dolls" );
			} );
		create_game_cheat( "+1 Robots Prizes", delegate
			{
				add_1_of_prizeline( "Robots" );
			} );
		create_game_cheat( "+1 All Prizes", add_1_of_all_prizes );


		//====================================================================================
		// Global cheats.
		create_global_cheat( "Force Save", save_game_state );
		// List order is button order, so adding or moving an entry shifts every later cheat,
		// possibly onto another page.
		create_global_cheat( "Show/Hide FPS", show_or_hide_fps );
		create_global_cheat( "Cycle FPS Mode", cycle_fps_display );
		create_global_cheat( "Reset FPS", reset_fps );
		create_global_cheat( "Start/Reset Profiling", start_or_reset_profiling );
		create_global_cheat( "Pause/Resume Profiling", pause_or_resume_profiling );
		create_global_cheat( "Finish Profiling", finish_profiling );
		create_game_cheat( "Weak Grab Points", toggle_weak_grab_point_testing );
		//====================================================================================
	}
	
	//===============================================
	private void show_cheat_menu()
	{
		this.enabled = true;
	}
	
	//===============================================
	private void hide_cheat_menu()
	{
		// Disabling the component stops OnGUI calls, which hides the menu until CheatButton
		// enables it again.
		this.enabled = false;
	}

	//===============================================
	private void OnLevelWasLoaded()
	{
		// A new scene may use the other list, so paging starts over from the first page.
		m_current_page = 0;// Reset page.
		resize_fps_display();// FPS has to be resized to stay on the screen (because it's 3d)...
	}

	//===============================================
	private void OnGUI()
	{
		// IMGUI can call OnGUI several times per frame for layout and input events, so the cursor
		// starts again at MENU_ORIGIN on every call.
		Vector2 render_position = MENU_ORIGIN;
		GUI.matrix = s_screen_matrix;
		
		// Local temp.
		GUI.color = new Color(1.0f,1.0f,1.0f,1.0f);
		GUI.backgroundColor = new Color(0.0f,0.0f,0.0f,1.0f);
		GUI.contentColor = new Color(1.0f,0.0f,0.0f,2.0f);
		
		// Button budget for this page; the hide button always takes one slot.
		int local_max_buttons = MAX_BUTTONS_PER_PAGE;
		draw_cheat_item( m_hide_menu_button, ref render_position );
		local_max_buttons -= 1;

		List<CheatItem> relevant_cheat_list = null;
		// The main screen uses its own list. The Loading scene gets no list and shows only the
		// hide button. Any other scene uses the play list.
		if ( Application.loadedLevelName == "Clawz_MainScreen" )
		{
			relevant_cheat_list = m_main_screen_cheat_list;
		}
		else if ( Application.loadedLevelName != "Loading" )
		{
			relevant_cheat_list = m_play_screen_cheat_list;
		}

		if ( null != relevant_cheat_list )
		{
			int start_item_index = 0;
			// Index of the page's first item. Page 0 holds up to 8 cheats beside hide and next. A
			// later page holds up to 7 beside hide, back and next. So page p >= 1 starts at p*8 -
			// (p-1): page 1 at 8, page 2 at 15, page 3 at 22.
			start_item_index += m_current_page*(MAX_BUTTONS_PER_PAGE-2); // -2 Because next and prev don't always appear.
			start_item_index -= Mathf.Max( m_current_page-1, 0 );
			
			// Is on later page..
			if ( m_current_page > 0 )
			{
				// Back appears on every page after the first and costs a slot.
				local_max_buttons -= 1;
				draw_cheat_item( m_back_button, ref render_position );
			}

			// Only give space for next if there are more buttons.
			if ( relevant_cheat_list.Count - start_item_index > local_max_buttons )
			{
				// Next reserves a slot only when the remaining items outnumber the free slots, so
				// a last page can use that slot for a cheat. With 9 items on page 0, 9 - 0 > 9
				// fails, and all 9 show with no next button.
				local_max_buttons -= 1;
			}

			// The loop advances start_item_index itself, so afterwards it points at the first
			// undrawn item, which the check below uses. A null entry still uses up a slot but
			// draws nothing.
			for ( int end_index = Mathf.Min(start_item_index + local_max_buttons, relevant_cheat_list.Count);
				  start_item_index < end_index;
				  ++start_item_index )
			{
				if ( relevant_cheat_list[start_item_index] != null )
				{
					draw_cheat_item( relevant_cheat_list[start_item_index], ref render_position );
				}
			}
			
			// There are more items to be draw..
			if ( start_item_index < relevant_cheat_list.Count )
			{
				// Called on_gui directly because nothing after it needs the cursor moved.
				m_next_button.on_gui( render_position );
			}
		}
	}

	//===============================================
	private void create_main_menu_cheat( string title,
						System.Action cheat_event )
	{
		m_main_screen_cheat_list.Add( new CheatItem(title, cheat_event ) );
	}

	//===============================================
	private void create_game_cheat( string title,
						System.Action cheat_event )
	{
		m_play_screen_cheat_list.Add( new CheatItem(title, cheat_event ) );
	}
	
	//===============================================
	private void create_global_cheat( string title,
						System.Action cheat_event )
	{
		// Both lists hold this one instance, so both run the same action and share its rect, which
		// on_gui rebuilds on every draw.
		CheatItem temp_item = new CheatItem(title, cheat_event );
		m_main_screen_cheat_list.Add( temp_item );
		m_play_screen_cheat_list.Add( temp_item );
	}
	
	//===============================================
	private void draw_cheat_item( CheatItem cheat_item,
									ref Vector2 render_position )
	{
		cheat_item.on_gui( render_position );
		// Moves the caller's cursor down by the item height plus PADDING, which is 39 units for a
		// default item.
		render_position.y += cheat_item.Height + PADDING;
	}
	
	//===============================================
	// This makes the FPS look ok on the screen---it's actually 3D
	// so some stuff needs to be done.
	private void resize_fps_display()
	{
		// Unity's object truth test skips a missing or destroyed display. The main screen and
		// Loading share one placement; every other scene gets the tilted game-scene pose with a
		// much smaller character size.
		if ( m_fps_display ) 
		{
			if ( Application.loadedLevelName == "Clawz_MainScreen" ||
				 Application.loadedLevelName == "Loading" )
			{
				m_fps_display.transform.rotation = Quaternion.identity;
				m_fps_display.transform.position = FPS_POSITION_MAIN_MENU;
				if ( m_fps_display.m_fps_text_mesh )
				{
					m_fps_display.m_fps_text_mesh.characterSize = FPS_CHARACTER_SIZE_MAIN_MENU;	
				}
			}
			else
			{
				m_fps_display.transform.rotation = FPS_ROTATION_GAME_SCENE;
				m_fps_display.transform.position = FPS_POSITION_GAME_SCENE;
				if ( m_fps_display.m_fps_text_mesh )
				{
					m_fps_display.m_fps_text_mesh.characterSize = FPS_CHARACTER_SIZE_GAME_SCENE;	
				}
			}
		}
	}
	
	//====================================================================================
	// Cheats.
	//====================================================================================
	//===============================================
	private void delete_all_save_data()
	{
		SaveSystem.delete_all_save_data();
	}
	
	//===============================================
	private void unlock_machines()
	{
		// Looks up an object named MainMenu in the loaded scene, which is why this is listed only
		// among the main-screen cheats.
		MainMenu temp_mm = GameObject.Find( "MainMenu" ).GetComponent<MainMenu>();
		if ( temp_mm )
		{
			temp_mm.set_space_machine_lock( false, true );
		}
	}
	
	//===============================================
	// Just for performance testing...
	private void generate_fake_metrics_packets( int number_to_generate )
	{
		const string jsonstring = "{\"header\":{\"data_version\":1, \"app_id\":\"APP_ID_PLACEHOLDER\", \"device_id\":\"00000000-0000-0000-0000-000000000000\", \"user_id\":\"\", \"session_num\":1, \"packet_id\":4},\"events_block\":[{\"timestamp\":1440482593988, \"total_seconds\":0, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":0, \"name\":\"DeviceInfo\", \"event_data\":{\"DeviceModel\":\"iMac15,1\", \"OSVersion\":\"X\", \"Platform\":\"Android\", \"AdvertiserID\":\"00000000-0000-0000-0000-000000000000\", \"ScreenWidth\":\"399\", \"ScreenHeight\":\"599\"}},{\"timestamp\":1440482594674, \"total_seconds\":0.552019, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":1, \"name\":\"ABTest:Variables\", \"event_data\":{\"AdditionalData\":\"{\\\"AppLovinStandaloneVideo\\\":false,\\\"RegenRate_Online\\\":50,\\\"RegenRate_Offline\\\":900,\\\"StartingGrabAmount\\\":20,\\\"StartingGrabLimit\\\":20,\\\"SpaceMachineUnlockLevel\\\":50,\\\"SpacePurchaseButtonPromptEnabled\\\":true,\\\"AntiAliasing\\\":12,\\\"Incentivized_RewardAmount\\\":6,\\\"AdSystemBusyTimeout\\\":6,\\\"Interstitials_GlobalCooldown\\\":120,\\\"Interstitials_GlobalMaxPerSession\\\":4,\\\"Interstitials_Idle_IdleTime\\\":90,\\\"CoreTech_IsKontagentActive\\\":true,\\\"CoreTech_MetricsLevel\\\":30,\\\"SendLeanplumMetrics\\\":true,\\\"DisabledMetricEvents\\\":\\\"\\\"}\"}},{\"timestamp\":1440482602461, \"total_seconds\":12.85321, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":2, \"name\":\"ClawResults\", \"event_data\":{\"Claw\":\"Arcade_Claw00_LOW\", \"Joystick\":\"Joystick00\", \"Name\":\"SpecialGemRed\", \"Type\":\"Gem\", \"Weight\":\"Medium\", \"Status\":\"False\"}, \"global_data\":\"{\\\"Machine\\\":\\\"ArcadeMachine\\\", \\\"MachineLevel\\\":\\\"1\\\", \\\"CoinBalance\\\":\\\"0\\\", \\\"GrabBalance\\\":\\\"19\\\", \\\"TotalGameTime\\\":\\\"12.85321\\\"}\"},{\"timestamp\":1440482605929, \"total_seconds\":16.16978, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":3, \"name\":\"Progression:LevelProgress\", \"event_data\":{\"Coins\":\"0\", \"XP\":\"0\", \"Grabs\":\"0\", \"Prizes\":\"0\", \"IAP\":\"0\", \"OfferwallGrabs\":\"0\", \"Type\":\"Pause\"}, \"global_data\":\"{\\\"Machine\\\":\\\"ArcadeMachine\\\", \\\"MachineLevel\\\":\\\"1\\\", \\\"CoinBalance\\\":\\\"0\\\", \\\"GrabBalance\\\":\\\"19\\\", \\\"TotalGameTime\\\":\\\"16.16978\\\"}\"},{\"timestamp\":1440482605929, \"total_seconds\":16.16978, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":4, \"name\":\"Progression:SessionEnd\", \"event_data\":{\"Coins\":\"0\", \"XP\":\"0\", \"Grabs\":\"0\", \"Prizes\":\"0\", \"IAP\":\"0\", \"OfferwallGrabs\":\"0\", \"Type\":\"Pause\"}, \"global_data\":\"{\\\"Machine\\\":\\\"ArcadeMachine\\\", \\\"MachineLevel\\\":\\\"1\\\", \\\"CoinBalance\\\":\\\"0\\\", \\\"GrabBalance\\\":\\\"19\\\", \\\"TotalGameTime\\\":\\\"16.16978\\\"}\"}]}";
		// Writes the same fixed JSON text to number_to_generate files. The file names are the save
		// directory plus a packet id, so 500 files get ids 10000 to 10499.
		int initial_packet_id = 10000;
		int max_packet = initial_packet_id + number_to_generate;
		// Any I/O exception ends the run without a message, and files already written are kept.
		try
		{
			if (Directory.Exists(GCMetricsAdapter.SaveDirectory) == false)
			{
				Directory.CreateDirectory(GCMetricsAdapter.SaveDirectory);
			}

			for (int packet_index = initial_packet_id; packet_index < max_packet; ++packet_index)
			{
				// The id is appended straight to the directory string; no separator is added here.
				String save_file_name = GCMetricsAdapter.SaveDirectory + packet_index.ToString();
				File.WriteAllText(save_file_name, jsonstring);
			}

		}
		catch (Exception)
		{
		}
	}
	
	//===============================================
	private void add_grabs( int grabs_to_add )
	{
		// Each player cheat fetches the singleton and does nothing when none exists.
		Player temp_player = Player.get_instance();
		if ( temp_player )
		{
			temp_player.increment_current_consumable( grabs_to_add, false, Player.GrabRewardType.FreeGrabs );
		}
	}

	//===============================================
	private void add_coins( int coins_to_add )
	{
		Player temp_player = Player.get_instance();
		if ( temp_player )
		{
			// The change is tagged with the source "DebugMenu"; the other arguments are passed as
			// given.
			temp_player.change_current_bonus_currency( coins_to_add, false, false, "DebugMenu", string.Empty );
		}
	}

	//===============================================
	private void add_energy( int energy_to_add )
	{
		BonusManager temp_bm = BonusManager.get_instance();
		if ( temp_bm )
		{
			temp_bm.increment_energy( energy_to_add );
		}
	}
	
	//===============================================
	private void spawn_puzzle_piece()
	{
		PuzzleManager temp_pm = PuzzleManager.get_instance();
		if ( temp_pm )
		{
			temp_pm.spawn_puzzle_piece( false );
		}
	}
	
	//===============================================
	private void complete_mission()
	{
		MissionSystemBase temp_msb = MissionSystemBase.get_instance();
		if ( temp_msb )
		{
			temp_msb.force_mission_complete_cheat();
		}
	}

	//===============================================
	private void give_xp( float xp_to_give )
	{
		Player temp_player = Player.get_instance();
		if ( temp_player )
		{
			temp_player.gain_xp( xp_to_give, false );
		}
	}

	//===============================================
	private void level_up( int levels_to_go_up )
	{
		Player temp_player = Player.get_instance();
		// Uses Unity's object-to-bool conversion, so a destroyed player also returns here.
		if ( temp_player == false )
		{
			return;
		}

		float xp_to_give = 0.0f;
		for ( int level_up_iter = 0;
			  level_up_iter < levels_to_go_up;
			  ++level_up_iter )
		{
			// Reads the remaining amount again on every pass, after the previous gain has been
			// applied. Level +5 therefore makes five gains, each of whatever get_xp_to_next
			// reports at that moment.
			xp_to_give = temp_player.get_xp_to_next();
			give_xp( xp_to_give );
		}

	}
	
		//===============================================
	private void add_prize( int collection_set,
						   CollectionSetManager.RarityTypes rarity,
						   int amount_to_add )
	{
		CollectionSetManager temp_csm = CollectionSetManager.get_instance();
		if ( temp_csm )
		{
			temp_csm.increment_prize( collection_set, rarity, amount_to_add );
		}
	}
	
	//===============================================
	private void add_1_of_all_prizes()
	{
		CollectionSetManager temp_csm = CollectionSetManager.get_instance();
		if ( temp_csm )
		{
			CollectionSet[] all_sets = temp_csm.get_collection_sets();
			if ( null != all_sets )
			{
				for ( int set_index = 0;
					  set_index < all_sets.Length;
					  ++set_index )
				{
					// Steps the rarity enum with ++ from VERY_COMMON to RARE inclusive, so every
					// enum value between them gets one prize per set.
					for ( CollectionSetManager.RarityTypes rarity_iter = CollectionSetManager.RarityTypes.VERY_COMMON;
						  rarity_iter <= CollectionSetManager.RarityTypes.RARE;
						  ++rarity_iter )
					{
						add_prize( all_sets[set_index].get_identifier(), rarity_iter, 1 );
					}
				}
			}
		}
	}

	//===============================================
	private void add_1_of_prizeline( string name )
	{
		CollectionSetManager temp_csm = CollectionSetManager.get_instance();
		if ( temp_csm )
		{
			CollectionSet[] all_sets = temp_csm.get_collection_sets();
			if ( null != all_sets )
			{
				for ( int set_index = 0;
					  set_index < all_sets.Length;
					  ++set_index )
				{
					// String contain.
					if ( all_sets[set_index].get_name().Contains( name ) )
					{
						// The set is matched by substring, so "Dolls" matches any set whose name
						// contains it. Only the first matching set gets prizes because of the
						// break below.
						for ( CollectionSetManager.RarityTypes rarity_iter = CollectionSetManager.RarityTypes.VERY_COMMON;
							  rarity_iter <= CollectionSetManager.RarityTypes.RARE;
							  ++rarity_iter )
						{
							add_prize( all_sets[set_index].get_identifier(), rarity_iter, 1 );
						}
						break;
					}
				}
			}
		}
	}

	//===============================================
	// Everything unlocked.
	private void unlock_shop_items()
	{
		GameUIManager temp_gm = GameUIManager.get_instance();
		if ( temp_gm )
		{
			ShopScreen temp_ss = temp_gm.get_shop_screen();
			if ( temp_ss )
			{
				// Only one-time unlock items change, with both cost and level requirement set to
				// zero; other items keep their prices.
				foreach ( ShopItem item in temp_ss.get_shop_buttons() )
				{
					if ( item.does_unlock_once() )
					{
						item.set_currency_cost( 0 );
						item.set_level_item_unlocks( 0 );
					}
				}
			}
		}
	}
    
    private void clear_iap_cooldowns()
    {
        // Each offer's cooldown timer is named after the offer plus "_Cooldown". Empty ids and ids
        // with no offer are skipped.
        foreach (string offer_id in IAPManager.Instance.all_offer_ids)
        {
            if (string.IsNullOrEmpty(offer_id) == false)
            {
                IAPOffer temp_offer = IAPManager.Instance.get_offer_by_offer_id(offer_id);
                if (temp_offer != null)
                {
                    TimerManager.clear_timer(temp_offer.Name + "_Cooldown");
                }
            }
        }
    }
	
	//===============================================
	private void complete_current_puzzle()
	{
		PuzzleManager temp_pm = PuzzleManager.get_instance();
		if ( temp_pm )
		{
			temp_pm.resolve_current_puzzle();
		}
	}
	
	//===============================================
	private void spawn_each_gem()
	{
		// The coroutine runs on this component, so spawning goes on after the menu hides;
		// disabling a MonoBehaviour does not stop its coroutines.
		StartCoroutine(spawn_each_gem_coroutine());
	}
	
	//===============================================
	private IEnumerator spawn_each_gem_coroutine()
	{
		Spawner spawner = Spawner.get_instance();
		if ( spawner )
		{
			ItemBase[] gems = spawner.get_special_items();
			// Spawns by index, one every 0.25 s of scaled game time, so with 6 special items the
			// last appears about 1.25 s after the first.
			for( int gem_index = 0; gem_index < gems.Length; ++gem_index )
			{
				spawner.spawn_special_item( gem_index, false );
				yield return new WaitForSeconds(0.25f);
			}
		}
	}

	//===============================================
	private void save_game_state()
	{
		SaveSystem.save_game_state();
	}
	
	//===============================================
	private void show_or_hide_fps()
	{
		if ( m_fps_display )
		{
			// Flips the display object's active flag. When it turns on, the display is placed for
			// the current scene.
			m_fps_display.gameObject.active = !m_fps_display.gameObject.active;
			if ( m_fps_display.gameObject.gameObject.active )
			{
				resize_fps_display();
			}
		}	
	}
	
	//===============================================
	private void cycle_fps_display()
	{
		if ( m_fps_display )
		{
			m_fps_display.cycle_display_mode();
		}
	}
	
	//===============================================
	private void reset_fps()
	{
		if ( m_fps_display )
		{
			m_fps_display.reset();
		}
	}

	//===============================================
	private void start_or_reset_profiling()
	{
		CodeProfiler.restart();
	}
	
	//===============================================
	private void pause_or_resume_profiling()
	{
		CodeProfiler.toggle_pause();
	}
	
	//===============================================
	private void finish_profiling()
	{
		// Writes the results file, clears all counts and leaves profiling paused until Start/Reset
		// or Pause/Resume.
		CodeProfiler.output_results();
	}

	private void previous_page()
	{
		// Clamped at zero, though the back button appears only from page 1 on.
		m_current_page = Mathf.Max( m_current_page-1, 0 );
	}

	private void next_page()
	{
		// There is no upper bound here; OnGUI offers Next only while items remain past this page.
		++m_current_page;
	}
	
	private void toggle_weak_grab_point_testing()
	{
		PrizeClawManager prize_manager = PrizeClawManager.get_instance();
		if ( prize_manager )
		{
			prize_manager.toggle_weak_grab_point_testing();
		}
	}
}
