/*
 * Drives one grabbable item in a claw game. init finds the weak and strong grab points among the
 * item's children and records the offsets to them. The trigger callbacks react to the magnet,
 * claw, prize box, stuck detector and item catcher, and resolve_object pays out rewards by item
 * type before handing the item back to the spawner. The coroutines share state through member
 * flags: only one scale_over_time loop runs, and later calls retarget it instead of starting
 * another. Claw collision stays off until turn_on_collision_after finishes. Static per-type
 * handlers let other code count collected coins, prizes and puzzle pieces.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemBase : MonoBehaviour
{
    /// <summary>
    /// resolve_object has cases only for coin, prize, puzzle and special item. Any other value
    /// skips the switch and only gets the XP, removal from the spawner list, the acquired event and
    /// destruction.
    /// </summary>
    public enum ItemType
    {
        ITEM_NONE = 0,
        ITEM_COIN,
        ITEM_PRIZE,
        ITEM_PUZZLE,
        ITEM_SPECIAL_ITEM,
        ITEM_SIZE,
        ITEM_ALL
    }

    /// <summary>
    /// Only stored and exposed through get_item_weight and set_item_weight; no behavior in this
    /// class depends on it.
    /// </summary>
    public enum ItemWeight
    {
        VERY_LIGHT = 0,
        LIGHT,
        MEDIUM,
        HEAVY,
        VERY_HEAVY,
        ITEM_WEIGHT_SIZE
    }

    //identifier used to figure out the type of item and what 
    //identifier [collection_identifier, rarity, etc] it belongs to
    [SerializeField]
    private bool m_collected_at_top = false;
    /// <summary>
    /// For prizes this selects the collection set, and for puzzles the puzzle root, both in
    /// resolve_object and in get_collection_name.
    /// </summary>
    [SerializeField]
    private int m_collection_identifier = -1;
    /// <summary>
    /// Its meaning depends on the type. Coins use it as the base coin amount before the coin rank
    /// multiplier, prizes cast it to CollectionSetManager.RarityTypes, and puzzles pass it first to
    /// puzzle_piece_collected.
    /// </summary>
    [SerializeField]
    private int m_item_identifier = -1;
    [SerializeField]
    private ItemType m_item_type = ItemType.ITEM_NONE;

    /// <summary>
    /// Base XP; resolve_object multiplies it by the current joystick's XP rank value and rounds up,
    /// e.g. 3 with a value of 1.2 gives ceil(3.6) = 4.
    /// </summary>
    [SerializeField]
    private int m_xp_value = 1;
    [SerializeField]
    private ItemWeight m_item_weight = ItemWeight.LIGHT;
    [SerializeField]
    private int m_percent_chance = 100;

    [SerializeField]
    private bool m_does_not_spawn_normally = false;
    [SerializeField]
    private int m_level_unlocked = 0;

    /// <summary>
    /// Offsets from the item's origin to each grab point, measured in world space by init while the
    /// item is briefly set to m_initial_rotation, so they do not depend on the rotation it spawned
    /// with.
    /// </summary>
    private Vector3 m_weak_grab_displacement = Vector3.zero;
    private Vector3 m_strong_grab_displacement = Vector3.zero;
    private Transform m_weak_grab_transform = null;
    private Transform m_strong_grab_transform = null;
    /// <summary>
    /// Pose the item is turned to by lerp_to_claw and the pose used for the offset measurement.
    /// init swaps in INITIAL_ITEM_ROTATION when the weak point lies behind the strong point along
    /// local forward.
    /// </summary>
    private Quaternion m_initial_rotation = Quaternion.Euler(-90, 200, 0);
    private readonly Quaternion INITIAL_ITEM_ROTATION = Quaternion.Euler(90, 20, 0);

    /// <summary>
    /// The spawner's linked-list node for this item, stored by init or set_reference and handed
    /// back by get_node_reference.
    /// </summary>
    private LinkedListNode<ItemBase> m_node = null;

    /// <summary>
    /// While false, OnTriggerEnter ignores every trigger; it starts false and only
    /// turn_on_collision_after sets it.
    /// </summary>
    private bool m_colliding_with_claw = false;
    /// <summary>
    /// Guards resolve_object so the rewards for this item are paid once; set_can_be_redeemed can
    /// re-arm it.
    /// </summary>
    private bool m_can_be_redeemed = true;
    /// <summary>
    /// Loop condition of push_towards_this_point; set_magnet_pull(false) ends the pull at the next
    /// physics step.
    /// </summary>
    private bool m_is_being_magnet_pulled = false;

    /// <summary>
    /// Seconds an item may remain inside a PrizeStuckDetector trigger before it is pulled into the
    /// prize box.
    /// </summary>
    private const float TIME_BEFORE_GETTING_RID_OF_COLLISION = 5f;
    private const float UNSTICK_INTERPOLATE_TIME = 1f;

    /// <summary>
    /// Reset when the item enters the detector and accumulated with Time.deltaTime while it stays
    /// inside.
    /// </summary>
    private float m_time_spent_in_prize_stuck_detector = 0f;

    private Vector3 m_original_scale = Vector3.one;

    /// <summary>
    /// Set by halve_collision and cleared by reset_collision or the immediate reset, so halving is
    /// not applied twice.
    /// </summary>
    private bool m_collision_halved = false;

    /// <summary>
    /// Shared by the single scale_over_time loop. A later call writes a new end and speed and sets
    /// the reset flag, so the running loop restarts from the current scale; cancel_resize sets
    /// m_scaling_canceled to stop it.
    /// </summary>
    private bool m_scale_over_time_running = false;
    private bool m_scale_over_time_reset = false;
    private float m_scale_over_time_duration_inverse = 1f;
    private Vector3 m_scale_over_time_end = Vector3.one;
    private bool m_does_scale_when_grabbed = true;
    private bool m_scaling_canceled = false;

    /// <summary>
    /// Keeps the stuck detector, which calls OnTriggerStay every frame, from starting a second pull
    /// toward the prize box.
    /// </summary>
    private bool m_in_unstick_coroutine = false;

    /// <summary>
    /// The attach phase advances by fixedDeltaTime times ATTACHMENT_TIME_MULTIPLIER, so it lasts
    /// about 1/5 = 0.2 s. That time is subtracted from the lowering duration, with
    /// MINIMUM_LOWERING_TIME as the floor.
    /// </summary>
    private const float ATTACHMENT_DURATION_SECONDS = .2f;
    private const float ATTACHMENT_TIME_MULTIPLIER = 5f;
    private const float MINIMUM_LOWERING_TIME = .1f;

    /// <summary>
    /// Raised by resolve_object after the item has left the spawner's list and before it is pooled
    /// or destroyed.
    /// </summary>
    public static event System.Action<ItemBase> on_item_acquired_event;
    //lists of achievement events. Easier to just notify all achievement managers of an incrimentation that they may care about.
    private static Dictionary<ItemType, System.Action<int>> s_on_item_collected_event = new Dictionary<ItemType, System.Action<int>>();

    /// <summary>
    /// Combines the handler into the per-type multicast delegate and creates the entry on first
    /// use; registering the same handler twice makes it run twice per collection.
    /// </summary>
    public static void register_on_item_collected_event(System.Action<int> item_collected_action, ItemType item_type)
    {
        System.Action<int> curr_action = null;
        if (s_on_item_collected_event.TryGetValue(item_type, out curr_action))
        {
            curr_action += item_collected_action;
            s_on_item_collected_event[item_type] = curr_action;
        }
        else
        {
            curr_action += item_collected_action;
            s_on_item_collected_event.Add(item_type, curr_action);
        }
    }
    /// <summary>
    /// Removes one registration; the entry stays even if its delegate becomes null, which
    /// activate_achievement_event checks for. Types never registered are ignored.
    /// </summary>
    public static void unregister_on_item_collected_event(System.Action<int> item_collected_action, ItemType item_type)
    {
        System.Action<int> curr_action = null;
        if (s_on_item_collected_event.TryGetValue(item_type, out curr_action))
        {
            curr_action -= item_collected_action;
            s_on_item_collected_event[item_type] = curr_action;
        }
    }

    /// <summary>
    /// Must run before the item is grabbed: it picks the grab points, measures their offsets and
    /// starts the delay before claw collision turns on. A child whose lowercased name contains
    /// "weak" becomes the weak point; otherwise one containing "strong" becomes the strong point,
    /// and with several matches the last one wins. If no weak child exists, both points are the
    /// item itself, so both offsets are zero.
    /// </summary>
    public void init(LinkedListNode<ItemBase> nref, float time_to_turn_on_collision)
    {
        m_node = nref;
        bool found_weak = false;
        foreach (Transform child in transform)
        {
            string child_name = child.name.ToLower();
            if (child_name.Contains("weak"))
            {
                m_weak_grab_transform = child;
                found_weak = true;
            }
            else if (child_name.Contains("strong"))
                m_strong_grab_transform = child;
        }
        //if there was no weak grab point around
        if (!found_weak)
        {
            m_weak_grab_transform = transform;
            m_strong_grab_transform = transform;
        }

        //correct initial orientation for certain items
        if (Vector3.Dot(Vector3.forward, m_weak_grab_transform.localPosition - m_strong_grab_transform.localPosition) < 0)
        {
            m_initial_rotation = INITIAL_ITEM_ROTATION;
        }

        // The rotation is swapped only for the measurement and restored right after, so the
        // offsets match the pose that lerp_to_claw turns the item to.
        Quaternion real_rot = transform.localRotation;
        transform.localRotation = m_initial_rotation;
        m_weak_grab_displacement = transform.position - m_weak_grab_transform.position;
        m_strong_grab_displacement = transform.position - m_strong_grab_transform.position;
        transform.localRotation = real_rot;

        // Target of reset_scale, reset_collision and the immediate reset, captured before any
        // shrinking.
        m_original_scale = transform.localScale;

        StartCoroutine(turn_on_collision_after(time_to_turn_on_collision));
    }

    /// <summary>
    /// Matches type, collection and item id; the two-argument overload below ignores the
    /// collection.
    /// </summary>
    public bool is_correct_item(ItemBase other_item)
    {
        return m_item_type == other_item.get_item_type() &&
               m_collection_identifier == other_item.get_collection_identifier() &&
               m_item_identifier == other_item.get_item_identifier();
    }

    public bool is_correct_item(ItemType item_type, int item_id)
    {
        return m_item_type == item_type && m_item_identifier == item_id;
    }
    public bool is_correct_item(ItemType item_type, int collection_id, int item_id)
    {
        return m_item_type == item_type && m_collection_identifier == collection_id && m_item_identifier == item_id;
    }

    public LinkedListNode<ItemBase> get_node_reference()
    {
        return m_node;
    }

    public ItemType get_item_type()
    {
        return m_item_type;
    }
    public int get_collection_identifier()
    {
        return m_collection_identifier;
    }
    public int get_item_identifier()
    {
        return m_item_identifier;
    }
    public int get_level_unlocked()
    {
        return m_level_unlocked;
    }

    public int get_xp_value()
    {
        return m_xp_value;
    }

    public int get_percent_chance()
    {
        return m_percent_chance;
    }

    public ItemWeight get_item_weight()
    {
        return m_item_weight;
    }

    public bool does_not_spawn_normally()
    {
        return m_does_not_spawn_normally;
    }

    public void set_item_weight(ItemWeight new_weight)
    {
        m_item_weight = new_weight;
    }

    public Vector3 get_weak_grab_position()
    {
        return m_weak_grab_displacement;
    }
    public Vector3 get_strong_grab_position()
    {
        return m_strong_grab_displacement;
    }

    public void set_reference(LinkedListNode<ItemBase> nref)
    {
        m_node = nref;
    }

    /// <summary>
    /// Nothing happens until claw collision is on. The magnet registers a hit only when the parent
    /// is tagged Spawner or is not named object_container. The claw attaches only while the current
    /// UI panel's name contains "main". Any tag not listed sends the item back through the spawner
    /// and restarts the collision delay.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (!m_colliding_with_claw)
            return;

        if (other.tag == "MagnetHitBox")
        {
            if (transform.parent.CompareTag("Spawner") || transform.parent.name != "object_container")
            {
                BonusManager bonus_manager = BonusManager.get_instance();
                if (bonus_manager && bonus_manager.is_magnet_claw_enabled())
                {
                    bonus_manager.register_magnet_claw_hit(this);
                }
            }
        }
        else if (other.tag == "Claw")
        {
            PrizeClaw claw = other.GetComponent<PrizeClaw>();
            GameUIManager gui_manager = GameUIManager.get_instance();
            if (gui_manager &&
                gui_manager.CurrentPanel &&
                gui_manager.CurrentPanel.name.ToLower().Contains("main"))
            {
                //should tell the claw to attach to this!
                claw.attach_object(this);
            }
        }
        else if (other.tag == "PrizeBox")
        {
            resolve_object();
        }
        else if (other.tag == "PrizeStuckDetector")
        {
            // Entering restarts the stuck timer that OnTriggerStay counts up.
            m_time_spent_in_prize_stuck_detector = 0f;
        }
        else
        {
            Spawner spawner = Spawner.get_instance();
            spawner.reset_object_position(this);
            StartCoroutine(turn_on_collision_after(UNSTICK_INTERPOLATE_TIME));
        }
    }

    /// <summary>
    /// When active, animates back to the original scale over 0.75 s. Coroutines cannot start on an
    /// inactive object, so in that case it clears the scaling flags and sets the scale directly.
    /// </summary>
    public void reset_scale()
    {
        if (gameObject.active)
            StartCoroutine(scale_over_time(m_original_scale, .75f));
        else
        {
            m_scale_over_time_reset = false;
            m_scaling_canceled = false;
            m_scale_over_time_running = false;

            transform.localScale = m_original_scale;
        }
    }

    /// <summary>
    /// Shrinks to a uniform 0.75 over the minimum lowering time, once until reset. The target is
    /// absolute, not 0.75 of the original scale.
    /// </summary>
    public void halve_collision()
    {
        if (!m_collision_halved)
        {
            m_collision_halved = true;
            StartCoroutine(scale_over_time(Vector3.one * .75f, MINIMUM_LOWERING_TIME));
        }
    }

    /// <summary>
    /// Acts only if halved: on an active object the original scale returns after the delay, and on
    /// an inactive one it is applied at once.
    /// </summary>
    public void reset_collision(float time_before_collision_reset)
    {
        if (m_collision_halved)
        {
            if (gameObject.active)
                StartCoroutine(reset_collision_coroutine(time_before_collision_reset));
            else
            {
                transform.localScale = m_original_scale;
                m_collision_halved = false;
            }
        }
    }

    /// <summary>
    /// Sets the original scale at once and clears the halved flag and every scaling flag.
    /// </summary>
    public void reset_scale_and_collision_immediate()
    {
        m_scale_over_time_reset = false;
        m_scaling_canceled = false;
        m_scale_over_time_running = false;
        m_collision_halved = false;
        transform.localScale = m_original_scale;
    }

    /// <summary>
    /// Takes effect at the running loop's next physics step and leaves the scale where it was; with
    /// no loop running it does nothing.
    /// </summary>
    public void cancel_resize()
    {
        if (m_scale_over_time_running)
        {
            m_scaling_canceled = true;
        }
    }

    private IEnumerator reset_collision_coroutine(float time_before_collision_reset)
    {
        yield return new WaitForSeconds(time_before_collision_reset);

        // After the wait the scale eases back to the original over 0.75 s and the halved flag
        // clears.
        if (gameObject)
        {
            StartCoroutine(scale_over_time(m_original_scale, .75f));
            m_collision_halved = false;
        }
    }

    public void magneto_to_this(GameObject source_object)
    {
        StartCoroutine(push_towards_this_point(source_object));
    }

    /// <summary>
    /// Every call stores its end and speed first; if a loop is already running, that loop adopts
    /// them and this call ends. The loop lerps once per physics step: with a duration of 0.75 and a
    /// fixedDeltaTime of 0.02, t grows by about 0.0267 per step, so about 38 steps. The last
    /// assignment uses a t just below 1.
    /// </summary>
    IEnumerator scale_over_time(Vector3 end, float duration)
    {
        m_scale_over_time_duration_inverse = 1f / duration;
        m_scale_over_time_end = end;

        if (m_scale_over_time_running)
        {
            m_scale_over_time_reset = true;
            yield break;
        }

        m_scale_over_time_running = true;

        Vector3 start = transform.localScale;

        float t = 0f;

        while (t < 1f)
        {
            yield return new WaitForFixedUpdate();
            if (m_scaling_canceled)
                break;

            if (m_scale_over_time_reset)
            {
                m_scale_over_time_reset = false;
                start = transform.localScale;
                t = 0f;
            }

            transform.localScale = Vector3.Lerp(start, m_scale_over_time_end, t);
            t += Time.fixedDeltaTime * m_scale_over_time_duration_inverse;
        }

        m_scaling_canceled = false;
        m_scale_over_time_running = false;
    }

    /// <summary>
    /// Unlike OnTriggerEnter this is not gated by claw collision. Staying in the prize box retries
    /// resolve_object, which pays only once. After five seconds in the stuck detector the item is
    /// pulled into the box. Inside the object named ItemCatcher it is sent back to the spawner.
    /// </summary>
    public void OnTriggerStay(Collider other)
    {
        if (other.tag == "PrizeBox")
        {
            resolve_object();
        }
        else if (other.tag == "PrizeStuckDetector")
        {
            m_time_spent_in_prize_stuck_detector += Time.deltaTime;
            if (m_time_spent_in_prize_stuck_detector > TIME_BEFORE_GETTING_RID_OF_COLLISION)
            {
                // Started every frame once past the limit; m_in_unstick_coroutine makes the
                // repeats return at once.
                StartCoroutine(unstick_and_resolve_prize(UNSTICK_INTERPOLATE_TIME));
            }
        }
        else if (other.name == "ItemCatcher")
        {
            Spawner spawner = Spawner.get_instance();
            spawner.reset_object_position(this);
            //this can be resolved once it is off screen
            StartCoroutine(turn_on_collision_after(UNSTICK_INTERPOLATE_TIME));
        }
    }

    /// <summary>
    /// Without a game instance or prize box transform the item resolves in place. Otherwise the
    /// body is made kinematic and moved from its position to the box over the given time; this
    /// coroutine does not call resolve_object itself.
    /// </summary>
    IEnumerator unstick_and_resolve_prize(float time_before_resolve)
    {
        if (m_in_unstick_coroutine)
            yield break;

        GameClawz game_clawz = (GameClawz)GameBase.get_instance();
        if (!game_clawz || !game_clawz.get_prize_box_transform())
        {
            resolve_object();
            yield break;
        }

        m_in_unstick_coroutine = true;
        rigidbody.isKinematic = true;

        Vector3 start_pos = transform.position;
        Vector3 end_pos = game_clawz.get_prize_box_transform().position;
        float time_inverse_multiplier = 1f / time_before_resolve;

        float t = 0f;
        while (t < 1f)
        {
            if (gameObject)
                gameObject.transform.position = Vector3.Lerp(start_pos, end_pos, t);
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime * time_inverse_multiplier;
        }

        m_in_unstick_coroutine = false;
    }

    //allow us to do unique things for resolving items
    public void resolve_object()
    {
        // The flag is cleared before any payout, so the prize box trigger, which fires every
        // frame, redeems the item only once.
        if (!m_can_be_redeemed)
            return;
        m_can_be_redeemed = false;

        JoystickManager joystick_mgr = JoystickManager.get_instance();
        int xp_to_gain = 0;
        if (joystick_mgr)
        {
            // XP is the base value times the current joystick's rank multiplier, rounded up.
            // Without a JoystickManager, gain_xp is still called, with zero.
            xp_to_gain = Mathf.CeilToInt(m_xp_value * joystick_mgr.get_xp_increase_rank_value(joystick_mgr.get_current_joystick().get_xp_increase_rank()));
        }
        Player player = Player.get_instance();
        if (player != null)
            player.gain_xp(xp_to_gain, true);


        SoundManager sound_mgr = SoundManager.get_instance();
        FXManager fx_mgr = FXManager.get_instance();

        switch (m_item_type)
        {
            case ItemType.ITEM_COIN:
                {
                    if (player)
                    {
                        int coin_to_give = 0;
                        PrizeClawManager claw_mgr = PrizeClawManager.get_instance();
                        if (claw_mgr)
                        {
                            // The item id is the base coin amount: id 5 with a rank value of 1.5
                            // gives ceil(7.5) = 8 coins. Without a PrizeClawManager, zero coins
                            // are passed on and no achievement event fires.
                            coin_to_give = Mathf.CeilToInt(m_item_identifier * claw_mgr.get_current_coin_increase_rank_value());
                            //give coins through achievements
                            activate_achievement_event(ItemType.ITEM_COIN, coin_to_give);
                        }
                        player.change_current_bonus_currency(coin_to_give, true, true, "ItemCollection", string.Empty);
                    }
                    if (sound_mgr)
                    {
                        sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_COIN_COLLECTED, false);
                    }
                    if (fx_mgr)
                    {
                        float multiplier = 1.5f;
                        fx_mgr.activate_fx(FXManager.FXTypes.FX_COIN_COLLECTED, multiplier, 0f, 0f);
                    }
                }
                break;
            case ItemType.ITEM_PRIZE:
                {
                    MessageManager.display_message_static(MessageManager.MessageTypes.MSG_PRIZE_COLLECTED);

                    if (sound_mgr)
                    {
                        sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_PRIZE_COLLECTED, false);
                    }
                    if (fx_mgr)
                    {
                        fx_mgr.activate_fx(FXManager.FXTypes.FX_ITEM_COLLECTED, 0f, 0f, 0f);
                    }

                    CollectionSetManager collection_set_manager = CollectionSetManager.get_instance();
                    if (collection_set_manager)
                        collection_set_manager.increment_prize(m_collection_identifier, (CollectionSetManager.RarityTypes)m_item_identifier, 1);

                    activate_achievement_event(ItemType.ITEM_PRIZE, 1);
                }
                break;
            case ItemType.ITEM_PUZZLE:
                {
                    PuzzleManager puzzle_manager = PuzzleManager.get_instance();
                    if (puzzle_manager)
                        puzzle_manager.puzzle_piece_collected(m_item_identifier, m_collection_identifier);
                    if (sound_mgr)
                    {
                        sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_PUZZLE_COLLECTED, false);
                    }
                    if (fx_mgr)
                    {
                        // Puzzle pieces use ten times the default emission range for two seconds.
                        float min_emission = fx_mgr.get_default_min_emission(FXManager.FXTypes.FX_ITEM_COLLECTED);
                        float max_emission = fx_mgr.get_default_max_emission(FXManager.FXTypes.FX_ITEM_COLLECTED);
                        min_emission *= 10f;
                        max_emission *= 10f;
                        const float duration = 2.0f;
                        fx_mgr.activate_fx(FXManager.FXTypes.FX_ITEM_COLLECTED, duration, min_emission, max_emission);
                    }

                    activate_achievement_event(ItemType.ITEM_PUZZLE, 1);
                }
                break;
            case ItemType.ITEM_SPECIAL_ITEM:
                {
                    BonusManager bonus_manager = BonusManager.get_instance();
                    if (bonus_manager)
                        bonus_manager.activate_bonus(gameObject);

                    if (sound_mgr)
                    {
                        sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_SPECIAL_ITEM_COLLECTED, false);
                    }
                    if (fx_mgr)
                    {
                        fx_mgr.activate_fx(FXManager.FXTypes.FX_ITEM_COLLECTED, 0f, 0f, 0f);
                    }
                }
                break;
        }

        // Listeners of on_item_acquired_event run after the item has left the spawner's list.
        // Coins and special items then go back to their pools, and everything else is destroyed.
        Spawner spawner = Spawner.get_instance();
        if (spawner)
            spawner.remove_object_from_list(this);

        if (on_item_acquired_event != null)
            on_item_acquired_event(this);

        if (spawner)
        {
            if (m_item_type == ItemType.ITEM_COIN)
            {
                spawner.return_coin_to_pool(this, false);
            }
            else if (m_item_type == ItemType.ITEM_SPECIAL_ITEM)
            {
                spawner.return_gem_to_pool(this, false);
            }
            else
            {
                spawner.destroy_object(this, false);
            }
        }
    }

    /// <summary>
    /// Invokes the handlers registered for the type with the amount; a missing entry or an emptied
    /// one is skipped.
    /// </summary>
    private void activate_achievement_event(ItemType item_type, int amount)
    {
        System.Action<int> achievement_action = null;
        if (s_on_item_collected_event.TryGetValue(item_type, out achievement_action))
        {
            if (achievement_action != null)
                achievement_action(amount);
        }
    }

    /// <summary>
    /// Turns the item to its grab pose and, since the scale flag is always true in this class,
    /// shrinks it to a uniform 0.9 over the given time.
    /// </summary>
    public void start_grabbed_coroutines(Transform grab_position_transform, float time_duration_of_scale)
    {
        StartCoroutine(lerp_to_claw(grab_position_transform));
        if (m_does_scale_when_grabbed)
            StartCoroutine(scale_over_time(Vector3.one * .9f, time_duration_of_scale));
    }

    /// <summary>
    /// After the manager's attach delay, slerps the local rotation to m_initial_rotation. t grows
    /// by fixedDeltaTime each physics step, so the turn takes about one second, and it stops early
    /// once the parent is the spawner.
    /// </summary>
    IEnumerator lerp_to_claw(Transform grab_position_transform)
    {
        PrizeClawManager prize_claw_mgr = PrizeClawManager.get_instance();
        if (prize_claw_mgr)
        {
            yield return new WaitForSeconds(prize_claw_mgr.get_how_long_to_wait_for_attach());
        }
        Quaternion start_rotation = transform.localRotation;
        for (float t = 0; t <= 1f; t += Time.fixedDeltaTime)
        {
            //this means the item will not attach to prize claw!
            if (transform.parent.CompareTag("Spawner"))
                break;

            transform.localRotation = Quaternion.Slerp(start_rotation, m_initial_rotation, Mathf.Clamp(t, 0f, 1f));
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Each physics step adds a force of 7.5 times the offset to the source, so the pull grows with
    /// distance. It stops after set_magnet_pull(false) or once either object is gone.
    /// </summary>
    IEnumerator push_towards_this_point(GameObject source_object)
    {
        m_is_being_magnet_pulled = true;
        while (m_is_being_magnet_pulled)
        {
            if (!source_object || !transform)
                break;
            Vector3 push_direction = source_object.transform.position - transform.position;
            rigidbody.AddForce(push_direction * 7.5f);
            yield return new WaitForFixedUpdate();
        }
    }

    public void set_magnet_pull(bool pull_on)
    {
        m_is_being_magnet_pulled = pull_on;
    }

    public bool is_collected_at_top()
    {
        return m_collected_at_top;
    }
    public void set_collected_at_top(bool collected)
    {
        m_collected_at_top = collected;
    }

    public void set_can_be_redeemed(bool can_be_redeemed)
    {
        m_can_be_redeemed = can_be_redeemed;
    }

    /// <summary>
    /// Only on an active object: claw collision turns off and comes back after 2.5 in-game seconds.
    /// </summary>
    public void turn_off_collision_with_claw()
    {
        if (gameObject.active)
        {
            m_colliding_with_claw = false;
            StartCoroutine(turn_on_collision_after(2.5f));
        }

    }

    /// <summary>
    /// Waits on the game's in-game timer; without a game instance collision turns on at once. Each
    /// pending call sets the flag when its own wait ends.
    /// </summary>
    IEnumerator turn_on_collision_after(float time)
    {
        GameClawz game_clawz = (GameClawz)GameBase.get_instance();
        if (game_clawz)
        {
            yield return StartCoroutine(game_clawz.wait_for_in_game_seconds(time));
        }
        m_colliding_with_claw = true;
    }

    public void attach_and_lower_object(float normalized_amount, float lowering_duration)
    {
        StartCoroutine(attach_to_claw_and_lower_over_time(normalized_amount, lowering_duration));
    }

    /// <summary>
    /// Runs in two local-space phases. The first takes about 0.2 s and moves to the strong grab
    /// offset, or to the weak one when testing is on. Outside testing, the second lowers toward the
    /// point normalized_amount of the way from strong to weak. The lowering time is
    /// lowering_duration minus 0.2 s, at least 0.1 s: 0.5 gives 0.3 s, and 0.25 gives 0.1 s. Either
    /// phase stops once the parent is the spawner.
    /// </summary>
    IEnumerator attach_to_claw_and_lower_over_time(float normalized_amount, float lowering_duration)
    {
        Vector3 strong_grab_position = get_strong_grab_position();
        Vector3 start_position = transform.localPosition;

        bool weak_grab_point_testing = false;

        PrizeClawManager prize_claw_manager = PrizeClawManager.get_instance();

        if (prize_claw_manager)
            weak_grab_point_testing = prize_claw_manager.is_weak_grab_point_testing_enabled();

        Vector3 end_position = Vector3.zero;

        if (weak_grab_point_testing)
            end_position = get_weak_grab_position();
        else
            end_position = strong_grab_position;

        for (float normalized_duration = 0f; normalized_duration <= 1f; normalized_duration += Time.fixedDeltaTime * ATTACHMENT_TIME_MULTIPLIER)
        {
            if (transform.parent.CompareTag("Spawner"))
                break;

            transform.localPosition = Vector3.Lerp(start_position, end_position, normalized_duration);
            yield return new WaitForFixedUpdate();
        }

        if (!weak_grab_point_testing)
        {
            start_position = transform.localPosition;
            end_position = Vector3.Lerp(strong_grab_position, get_weak_grab_position(), normalized_amount);

            lowering_duration -= ATTACHMENT_DURATION_SECONDS;
            lowering_duration = Mathf.Max(lowering_duration, MINIMUM_LOWERING_TIME);
            float lowering_time_multiplier = (1f / lowering_duration);

            for (float normalized_position = 0f; normalized_position <= 1f; normalized_position += Time.fixedDeltaTime * lowering_time_multiplier)
            {
                if (transform.parent.CompareTag("Spawner"))
                    break;

                transform.localPosition = Vector3.Lerp(start_position, end_position, normalized_position);
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// For prizes, the name comes from the collection with this id; for puzzles, the collection id
    /// is used as the puzzle root index. Other types and failed lookups give an empty string.
    /// </summary>
    public string get_collection_name()
    {
        string return_name = string.Empty;
        if (m_item_type == ItemType.ITEM_PRIZE)
        {
            CollectionSetManager collection_set_manager = CollectionSetManager.get_instance();
            if (collection_set_manager != null)
            {
                CollectionSet collection_set = collection_set_manager.find_collection_script_with_id(m_collection_identifier);
                if (collection_set != null)
                {
                    return_name = collection_set.get_name();
                }
            }
        }
        else if (m_item_type == ItemType.ITEM_PUZZLE)
        {
            PuzzleManager puzzle_manager = PuzzleManager.get_instance();

            if (puzzle_manager != null)
            {
                PuzzleManager.PuzzleRootDefinition root_def = puzzle_manager.get_puzzle_root_with_index(m_collection_identifier);

                if (root_def != null)
                    return_name = root_def.puzzle_name;
            }
        }

        return return_name;
    }
}
