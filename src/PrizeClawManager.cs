/*
 * Runs the claw of a claw crane as a state machine that advances one step per frame: the owner
 * passes joystick input to update, which acts on the current MovementEnum state. The claw moves
 * sideways inside the play area, lowers, closes, lifts, travels back toward the basket and
 * releases. When the claw lifts something, do_fall_check runs a weighted random grab test that
 * decides whether the item stays or slips, and where: during the lift, at the top or partway home.
 * Other code listens for ClawEventEnum events. init must run before update because it creates the
 * handler array and the container that held items are parented to. Pausing saves the interrupted
 * state so unpausing can resume it, and claw swaps rise, swap and lower through their own states.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PrizeClawManager : MonoBehaviour
{
    /// <summary>
    /// Each value indexes the handler array. CLAW_SIZE is not an event: it is the count used to
    /// size that array, and registration ignores it.
    /// </summary>
    public enum ClawEventEnum
	{
		CLAW_LOWERING, 
        CLAW_GRABBED, 
        CLAW_DROPPED_ITEM, 
        CLAW_ITEM_SHAKE,
        CLAW_RETURNED,
        CLAW_SWITCH_REQUEST,
        CLAW_SWITCH,
        CLAW_SIZE
	}

    /// <summary>
    /// One callback type with no arguments, used both by claw events and by the go_to_position
    /// arrival callback.
    /// </summary>
    public delegate void ClawCallback();

    /// <summary>
    /// Marks that no claw switch is pending. It has to differ from -1, which m_current_claw_idx
    /// uses for the default claw, so that switch_claw(-1) can still ask for the default claw back.
    /// </summary>
    private const int NO_CLAW_INDEX = int.MaxValue;    // don't change this value - help distinguish from yet-to-determined index value, -1
    /// <summary>
    /// Distance in world units the claw rises above its current height before a claw swap. After
    /// the swap it lowers from there back to the rest height.
    /// </summary>
    private const float CLAW_CHANGE_OFFSET = 1.0f;
    private const string IAP_PANEL_NAME = "ShopPanelIAP";
    /// <summary>
    /// World Y at which the UFO mesh is held every frame. Only its X and Z follow the claw.
    /// </summary>
    private const float UFO_MESH_FILTER_POSITION_Y = 1.47318f;

    /// <summary>
    /// All vertical movement runs at this many units per second. The inverse turns a vertical
    /// distance into seconds: rising 0.6 units takes 0.6 * 1 = 0.6 s.
    /// </summary>
    private const float VERTICAL_SPEED = 1.0f;
    private const float VERTICAL_SPEED_INVERSE = 1 / VERTICAL_SPEED;
    /// <summary>
    /// Default horizontal speeds for player moves and for the trip back to the basket. Weak grab
    /// testing swaps them for the CHEAT values and restores them when it is turned off.
    /// </summary>
    private const float MOVE_SPEED = 0.32f;
    private const float RETURN_SPEED = 0.5f;

    private const float SECONDS_PER_SHAKE = 0.25f;
    /// <summary>
    /// dangle_object_coroutine multiplies its swing timer step by this value; 4 is the reciprocal
    /// of 0.25.
    /// </summary>
    private const float SECONDS_PER_SHAKE_INVERSE = 4f; // this is always bigger than SECONDS_PER_SHAKE
    /// <summary>
    /// Largest tilt in degrees, about X and about Z, while a held item shakes.
    /// </summary>
    private const float MAX_ANGLE_OF_ROTATION = 30f;

    /// <summary>
    /// Compared with squared horizontal distances, so the claw counts as arrived within about 0.032
    /// units. dangle_held_object also uses it as the smallest lowering fraction.
    /// </summary>
    private const float DESTINATION_MOVE_TOLERANCE = 0.001f;
    /// <summary>
    /// With 0.9 the return target lies 90% of the way from m_over_basket toward m_near_left.
    /// </summary>
    private const float LERP_FACTOR_FROM_OVER_TO_NEAR = 0.9f;   // I chose a lerp factor less than 1 to ensure that the claw does not return directly over the dispenser, where it could recognize a fake grab
    
    /// <summary>
    /// Delay before a registered item is parented to the object container. Other classes can read
    /// it through get_how_long_to_wait_for_attach.
    /// </summary>
    private const float HOW_LONG_TO_WAIT_FOR_ATTACH = 0.25f;

    /// <summary>
    /// Margin kept from the bottom and the top of the lift when a slip height is chosen. It is also
    /// the lowering time in the immediate slip case and the small step up in register_held_item.
    /// </summary>
    private const float DROP_MIN_DISTANCE_FROM_END_POINTS = 0.1f;

    /// <summary>
    /// On a return slip the item falls when the claw is 0.67 of its starting horizontal distance
    /// from m_near_left. That plan is chosen only if the distance is over 0.45. The _SQ copies hold
    /// these values squared (0.4489 and 0.2025) so they can be compared with sqrMagnitude without a
    /// square root.
    /// </summary>
    private const float BASKET_DISTANCE_DROP_MULTIPLIER = 0.67f;
    private const float BASKET_DISTANCE_DROP_MULTIPLIER_SQ = 0.4489f;
    private const float MIN_BASKET_DISTANCE_DROP = 0.45f;
    private const float MIN_BASKET_DISTANCE_DROP_SQ = 0.20249999f;
    /// <summary>
    /// Bands on failure_percentage in do_fall_check. At 0.5 or more the item slips just after the
    /// lift starts; above 0.4 it slips at a random height during the lift; above 0.2 it slips at
    /// the top; otherwise it slips on the way home.
    /// </summary>
    private const float DROP_IMMEDIATELY_THRESHOLD = 0.5f;
    private const float DROP_DURING_LIFT_THRESHOLD = 0.4f;
    private const float DROP_AT_TOP_THRESHOLD = 0.2f;

    /// <summary>
    /// Seconds a held item takes to lower into the claw on a clean grab. do_fall_check divides it
    /// by m_fast_claw_factor, so a factor of 2 gives 1 s.
    /// </summary>
    private const float SUCCESSFUL_GRAB_ITEM_LOWERING_TIME = 2.0f;

    private const float MIN_INSTABILITY = 0.05f; //this is the example item weight divided by the claw strength
    private const float MAX_INSTABILITY = 0.75f;
	/// <summary>
	/// In do_fall_check a failure_percentage of 0 gives exactly this value. Every failed grab
	/// therefore starts above it before being capped at MAX_INSTABILITY, and every success is at or
	/// below it.
	/// </summary>
	private const float INSTABILITY_FOR_BARELY_SUCCESSFUL_GRAB = 0.6375000046f; // this is equal to MIN_INSTABILITY + (1 - item weight/claw strength) * MAX_INSTABILITY
    /// <summary>
    /// 1 / (0.75 - 0.05) = 1 / 0.7 ≈ 1.4286. Multiplying (instability - MIN_INSTABILITY) by it maps
    /// the range 0.05–0.75 onto 0–1 in dangle_held_object.
    /// </summary>
    private const float INSTABILITY_NORMALIZER = 1.428571429f; // this is the MAX_INSTABILITY - MIN_INSTABILITY then taking the inverse

    private const int GRAB_FAILED_EVENT_VALUE = 0;
    private const int GRAB_SUCCEEDED_EVENT_VALUE = 1;

    /// <summary>
    /// Claw built into the scene. When an unlockable claw takes over it is deactivated, not
    /// destroyed, and it is reactivated whenever the index goes back to -1.
    /// </summary>
    [SerializeField] private PrizeClaw m_machine_default_claw;

    /// <summary>
    /// Prefabs indexed by claw index. toggle_claw instantiates a copy, so the active claw is a
    /// clone whenever m_current_claw_idx is not -1.
    /// </summary>
    [SerializeField] private PrizeClaw[] m_unlockable_prize_claws;
    /// <summary>
    /// Rope drawn down to the claw's attachment point. It is disabled for claws without one (the
    /// UFO case) and updated at the end of every update call.
    /// </summary>
    [SerializeField] private RopeDraw m_rope;
    private PrizeClaw m_current_claw;
    /// <summary>
    /// -1 while the default claw is active; otherwise the index of the prefab the active claw was
    /// cloned from.
    /// </summary>
    private int m_current_claw_idx = -1;

    /// <summary>
    /// Button whose enabled state set_grab_enabled refreshes on every idle or moving frame.
    /// </summary>
    [SerializeField] private UIActionBtn m_grab_button;

    // Used for getting grab chances achieved
    [SerializeField] private ShopItem m_cheapest_grabs_item_in_shop;

    /// <summary>
    /// This class never reads it; other classes get it through get_chance_to_grab_closest_item.
    /// </summary>
    [SerializeField] private float m_chance_to_grab_closest_prize = 0.7f;
    /// <summary>
    /// After this many failed grab tests in a row, do_fall_check makes the next one succeed and
    /// resets the count.
    /// </summary>
    [SerializeField] private int m_max_grab_misses_in_a_row = 3;
    /// <summary>
    /// Pending claw switch target. check_for_claw_switch starts the swap lift only while this holds
    /// a value other than NO_CLAW_INDEX.
    /// </summary>
    private int m_claw_to_switch_to = NO_CLAW_INDEX;

    /// <summary>
    /// Opposite corners of the play area. Player moves and the return trip clamp each axis
    /// separately, from near-left (smallest X and Z) to far-right (largest X and Z).
    /// </summary>
    [SerializeField] private Transform m_far_right;
    [SerializeField] private Transform m_near_left;
    /// <summary>
    /// The claw can only drop when it is past this point on X or on Z. The return target also lies
    /// on the line from here to m_near_left.
    /// </summary>
    [SerializeField] private Transform m_over_basket;
    [SerializeField] private Transform m_check_minus_one_zone;
    /// <summary>
    /// Parent of the claw, the rope and the object container. init falls back to this object when
    /// it is unset.
    /// </summary>
    [SerializeField] private Transform m_claw_parent;

    /// <summary>
    /// Failed grab tests in a row. A success, or a forced success at the limit, resets it.
    /// </summary>
    private int m_num_missed_grabs_cumulative = 0;

    /// <summary>
    /// Modifiers applied in order to the first grab tests, consumed through m_modified_grab_count.
    /// A negative entry forces a failure with failure_percentage exactly 0.2, which leads to a slip
    /// on the way home or at the top.
    /// </summary>
    [SerializeField] private float[] m_first_grabs_modifiers;

    // Simulation

    [Serializable]
    private class GrabAlgorithmSimulation
    {
        [SerializeField] private bool m_run_grab_simulation_tests;
        [SerializeField] private bool m_use_custom_weight;
        [SerializeField] private bool m_use_standard_first_grab_session_modifier_array;
        [SerializeField] private int m_number_of_simulations = 1000000;
        [SerializeField] private bool m_use_time_for_random_seed = true;
        [SerializeField] private int m_custom_seed = 777;

        [SerializeField] private ItemBase.ItemWeight m_item_weight_class = ItemBase.ItemWeight.LIGHT;
        [SerializeField] private float m_custom_item_weight = 1000.0f;
        [SerializeField] private float m_claw_strength = 1000.0f;
        [SerializeField] private float m_joystick_accuracy = 1.0f;
        [SerializeField] private float m_custom_grab_modifier = 1.0f;
    }

    [SerializeField] private GrabAlgorithmSimulation m_grab_algorithm_simulation = new GrabAlgorithmSimulation();


    /// <summary>
    /// Values for ranks counted from 1: rank 1 reads element 0. Looked up by
    /// get_strength_rank_value.
    /// </summary>
    [SerializeField] private float[] m_strength_rank_values;
    /// <summary>
    /// Percentage bonuses for ranks counted from 1. get_coin_increase_rank_value turns an entry of
    /// 25 into a multiplier of 1.25.
    /// </summary>
    [SerializeField] private float[] m_coin_increase_rank_values;

    /// <summary>
    /// Rest height, recorded in init. Every lift ends here, and lowering stops at this height minus
    /// the claw's drop distance.
    /// </summary>
    private float m_start_y_value;
    /// <summary>
    /// Height the current vertical state moves toward. MOVE_DOWN, MOVE_RAISE and both claw change
    /// states read it.
    /// </summary>
    private float m_target_y_value;



    //Metrics
    private int m_times_moved_claw = 0;
    /// <summary>
    /// The start copies are taken at load, so has_moved_this_game and has_grabbed_this_game can
    /// tell whether the counts changed since then.
    /// </summary>
    private int m_start_times_moved = 0;
    private int m_times_grabbed = 0;
    private int m_start_times_grabbed = 0;
    
    /// <summary>
    /// How many entries of m_first_grabs_modifiers have been used. It is saved, so the sequence
    /// continues across sessions.
    /// </summary>
    private int m_modified_grab_count = 0;

    /// <summary>
    /// Set by drop_claw and cleared when an item slips or the claw returns. register_held_item
    /// accepts items only while it is set.
    /// </summary>
    private bool m_can_pickup = false;
    /// <summary>
    /// Set once the close-to-basket tip has been shown, so it is shown at most once. It is saved.
    /// </summary>
    private bool m_displayed_grabbed_message = false;

    /// <summary>
    /// Grab presses refused in a row because the claw was over the basket. Any accepted drop resets
    /// it.
    /// </summary>
    private int m_number_of_grabs_over_basket = 0;

    //to call functions when a claw movement is completed
    private PrizeClawManager.ClawCallback[] m_claw_event_handlers;

    /// <summary>
    /// States of the per-frame machine. update has no case for MOVE_CANNOT_GRAB, MOVE_WAITING or
    /// MOVE_STOPPED, so the claw holds still in those until a coroutine, an Invoke or a caller
    /// changes the state.
    /// </summary>
    private enum MovementEnum
    {
        MOVE_NONE,
        MOVE_MOVING,
        MOVE_RAISE,
        MOVE_DOWN,
        MOVE_CANNOT_GRAB,
        MOVE_WAITING,
        MOVE_WAITING_FOR_GRAB,
        MOVE_WAITING_FOR_DROP,
        MOVE_MOVING_TO_BASKET,
        MOVE_MOVING_TO_SPOT,
        MOVE_STOPPED,
        MOVE_PAUSED,
        MOVE_CLAW_CHANGE_UP,
        MOVE_CLAW_CHANGE_DOWN,
    };

    private MovementEnum m_moving = MovementEnum.MOVE_NONE;
    /// <summary>
    /// The state that pause_movement interrupted, or MOVE_NONE when nothing is paused. Only the
    /// first pause is recorded, so pausing twice cannot overwrite the saved state with MOVE_PAUSED.
    /// </summary>
    private MovementEnum m_paused_movement = MovementEnum.MOVE_NONE;
    /// <summary>
    /// Set from outside through set_grab_allowed. While false, drop_claw never lowers the claw and
    /// the grab button stays disabled.
    /// </summary>
    private bool m_can_grab = true;
    private Player m_player;
    private GameObject m_object_container;
    /// <summary>
    /// First instance created; Awake sets it.
    /// </summary>
    private static PrizeClawManager s_instance = null;

    // pre-level items only
    private float[] m_item_weights;

    // Go To Position variables
    private ClawCallback m_go_to_position_callback = null; 
    /// <summary>
    /// Destination and optional callback for MOVE_MOVING_TO_SPOT, both set by go_to_position.
    /// </summary>
    private Vector3 m_go_to_position = Vector3.zero;

    /// <summary>
    /// Local position of the default claw under m_claw_parent, recorded in init. It is added to
    /// each new claw's own local position so the clones sit where the default claw sits.
    /// </summary>
    private Vector3 m_claw_local_position_offset = Vector3.zero;

    //UFO Claw
    private bool m_is_using_ufo = false;
    /// <summary>
    /// Set only while a claw without a rope attachment point is active. The mesh is held at a fixed
    /// height over the claw, and the emitter runs from drop_claw until the lift reaches the top.
    /// </summary>
    private MeshFilter m_ufo_mesh_filter;
    private ParticleEmitter m_ufo_tractor_beam_effect;

    //extra drop move speed variables
    private float m_current_move_speed = MOVE_SPEED;
    /// <summary>
    /// Horizontal speeds actually used. toggle_weak_grab_point_testing switches them between the
    /// normal and the CHEAT constants.
    /// </summary>
    private float m_current_return_speed = RETURN_SPEED;

    //joystick
    private JoystickManager m_joystick_manager;

    // drop variables
    private float m_lift_fail_drop_height = 0f;
    /// <summary>
    /// Slip plan picked by do_fall_check for a failed grab. Each failed test sets exactly one of
    /// the three flags (or a top slip as a fallback), and each flag is cleared when its slip fires.
    /// </summary>
    private float m_return_fail_drop_distance_sq = 0f;
    private bool m_drop_during_lift = false;
    private bool m_drop_at_top = false;
    private bool m_drop_during_return = false;

    // bonuses
    private bool m_strong_claw_active = false;
    /// <summary>
    /// Either bonus makes the next fall check succeed. The strong claw is turned off after the next
    /// delivered prize, while the tractor beam stays until enable_tractor_beam(false).
    /// </summary>
    private bool m_tractor_beam_active = false;

    /// <summary>
    /// Multiplies every horizontal speed and divides the lowering time of a clean grab.
    /// </summary>
    private float m_fast_claw_factor = 1.0f; //this is used for the fast claw debuff

    // devel
    private float m_weak_grab_testing_stall_timer = 0f;
    /// <summary>
    /// Debug mode: every grab succeeds, the claw stays at the top for this many seconds, then
    /// returns.
    /// </summary>
    private const float WEAK_GRAB_TEST_DURATION = 3f;
    private bool m_use_weak_grab_points_only = false;

    /// <summary>
    /// Speeds used only while weak grab testing is on.
    /// </summary>
    private const float CHEAT_MOVE_SPEED = 0.4f;
    private const float CHEAT_RETURN_SPEED = 1.2f;

    /// <summary>
    /// The first instance becomes the singleton. A later one logs an error but stays alive, and
    /// get_instance never returns it.
    /// </summary>
    public void Awake()
    {
        if (!s_instance)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one PrizeClawManager in scene!");
        }
    }

    public static PrizeClawManager get_instance()
    {
        return s_instance;
    }

    /// <summary>
    /// On low-performance devices the claw and rope lose their rigidbody and collider and are
    /// reparented under this object, so they simply follow it. On other devices the claw and each
    /// direct child of the rope become non-kinematic so they can swing under physics.
    /// </summary>
    public void Start()
    {
        ScalabilityManager.DeviceCategories current_device = ScalabilityManager.instance.current_device_category;
        
        if (current_device == ScalabilityManager.DeviceCategories.LowPerformance)
        {
            Destroy(m_claw_parent.rigidbody);
            Destroy(m_claw_parent.collider);

            m_claw_parent.parent = transform;
            m_rope.transform.parent = transform;
        }
        else
        {
            m_claw_parent.rigidbody.isKinematic = false;
            foreach (Transform child in m_rope.transform)
            {
                child.rigidbody.isKinematic = false;
            }
        }
    }

    /// <summary>
    /// Must run before update and before any event registration. It creates the handler array and
    /// the object container at the claw's grab point, records the rest height, and hooks pause and
    /// unpause to UI panel changes. Without a default claw it logs an error and returns before any
    /// of the setup that follows.
    /// </summary>
    public void init(Player player, GameUIManager game_ui_manager)
    {
        // One multicast delegate per event. Until this runs, register_claw_event_handler and
        // activate_event do nothing.
        m_claw_event_handlers = new ClawCallback[(int)PrizeClawManager.ClawEventEnum.CLAW_SIZE];

        m_current_claw = m_machine_default_claw;

        if (!m_current_claw)
        {
            Debug.LogError("No Claw hooked up to manager!");
            return;
        }

        if (!m_claw_parent)
        {
            m_claw_parent = this.transform;
        }

        m_claw_local_position_offset = m_current_claw.transform.localPosition;

        if (m_rope)
        {
            m_rope.init();
        }

        // Held items are parented here, so shaking this single transform shakes whatever the claw
        // holds, and releasing means emptying its children.
        m_object_container = new GameObject();
        m_object_container.name = "object_container";
        m_object_container.transform.parent = m_claw_parent;
        m_object_container.transform.position = m_current_claw.get_grab_position().position;
        m_object_container.transform.localRotation = Quaternion.identity;
        m_object_container.transform.localScale = Vector3.one;

        m_player = player;
        if (!m_player)
        {
            Debug.LogError("Player null in Prize Claw!");
        }

        if (!m_far_right)
        {
            Debug.LogError("Far Right Boundary corner in PrizeClaw not set up!");
        }
        if (!m_near_left)
        {
            Debug.LogError("Near Left Boundary corner in PrizeClaw not set up!");
        }
        if (!m_over_basket)
        {
            Debug.LogError("Over Basket location in PrizeClaw not set up!");
        }

        // The rest height is this object's height at the time init runs.
        m_start_y_value = transform.position.y;

        // register to pause claw when the shop is open
        game_ui_manager.register_panel_change_delegate(this.pause_movement, GameUIManager.PanelChange.PANEL_ALL);
        game_ui_manager.register_panel_change_delegate(this.unpause_movement, GameUIManager.PanelChange.PANEL_MAIN);
        game_ui_manager.register_panel_change_delegate(this.unpause_movement, GameUIManager.PanelChange.PANEL_SUB_MENU);

        // A slip and a return both close the pickup window and release whatever is still in the
        // container.
        this.register_claw_event_handler(reset_can_pickup, ClawEventEnum.CLAW_DROPPED_ITEM);
        this.register_claw_event_handler(reset_can_pickup, ClawEventEnum.CLAW_RETURNED);
        this.register_claw_event_handler(drop_possibly_held_items, ClawEventEnum.CLAW_DROPPED_ITEM);
        this.register_claw_event_handler(drop_possibly_held_items, ClawEventEnum.CLAW_RETURNED);

        m_joystick_manager = JoystickManager.get_instance();
    }

    /// <summary>
    /// Weights indexed by the integer value of ItemBase.ItemWeight. do_fall_check reads any index
    /// past the end as 0.
    /// </summary>
    public void init_item_weights(float[] item_weights)
    {
        m_item_weights = item_weights;
    }

    protected float[] get_item_weights()
    {
        return m_item_weights;
    }
    
    protected float[] get_first_session_grab_modifiers()
    {
        return m_first_grabs_modifiers;
    }


    /// <summary>
    /// Queues a switch instead of swapping at once. Asking for the active index cancels any pending
    /// request; any other index is stored and CLAW_SWITCH_REQUEST fires. If the game paused during
    /// a claw change, the swap happens right away: the claw is placed at the top of the change
    /// lift, the new claw goes in, and the saved state becomes MOVE_CLAW_CHANGE_DOWN so unpausing
    /// lowers it to rest.
    /// </summary>
    public void switch_claw(int index)
    {
        if (m_current_claw_idx == index)
        {
            m_claw_to_switch_to = PrizeClawManager.NO_CLAW_INDEX;
        }
        else
        {
            m_claw_to_switch_to = index;

            activate_event(PrizeClawManager.ClawEventEnum.CLAW_SWITCH_REQUEST);

            if (m_paused_movement == MovementEnum.MOVE_CLAW_CHANGE_DOWN || m_paused_movement == MovementEnum.MOVE_CLAW_CHANGE_UP)
            {
                m_paused_movement = MovementEnum.MOVE_CLAW_CHANGE_DOWN;

                Vector3 new_position = transform.position;
                new_position.y = m_start_y_value + CLAW_CHANGE_OFFSET;
                transform.position = new_position;
                m_target_y_value = m_start_y_value;

                this.change_to_new_claw();
            }
        }
    }

    /// <summary>
    /// Runs on idle or moving frames while the main panel shows. It starts the lift with a target
    /// one offset above the current height: rest 2.0 gives a target of 3.0.
    /// </summary>
    private void check_for_claw_switch()
    {
        if (!claw_change_is_valid())
        {
            return;
        }

        this.m_moving = MovementEnum.MOVE_CLAW_CHANGE_UP;
        this.m_target_y_value = transform.position.y + CLAW_CHANGE_OFFSET;
    }

    private bool claw_change_is_valid()
    {
        return this.m_claw_to_switch_to != PrizeClawManager.NO_CLAW_INDEX;
    }

    /// <summary>
    /// Clears the request after toggling, so each request swaps only once.
    /// </summary>
    private void change_to_new_claw()
    {
        this.toggle_claw(m_claw_to_switch_to);
        m_claw_to_switch_to = PrizeClawManager.NO_CLAW_INDEX;
    }

    /// <summary>
    /// Replaces the active claw and carries over the held item and the per-scene claw data. Passing
    /// the active index, or any index outside the array, goes back to the default claw. Another
    /// valid index instantiates that prefab under m_claw_parent, after hiding the default claw or
    /// destroying the previous clone. An empty prefab array makes the call return at once.
    /// </summary>
    public void toggle_claw(int index)
    {
        if (m_unlockable_prize_claws != null && m_unlockable_prize_claws.Length == 0)
        {
            return;
        }

        // Read before the old claw goes away, so it can be handed to the new one below.
        ItemBase item_currently_in_basket = m_current_claw.get_held_item();

        // clean up old claw
        if (m_is_using_ufo)
        {
            // Only a clone can be a UFO claw, so it is destroyed outright, together with its mesh,
            // which is positioned separately. The rope is turned back on.
            Destroy(m_current_claw.gameObject);

            // destroy UFO mesh separately because it is not a child of the effective claw any longer
            Destroy(m_ufo_mesh_filter.gameObject);

            m_ufo_mesh_filter = null;
            m_ufo_tractor_beam_effect = null;
            m_rope.set_rope_enabled(true);

            m_is_using_ufo = false;
        }

        GameBase game_base = GameBase.get_instance();

        // The outgoing claw saves its state under the current scene number. The incoming claw
        // loads under the same number at the end of this method.
        if (game_base && m_current_claw)
        {
            m_current_claw.save_instance_data(game_base.get_scene_number());
        }

        if (MathHelper.within(index, 0, m_unlockable_prize_claws.Length))
        {
            if (m_unlockable_prize_claws[index])
            {
                // Picking the active claw again switches back to the default claw.
                if (m_current_claw_idx == index)
                {
                    GameObject.Destroy(m_current_claw.gameObject);

                    m_current_claw = m_machine_default_claw;
                    m_current_claw.gameObject.SetActiveRecursively(true);
                    m_current_claw_idx = -1;
                }
                else
                {
                    // The default claw is only hidden, so it can be reactivated later; a previous
                    // clone is destroyed.
                    if (m_current_claw_idx == -1)
                    {
                        // deactivate default claw (if necessary)
                        m_current_claw.gameObject.SetActiveRecursively(false);
                    }
                    else
                    {
                        GameObject.Destroy(m_current_claw.gameObject);
                    }

                    PrizeClaw new_claw = (PrizeClaw)GameObject.Instantiate(m_unlockable_prize_claws[index]);

                    // A claw without a rope attachment point is treated as the UFO claw: it keeps
                    // the default claw's height, the rope is turned off, and its mesh and emitter
                    // are stored so update and drop_claw can drive them.
                    if (new_claw.get_rope_attachment_point() == null)
                    {
                        // Do not change this
                        Vector3 position = new_claw.transform.localPosition + m_claw_local_position_offset;
                        Vector3 scale = new_claw.transform.localScale;

                        // Y comes only from the offset, so the prefab's own local Y is dropped
                        // here, unlike in the rope claw branch.
                        position.y = m_claw_local_position_offset.y;

                        new_claw.transform.parent = m_claw_parent;
                        new_claw.transform.localPosition = position;
                        new_claw.transform.localScale = scale;

                        // hacky way to get a container for our mesh and particle systems
                        m_ufo_mesh_filter = new_claw.GetComponentInChildren<MeshFilter>();
                        
                        if (m_ufo_mesh_filter)
                        {
                            m_ufo_tractor_beam_effect = m_ufo_mesh_filter.GetComponentInChildren<ParticleEmitter>();
                        }
                        else
                        {
                            Debug.LogWarning("Could not find UFO claw mesh filter!");
                        }

                        m_rope.set_rope_enabled(false);
                        m_is_using_ufo = true;
                    }
                    else
                    {
                        // The values are read before reparenting and written back as local values.
                        // Reparenting keeps the world position and changes the local one, so this
                        // restores the prefab's own local transform relative to m_claw_parent.
                        Quaternion rotation = new_claw.transform.localRotation;

                        // Do not change this
                        Vector3 position = new_claw.transform.localPosition + m_claw_local_position_offset;
                        Vector3 scale = new_claw.transform.localScale;

                        new_claw.transform.parent = m_claw_parent;
                        new_claw.transform.localRotation = rotation;
                        new_claw.transform.localPosition = position;
                        new_claw.transform.localScale = scale;
                    }

                    m_current_claw = new_claw;
                    m_current_claw_idx = index;
                }
            }
        }
        else
        {
            if (m_current_claw && m_current_claw != m_machine_default_claw)
            {
                GameObject.Destroy(m_current_claw.gameObject);
            }

            m_current_claw = m_machine_default_claw;
            m_current_claw.gameObject.SetActiveRecursively(true);
            m_current_claw_idx = -1;
        }

        // Moves the container to the new claw's grab point, so held items follow the new claw.
        m_object_container.transform.position = m_current_claw.get_grab_position().position;

        // reattach an object, if the player switched claws midflight
        if (item_currently_in_basket)
        {
            m_current_claw.set_held_item(item_currently_in_basket);
            m_current_claw.play_animation("close");
        }

        // The UFO claw has no attachment point, so the rope is reset to null for it.
        m_rope.reset_attachment_point(m_current_claw.get_rope_attachment_point());

        if (game_base)
        {
            m_current_claw.load_instance_data(game_base.get_scene_number());
        }

       
        // A swap during the drop wait clears any saved pause. If the main panel is hidden, the
        // claw is parked in MOVE_PAUSED with the new claw open; unpause_movement or allow_movement
        // later resumes it as MOVE_NONE.
        if (m_moving == MovementEnum.MOVE_WAITING_FOR_DROP)
        {
            this.m_paused_movement = MovementEnum.MOVE_NONE;
            GameUIManager game_ui_manager = GameUIManager.get_instance();

            // pause the claw if the level scene is hidden.  Main cause of switching claws during drop is IAP celebrity claw
            if (game_ui_manager && !game_ui_manager.is_main_panel_active())
            {
                m_moving = MovementEnum.MOVE_PAUSED;
                m_current_claw.play_animation("open");
            }
        }
        else if (m_paused_movement == MovementEnum.MOVE_WAITING_FOR_GRAB)
        {
            // Closing the new claw lets the resumed MOVE_WAITING_FOR_GRAB state see the close
            // animation it waits for.
            m_current_claw.play_animation("close");
        }
    }

    public int get_current_claw_idx()
    {
        return this.m_current_claw_idx;
    }

    /// <summary>
    /// The owner calls this once per frame with the joystick direction. It advances only the
    /// current state, then keeps the UFO mesh over the claw and updates the rope. Only the idle and
    /// moving states read move_direction or start a pending claw switch.
    /// </summary>
    public void update(Vector2 move_direction, BonusManager bonus_manager)
    {
        switch (m_moving)
        {
            case MovementEnum.MOVE_NONE:
            case MovementEnum.MOVE_MOVING:
                handle_movement(move_direction, bonus_manager);

                // allow claw switching after movement is handled
                GameUIManager game_ui_manager = GameUIManager.get_instance();

                // A queued claw switch starts only while the main panel shows, after this frame's
                // movement.
                if (game_ui_manager && game_ui_manager.is_main_panel_active())
                {
                    this.check_for_claw_switch();
                }
                break;
            case MovementEnum.MOVE_MOVING_TO_BASKET: 
                handle_move_to_basket();
                break;
            case MovementEnum.MOVE_MOVING_TO_SPOT:
                handle_move_to_spot();
                break;
            case MovementEnum.MOVE_DOWN:
                // Lowers at VERTICAL_SPEED until it reaches the target. set_target_y_position or
                // register_held_item can raise the target during the descent so the claw stops on
                // an item.
                if (transform.position.y > m_target_y_value)
                {
                    transform.Translate(0, (-1.0f) * Time.deltaTime * VERTICAL_SPEED, 0);
                }
                else
                {
                    // At the bottom, the claw's item selection runs as a coroutine while it
                    // closes. The next state waits for that close animation.
                    StartCoroutine(m_current_claw.delayed_select_grab_item(true));
                    m_moving = MovementEnum.MOVE_WAITING_FOR_GRAB;
                    m_current_claw.play_animation("close");
                }
                break;
            // Rises toward the rest height. With a lift slip planned, the item is dropped the
            // first frame the height passes m_lift_fail_drop_height, and the flag is cleared so
            // the slip fires once.
            case MovementEnum.MOVE_RAISE:
                if (transform.position.y < m_target_y_value)
                {
                    transform.Translate(0, 1.0f * Time.deltaTime * VERTICAL_SPEED, 0);

                    if (m_drop_during_lift)
                    {
                        if (transform.position.y >= m_lift_fail_drop_height)
                        {
                            drop_item_due_to_failure();
                            m_drop_during_lift = false;
                        }
                    }
                }
                else
                {
                    // The beam stops as soon as the lift reaches the top.
                    if (m_ufo_tractor_beam_effect)
                    {
                        m_ufo_tractor_beam_effect.emit = false;
                    }

                    ItemBase current_held_item = m_current_claw.get_held_item();

                    // end movement here if we are using weak grab point debug feature 
                    if (m_use_weak_grab_points_only)
                    {
                        // In weak grab testing the claw holds at the top. The MOVE_PAUSED case
                        // then counts WEAK_GRAB_TEST_DURATION before sending it home.
                        this.m_moving = MovementEnum.MOVE_PAUSED;
                    }
                    // if grab failed at top, drop immediately
                    else if (m_drop_at_top)
                    {
                        drop_item_due_to_failure();
                        m_drop_at_top = false;
                    }
                    // fall check if you were unable to hold objects at the top 
                    else if (current_held_item && !current_held_item.is_collected_at_top())
                    {
                        // check to see if the item was dropped on the way up
                        if (!this.m_current_claw.get_did_dropped_prize())
                        {
                            // An item that is still held and is not collected at the top gets
                            // carried home: the claw stops, waits RETURN_SPEED seconds (0.5) plus
                            // any pause, then heads for the basket.
                            m_moving = MovementEnum.MOVE_STOPPED;
                            StartCoroutine(wait_for_return(RETURN_SPEED));
                        }
                    }
                    // if item is at top, auto collect without moving
                    else
                    {
                        // An item collected at the top is redeemed on the spot without travelling
                        // home, and CLAW_RETURNED fires as if it had. The claw goes idle whether
                        // or not anything was held.
                        if (current_held_item && !m_current_claw.get_did_dropped_prize())
                        {
                            m_current_claw.increase_grab_attempts(current_held_item, true);
                            m_current_claw.reset_tagged_item_list();

                            current_held_item.set_can_be_redeemed(true);
                            current_held_item.resolve_object();

                            FXManager fx_manager = FXManager.get_instance();

                            if (fx_manager)
                            {
                                fx_manager.activate_fx(FXManager.FXTypes.FX_COIN_COLLECTED, current_held_item.transform.position, 0.5f, 0.0f, 0.0f);
                            }

                            activate_event(ClawEventEnum.CLAW_RETURNED);

                            m_current_claw.play_animation("open");
                        }

                        m_moving = MovementEnum.MOVE_NONE;
                    }
                }
                break;
            case MovementEnum.MOVE_WAITING_FOR_GRAB:
                if (m_current_claw.done_waiting_for_animation("close"))
                {   
                    FXManager fx_manager = FXManager.get_instance();

                    // last ditch effort to give the player a coin if they didn't actually catch anything with the claw
                    if (m_current_claw && !m_current_claw.is_holding_something())
                    {
                        // The fallback coin is recorded as a failed grab. It then counts as the
                        // held item for the effects below and for the fall check in raise_claw.
                        spawn_coin_and_attach_to_claw();
                    }

                    if (fx_manager != null && m_current_claw != null)
                    {
                        ItemBase held_item = m_current_claw.get_held_item();
                        if (held_item != null)
                        {
                            // Only heavy and very heavy items get a pickup effect, played at the
                            // grab point.
                            if (held_item.get_item_weight() == ItemBase.ItemWeight.HEAVY)
                            {
                                fx_manager.activate_fx(FXManager.FXTypes.FX_HEAVY_PICKUP, m_current_claw.get_grab_position().position, 1.0f, 0, 0);
                            }
                            else if (held_item.get_item_weight() == ItemBase.ItemWeight.VERY_HEAVY)
                            {
                                fx_manager.activate_fx(FXManager.FXTypes.FX_VERY_HEAVY_PICKUP, m_current_claw.get_grab_position().position, 1.0f, 0, 0);
                            }
                        }
                    }

                    // raise_claw runs the fall check, so the grab outcome is already decided when
                    // the CLAW_GRABBED handlers run.
                    raise_claw();
                    activate_event(ClawEventEnum.CLAW_GRABBED);
                }
                break;
            case MovementEnum.MOVE_WAITING_FOR_DROP:
                // The claw goes idle once either open animation has finished.
                if (m_current_claw.done_waiting_for_animation("open") || 
                    m_current_claw.done_waiting_for_animation("open_full"))
                {
                    m_moving = MovementEnum.MOVE_NONE;
                }
                break;
            case MovementEnum.MOVE_PAUSED:

                // if devel
                if (m_use_weak_grab_points_only)
                {
                    // The timer only runs while the debug mode holds the claw paused; it resets
                    // after each return.
                    m_weak_grab_testing_stall_timer += Time.deltaTime;

                    // trigger drop
                    if (m_weak_grab_testing_stall_timer >= WEAK_GRAB_TEST_DURATION)
                    {
                        m_weak_grab_testing_stall_timer = 0f;

                        m_moving = MovementEnum.MOVE_STOPPED;
                        StartCoroutine(wait_for_return(RETURN_SPEED));
                    }
                }
                break;
            // Once the claw is above the lift target, the new claw is swapped in and lowered back
            // to the rest height. CLAW_SWITCH fires when it lands.
            case MovementEnum.MOVE_CLAW_CHANGE_UP:
                if (transform.position.y < m_target_y_value)
                {
                    transform.Translate(0, 1.0f * Time.deltaTime * VERTICAL_SPEED, 0);
                }
                else
                {
                    change_to_new_claw();

                    m_target_y_value = m_start_y_value;
                    m_moving = MovementEnum.MOVE_CLAW_CHANGE_DOWN;
                }
                break;
            case MovementEnum.MOVE_CLAW_CHANGE_DOWN:
                if (transform.position.y > m_target_y_value)
                {
                    transform.Translate(0, (-1.0f) * Time.deltaTime * VERTICAL_SPEED, 0);
                }
                else
                {
                    m_moving = MovementEnum.MOVE_NONE;
                    activate_event(ClawEventEnum.CLAW_SWITCH);
                }
                break;
        }

        // Move UFO mesh filter to correct position
        if (m_ufo_mesh_filter)
        {
            // X and Z follow the active claw every frame, while Y stays fixed.
            m_ufo_mesh_filter.transform.position = new Vector3(m_current_claw.transform.position.x, UFO_MESH_FILTER_POSITION_Y, m_current_claw.transform.position.z);
        }

        // Update rope (by rigidbody)
        if (m_rope)
        {
            m_rope.update();
        }
    }

    /// <summary>
    /// Spawns a coin worth the value at coin index 0, places it at the grab point inside the
    /// container and attaches it as the claw's chosen object. A spawned object without ItemBase is
    /// destroyed instead.
    /// </summary>
    private void spawn_coin_and_attach_to_claw()
    {
        Spawner spawner = Spawner.get_instance();
        GameClawz game = GameBase.get_instance() as GameClawz;

        if (spawner != null && game != null)
        {
            int coin_index = 0;
			GameObject new_object = spawner.spawn_coin(game.get_coin_value_from_index(coin_index), false);

			ItemBase item = new_object.GetComponent<ItemBase>();

			if (item != null)
            {
				item.transform.position = m_current_claw.get_grab_position().position;
				item.transform.parent = m_object_container.transform;

                m_current_claw.attach_chosen_object(item, true);

                track_grab_event(false, item);
            }
            else
            {
                Destroy(new_object);
            }
        }
    }

    /// <summary>
    /// Moves the claw toward the return target at the return speed, clamped to the play area. With
    /// a return slip planned, the item drops once the squared horizontal distance to m_near_left
    /// falls to the stored threshold, and MOVE_CANNOT_GRAB stops later return steps until
    /// allow_movement. Example: a starting distance of 1.0 gives a threshold of 0.4489, so the slip
    /// happens at 0.67 units. Once the claw is within about 0.032 units, it waits 0.4 s before
    /// releasing.
    /// </summary>
    private void handle_move_to_basket()
    {
        // see if we need to drop the item on the way back
        if (m_drop_during_return)
        {
            Vector3 vector_to_near_left = m_near_left.position - transform.position;
            vector_to_near_left.y = 0f;
            if (vector_to_near_left.sqrMagnitude <= m_return_fail_drop_distance_sq)
            {
                drop_item_due_to_failure();
                m_moving = MovementEnum.MOVE_CANNOT_GRAB;
                m_drop_during_return = false;
            }
        }

        Vector3 vector_to_destination = get_return_target_vector();
        if (vector_to_destination.sqrMagnitude <= DESTINATION_MOVE_TOLERANCE)
        {
            // allow the player time to see the claw is above the dropper prior to the prize being released
            m_moving = MovementEnum.MOVE_WAITING;
            StartCoroutine(wait_to_drop_prize(0.4f));
        }
        else
        {
            vector_to_destination.Normalize();
            float distance_moved = m_current_return_speed * m_fast_claw_factor * Time.deltaTime;

            Vector3 movement = Vector3.zero;
            movement.y = transform.position.y;
            movement.x = Mathf.Clamp(transform.position.x + vector_to_destination.x * distance_moved, m_near_left.position.x, m_far_right.position.x);
            movement.z = Mathf.Clamp(transform.position.z + vector_to_destination.z * distance_moved, m_near_left.position.z, m_far_right.position.z);
            transform.position = movement;
        }
    }

    /// <summary>
    /// After the delay it opens the claw to release the prize and fires CLAW_RETURNED, which runs
    /// the handlers init registered. It then stops the crane sound, uses up an active strong claw
    /// bonus, and waits for the open animation before going idle.
    /// </summary>
    private IEnumerator wait_to_drop_prize(float time)
    {
        yield return new WaitForSeconds(time);

        m_current_claw.play_drop_prize(true);
        activate_event(ClawEventEnum.CLAW_RETURNED);

        SoundManager sound_mgr = SoundManager.get_instance();
        if (sound_mgr)
        {
            sound_mgr.stop_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE);
        }

        // disable strong claw bonus
        if (m_strong_claw_active)
        {
            m_strong_claw_active = false;

            BonusManager bonus_manager = BonusManager.get_instance();
            if (bonus_manager)
            {
                bonus_manager.disable_strong_claw_bonus();
            }
        }

        m_moving = MovementEnum.MOVE_WAITING_FOR_DROP;
    }

    /// <summary>
    /// Unlike player moves and the return trip, this path is not clamped. On arrival a callback, if
    /// one is set, takes over but the state stays MOVE_MOVING_TO_SPOT, so the callback runs again
    /// every frame until something changes m_moving. With no callback the claw goes idle.
    /// </summary>
    private void handle_move_to_spot()
    {
        Vector3 vector_to_destination = m_go_to_position - transform.position;
        vector_to_destination.y = 0f;

        if (vector_to_destination.sqrMagnitude <= DESTINATION_MOVE_TOLERANCE)
        {
            if (m_go_to_position_callback != null)
            {
                m_go_to_position_callback();
            }
            else
            {
                m_moving = MovementEnum.MOVE_NONE;
            }

            SoundManager sound_mgr = SoundManager.get_instance();

            if (sound_mgr)
            {
                sound_mgr.stop_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE);
            }
        }
        else
        {
            vector_to_destination.Normalize();
            float distance_moved = m_current_move_speed * m_fast_claw_factor * Time.deltaTime;

            Vector3 movement = Vector3.zero;
            movement.y = transform.position.y;
            movement.x = transform.position.x + vector_to_destination.x * distance_moved;
            movement.z = transform.position.z + vector_to_destination.z * distance_moved;
            transform.position = movement;
        }
    }

    /// <summary>
    /// Refreshes the grab button every frame. It is enabled only if grabbing is allowed, the bonus
    /// manager allows it (or there is no bonus manager), and the claw is past m_over_basket on X or
    /// Z. Input with a squared length over 0.5 (a magnitude of about 0.71) moves the claw. The
    /// first such frame from idle counts a move and starts the looping crane sound, and releasing
    /// the stick stops it.
    /// </summary>
    private void handle_movement(Vector2 move_direction, BonusManager bonus_manager)
    {
        set_grab_enabled(m_can_grab &&
                         ((bonus_manager != null) ? bonus_manager.can_spawn_or_grab_item() : true) &&
                         (transform.position.x > m_over_basket.position.x ||
                         transform.position.z > m_over_basket.position.z));

        if (move_direction.sqrMagnitude > 0.5f)
        {
            if (m_moving == MovementEnum.MOVE_NONE)
            {
                m_moving = MovementEnum.MOVE_MOVING;
                ++m_times_moved_claw;

                SoundManager sound_mgr = SoundManager.get_instance();

                if (sound_mgr)
                {
                    sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE, true);
                }
            }

            // Joystick X moves world X and joystick Y moves world Z, and each axis is clamped on
            // its own. With near-left X 0 and far-right X 2, a step to 2.05 stays at 2.
            float movement_speed = m_current_move_speed * m_fast_claw_factor;
            float distance_moved = movement_speed * Time.deltaTime;
            Vector3 movement = Vector3.zero;
            movement.y = transform.position.y;
            movement.x = Mathf.Clamp(transform.position.x + move_direction.x * distance_moved, m_near_left.position.x, m_far_right.position.x);
            movement.z = Mathf.Clamp(transform.position.z + move_direction.y * distance_moved, m_near_left.position.z, m_far_right.position.z);
            transform.position = movement;
        }
        else if (m_moving == MovementEnum.MOVE_MOVING)
        {
            m_moving = MovementEnum.MOVE_NONE;

            SoundManager sound_mgr = SoundManager.get_instance();
            if (sound_mgr)
            {
                sound_mgr.stop_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE);
            }
        }
    }

    //to call functions when a claw movement is completed
    public void register_claw_event_handler(ClawCallback cb, ClawEventEnum claw_event)
    {
        // Ignored before init creates the array and for CLAW_SIZE, which has no slot. A callback
        // registered twice runs twice.
        if (m_claw_event_handlers != null && claw_event != PrizeClawManager.ClawEventEnum.CLAW_SIZE)
        {
            m_claw_event_handlers[(int)claw_event] += cb;
        }
    }

    public void unregister_claw_event_handler(ClawCallback cb, ClawEventEnum claw_event)
    {
        // Removes one registration of the callback from that event; the same guards apply as for
        // registering.
        if (m_claw_event_handlers != null && claw_event != PrizeClawManager.ClawEventEnum.CLAW_SIZE)
        {
            m_claw_event_handlers[(int)claw_event] -= cb;
        }
    }

    public void set_grab_allowed(bool can_grab)
    {
        m_can_grab = can_grab;
    }

    /// <summary>
    /// Only works while idle or moving. With grabs allowed and a player set, one of three cases
    /// applies. With a consumable and the claw past the basket, it spends one and starts MOVE_DOWN
    /// toward the rest height minus the claw's drop distance. Over the basket it counts the refusal
    /// and shows the close-to-basket tip on the third in a row, once ever. With no consumables it
    /// shows the out-of-consumables screen unless a popup or interstitial is pending.
    /// </summary>
    public void drop_claw()
    {
        if (m_moving != MovementEnum.MOVE_NONE && m_moving != MovementEnum.MOVE_MOVING)
        {
            return;
        }

        SoundManager sound_mgr = SoundManager.get_instance();

        m_can_pickup = true;

        if (m_can_grab && m_player)
        {
            if (m_player.has_consumables())
            {
                if (transform.position.x > m_over_basket.position.x || transform.position.z > m_over_basket.position.z)
                {
                    m_player.decrement_current_consumable(1);
                    // Rest height 2.0 with a drop distance of 1.5 gives a target of 0.5.
                    m_target_y_value = m_start_y_value - m_current_claw.get_drop_distance();
                    m_moving = MovementEnum.MOVE_DOWN;

                    // Disable grab button
                    set_grab_enabled(false);

                    // You can only respawn if the claw hasn't grabbed this round
                    activate_event(ClawEventEnum.CLAW_LOWERING);

                    // reset must track that the user fell far from the dropper
                    m_number_of_grabs_over_basket = 0;

                    // The count rises here, before the grab resolves, so a claw swap or pause
                    // during the grab still counts it.
                    m_times_grabbed++; // increment count here, in case the player switches claws or pauses prior to "successful grab"

                    if (m_ufo_tractor_beam_effect)
                    {
                        m_ufo_tractor_beam_effect.emit = true;
                    }

                    if (sound_mgr)
                    {
                        sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_CLAW_DROP, false);
                    }
                }
                else
                {
                    if (!m_displayed_grabbed_message)
                    {
                        if (++m_number_of_grabs_over_basket >= 3)
                        { 
                            GameUIManager game_ui_manager = GameUIManager.get_instance();

                            if (game_ui_manager)
                            {
                                game_ui_manager.display_help_message(HelpTipItem.HelpItemTypes.CLOSE_TO_BASKET);
                            }

                            m_displayed_grabbed_message = true;
                        }
                    }

                    if (sound_mgr)
                    {
                        sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_OUT_OF_GRABS, false);
                    }
                }
            }
            else
            {
                if (sound_mgr)
                {
                    sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_OUT_OF_GRABS, false);
                }

                GameUIManager game_ui_manager = GameUIManager.get_instance();

                if (game_ui_manager && !m_player.is_waiting_for_popup_or_interstitial())
                {
                    game_ui_manager.show_out_of_consumables_screen();
                }
            }
        }
    }

    private void reset_can_pickup()
    {
        m_can_pickup = false;
    }

    /// <summary>
    /// Every lift aims at the rest height. The fall check runs only if the claw holds something at
    /// this point.
    /// </summary>
    private void raise_claw()
    {
        m_target_y_value = m_start_y_value;
        m_moving = MovementEnum.MOVE_RAISE;

        // do fall check
        if (m_current_claw && m_current_claw.is_holding_something())
        {
            do_fall_check();
        }
    }

    /// <summary>
    /// After the delay it also waits out any pause, polling once per fixed step, so a paused claw
    /// does not start its return. A delay of zero or less returns at once and skips the pause wait.
    /// </summary>
    private IEnumerator wait_for_return(float time)
    {
        if (time > 0f)
        {
            yield return new WaitForSeconds(time);
            while (m_moving == MovementEnum.MOVE_PAUSED)
            {
                yield return new WaitForFixedUpdate();
            }
        }

        return_to_basket();
    }

    /// <summary>
    /// Public entry that starts the return. The crane sound plays only if the claw holds something.
    /// </summary>
    public void return_to_basket()
    {
        m_moving = MovementEnum.MOVE_MOVING_TO_BASKET;

        if (m_current_claw && m_current_claw.is_holding_something())
        {
            SoundManager sound_mgr = SoundManager.get_instance();
            if (sound_mgr)
            {
                sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE, true);
            }
        }
    }

    /// <summary>
    /// Decides once per lift whether the held item stays and how it slips. Items collected at the
    /// top, an active strong claw or tractor beam, reaching the miss limit, or weak grab testing
    /// all succeed with the least shake. Otherwise failure_percentage = test / item_weight picks a
    /// slip plan, and time_to_lower_item is set so the item keeps lowering until about the slip
    /// point.
    /// </summary>
    private void do_fall_check()
    {
        if (m_current_claw == null)
            return;

        ItemBase grabbed_item = m_current_claw.get_held_item();
        if (grabbed_item == null)
            return;

        float time_to_lower_item = SUCCESSFUL_GRAB_ITEM_LOWERING_TIME / m_fast_claw_factor;

        if (grabbed_item.is_collected_at_top())
        {
            dangle_held_object(true, MIN_INSTABILITY, time_to_lower_item);
            track_grab_event(true, grabbed_item);
        }
        else
        {
            // bonuses - strong claw
            // bonuses - tractors
			// prevent one item from holding up the whole process
            if (m_strong_claw_active || m_tractor_beam_active || 
                m_num_missed_grabs_cumulative >= m_max_grab_misses_in_a_row || 
                m_use_weak_grab_points_only)
			{
				// These cases skip the grab test; the success also clears the miss count.
				dangle_held_object(true, MIN_INSTABILITY, time_to_lower_item);
				m_num_missed_grabs_cumulative = 0;
				track_grab_event(true, grabbed_item);
			}
			else
            {
                float grab_modifier = 1f;
                // The first grabs use the modifiers in order, one per test; later grabs use 1.
                if (MathHelper.within(m_modified_grab_count, 0, m_first_grabs_modifiers.Length))
                {
                    grab_modifier = m_first_grabs_modifiers[m_modified_grab_count];
                    m_modified_grab_count++;
                }
                uint item_weight_index = (uint)grabbed_item.get_item_weight();
                float item_weight = 0;
                if (item_weight_index < m_item_weights.Length)
                {
                    item_weight = m_item_weights[item_weight_index];
                }
                float test = perform_grab_test(item_weight, get_strength_rank_value(m_current_claw.get_strength_rank()), m_joystick_manager.get_current_joystick_accuracy(), grab_modifier);

                // Worked example: weight 10, roll 6, strength 4 and accuracy 1 give test = 6 - 4 =
                // 2. That makes failure_percentage 0.2 and instability 0.6375 + 0.2 * 0.75 =
                // 0.7875, which is capped to 0.75 below. A roll of 3 gives test -1, a success with
                // instability 0.5625.
                float failure_percentage = test / item_weight;

                float instability = INSTABILITY_FOR_BARELY_SUCCESSFUL_GRAB + failure_percentage * MAX_INSTABILITY;

                // see if grab succeeded
                bool grab_succeeded = (test <= 0);
                if (!grab_succeeded)
                {
                    ++m_num_missed_grabs_cumulative;

                    // drop the item at the farthest height
                    if (failure_percentage >= DROP_IMMEDIATELY_THRESHOLD)
                    {
                        // The slip happens 0.1 above where the lift starts, so the item lowers for
                        // only 0.1 s.
                        m_drop_during_lift = true;
                        m_lift_fail_drop_height = transform.position.y + DROP_MIN_DISTANCE_FROM_END_POINTS;
                        time_to_lower_item = DROP_MIN_DISTANCE_FROM_END_POINTS;
                    }
                    // pick a random height for the failure height drop
                    else if(failure_percentage > DROP_DURING_LIFT_THRESHOLD)
                    {
                        m_drop_during_lift = true;
                        // Random height between 0.1 above the bottom and 0.1 below rest. Lifting
                        // from 0.5 to rest 2.0 gives a range of 0.6–1.9, and lowering lasts the
                        // climb to that height at one unit per second.
                        m_lift_fail_drop_height = UnityEngine.Random.Range(transform.position.y + DROP_MIN_DISTANCE_FROM_END_POINTS, m_start_y_value - DROP_MIN_DISTANCE_FROM_END_POINTS);
                        time_to_lower_item = (m_lift_fail_drop_height - transform.position.y) * VERTICAL_SPEED_INVERSE;
                    }
                    // drop the item at the very top
                    else if(failure_percentage > DROP_AT_TOP_THRESHOLD)
                    {
                        // Lowering lasts the whole lift: a rise distance of 1.5 gives 1.5 s.
                        m_drop_at_top = true;
                        time_to_lower_item = get_rise_distance() * VERTICAL_SPEED_INVERSE;
                    }
                    // pick a random length for the return failure drop distance
                    else
                    {
                        Vector3 vector_to_near_left = m_near_left.position - transform.position;
                        vector_to_near_left.y = 0f;
                        float vector_to_near_left_sqr_mag = vector_to_near_left.sqrMagnitude;

                        // Example: at a distance of 1.0 the slip point is 0.67 away, so
                        // remaining_drop_distance is 0.33 and lowering lasts the rise time plus
                        // 0.33 / 0.32 ≈ 1.03 s at factor 1. A claw closer than 0.45 falls back to
                        // a slip at the top.
                        if (vector_to_near_left_sqr_mag > MIN_BASKET_DISTANCE_DROP_SQ)
                        {
                            m_drop_during_return = true;

                            m_return_fail_drop_distance_sq = vector_to_near_left_sqr_mag * BASKET_DISTANCE_DROP_MULTIPLIER_SQ;
                            float remaining_drop_distance = Mathf.Sqrt(vector_to_near_left_sqr_mag) - Mathf.Sqrt(m_return_fail_drop_distance_sq);

                            time_to_lower_item = get_rise_distance() * VERTICAL_SPEED_INVERSE + remaining_drop_distance / (MOVE_SPEED * m_fast_claw_factor);
                        }
                        else
                        {
                            m_drop_at_top = true;
                            time_to_lower_item = get_rise_distance() * VERTICAL_SPEED_INVERSE;
                        }
                    }

                    // A failure is capped at 0.75, so very heavy misses shake no faster than the
                    // maximum.
                    instability = Mathf.Min(instability, MAX_INSTABILITY);
                }
                else
                {
                    // A success is floored at 0.05 and clears the miss count.
                    instability = Mathf.Max(instability, MIN_INSTABILITY);
                    m_num_missed_grabs_cumulative = 0;
                }

                track_grab_event(grab_succeeded, grabbed_item);
                dangle_held_object(grab_succeeded, instability, time_to_lower_item);
           }
        }
    }

    /// <summary>
    /// Strips the "(Clone)" suffix Unity adds to instantiated objects from the reported names. A
    /// collection is reported only on success, while the claw, joystick and item outcome are
    /// reported on every call.
    /// </summary>
    private void track_grab_event(bool grab_successful, ItemBase grabbed_item)
    {
        string modified_item_name = grabbed_item.name.Replace("(Clone)", string.Empty);

        if (grab_successful)
        {
            Singleton<CentralMetricsHandler>.Instance.track_item_collection(modified_item_name,
                                                                            grabbed_item,
                                                                            "Claw",
                                                                            grabbed_item.get_collection_name());
        }

        Singleton<CentralMetricsHandler>.Instance.track_claw_results(m_current_claw.name.Replace("(Clone)", string.Empty),
                                                                     m_joystick_manager.get_current_joystick().transform.parent.name.Replace("(Clone)", string.Empty),
                                                                     modified_item_name,
                                                                     grabbed_item,
                                                                     grab_successful);
    }

    /// <summary>
    /// Rolls uniformly in [0, item_weight] and subtracts the claw's reach, which is strength times
    /// joystick accuracy times the modifier; a result of 0 or less is a success. With a negative
    /// modifier the reach becomes roll - 0.2 * weight, so the result is a fixed 0.2 * weight.
    /// </summary>
    private float perform_grab_test(float item_weight, float claw_strength, float joystick_accuracy, float grab_modifier)
    {
        float item_success_base_random_roll = UnityEngine.Random.Range(0f, item_weight);

        float claw_success_base_probability_range = claw_strength * joystick_accuracy;    // the base claw_strength is from 1 to 8
        if (grab_modifier < 0f)
        {
            claw_success_base_probability_range = item_success_base_random_roll - item_weight * DROP_AT_TOP_THRESHOLD;
        }
        else
        {
            claw_success_base_probability_range *= grab_modifier;
        }


        return item_success_base_random_roll - claw_success_base_probability_range;
    }


    /// <summary>
    /// Releases the item through play_drop_prize(false) and fires CLAW_DROPPED_ITEM. Its init
    /// handlers close the pickup window, release the container's children and schedule
    /// allow_movement one second later.
    /// </summary>
    private void drop_item_due_to_failure()
    {
        m_current_claw.play_drop_prize(false);
        activate_event(ClawEventEnum.CLAW_DROPPED_ITEM);

        SoundManager sound_mgr = SoundManager.get_instance();
        if (sound_mgr)
        {
            sound_mgr.stop_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE);
        }
    }

    /// <summary>
    /// Starts the shake and lowers the held item into the claw. On a success the lowering fraction
    /// is the square root of the normalized instability, clamped to [0.001, 1]. Instability 0.4
    /// gives 0.35 * 1.4286 = 0.5 and sqrt ≈ 0.71; the minimum 0.05 gives 0.001 and sqrt ≈ 0.032. A
    /// failure always lowers fully, a fraction of 1.
    /// </summary>
    private void dangle_held_object(bool grab_succeeded, float instability, float time_to_lower_item)
    {
        ItemBase held_item = m_current_claw.get_held_item();
        if (held_item)
        {
            // begin shake
            StartCoroutine(dangle_object_coroutine(instability));

            float lowering_fraction = 1f;
            if (grab_succeeded)
            {
                lowering_fraction = (instability - MIN_INSTABILITY) * INSTABILITY_NORMALIZER;
                lowering_fraction = Mathf.Clamp(lowering_fraction, DESTINATION_MOVE_TOLERANCE, 1f);
                lowering_fraction = Mathf.Sqrt(lowering_fraction);
            }

            held_item.attach_and_lower_object(lowering_fraction, time_to_lower_item);
        }
    }

    public void activate_strong_claw()
    {
        m_strong_claw_active = true;
    }

    public void enable_tractor_beam(bool enabled)
    {
        m_tractor_beam_active = enabled;
    }

    /// <summary>
    /// The button is hidden while the camera rotates; its control state comes from the argument.
    /// </summary>
    private void set_grab_enabled(bool enabled)
    {
        m_grab_button.gameObject.active = !GameClawz.is_camera_rotating();
        m_grab_button.controlIsEnabled = enabled;
    }

    /// <summary>
    /// Opens the pickup window and closes the claw without the usual lowering.
    /// </summary>
    public void set_force_grab()
    {
        m_can_pickup = true;
        m_current_claw.play_animation("close");
    }

    public Vector3 get_grab_position()
    {
        // Falls back to the manager's own position when the claw or its grab point is missing.
        if (m_current_claw && m_current_claw.get_grab_position())
        {
            return m_current_claw.get_grab_position().position;
        }
        else
        {
            return transform.position;
        }
    }

    public Transform get_claw_parent_transform()
    {
        return m_claw_parent;
    }

    public Vector3 get_return_target_vector()
    {
        // The target is flattened to horizontal with y = 0, so arrival checks ignore height.
        Vector3 return_target = Vector3.Lerp(m_over_basket.position, m_near_left.position, LERP_FACTOR_FROM_OVER_TO_NEAR);
        Vector3 vector_to_destination = return_target - transform.position;
        vector_to_destination.y = 0f;

        return vector_to_destination;
    }

    public float get_rise_distance()
    {
        // Example: rest 2.0 with the claw at 0.5 gives 1.5.
        return m_start_y_value - transform.position.y;
    }

    public PrizeClaw get_current_prize_claw()
    {
        return m_current_claw;
    }

    public bool can_activate_power()
    {
        // Powers are allowed only while idle or moving and while no strong claw bonus is pending.
        return !m_strong_claw_active &&
               (m_moving == MovementEnum.MOVE_MOVING ||
                m_moving == MovementEnum.MOVE_NONE);
    }

    private void activate_event(PrizeClawManager.ClawEventEnum event_type)
    {
        // Does nothing before init or when the event has no subscribers.
        if (m_claw_event_handlers != null)
        {
            if (m_claw_event_handlers[(int)event_type] != null)
            {
                m_claw_event_handlers[(int)event_type]();
            }
        }
    }

    /// <summary>
    /// Can only raise the stop height. With target 0.5, the claw at 1.2 and an extra 0.3, max(0.5,
    /// 0.9) stops it at 0.9. An extra larger than the remaining descent leaves the target
    /// unchanged.
    /// </summary>
    public void set_target_y_position(float extra_drop_amount)
    {
        // set target height so that the claw will stop moving down at the right height
        m_target_y_value = Mathf.Max(m_target_y_value, transform.position.y - extra_drop_amount);
    }

    public bool register_held_item(ItemBase item, bool reset_target_y)
    {
        // Accepts items only during the pickup window. It can stop the descent 0.1 below the
        // current height, then parents the item to the container after HOW_LONG_TO_WAIT_FOR_ATTACH
        // seconds if the item still exists.
        if (m_can_pickup)
        {
            if (reset_target_y)
            {
                m_target_y_value = transform.position.y - DROP_MIN_DISTANCE_FROM_END_POINTS;
            }

            StartCoroutine(wait_for_attach(item));
            return true;
        }

        return false;
    }

    private IEnumerator wait_for_attach(ItemBase item)
    {
        yield return new WaitForSeconds(HOW_LONG_TO_WAIT_FOR_ATTACH);

        if (item)
        {
            item.transform.parent = m_object_container.transform;
        }
    }

    public float get_how_long_to_wait_for_attach()
    {
        return HOW_LONG_TO_WAIT_FOR_ATTACH;
    }

    /// <summary>
    /// Tilts the container again and again toward random directions. A direction within 90 degrees
    /// of the previous one is flipped, so each swing reverses. One swing takes 1 / shake_multiplier
    /// seconds of fixed time: instability 0.75 gives (0.5625 + 0.25) * 4 = 3.25, about 0.31 s, and
    /// 0.05 gives 1.15, about 0.87 s. The loop checks for a held item only between swings, then
    /// resets the rotation.
    /// </summary>
    private IEnumerator dangle_object_coroutine(float instability)
    {
        Quaternion start_rotation = Quaternion.identity;
        Quaternion final_rotation = Quaternion.identity;
        Vector2 last_forward = Vector2.right;

        float shake_multiplier = (instability * MAX_INSTABILITY + 0.25f) * SECONDS_PER_SHAKE_INVERSE;
        while (m_current_claw.get_held_item())
        {
            Vector2 rand = UnityEngine.Random.insideUnitCircle;

            if (Vector2.Dot(rand, last_forward) > 0)
            {
                rand = -rand;
            }
            last_forward = rand;

            start_rotation = m_object_container.transform.localRotation;
            // rand.y tilts about X and -rand.x about Z, each up to 30 degrees.
            final_rotation = Quaternion.Euler(rand.y * MAX_ANGLE_OF_ROTATION, 0, -rand.x * (MAX_ANGLE_OF_ROTATION));

            float time = 0;
            while (time <= 1)
            {
                m_object_container.transform.localRotation = Quaternion.Slerp(start_rotation, final_rotation, time);
                yield return new WaitForFixedUpdate();

                time += Time.fixedDeltaTime * shake_multiplier;
            }
        }

        m_object_container.transform.localRotation = Quaternion.identity;
    }

    public void pause_movement()
    {
        // Does nothing if already paused or idle. Otherwise it saves the running state and stops
        // the crane sound.
        if (m_paused_movement == MovementEnum.MOVE_NONE && m_moving != MovementEnum.MOVE_NONE)
        {
            m_paused_movement = m_moving;
            m_moving = MovementEnum.MOVE_PAUSED;

            SoundManager sound_mgr = SoundManager.get_instance();
            if (sound_mgr)
            {
                sound_mgr.stop_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE);
            }
        }
    }

    private void drop_possibly_held_items()
    {
        // Handler for slips and returns that schedules allow_movement one second later. Container
        // children are released under the spawner with physics on and their scale restored. The
        // loop runs backwards because reparenting removes each child from the container.
        this.Invoke("allow_movement", 1);

        if (m_object_container && m_object_container.transform.childCount > 0)
        {
            Transform container = m_object_container.transform;
            for (int i = container.childCount - 1; i >= 0; --i)
            {
                Transform child = container.GetChild(i);

                // Set parent here to avoid player controlled items from staying in the grabzone.
                Spawner spawner = Spawner.get_instance();
                if (spawner)
                {
                    child.gameObject.transform.parent = spawner.transform;
                }

                child.gameObject.rigidbody.isKinematic = false;

                // reset scale that is still reduced due to Claw Return
                ItemBase item = child.GetComponent<ItemBase>();
                if (item)
                {
                    item.reset_scale();
                }
            }
        }
    }

    private void allow_movement()
    {
        // Ends the MOVE_CANNOT_GRAB hold that follows a slip on the way home. When paused, it
        // unpauses first and also clears a MOVE_CANNOT_GRAB state that the pause had saved.
        if (m_moving == MovementEnum.MOVE_CANNOT_GRAB)
        {
            m_moving = MovementEnum.MOVE_NONE;
        }
        else if (m_moving == MovementEnum.MOVE_PAUSED)
        {
            unpause_movement();   // set back to move none or move moving

            if (m_moving == MovementEnum.MOVE_CANNOT_GRAB)
            {
                m_moving = MovementEnum.MOVE_NONE;
            }
        }
    }

    public void unpause_movement()
    {
        // Restores the saved state and clears it. The crane sound restarts if the restored state
        // is a journey. Called when not paused, only the sound check runs.
        if (m_moving == MovementEnum.MOVE_PAUSED)
        {
            m_moving = m_paused_movement;
            m_paused_movement = MovementEnum.MOVE_NONE;
        }

        if (m_moving == MovementEnum.MOVE_MOVING_TO_BASKET ||
            m_moving == MovementEnum.MOVE_MOVING_TO_SPOT)
        {
            SoundManager sound_mgr = SoundManager.get_instance();

            if (sound_mgr)
            {
                sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE, true);
            }
        }
    }

    public void set_fast_claw_factor(float factor)
    {
        // Takes effect on the next movement step and on the next fall check's lowering time.
        m_fast_claw_factor = factor;
    }

    public float get_chance_to_grab_closest_item()
    {
        return m_chance_to_grab_closest_prize;
    }

    public bool has_grabbed_this_game()
    {
        // True once the grab count differs from the value it had when last loaded.
        return m_times_grabbed != m_start_times_grabbed;
    }

    public bool has_grabbed_once()
    {
        return m_times_grabbed > 0;
    }

    public bool has_moved_this_game()
    {
        return m_times_moved_claw != m_start_times_moved;
    }

    public bool has_moved_once()
    {
        return m_times_moved_claw > 0;
    }

    public void set_grabbed_once()
    {
        // Adds one grab without lowering the claw, so the has_grabbed checks turn true.
        ++m_times_grabbed;
    }

    public int get_times_grabbed()
    {
        return m_times_grabbed;
    }

    public void set_moved_once()
    {
        ++m_times_moved_claw;
    }

    // functions for curiosity challenges
    public void go_to_position(Vector3 position, ClawCallback callback)
    {
        // Sets the state directly, so it interrupts any current movement. handle_move_to_spot then
        // drives the claw to the position and calls the callback on arrival.
        SoundManager sound_mgr = SoundManager.get_instance();
        if (sound_mgr)
        {
            sound_mgr.stop_sound(SoundItem.SoundEnum.SOUND_MOVE_CRANE);
        }

        m_go_to_position_callback = callback;
        m_go_to_position = position;
        m_moving = MovementEnum.MOVE_MOVING_TO_SPOT;
    }

    public void save_instance_data(int scene)
    {
        // The claw index is saved per scene, while the counts and the help tip flag are shared by
        // all scenes.
        SaveSystem.set_int("PrizeClawManager::scene_" + scene + "::current_claw", m_current_claw_idx);

        SaveSystem.set_int("PrizeClawManager::times_moved", m_times_moved_claw);
        SaveSystem.set_int("PrizeClawManager::times_grabbed", m_times_grabbed);
        SaveSystem.set_int("PrizeClawManager::modified_grab_count", m_modified_grab_count);

        SaveSystem.set_int("PrizeClawManager::displayed_grabbed_message", m_displayed_grabbed_message ? 1 : 0);

        m_current_claw.save_instance_data(scene);
    }

    public void load_instance_data(int scene)
    {
        // Missing keys fall back to the current index, zero counts, and the loaded grab count for
        // the modifier count, so a player who has already grabbed skips that many first-grab
        // modifiers. The loaded counts become the baseline for the this-game checks. toggle_claw
        // then applies the saved index, and an index equal to the active one switches to the
        // default claw.
        int saved_claw_index = SaveSystem.get_int("PrizeClawManager::scene_" + scene + "::current_claw", m_current_claw_idx);

        m_times_moved_claw = SaveSystem.get_int("PrizeClawManager::times_moved", 0);
        m_times_grabbed = SaveSystem.get_int("PrizeClawManager::times_grabbed", 0);
        m_modified_grab_count = SaveSystem.get_int("PrizeClawManager::modified_grab_count", m_times_grabbed);

        m_displayed_grabbed_message = SaveSystem.get_int("PrizeClawManager::displayed_grabbed_message", 0) != 0 ? true : false;

        m_start_times_moved = m_times_moved_claw;
        m_start_times_grabbed = m_times_grabbed;

        this.toggle_claw(saved_claw_index);
    }

    // Questing
    public PrizeClaw get_prize_claw(int index)
    {
        // Returns the prefab, not the live clone. An index at or past the length logs an error and
        // returns null.
        if (index >= m_unlockable_prize_claws.Length)
        {
            Debug.LogError("Claw index out of range!");
            return null;
        }

        return m_unlockable_prize_claws[index];
    }

    public int get_unlockable_claw_count()
    {
        if (m_unlockable_prize_claws == null)
        {
            return 0;
        }

        return m_unlockable_prize_claws.Length;
    }

    /// <summary>
    /// Ranks count from 1, so rank 3 reads element 2. An empty or out-of-range setup logs an error
    /// and returns 0, which gives the claw no reach in the grab test.
    /// </summary>
    public float get_strength_rank_value(int rank)
    {
        if (m_strength_rank_values.Length == 0)
        {
            Debug.LogError("Strength rank values not set up!");
            return 0f;
        }

        int index = rank - 1;

        if (!MathHelper.within(index, 0, m_strength_rank_values.Length))
        {
            Debug.LogError("Strength rank out of bounds at index: " + index);
            return 0f;
        }

        return m_strength_rank_values[index];
    }

    public float get_current_coin_increase_rank_value()
    {
        // Without a claw the multiplier is 1, meaning no bonus.
        if (m_current_claw)
        {
            return get_coin_increase_rank_value(m_current_claw.get_coin_increase_rank());
        }
        else
        {
            return 1.0f;
        }
    }

    /// <summary>
    /// Turns a percentage into a multiplier: 25 gives 1 + 25 / 100 = 1.25. An empty table, an
    /// out-of-range rank or a negative entry logs an error and falls back to 1.
    /// </summary>
    public float get_coin_increase_rank_value(int rank)
    {
        if (m_coin_increase_rank_values.Length == 0)
        {
            Debug.LogError("Coin Increase rank values not set up!");
            return 1f;
        }

        int index = rank - 1;

        if (!MathHelper.within(index, 0, m_coin_increase_rank_values.Length))
        {
            Debug.LogError("Coin Increase rank out of bounds at index: " + index);
            return 1.0f;
        }

        float rank_value = m_coin_increase_rank_values[index];
        if (rank_value < 0.0f)
        {
            Debug.LogError("Coin increase value for rank " + rank.ToString() + " is negative.");
            return 1.0f;
        }

        return 1.0f + rank_value / 100.0f;
    }

    public void toggle_weak_grab_point_testing()
    {
        // Turning the mode on also switches to the faster CHEAT speeds; turning it off restores
        // the normal speeds.
        m_use_weak_grab_points_only = !m_use_weak_grab_points_only;

        if (m_use_weak_grab_points_only)
        {
            Debug.LogWarning("WEAK GRAB POINT TESTING ENABLED");

            m_current_move_speed = CHEAT_MOVE_SPEED;
            m_current_return_speed = CHEAT_RETURN_SPEED;
        }
        else
        {
            Debug.LogWarning("WEAK GRAB POINT TESTING DISABLED");

            m_current_move_speed = MOVE_SPEED;
            m_current_return_speed = RETURN_SPEED;
        }
    }

    public bool is_weak_grab_point_testing_enabled()
    {
        return m_use_weak_grab_points_only;
    }
}
