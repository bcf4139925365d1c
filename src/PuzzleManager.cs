/*
 * Tracks a set of puzzle boards whose pieces are spawned into the scene one at a time, drop onto
 * the floor in a spiral, and are marked collected when picked up. When every piece of a board is
 * collected, the board ranks up and fires its rewards and callbacks; after a delay it resets its
 * pieces and the next board is shown. init must run first, because it gathers and orders each
 * board's pieces and creates the collected bits and spawnable list that spawning, saving and
 * loading all use. load_instance_data restores that state per scene, migrating older key layouts
 * first, and save_instance_data writes it back after each collection, resolution or rank up.
 * Boards are found by their index field rather than by array position, and only the current board
 * sits at local y = 0 while the others are raised offscreen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// Scene component reached through get_instance; update must be called by its owner each frame,
/// since the per-frame hook here is the lowercase update method.
/// </summary>
public class PuzzleManager : MonoBehaviour
{
    /// <summary>
    /// Reference wrapper for a piece position. Equals compares Int, so List.Contains(new
    /// Integer(i)) finds an existing entry by value, which allow_spawn and
    /// force_spawnable_on_special_spawn_puzzle_pieces rely on. Equals casts its argument straight
    /// to Integer.
    /// </summary>
    public class Integer
    {
        public int Int;
        public Integer(int new_int) { Int = new_int; }
        public override bool Equals(object obj) { return  ((Integer)obj).Int == Int; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    /// <summary>
    /// Seconds a spawned piece takes to spiral down to the floor.
    /// </summary>
    private const float PIECE_DROP_DURATION = 5.0f;
    /// <summary>
    /// Precomputed reciprocal, so t_param is elapsed seconds times 0.2; for example, 2.5 seconds
    /// elapsed gives t_param 0.5.
    /// </summary>
    private const float INVERSE_PIECE_DROP_DURATION = (1.0f / PIECE_DROP_DURATION);
    private const float PIECE_DROP_START_SPIRAL_RADIUS = 1.0f;
    /// <summary>
    /// Full turns made during the drop: theta reaches 2π × 5 when t_param reaches 1.
    /// </summary>
    private const float PIECE_DROP_WINDING_NUMBER = 5.0f;
    /// <summary>
    /// Seconds between a board ranking up and its reset; wait_to_reset_puzzles waits one second
    /// longer so it runs after that reset.
    /// </summary>
    private const float TIME_BEFORE_PUZZLE_RESETS = 10.0f;

    // the puzzle piece spawning object
    private Spawner m_spawner;
    /// <summary>
    /// Saved under a key with no scene number, so one value is shared by every scene.
    /// </summary>
    private bool m_has_collected_first_piece;

    /// <summary>
    /// Per-board data. The serialized fields come from the inspector, and the NonSerialized ones
    /// are built by init and filled by load_instance_data.
    /// </summary>
    [System.Serializable]
    public class PuzzleRootDefinition
    {
        public GameObject puzzle_root;
        public Transform puzzle_spawn_point;
        /// <summary>
        /// Identifier matched by get_puzzle_root_with_index and embedded in save keys; it is
        /// separate from the board's position in m_puzzle_roots.
        /// </summary>
        public int index;
        /// <summary>
        /// Positions in puzzle_pieces that may still be spawned. spawn_puzzle_piece removes an
        /// entry once its piece is actually spawned.
        /// </summary>
        [System.NonSerialized] public List<Integer> spawnable_puzzle_piece_indices;
        /// <summary>
        /// One bit per piece position, set when that piece is collected and cleared again by
        /// allow_spawn.
        /// </summary>
        [System.NonSerialized] public BitArray has_puzzle_pieces;
        [System.NonSerialized] public PuzzlePiece[] puzzle_pieces;

        public GameObject show_all_puzzle_pieces_button;
        [System.NonSerialized] public BonusItemWithGenericReward tiered_reward_item;
        /// <summary>
        /// Stays -1 until the first rank up and is capped at the reward item's tier count minus
        /// one. While it is -1, pieces that do not spawn normally are kept out of the spawnable
        /// list on load.
        /// </summary>
        [System.NonSerialized] public int current_puzzle_rank = -1;
        public string puzzle_name = string.Empty;
        [System.NonSerialized] public int times_puzzle_completed;
        /// <summary>
        /// Count reported by get_times_puzzle_completed. It lags times_puzzle_completed until
        /// clean_up_puzzle_after_rank_up copies it over at reset time.
        /// </summary>
        [System.NonSerialized] public int show_times_completed;
    }

    [SerializeField] private PuzzleRootDefinition[] m_puzzle_roots;
    // Floor 
    [SerializeField] private Collider m_floor_collider;

    // Switch Puzzles UI Button
    [SerializeField] private UIButton m_switch_puzzles_button;

    /// <summary>
    /// Holds a board's index field, not its array position.
    /// </summary>
    private int m_current_puzzle_index = 0;
    /// <summary>
    /// Per-board callbacks keyed by board index, invoked with 1 when that board ranks up.
    /// </summary>
    private Dictionary<int, System.Action<int>> m_on_puzzle_complete_event = new Dictionary<int, System.Action<int>>();
    /// <summary>
    /// Raised with the board's puzzle_name and its new completion count on every rank up of any
    /// board.
    /// </summary>
    public static event System.Action<string, int> on_puzzle_completed_event = null;
    /// <summary>
    /// Set while a ranked-up board waits out TIME_BEFORE_PUZZLE_RESETS, so that a save during that
    /// wait finishes its reset first.
    /// </summary>
    private PuzzleRootDefinition m_ranking_up_puzzle_root = null;
    /// <summary>
    /// Count of pieces in the COLLECTING state during the previous update call; each piece receives
    /// it on the next call.
    /// </summary>
    private int m_number_of_pieces_collecting = 0;

    // Creates shake effect of the puzzle screen
    // puzzle screen scales this vector
    [SerializeField]
    private float m_shake_magnitude = 1.0f;
    /// <summary>
    /// Upward local offset applied to boards that are not current, moving them out of view.
    /// </summary>
    [SerializeField] private float m_puzzle_offscreen_displacement = 1.25f;

    // Singleton Reference
    static PuzzleManager s_instance = null;

    /// <summary>
    /// The first instance becomes the singleton. A later instance only logs an error and does not
    /// replace it.
    /// </summary>
    private void Awake()
    {
        if (!s_instance)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one PuzzleManager in scene!");
        }
    }

    public static PuzzleManager get_instance() { return s_instance; }


    /// <summary>
    /// Builds each board's piece array, collected bits and empty spawnable list, then initializes
    /// the pieces and the optional reward item. load_instance_data, the spawn methods and the save
    /// methods all read what this creates, so it must run before them. The checks on spawner and
    /// game only log, and execution continues.
    /// </summary>
    public void init(Spawner spawner, GameClawz game)
    {
        // error checking
        if (!spawner)
        {
            Debug.LogError("Spawner is invalid!");
        }

        if (!game)
        {
            Debug.LogError("Game is invalid!");
        }

        if (m_puzzle_roots.Length == 0)
        {
            Debug.LogError("Puzzle root not setup for scene!");
        }

        m_spawner = spawner;

        for (int i = 0; i < m_puzzle_roots.Length; ++i)
        {
            // A board with no root object aborts the whole method, so later boards stay
            // uninitialized and update_version is never registered.
            if (!m_puzzle_roots[i].puzzle_root)
            {
                Debug.LogError("Puzzle root #" + i + " not set up!"); return;
            }
            // call each puzzle pieces init for each puzzle piece
            m_puzzle_roots[i].puzzle_pieces = m_puzzle_roots[i].puzzle_root.GetComponentsInChildren<PuzzlePiece>(true);
            
            // must set the has_puzzle_piece after I have the size of the puzzle pieces
            m_puzzle_roots[i].has_puzzle_pieces = new BitArray(m_puzzle_roots[i].puzzle_pieces.Length, false);

            // Starts empty; load_instance_data or allow_spawn fills it.
            m_puzzle_roots[i].spawnable_puzzle_piece_indices = new List<Integer>();

            // Sorting fixes which array position each piece occupies. Collected bits, spawnable
            // entries and saved bit arrays all refer to these positions, so the order has to match
            // between sessions.
            Array.Sort(m_puzzle_roots[i].puzzle_pieces, PuzzlePiece.get_index_comparer());
            
            for (int j = 0; j < m_puzzle_roots[i].puzzle_pieces.Length; ++j) 
            { 
                // Each piece is told its array position, which it later passes back as the
                // identifier to puzzle_piece_collected and allow_spawn.
                m_puzzle_roots[i].puzzle_pieces[j].init(j, game); 
            }

            // The reward item is optional. Without one, increment_puzzle_tier_after_delay still
            // counts the completion but never changes current_puzzle_rank.
            m_puzzle_roots[i].tiered_reward_item = m_puzzle_roots[i].puzzle_root.GetComponent<BonusItemWithGenericReward>();
            if (m_puzzle_roots[i].tiered_reward_item)
            {
                m_puzzle_roots[i].tiered_reward_item.init(-1, BonusManager.get_instance());
            }
        }

        // registering an update event function to update old save data
        game.register_update_version_delegate(update_version);
    }

    /// <summary>
    /// Adds a callback to the delegate stored for a board index, creating the dictionary entry on
    /// first registration.
    /// </summary>
    public void register_on_puzzle_complete_event(System.Action<int> puzzle_completion_action, int puzzle_index)
    {
        System.Action<int> action;
        // Delegates are immutable, so the combined delegate has to be written back into the
        // dictionary.
        if (m_on_puzzle_complete_event.TryGetValue(puzzle_index, out action))
        {
            action += puzzle_completion_action;
            m_on_puzzle_complete_event[puzzle_index] = action;
        }
        else
        {
            action += puzzle_completion_action;
            m_on_puzzle_complete_event.Add(puzzle_index, action);
        }
    }

    /// <summary>
    /// Removing the last callback leaves a null delegate stored under the key;
    /// increment_puzzle_tier_after_delay checks for null before invoking it.
    /// </summary>
    public void unregister_on_puzzle_complete_event(System.Action<int> puzzle_completion_action, int puzzle_index)
    {
        System.Action<int> action;
        if (m_on_puzzle_complete_event.TryGetValue(puzzle_index, out action))
        {
            action -= puzzle_completion_action;
            m_on_puzzle_complete_event[puzzle_index] = action;
        }
    }

    /// <summary>
    /// Returns null when no board has the given index.
    /// </summary>
    public GameObject get_show_all_puzzle_pieces_button(int puzzle_idx)
    {
        var puzzle_root_with_index = get_puzzle_root_with_index(puzzle_idx);
        return puzzle_root_with_index != null ? puzzle_root_with_index.show_all_puzzle_pieces_button : null;
    }

    public bool has_collected_first_piece() { return m_has_collected_first_piece; }
    public void set_has_collected_first_piece(bool new_val) { m_has_collected_first_piece = new_val; }

    // update the state of the puzzles each frame 
    public void update()
    {
        // Recounted from zero every frame, so a piece that leaves the COLLECTING state stops being
        // counted on the next call.
        int number_of_collecting_pieces = 0;
        foreach (PuzzleRootDefinition puzzle in m_puzzle_roots)
        {
            foreach (PuzzlePiece puzzle_piece in puzzle.puzzle_pieces)
            {
                // Every piece sees the previous frame's total rather than a running count, so all
                // pieces get the same value within one frame.
                if (puzzle_piece.update(m_number_of_pieces_collecting) == PuzzlePiece.PuzzlePieceState.COLLECTING)
                {
                    ++number_of_collecting_pieces;
                }
            }
        }

        m_number_of_pieces_collecting = number_of_collecting_pieces;
    }

    /// <summary>
    /// Spawns a chosen piece of any board without touching its spawnable list, and always passes
    /// false for uses_limit. The index is range-checked with MathHelper.within against the piece
    /// count before use.
    /// </summary>
    public GameObject spawn_specific_puzzle_piece(int index, int puzzle_idx)
    {
        if (m_spawner)
        {
            var puzzle_root_with_index = get_puzzle_root_with_index(puzzle_idx);
            if (puzzle_root_with_index != null && MathHelper.within(index, 0, puzzle_root_with_index.puzzle_pieces.Length))
            {
                GameObject spawned_object = m_spawner.spawn_puzzle_piece(puzzle_root_with_index.puzzle_pieces[index], false);
                if (spawned_object)
                {
                    // The drop effect starts only when the spawner actually produced an object;
                    // the object is returned either way.
                    StartCoroutine(puzzle_piece_spawn_fx_coroutine(spawned_object));
                }
                return spawned_object;
            }
        }
        return null;
    }

	// spawn random piece of the current set
    public GameObject spawn_puzzle_piece(bool uses_limit)
    {
        // Picks a random entry from the current board's spawnable list. It returns null when there
        // is no spawner, the current board is missing, or nothing is left to spawn.
        if (m_spawner)
        {
            PuzzleRootDefinition current_puzzle_root = get_puzzle_root_with_index(m_current_puzzle_index);
            if (current_puzzle_root != null && current_puzzle_root.spawnable_puzzle_piece_indices.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so chosen_position always falls
                // within the list.
                int chosen_position = UnityEngine.Random.Range(0, current_puzzle_root.spawnable_puzzle_piece_indices.Count);
                GameObject spawned_object = m_spawner.spawn_puzzle_piece(
                    current_puzzle_root.puzzle_pieces[current_puzzle_root.spawnable_puzzle_piece_indices[chosen_position].Int],
                    uses_limit);
                if (spawned_object)
                {
                    // The entry is removed only after a successful spawn, so a spawn the spawner
                    // refuses leaves the piece available for the next call.
                    current_puzzle_root.spawnable_puzzle_piece_indices.RemoveAt(chosen_position);
                    StartCoroutine(puzzle_piece_spawn_fx_coroutine(spawned_object));
                    return spawned_object;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Waits until the main UI panel is active, then moves the piece in a shrinking spiral down to
    /// the floor over PIECE_DROP_DURATION seconds. It stops early if the piece is destroyed or
    /// becomes the tractor beam target, and then hands the piece back to physics.
    /// </summary>
    private IEnumerator puzzle_piece_spawn_fx_coroutine(GameObject piece_obj)
    {
        // can't drop a puzzle piece with a Rigidbody
        if (piece_obj.GetComponent<Rigidbody>() == null)
        {
            piece_obj.AddComponent<Rigidbody>();
        }
        // Kinematic during the scripted path, so physics does not fight the position set each
        // frame; it is turned off at the end.
        piece_obj.rigidbody.isKinematic = true;

        // The fall sound and the drop clock only start once the wait ends. If there is no UI
        // manager, no waiting happens.
        GameUIManager game_ui_manager = GameUIManager.get_instance();
        // while the ui manager isn't in the main panel state,
        // yield to the next frame
        while (game_ui_manager && !game_ui_manager.is_main_panel_active())
        {
            yield return new WaitForEndOfFrame();
        }

        SoundManager sound_manager = SoundManager.get_instance();
        if (sound_manager)
        {
            sound_manager.play_sound(SoundItem.SoundEnum.SOUND_PUZZLE_FALL, false);
        }

        float start_timestamp = Time.time;
        // Distance from the bottom of the piece's bounds to the top of the floor's bounds. For
        // example, a piece bottom at y = 6 over a floor top at y = 1 gives 5, so the piece's
        // center ends 5 units lower, with its bottom resting on the floor.
        float drop_distance = piece_obj.collider.bounds.min.y - m_floor_collider.bounds.max.y;
        Vector3 start_center = piece_obj.transform.position;
        Vector3 destination = start_center;
        destination.y -= drop_distance;
        BonusManager bonus_manager = BonusManager.get_instance();
        ItemBase puzzle_item = piece_obj.GetComponent<ItemBase>();
        float t_param = (Time.time - start_timestamp) * INVERSE_PIECE_DROP_DURATION;
        // Ends when the piece is destroyed, when t_param reaches 1, when the tractor beam targets
        // the piece, or when there is no BonusManager at all.
        while (piece_obj && t_param < 1.0f && 
            bonus_manager && bonus_manager.get_tractor_beam_target() != puzzle_item)
        {
            // radius shrinks from PIECE_DROP_START_SPIRAL_RADIUS at
            // t_param == 0 down to 0 when reaching t_param == 1
            float radius = t_param - 1.0f;
            // Computes (t_param − 1)² × PIECE_DROP_START_SPIRAL_RADIUS; for example, t_param 0.5
            // gives 0.25 × 1 = 0.25.
            radius *= PIECE_DROP_START_SPIRAL_RADIUS * radius;
            // Angle grows linearly with time, giving PIECE_DROP_WINDING_NUMBER turns in total.
            float theta = 2.0f * Mathf.PI * PIECE_DROP_WINDING_NUMBER * t_param;
            // Height descends linearly from the start height to the destination while x and z
            // orbit around the falling center.
            Vector3 center = Vector3.Lerp(start_center, destination, t_param);
            piece_obj.transform.position 
                = new Vector3
                (
                    radius * Mathf.Sin(theta) + center.x,
                    center.y,
                    radius * Mathf.Cos(theta) + center.z
                );

            yield return new WaitForEndOfFrame();

            // The time is measured after the yield, so the next loop test uses this frame's
            // progress.
            t_param = (Time.time - start_timestamp) * INVERSE_PIECE_DROP_DURATION;
        }

        if (piece_obj)
        {
            // The piece snaps to its resting point unless the tractor beam has taken it. The snap
            // is also skipped when there is no BonusManager.
            if (bonus_manager && bonus_manager.get_tractor_beam_target() != puzzle_item)
            {
                piece_obj.transform.position = destination;
            }
            // Runs whether or not the drop finished, so a piece interrupted by the tractor beam is
            // handed to physics too.
            piece_obj.rigidbody.isKinematic = false;
        }
    }

    /// <summary>
    /// Sums the collected count of every board, looking each one up by its index field.
    /// </summary>
    public int get_total_num_pieces_collected()
    {
        int total_collected = 0;

        for (int i = 0; i < m_puzzle_roots.Length; ++i)
        {
            total_collected += get_num_pieces_collected(m_puzzle_roots[i].index);
        }
        return total_collected;
    }

    /// <summary>
    /// Counts the set bits in the board's collected array. An unknown board gives 0.
    /// </summary>
    public int get_num_pieces_collected(int puzzle_idx)
    {
        PuzzleRootDefinition puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        if (puzzle_root != null)
        {
            int count = 0;

            foreach (bool has_piece in puzzle_root.has_puzzle_pieces)
            {
                if (has_piece) { ++count; }
            }

            return count;
        }
        return 0;
    }

    /// <summary>
    /// Returns -1 for an unknown board, so comparing it with a collected count (at least 0) can
    /// never report that board as complete.
    /// </summary>
    public int get_total_num_pieces(int puzzle_idx)
    {
        PuzzleRootDefinition puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        if (puzzle_root != null)
        {
            return puzzle_root.puzzle_pieces.Length;
        }
        return -1;
    }

    /// <summary>
    /// Showing moves every piece to its final transform and enables its renderer. Hiding resets and
    /// hides only the uncollected pieces, so collected pieces stay visible.
    /// </summary>
    public void toggle_all_puzzle_pieces(bool show, int puzzle_idx)
    {
        PuzzleRootDefinition puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        if (puzzle_root != null)
        {
            if (show)
            {
                foreach (PuzzlePiece piece in puzzle_root.puzzle_pieces)
                {
                    piece.set_transform_to_final();
                    MeshRenderer render = piece.gameObject.GetComponent<MeshRenderer>();
                    if (render)
                    {
                        render.enabled = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < puzzle_root.puzzle_pieces.Length; ++i)
                {
                    // The collected bits can be shorter than the piece array after loading a
                    // smaller saved count; pieces past the end are skipped with an error.
                    if (i < 0 || i >= puzzle_root.has_puzzle_pieces.Length)
                    {
                        Debug.LogError("Puzzle piece index is out of bounds: " + i);
                        continue;
                    }
                    if (puzzle_root.has_puzzle_pieces[i])
                        continue;

                    puzzle_root.puzzle_pieces[i].reset_puzzle_piece_transform();
                    MeshRenderer render = puzzle_root.puzzle_pieces[i].gameObject.GetComponent<MeshRenderer>();
                    if (render)
                    {
                        render.enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes each board's collected bits, spawnable bits, completion count, rank, collected count
    /// and piece count under keys built from the scene number and the board index. Global values
    /// are written afterwards.
    /// </summary>
    public void save_instance_data(int scene_number)
    {
        // finish resetting a puzzle that is in the middle of ranking up
        clean_up_puzzle_after_rank_up(m_ranking_up_puzzle_root);

        for (int i = 0; i < m_puzzle_roots.Length; ++i)
        {
            int puzzle_root_idx = m_puzzle_roots[i].index;

            // Rebuilds flags from the spawnable list. For example, a list holding positions 2 and
            // 5 sets just those two bits out of has_puzzle_pieces.Count.
            BitArray spawnable_puzzle_pieces = 
                new BitArray(m_puzzle_roots[i].has_puzzle_pieces.Count, false);

            foreach (Integer index in m_puzzle_roots[i].spawnable_puzzle_piece_indices)
            {
                spawnable_puzzle_pieces[index.Int] = true;
            }

            UnityHelper.save_bitarray_with_prefix("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx + "::has_puzzle_pieces-p",
                m_puzzle_roots[i].has_puzzle_pieces);
            UnityHelper.save_bitarray_with_prefix("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx + "::is_spawnable-p",
                spawnable_puzzle_pieces);
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx + "::times_completed",
                m_puzzle_roots[i].times_puzzle_completed);
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx + "::rank",
                m_puzzle_roots[i].current_puzzle_rank);
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx + "::pcs_collected",
                get_num_pieces_collected(puzzle_root_idx));
            // The piece count is saved so load_instance_data knows how many bits to read back.
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx + "::ppc", 
                m_puzzle_roots[i].puzzle_pieces.Length);
        }

        SaveSystem.set_int("PzlMgr::s_" + scene_number + "::cur_pzl", m_current_puzzle_index);
        SaveSystem.set_int("PuzzleManager::has_collected_puzzle_piece", m_has_collected_first_piece ? 1 : 0);
    }

    /// <summary>
    /// Restores every board for a scene from the save system. Expects init to have run: it indexes
    /// puzzle_pieces and appends to the spawnable lists that init created without clearing them.
    /// Afterwards it picks the current board, applies fix_puzzle_one_clear_error and sets up the
    /// switch button.
    /// </summary>
    public void load_instance_data(int scene_number)
    {
        // first determine save data version
        int save_data_version = SaveSystem.get_int("s_" + scene_number + "::PM::puzzles", 0);
        update_puzzle_version(save_data_version, scene_number);

        for (int i = 0; i < m_puzzle_roots.Length; ++i)
        {
            int puzzle_root_idx = m_puzzle_roots[i].index;
            // Falls back to the current piece count when no count was saved.
            int num_pieces = SaveSystem.get_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx +
                "::ppc", m_puzzle_roots[i].puzzle_pieces.Length);
            m_puzzle_roots[i].has_puzzle_pieces =
                UnityHelper.load_bitarray_with_prefix("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx
                + "::has_puzzle_pieces-p", num_pieces, false);

            // Missing spawnable bits default to true, so on a fresh save every piece starts out
            // spawnable.
            BitArray spawnable_puzzle_piece_flags =
                UnityHelper.load_bitarray_with_prefix("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx
                + "::is_spawnable-p", num_pieces, true);
            m_puzzle_roots[i].current_puzzle_rank = SaveSystem.get_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx
                + "::rank", m_puzzle_roots[i].current_puzzle_rank);
            m_puzzle_roots[i].times_puzzle_completed = SaveSystem.get_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_idx
                + "::times_completed", m_puzzle_roots[i].times_puzzle_completed);
            m_puzzle_roots[i].show_times_completed = m_puzzle_roots[i].times_puzzle_completed;
            for (int j = 0; j < num_pieces; ++j)
            {
                if (spawnable_puzzle_piece_flags[j])
                {
                    // do not allow puzzle pieces spawning on special spawn only pieces if the user hasn't completed puzzle screen 1
                    if (m_puzzle_roots[i].current_puzzle_rank > -1
                        || !m_puzzle_roots[i].puzzle_pieces[j].get_item_base().does_not_spawn_normally())
                    {
                        // Spawnable pieces that do not spawn normally are only listed once the
                        // board's rank is above -1; they can still return later through
                        // allow_spawn.
                        m_puzzle_roots[i].spawnable_puzzle_piece_indices.Add(new Integer(j));
                    }
                }
                if (m_puzzle_roots[i].has_puzzle_pieces[j])
                {
                    // Collected pieces are placed on the board visually as well as in the bit
                    // array.
                    m_puzzle_roots[i].puzzle_pieces[j].set_collected(true);
                }
            }

            // if the user completed this puzzle in another session, make sure to up their rank
            if (get_num_pieces_collected(puzzle_root_idx) == get_total_num_pieces(puzzle_root_idx))
            {
                // A board loaded fully collected ranks up now, going through the same delayed
                // reset as a live completion.
                MessageManager.display_message_static(MessageManager.MessageTypes.MSG_PUZZLE_SCREEN_COMPLETE);
                StartCoroutine(increment_puzzle_tier_after_delay(m_puzzle_roots[i].index));
            }
            else if (m_puzzle_roots[i].spawnable_puzzle_piece_indices.Count == 0 
                && !m_spawner.is_puzzle_piece_in_scene(scene_number))
            {
                // When nothing is spawnable and no piece is in the scene, the list is rebuilt from
                // every uncollected position, so the board cannot get stuck.
                for (int j = 0; j < m_puzzle_roots[i].puzzle_pieces.Length; ++j)
                {
                    // Pieces past a shorter saved count have no bit to read, so they are left out.
                    if (j < m_puzzle_roots[i].has_puzzle_pieces.Length && !m_puzzle_roots[i].has_puzzle_pieces[j])
                    {
                        m_puzzle_roots[i].spawnable_puzzle_piece_indices.Add(new Integer(j));
                    }
                }
            }

            // The show-all button stays forced off until the board has been completed at least
            // once.
            if (m_puzzle_roots[i].show_all_puzzle_pieces_button)
            {
                // we only activate the trade in button after the first puzzle screen completion
                ForceDeactivate force_deactivate_script = 
                    m_puzzle_roots[i].show_all_puzzle_pieces_button.GetComponent<ForceDeactivate>();
                if (force_deactivate_script)
                {
                    if (m_puzzle_roots[i].times_puzzle_completed > 0)
                    {
                        force_deactivate_script.stay_disabled = false;
                    }
                    else
                    {
                        // Deactivated directly as well as flagged, since stay_disabled alone does
                        // not change its current state.
                        m_puzzle_roots[i].show_all_puzzle_pieces_button.active = false;
                        force_deactivate_script.stay_disabled = true;
                    }
                }
            }
        }

        // Defaults to the first board's index field when no current board was saved.
        m_current_puzzle_index = SaveSystem.get_int("PzlMgr::s_" + scene_number + "::cur_pzl", m_puzzle_roots[0].index);
        m_has_collected_first_piece = SaveSystem.get_int("PuzzleManager::has_collected_puzzle_piece", 0) != 0;

        // Positions the boards so that only the restored current board is on screen.
        switch_to_puzzle(m_current_puzzle_index);

        fix_puzzle_one_clear_error(scene_number);

        // this is just some tutorial setup for the switch puzzle button 
        if (m_switch_puzzles_button && m_puzzle_roots[0].times_puzzle_completed == 0)
        {
            // Until the first board is completed, the switch button is visible but not usable;
            // increment_puzzle_tier_after_delay enables it on that first completion.
            m_switch_puzzles_button.gameObject.active = true;
            m_switch_puzzles_button.controlIsEnabled = false;
        }
    }

    /// <summary>
    /// If the first board has never been completed, but either another board is current or the
    /// second board has collected pieces, this counts the first board as completed once. It raises
    /// the rank by one within the tier cap, saves both values, resets the pieces and enables the
    /// show-all button. It reads m_puzzle_roots[1] and the first board's tiered_reward_item, so it
    /// expects at least two boards and a reward item on the first.
    /// </summary>
    private void fix_puzzle_one_clear_error(int scene_number)
    {
        if (m_puzzle_roots[0].times_puzzle_completed == 0)
        {
            // this is only for clearing up a level_two_flag error
            if (m_current_puzzle_index != m_puzzle_roots[0].index ||
                get_num_pieces_collected(m_puzzle_roots[1].index) > 0)
            {
                PuzzleRootDefinition puzzle_root_definition = m_puzzle_roots[0];

                puzzle_root_definition.times_puzzle_completed = 1;
                // For example, rank -1 with 3 tiers becomes min(0, 2) = 0.
                puzzle_root_definition.current_puzzle_rank = 
                    Mathf.Min(puzzle_root_definition.current_puzzle_rank + 1, 
                    puzzle_root_definition.tiered_reward_item.get_num_trade_in_tiers() - 1);
                SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_definition.index + "::times_completed",
                    puzzle_root_definition.times_puzzle_completed);
                SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + puzzle_root_definition.index + "::rank",
                    puzzle_root_definition.current_puzzle_rank);
                // Resets every piece to uncollected and spawnable, as after a normal rank up.
                clean_up_puzzle_after_rank_up(puzzle_root_definition);

                if (puzzle_root_definition.show_all_puzzle_pieces_button)
                {
                    ForceDeactivate force_deactivate_script = 
                        puzzle_root_definition.show_all_puzzle_pieces_button.GetComponent<ForceDeactivate>();
                    if (force_deactivate_script)
                    {
                        force_deactivate_script.stay_disabled = false;
                        puzzle_root_definition.show_all_puzzle_pieces_button.active = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds each uncollected piece that does not spawn normally to the board's spawnable list,
    /// skipping positions already listed thanks to Integer.Equals.
    /// </summary>
    private void force_spawnable_on_special_spawn_puzzle_pieces(int scene_number, int index_in_array)
    {
        for (int i = 0; i < m_puzzle_roots[index_in_array].puzzle_pieces.Length; ++i)
        {
            if (!m_puzzle_roots[index_in_array].has_puzzle_pieces[i]
                && m_puzzle_roots[index_in_array].puzzle_pieces[i].get_item_base().does_not_spawn_normally()
                && !m_puzzle_roots[index_in_array].spawnable_puzzle_piece_indices.Contains(new Integer(i)))
            {
                m_puzzle_roots[index_in_array].spawnable_puzzle_piece_indices.Add(new Integer(i));
            }
        }
    }

    /// <summary>
    /// When the saved count is 1, moves the older per-scene keys for a single puzzle into the
    /// current per-board layout, using scene_number as the board index in the new keys. It then
    /// deletes the old keys.
    /// </summary>
    private void update_puzzle_version(int saved_number_of_puzzles, int scene_number)
    {
        // initial version or parsing from version 1.3 to 1.7
        if (saved_number_of_puzzles == 1)
        {
            // The new puzzle count is written first, so a later load reads the board count instead
            // of 1.
            SaveSystem.set_int("s_" + scene_number + "::PM::puzzles", m_puzzle_roots.Length);

            // this only gets hit if you're coming from pre-1.7
            // get save data for previous version if it hasn't been deleted
            int num_pieces = SaveSystem.get_int("scene_" + scene_number + "::puzzle_piece_count",
                m_puzzle_roots[0].puzzle_pieces.Length);

            // Old keys that are already gone fall back to the first board's piece count, no
            // collected pieces, all spawnable, and its current rank and completion count.
            BitArray has_puzzle_pieces = UnityHelper.load_bitarray_with_prefix
            (
                "has_puzzle_pieces_" + scene_number + "-p",
                num_pieces,
                false
            );

            BitArray spawnable_puzzle_piece_flags = UnityHelper.load_bitarray_with_prefix
            (
                "is_spawnable_" + scene_number + "-p",
                num_pieces,
                true
            );

            int current_puzzle_rank = SaveSystem.get_int
            (
                "PuzzleManager::scene_" + scene_number + "::current_puzzle_rank",
                m_puzzle_roots[0].current_puzzle_rank
            );

            int times_puzzle_completed = SaveSystem.get_int
                (
                "PuzzleManager::scene_" + scene_number + "::times_puzzle_completed",
                m_puzzle_roots[0].times_puzzle_completed
                );

            // delete the old data
            SaveSystem.delete_key("scene_" + scene_number + "::puzzle_piece_count");

            // The old bit arrays are deleted with the same length they were read with.
            UnityHelper.delete_bitarray_with_prefix("has_puzzle_pieces_" + scene_number + "-p", num_pieces);
            UnityHelper.delete_bitarray_with_prefix("is_spawnable_" + scene_number + "-p", num_pieces);

            SaveSystem.delete_key("PuzzleManager::scene_" + scene_number + "::current_puzzle_rank");
            SaveSystem.delete_key("PuzzleManager::scene_" + scene_number + "::times_puzzle_completed");

            // save this off to the equivalent save data into the current game version after parsing it
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + scene_number + "::ppc",
                num_pieces);
            // The migrated values are written under the current key format, where
            // load_instance_data reads them straight afterwards.
            UnityHelper.save_bitarray_with_prefix("PzlMgr::s_" + scene_number + "::pzl" + scene_number + "::has_puzzle_pieces-p",
                has_puzzle_pieces);
            UnityHelper.save_bitarray_with_prefix("PzlMgr::s_" + scene_number + "::pzl" + scene_number + "::is_spawnable-p",
                spawnable_puzzle_piece_flags);
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + scene_number + "::rank",
                current_puzzle_rank);
            SaveSystem.set_int("PzlMgr::s_" + scene_number + "::pzl" + scene_number + "::times_completed",
                times_puzzle_completed);
        }
    }

    /// <summary>
    /// Registered with the game in init and given the save's old and new versions. Each branch
    /// patches saved puzzle data that the current loading code would otherwise misread.
    /// </summary>
    private void update_version(float from_version, float to_version)
    {
        // handling patching the manner in which we load and save puzzle models before 1.4
        if (from_version < 1.4f)
        {
            // Resizes the first board's collected bits to its current piece count. Pieces already
            // covered by the old bits keep their values, and the extra pieces are filled in by the
            // rule below.
            BitArray has_puzzle_pieces = new BitArray(m_puzzle_roots[0].puzzle_pieces.Length);
            // True when some pieces are collected and the board has never been completed; puzzle
            // index 0 is used for the collected count.
            bool is_scene_in_progress = !(get_num_pieces_collected(0) == 0
                || m_puzzle_roots[0].times_puzzle_completed > 0);

            for (int i = 0; i < m_puzzle_roots[0].puzzle_pieces.Length; ++i)
            {
                if (i < m_puzzle_roots[0].has_puzzle_pieces.Length)
                {
                    has_puzzle_pieces[i] = m_puzzle_roots[0].has_puzzle_pieces[i];
                }
                else
                {
                    // For example, with 16 old bits, 18 pieces, 5 collected and no completions,
                    // pieces 16 and 17 are marked collected; on an untouched board they are made
                    // spawnable instead.
                    has_puzzle_pieces[i] = is_scene_in_progress;
                    if (!is_scene_in_progress)
                    {
                        m_puzzle_roots[0].spawnable_puzzle_piece_indices.Add(new Integer(i));
                    }
                    else
                    {
                        m_puzzle_roots[0].puzzle_pieces[i].set_collected(true);
                    }
                }
            }

            m_puzzle_roots[0].has_puzzle_pieces = has_puzzle_pieces;
        }
        // didn't realize that we needed to cap the number of saved bits like this until some version after 1.2.1
        if (from_version < 1.3f)
        {
            // Scene 0 is always checked; scene 1 is also checked when this saved flag is nonzero.
            bool second_machine_unlocked = SaveSystem.get_int("machine_two_unlocked", 0) != 0;

            // if the user hasn't collected any puzzle pieces, and there aren't any left to spawn, 
            // use the flag to update the spawnable pieces and reset the has piece flag
            GameBase game = GameBase.get_instance();
            Spawner spawner = Spawner.get_instance();
            for (int scene_idx = 0; scene_idx < (second_machine_unlocked ? 2 : 1); ++scene_idx)
            {
                // determine the puzzle piece count
                const int LEVEL_2_DEFAULT_PUZZLE_PIECE_COUNT = 18;
                // Board 0's saved piece count, with LEVEL_2_DEFAULT_PUZZLE_PIECE_COUNT used if
                // none was saved.
                int num_puzzle_pieces = SaveSystem.get_int("PzlMgr::s_" + scene_idx + "::pzl0::ppc", LEVEL_2_DEFAULT_PUZZLE_PIECE_COUNT);
                // update their spawnable flags
                const int BITS_PER_FLAG = sizeof(int) * 8;
                // Number of 32-bit ints needed to hold one flag per piece: 18 pieces give 1, 40
                // give 2.
                int flags_to_retrieve = Mathf.CeilToInt((float)num_puzzle_pieces / (float)BITS_PER_FLAG);
                // A count of zero or less would give an empty array, so at least one int is always
                // read.
                if (flags_to_retrieve <= 0)
                {
                    Debug.LogError("puzzle piece flags are borked in scene " + scene_idx + "! count calculation became " 
                        + flags_to_retrieve);
                    flags_to_retrieve = 1;
                }
                int[] flag_results = new int[flags_to_retrieve];
                for (int i = 0; i < flag_results.Length; ++i)
                {
                    // -1 has all 32 bits set, so a missing int reads as every piece spawnable.
                    flag_results[i] = SaveSystem.get_int("is_spawnable_" + scene_idx + "-p" + i, -1);
                }
                // Each int supplies 32 consecutive bits, lowest bit first.
                BitArray spawnable_flags = new BitArray(flag_results);
                // determine if the user hasn't collected puzzle pieces before and there are none spawnable
                bool clean_level = SaveSystem.get_int("PzlMgr::s_" + scene_idx + "::pzl0::pcs_collected", 0) == 0;
                // The scan stops at the first set flag. Only the first num_puzzle_pieces bits are
                // checked, so padding bits in the last int are ignored.
                bool no_spawnable_puzzle_pieces = true;
                for (int i = 0; i < num_puzzle_pieces && no_spawnable_puzzle_pieces; ++i)
                {
                    no_spawnable_puzzle_pieces = !spawnable_flags[i];
                }
                // A missing spawner counts as no piece being in the scene.
                bool puzzle_piece_is_not_in_scene = !spawner || !spawner.is_puzzle_piece_in_scene(scene_idx);
                if (clean_level && no_spawnable_puzzle_pieces && puzzle_piece_is_not_in_scene)
                {
                    // update the save data for this scene
                    for (int i = 0; i < flag_results.Length; ++i)
                    {
                        // Every saved flag int is rewritten as all bits set, making every piece
                        // spawnable.
                        SaveSystem.set_int("is_spawnable_" + scene_idx + "-p" + i, -1);
                    }

                    // update the puzzle piece array in game
                    if (game && game.get_scene_number() == scene_idx)
                    {
                        // The in-memory list is only refreshed for the scene currently loaded;
                        // other scenes pick up the rewritten keys on their next load.
                        for (int i = 0; i < m_puzzle_roots[0].puzzle_pieces.Length; ++i)
                        {
                            allow_spawn(i, 0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves the board by index; an unknown index does nothing.
    /// </summary>
    public void allow_spawn(int identifier, int puzzle_idx)
    {
        var puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        allow_spawn(identifier, puzzle_root);
    }

    /// <summary>
    /// Lists the position as spawnable unless it is already listed, and clears its collected bit.
    /// The identifier must be a valid position in has_puzzle_pieces.
    /// </summary>
    private void allow_spawn(int identifier, PuzzleRootDefinition root)
    {
        if (root != null)
        {
            // A piece already in the list is not added again, so it cannot spawn twice.
            if (!root.spawnable_puzzle_piece_indices.Contains(new Integer(identifier)))
            {
                root.spawnable_puzzle_piece_indices.Add(new Integer(identifier));
            }
            root.has_puzzle_pieces[identifier] = false;
        }
    }

    /// <summary>
    /// Runs the rank-up steps at once, when started: count the completion, raise the rank within
    /// the tier cap, activate the reward, and fire both callbacks. After TIME_BEFORE_PUZZLE_RESETS
    /// seconds it shows the bonus message, switches to the next board, resets this board's pieces
    /// and saves. An unknown index does nothing.
    /// </summary>
    private IEnumerator increment_puzzle_tier_after_delay(int puzzle_idx)
    {
        var root = get_puzzle_root_with_index(puzzle_idx);
        if (root != null)
        {
            ++root.times_puzzle_completed;
            if (root.tiered_reward_item)
            {
                // For example, rank 2 with 3 tiers stays at min(3, 2) = 2, so repeated completions
                // keep the top tier.
                root.current_puzzle_rank = Mathf.Min(root.current_puzzle_rank + 1, root.tiered_reward_item.get_num_trade_in_tiers() - 1);
                root.tiered_reward_item.activate_bonus(root.current_puzzle_rank);
            }
            System.Action<int> action;
            if (m_on_puzzle_complete_event.TryGetValue(puzzle_idx, out action))
            {
                if (action != null)
                    action(1);
            }
            if (on_puzzle_completed_event != null)
            {
                on_puzzle_completed_event(root.puzzle_name, root.times_puzzle_completed);
            }
            // Recorded before the wait, so a save_instance_data call during the wait resets this
            // board ahead of writing.
            m_ranking_up_puzzle_root = root;

            yield return new WaitForSeconds(TIME_BEFORE_PUZZLE_RESETS);

            if (root.tiered_reward_item)
            {
                root.tiered_reward_item.display_bonus_message(root.current_puzzle_rank);
            }

            // Switching happens before the reset, and the reset reads the stored field. A save
            // made during the wait has already reset the board; running it again is harmless
            // because allow_spawn skips positions already listed.
            switch_puzzles();
            clean_up_puzzle_after_rank_up(m_ranking_up_puzzle_root);
            m_ranking_up_puzzle_root = null;
            // First completion only: shows the help tip, and for the first board also makes the
            // switch button usable.
            if (root.times_puzzle_completed == 1)
            {
                GameUIManager game_ui_manager = GameUIManager.get_instance();
                if (game_ui_manager)
                {
                    game_ui_manager.display_help_message(HelpTipItem.HelpItemTypes.COMPLETED_PUZZLE_FIRST_TIME);
                }

                if (m_switch_puzzles_button && m_puzzle_roots[0].index == puzzle_idx)
                {
                    m_switch_puzzles_button.gameObject.active = true;
                    m_switch_puzzles_button.controlIsEnabled = true;
                }
            }
            if (root.show_all_puzzle_pieces_button)
            {
                ForceDeactivate force_deactivate_script = root.show_all_puzzle_pieces_button.GetComponent<ForceDeactivate>();
                if (force_deactivate_script)
                {
                    force_deactivate_script.stay_disabled = false;
                    root.show_all_puzzle_pieces_button.active = true;
                }
            }
            GameBase game = GameBase.get_instance();
            if (game)
            {
                // Saved last, so the stored data holds the new rank, the completion count and the
                // reset pieces.
                save_instance_data(game.get_scene_number());
            }
        }
    }

    /// <summary>
    /// Marks every piece uncollected and spawnable again. It is called by save_instance_data,
    /// fix_puzzle_one_clear_error and the rank-up coroutine.
    /// </summary>
    private void clean_up_puzzle_after_rank_up(PuzzleRootDefinition puzzle_root)
    {
        if (puzzle_root != null)
        {
            // Only now does the displayed completion count catch up with the real one.
            puzzle_root.show_times_completed = puzzle_root.times_puzzle_completed;
            // get up new tier of puzzle pieces
            for (int i = 0; i < puzzle_root.puzzle_pieces.Length; ++i)
            {
                // reset states
                puzzle_root.puzzle_pieces[i].set_collected(false);
                allow_spawn(i, puzzle_root);
            }
        }
    }

    /// <summary>
    /// True only when the board exists and still has pieces left to spawn.
    /// </summary>
    public bool can_spawn_puzzle_piece(int puzzle_idx)
    {
        var puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        return puzzle_root != null && puzzle_root.spawnable_puzzle_piece_indices.Count > 0;
    }

    /// <summary>
    /// Records a collected piece and saves. If that completes the board, it starts the rank up; if
    /// the piece belongs to a board that is not on screen, it shows that board briefly.
    /// </summary>
    public void puzzle_piece_collected(int identifier, int puzzle_idx)
    {
        var puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        if (puzzle_root != null)
        {
            puzzle_root.puzzle_pieces[identifier].collect();
            puzzle_root.has_puzzle_pieces[identifier] = true;

            GameBase game = GameBase.get_instance();
            if (game != null)
            {
                // Saved before the completion check, so the full board is stored even if the
                // rank-up coroutine is interrupted.
                save_instance_data(game.get_scene_number());
            }

            // For example, with 18 pieces the eighteenth collection makes both counts 18 and
            // starts the rank up.
            if (get_num_pieces_collected(puzzle_root.index) == get_total_num_pieces(puzzle_root.index))
            {
                StartCoroutine(increment_puzzle_tier_after_delay(puzzle_root.index));
            }

            if (m_current_puzzle_index != puzzle_root.index)
            {
                // The collected piece's board is brought to local y = 0 at its own x and z, and
                // every other board is raised above that point.
                Vector3 start_position = new Vector3(puzzle_root.puzzle_root.transform.localPosition.x,
                    0.0f, puzzle_root.puzzle_root.transform.localPosition.z);
                for (int i = 0; i < m_puzzle_roots.Length; ++i)
                {
                    if (m_puzzle_roots[i].index != puzzle_root.index)
                    {
                        m_puzzle_roots[i].puzzle_root.transform.localPosition = start_position + Vector3.up * m_puzzle_offscreen_displacement;
                    }
                    else
                    {
                        m_puzzle_roots[i].puzzle_root.transform.localPosition = start_position;
                    }
                }

                // Returns the boards to the current-board layout after TIME_BEFORE_PUZZLE_RESETS +
                // 1 seconds.
                StartCoroutine(wait_to_reset_puzzles());
            }
        }
    }

    /// <summary>
    /// Puts the current board at local y = 0 and raises every other board, all at the first board's
    /// x and z. It waits 11 seconds, so it runs after a rank up has already switched boards.
    /// </summary>
    public IEnumerator wait_to_reset_puzzles()
    {
        yield return new WaitForSeconds(TIME_BEFORE_PUZZLE_RESETS + 1.0f);

        Vector3 local_position = new Vector3(m_puzzle_roots[0].puzzle_root.transform.localPosition.x,
            0.0f, m_puzzle_roots[0].puzzle_root.transform.localPosition.z);
        for (int i = 0; i < m_puzzle_roots.Length; ++i)
        {
            if (m_puzzle_roots[i].index != m_current_puzzle_index)
            {
                m_puzzle_roots[i].puzzle_root.transform.localPosition = local_position + Vector3.up * m_puzzle_offscreen_displacement;
            }
            else
            {
                m_puzzle_roots[i].puzzle_root.transform.localPosition = local_position;
            }
        }
    }

    /// <summary>
    /// Returns null when no board has the given index.
    /// </summary>
    public Transform get_puzzle_spawn_point(int puzzle_idx)
    {
        var puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        return puzzle_root != null ? puzzle_root.puzzle_spawn_point : null;
    }

    /// <summary>
    /// Returns the displayed count, which trails the real count during a rank up; 0 for an unknown
    /// board.
    /// </summary>
    public int get_times_puzzle_completed(int puzzle_idx)
    {
        var puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        if (puzzle_root != null)
        {
            return puzzle_root.show_times_completed;
        }
        return 0;
    }

    /// <summary>
    /// Same as get_times_puzzle_completed but indexed by array position; a position outside
    /// MathHelper.within's range gives 0.
    /// </summary>
    public int get_times_puzzle_completed_by_position_in_array(int position_idx)
    {
        if (MathHelper.within(position_idx, 0, m_puzzle_roots.Length))
        {
            return m_puzzle_roots[position_idx].show_times_completed;
        }
        return 0;
    }

    public float get_shake_magnitude()
    {
        return m_shake_magnitude;
    }

    /// <summary>
    /// Linear search by the index field; the first match wins, and null means no board has that
    /// index. Almost every public method goes through here.
    /// </summary>
    public PuzzleRootDefinition get_puzzle_root_with_index(int puzzle_idx)
    {
        foreach (PuzzleRootDefinition puzzle_root in m_puzzle_roots)
        {
            if (puzzle_root.index == puzzle_idx)
            {
                return puzzle_root;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves to the first board after the current one in array order whose index differs, wrapping
    /// to the first board. For example, with indices 0, 1, 2 and board 2 current, nothing follows,
    /// so board 0 is shown; if the current index is not found, the first board is chosen as well.
    /// </summary>
    public void switch_puzzles()
    {
        bool found_current = false;
        for (int i = 0; i < m_puzzle_roots.Length; ++i)
        {
            if (found_current && m_puzzle_roots[i].index != m_current_puzzle_index)
            {
                switch_to_puzzle(m_puzzle_roots[i].index);
                return;
            }
            if (m_puzzle_roots[i].index == m_current_puzzle_index)
            {
                found_current = true;
            }
        }
        switch_to_puzzle(m_puzzle_roots[0].index);
    }

    /// <summary>
    /// Makes the board current, puts it at local y = 0 keeping its x and z, and moves every other
    /// board up by m_puzzle_offscreen_displacement. An unknown index leaves everything unchanged.
    /// </summary>
    private void switch_to_puzzle(int puzzle_idx)
    {
        var puzzle_root = get_puzzle_root_with_index(puzzle_idx);
        if (puzzle_root != null)
        {
            m_current_puzzle_index = puzzle_root.index;
            puzzle_root.puzzle_root.transform.localPosition = new Vector3(puzzle_root.puzzle_root.transform.localPosition.x,
                0.0f, puzzle_root.puzzle_root.transform.localPosition.z);
            for (int i = 0; i < m_puzzle_roots.Length; ++i)
            {
                if (m_puzzle_roots[i].index != m_current_puzzle_index)
                {
                    Vector3 start_position = m_puzzle_roots[i].puzzle_root.transform.localPosition;
                    m_puzzle_roots[i].puzzle_root.transform.localPosition = start_position + Vector3.up * m_puzzle_offscreen_displacement;
                }
            }
        }
    }

    /// <summary>
    /// Collects every remaining piece of the current board at once and saves, then starts the rank
    /// up and the delayed return of the board layout.
    /// </summary>
    public void resolve_current_puzzle()
    {
        var puzzle_root = get_puzzle_root_with_index(m_current_puzzle_index);
        if (puzzle_root != null)
        {
            for (int i = 0; i < puzzle_root.puzzle_pieces.Length; ++i)
            {
                if (!puzzle_root.has_puzzle_pieces[i])
                {
                    puzzle_root.puzzle_pieces[i].collect();
                    puzzle_root.has_puzzle_pieces[i] = true;
                }
            }

            GameBase game = GameBase.get_instance();
            if (game)
            {
                save_instance_data(game.get_scene_number());
            }

            // Unlike puzzle_piece_collected, this starts the rank up without checking the counts,
            // since every piece has just been collected.
            StartCoroutine(increment_puzzle_tier_after_delay(puzzle_root.index));
            StartCoroutine(wait_to_reset_puzzles());
        }
    }
}
