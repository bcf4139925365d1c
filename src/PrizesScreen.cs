/*
 * Builds and runs a scrollable prize screen with one row per collection set. init copies the sets,
 * sorts them by unlock level and then by name, and places them between two spacer items in a
 * UIScrollList. It also fills per-set arrays (trade buttons, locked buttons, bonus texts, rank
 * texts, pulse base scales), all indexed by sorted position. Each row comes from a template and is
 * wired with closures: prize counts follow change handlers, trade-in level changes swap the icon
 * and level text, and trade buttons open a shared confirmation panel whose confirm button is
 * rebound to the tapped set. An externally called update() refreshes texts and picks the trade or
 * locked button, while helpers turn a set index into a scroll position, lerp between scroll stops,
 * and pulse a trade button until the main panel is shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// init reads this panel through GetComponent and later compares it with the manager's current
/// panel, so the attribute makes sure it exists on the same object.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class PrizesScreen : MonoBehaviour {
    /// <summary>
    /// Pairs a transform with a rotation supplied at construction; the field default of identity is
    /// always overwritten by the constructor.
    /// </summary>
    class ItemDescription {
        public Transform item_transform;
        public Quaternion item_initial_rotation = Quaternion.identity;

        public ItemDescription(Transform trans, Quaternion quat) {
            item_transform = trans;
            item_initial_rotation = quat;
        }
    }

    /// <summary>
    /// Measured in viewport widths per second: on_input multiplies it by Time.deltaTime to get a
    /// per-frame limit for the rightward drag distance.
    /// </summary>
    private const float DRAG_SPEED_THRESHOLD_FOR_SWITCHING = 1.17f;

    private const float SET_BACKGROUND_WIDTH = 1.3f;
    private const float SET_BACKGROUND_HEIGHT = 4.3f;

    [SerializeField]
    private Camera      m_gui_camera;
    [SerializeField]
    private TextMesh    m_prize_count_text_prefab;
    [SerializeField]
    private TextMesh    m_tier_count_text_prefab;
    [SerializeField]
    private UIPanel     m_main_panel;
    [SerializeField]
    private SpriteRoot  m_collection_set_panel_sprite;

    [SerializeField]
    private UIBtnChangePanel m_trade_button_prefab;
    [SerializeField]
    private UIBtnChangePanel m_trade_button_locked_prefab;

    [SerializeField]
    private UIPanelManager m_sell_collection_confirmation_panel_mgr;
    [SerializeField]
    private UIPanel        m_sell_collection_confirmation_panel;
    [SerializeField]
    private UIButton       m_sell_collection_confirm_btn;
    [SerializeField]
    private TextMesh       m_sell_collection_confirm_text;

    [SerializeField]
    private SpriteRoot         m_unfilled_tier_marker_prefab;
    [SerializeField]
    private SpriteRoot         m_filled_tier_marker_prefab;
    [SerializeField]
    private SpriteRoot         m_max_tier_text_prefab;
    [SerializeField]
    private GameObject         m_level_locked_prefab;

    [SerializeField]
    private GameObject[]   m_puzzle_titles;
    [SerializeField]
    private float          m_puzzle_title_stay_time;

    [SerializeField]
    private int     m_num_blink_times;
    [SerializeField]
    private float   m_arrow_blink_time;
    [SerializeField]
    private float   m_arrow_blink_fade_time;
    [SerializeField]
    private float   m_arrow_blink_period;
    [SerializeField]
    private float   m_arrow_wait_to_return;

    [SerializeField]
    private float   m_back_button_appears_scroll_position;
    [SerializeField]
    private GameObject m_back_button;

    [SerializeField]
    private float[] m_scroll_locations;

    [SerializeField]
    private GameObject   m_collection_set_template;

    /// <summary>
    /// Heights given to the spacer list items added above the first row and below the last row, so
    /// the first and last sets are not flush with the list edges.
    /// </summary>
    [SerializeField]
    private float m_top_empty_space_height = 0.6f;
    [SerializeField]
    private float m_bottom_empty_space_height = 0.6f;
    [SerializeField]
    private GameObject m_empty_space_prefab;

    GameUIManager      m_game_ui_manager;

    UIPanel            m_panel;
    UIScrollList       m_scroll_list;

    UIBtnChangePanel[]  m_trade_in_collection_buttons;
    UIBtnChangePanel[]  m_trade_in_collection_locked_buttons;
    TextMesh[]         m_trade_in_bonus_values;
    TextMesh[]         m_rank_text_meshes;

    GameObject[]       m_level_locked_objects;

    GameObject[]       m_prize_arrangements;

    /// <summary>
    /// Normalized scroll distance between two adjacent set rows; init recomputes it from the
    /// laid-out list, so this default only applies before init runs.
    /// </summary>
    float              m_delta_collection_scroll_position = 0.12096979f;
    /// <summary>
    /// Cleared by show_puzzle and exposed through can_jump and set_can_jump; nothing else in this
    /// class reads it.
    /// </summary>
    bool               m_can_jump = true;
    float              m_show_tip_wait_time = 1.0f;

    /// <summary>
    /// Sorted copy of the manager's sets; set_idx everywhere in this class is an index into this
    /// array, and every per-set array uses the same ordering.
    /// </summary>
    CollectionSet[]    m_collection_sets;

    /// <summary>
    /// Polled by the pulse coroutine between full grow-and-shrink cycles; clearing it ends the
    /// pulse after the current cycle.
    /// </summary>
    bool               m_pulsating_current_trade_button = false;
    /// <summary>
    /// Each trade button's localScale captured when its row is built, so pulsing always starts and
    /// ends at the original size.
    /// </summary>
    Vector3[]          m_pulsating_base_scale;

    /// <summary>
    /// Persisted through save_instance_data and load_instance_data, so the first-trade help tip is
    /// requested only once across sessions.
    /// </summary>
    bool               m_traded_in_for_first_time = false;

    /// <summary>
    /// Index into the sorted m_collection_sets, chosen by set_show_collection_set and used for
    /// scrolling and for choosing which button pulses.
    /// </summary>
    int                m_index_of_collection_set_to_show = 0;

    /// <summary>
    /// Guards scroll_to_position_lerped so only one lerp drives the scroll position at a time.
    /// </summary>
    bool               m_scroll_to_position_lerped_locked = false;

    /// <summary>
    /// The pulse grows a button to 1.1 times its base scale over 0.4 seconds and shrinks it back
    /// over another 0.4; the inverse (2.5) turns elapsed time into lerp progress.
    /// </summary>
    private const float PULSE_MAX_SIZE = 1.1f;
    private const float TRADE_BUTTON_SCALE_OVER_TIME_DURATION = 0.4f;
    private const float TRADE_BUTTON_SCALE_OVER_TIME_DURATION_INVERSE = 1.0f / TRADE_BUTTON_SCALE_OVER_TIME_DURATION;

    /// <summary>
    /// Set only by check_for_cheat_build; when true, rows keep their per-rarity spawn buttons
    /// instead of hiding them.
    /// </summary>
    bool               m_is_cheat_build = false;

    /// <summary>
    /// Missing references are logged but do not stop setup. The order matters: the cheat check and
    /// array sizing happen before rows are built, because add_collection_set reads the flag and
    /// writes into the arrays at set_idx.
    /// </summary>
    public void init(GameUIManager guipm, PuzzleManager puzzle_manager, Player player) {
        if (!m_gui_camera) {
            Debug.LogError("GUI camera not set up!");
        }

        m_game_ui_manager = guipm;
        if (!m_game_ui_manager) {
            Debug.LogError("Panel Manager does not exist!");
        }

        m_panel = GetComponent<UIPanel>();
        if (!m_panel) {
            Debug.LogError("Panel is not set up in PrizesScreen yet!");
        }

        m_scroll_list = GetComponentInChildren<UIScrollList>();
        if (!m_scroll_list) {
            Debug.LogError("Scroll list is not set up in a child of " + gameObject.name + "!");
        }

        if (!m_main_panel) {
            Debug.LogError("Main panel reference not hooked up in prizes screen!");
        }

        if (!m_collection_set_panel_sprite) {
            Debug.LogError("Collection set panel sprite reference not hooked up in prizes screen!");
        }

        if (!m_sell_collection_confirmation_panel_mgr) {
            Debug.LogWarning("Sell collection panel manager not hooked up in prizes screen!");
        }

        if (!m_sell_collection_confirmation_panel) {
            Debug.LogWarning("Sell collection panel not hooked up in prizes screen!");
        }

        // Must run before add_collection_set, which decides from m_is_cheat_build whether to keep
        // or hide the prize spawn buttons.
        check_for_cheat_build();

        var all_collection_sets = CollectionSetManager.get_instance().get_collection_sets();
        // All per-set arrays have the manager's set count, and add_collection_set fills slot
        // set_idx of each; slots whose template part is missing stay null, and update() skips
        // them.
        m_trade_in_collection_buttons = new UIBtnChangePanel[all_collection_sets.Length];
        m_pulsating_base_scale = new Vector3[all_collection_sets.Length];
        m_trade_in_collection_locked_buttons = new UIBtnChangePanel[all_collection_sets.Length];
        m_trade_in_bonus_values = new TextMesh[all_collection_sets.Length];
        m_rank_text_meshes = new TextMesh[all_collection_sets.Length];
        m_collection_sets = new CollectionSet[all_collection_sets.Length];
        m_prize_arrangements = new GameObject[all_collection_sets.Length];

        for (int i = 0; i < all_collection_sets.Length; ++i) {
            m_collection_sets[i] = all_collection_sets[i];
        }

        // Sorts by unlock level ascending and breaks ties by name; for example, sets with levels 5
        // "B", 2 "Z" and 5 "A" end up in the order Z, A, B.
        Array.Sort(m_collection_sets, delegate(CollectionSet lhs, CollectionSet rhs) {
            int comp = lhs.get_collection_set_unlock_level() - rhs.get_collection_set_unlock_level();
            if (comp == 0) {
                return lhs.get_name().CompareTo(rhs.get_name());
            }
            return comp;
        });

        // Lets check_level_locked_objects react whenever the player levels up; each locked row
        // also subscribes its own template later in add_collection_set.
        if (player) {
            player.on_level_gained_event += check_level_locked_objects;
        }

        // A null result, from a failed instantiate or a prefab with no UIListButton, means no top
        // spacer is added.
        GameObject empty_space_top_height_prefab = create_empty_space_with_height(m_top_empty_space_height);
        if (empty_space_top_height_prefab) {
            m_scroll_list.AddItem(empty_space_top_height_prefab);
        }

        m_level_locked_objects = new GameObject[m_collection_sets.Length];
        for (int i = 0; i < m_collection_sets.Length; ++i) {
            add_collection_set(m_collection_sets[i], i /*set_idx*/, player);
        }

        GameObject empty_space_bottom_height_prefab = create_empty_space_with_height(m_bottom_empty_space_height);
        if (empty_space_bottom_height_prefab) {
            m_scroll_list.AddItem(empty_space_bottom_height_prefab);
        }

        // Drags on empty list areas reach on_input, which can switch back to the main panel.
        m_scroll_list.AddInputDelegate(this.on_input);
        // Repositioning first gives the items their laid-out edges, which the next lines measure.
        m_scroll_list.RepositionItems();
        // Item 0 is the top spacer when one was added, so item 1 is the first collection set row.
        var col_set_item = m_scroll_list.GetItem(1);
        // One row height plus spacing divided by the scrollable range (content minus viewable
        // height). For example, a 2.0 row with 0.1 spacing, 20 of content and 4 viewable gives 2.1
        // / 16 = 0.13125 per set.
        m_delta_collection_scroll_position = ((col_set_item.TopLeftEdge.y - col_set_item.BottomRightEdge.y) + m_scroll_list.itemSpacing) / (m_scroll_list.ContentExtents - m_scroll_list.viewableArea.y);

        // Stops any trade button pulse as soon as the manager changes to the main panel.
        m_game_ui_manager.register_panel_change_delegate(this.stop_pulsating_current_trade_button, GameUIManager.PanelChange.PANEL_MAIN);
    }

    /// <summary>
    /// Touch scrolling also gates drag-to-dismiss in on_input and stepping in move_list_down.
    /// </summary>
    public void set_scrolling_enabled(bool enabled) {
        m_scroll_list.touchScroll = enabled;
    }

    /// <summary>
    /// Instantiates the spacer prefab and sets the height of its UIListButton; if the prefab has no
    /// such button, the copy is destroyed and null is returned, so callers must check for null.
    /// </summary>
    GameObject create_empty_space_with_height(float height) {
        UIListButton empty_space_btn = null;
        GameObject empty_space_height_prefab = (GameObject)GameObject.Instantiate(m_empty_space_prefab);
        if (empty_space_height_prefab) {
            empty_space_btn = empty_space_height_prefab.GetComponentInChildren<UIListButton>();
            if (empty_space_btn) {
                empty_space_btn.height = height;

                return empty_space_height_prefab;
            }
            else {
                Debug.LogWarning("m_empty_space_prefab does not contain a UIListButton component in children.");
                GameObject.Destroy(empty_space_height_prefab);
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Lowercase name, so Unity does not call it; the owner must call it. It does nothing while the
    /// object is inactive, and otherwise refreshes every row's rank and bonus text and chooses
    /// which trade button to show.
    /// </summary>
    public void update() {
        if (!gameObject.active) {
            return;
        }

        if (m_collection_sets != null) {
            var player = Player.get_instance();
            // The bound on both arrays stops the loop from indexing past the trade button array.
            for (int i = 0; i < m_collection_sets.Length && i < m_trade_in_collection_buttons.Length; ++i) {
                var trade_in_collection_btn         = m_trade_in_collection_buttons[i];
                var trade_in_collection_locked_btn  = m_trade_in_collection_locked_buttons[i];
                var trade_in_bonus_value_tm         = m_trade_in_bonus_values[i];
                var rank_text_mesh                  = m_rank_text_meshes[i];

                if (rank_text_mesh) {
                    rank_text_mesh.text = m_collection_sets[i].get_trade_in_rank_display_string();
                }

                // Writes into the bonus text mesh that set_up_trade_in_icon recorded for the
                // current icon, so it follows later icon swaps.
                if (trade_in_bonus_value_tm && m_collection_sets[i].get_associated_bonus()) {
                    trade_in_bonus_value_tm.text = m_collection_sets[i].get_associated_bonus().get_trade_in_text(m_collection_sets[i].current_trade_in_level());
                }

                if (trade_in_collection_btn && trade_in_collection_locked_btn) {
                    // The trade button shows only when the set has a nonzero tier, a player exists
                    // and the player has reached the unlock level; otherwise the locked button
                    // replaces it, including when there is no player.
                    if (m_collection_sets[i].current_tier() > 0 && player && m_collection_sets[i].get_collection_set_unlock_level() <= player.get_current_level()) {
                        trade_in_collection_btn.gameObject.SetActiveRecursively(true);
                        trade_in_collection_locked_btn.gameObject.SetActiveRecursively(false);
                    } else {
                        trade_in_collection_btn.gameObject.SetActiveRecursively(false);
                        trade_in_collection_locked_btn.gameObject.SetActiveRecursively(true);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Restores list scrolling and closes the confirmation panel; on_input calls this before
	/// returning to the main panel.
	/// </summary>
	public void on_dismiss() {
        m_scroll_list.touchScroll = true;
        m_sell_collection_confirmation_panel_mgr.Dismiss();
	}

    /// <summary>
    /// Receives pointer input from the scroll list and only acts on drags while touch scrolling is
    /// enabled.
    /// </summary>
    public void on_input(ref POINTER_INFO ptr) {
        if ((ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG) && m_scroll_list.touchScroll) {
            // Subtracting the viewport point of the screen origin turns the screen-space delta
            // into a viewport delta. At a 1/60 s frame the limit is about 1.17 / 60 ≈ 0.0195 of
            // the screen width, and only a rightward move past it triggers the switch.
            if ((m_gui_camera.ScreenToViewportPoint(ptr.inputDelta) - m_gui_camera.ScreenToViewportPoint(Vector3.zero)).x > DRAG_SPEED_THRESHOLD_FOR_SWITCHING * Time.deltaTime) {
                on_dismiss();
                m_game_ui_manager.BringIn(m_main_panel, UIPanelManager.MENU_DIRECTION.Forwards);
            }
        }
    }

    /// <summary>
    /// A CheatButton anywhere in the scene marks this as a cheat build.
    /// </summary>
    void check_for_cheat_build() {
        CheatButton cheat_button = GameObject.FindObjectOfType(typeof(CheatButton)) as CheatButton;
        m_is_cheat_build = cheat_button != null;
    }

    /// <summary>
    /// prize_idx and collection_set are accepted but not read; a null text mesh means the prize
    /// gets no count display and no handler.
    /// </summary>
    void add_prize_into_collection_set(Prize prize, CollectionSet collection_set, TextMesh prize_count_text, int prize_idx) {
        if (!prize_count_text) {
            return;
        }

        prize_count_text.text = "x" + prize.get_num_collected();
        // The closure keeps this text mesh, so the count stays current for as long as the prize
        // holds the handler.
        prize.register_num_collected_changed_handler(delegate (int new_count) {
            prize_count_text.text = "x" + new_count;
            return;
        });
    }

    /// <summary>
    /// Callback given to cheat-build rarity buttons; the int rarity is cast back to the enum before
    /// spawning, and nothing happens without a Spawner instance.
    /// </summary>
    void spawn_prize(int collection_set_id, int prize_rarity) {
        Spawner spawner = Spawner.get_instance();
        if (spawner) {
            spawner.spawn_prize(collection_set_id, (CollectionSetManager.RarityTypes)prize_rarity, false);
        }
    }
    
    /// <summary>
    /// Builds one row from the template and wires it up, then appends it to the scroll list. Each
    /// closure created here captures this set, its row and set_idx, so later events update the
    /// right row.
    /// </summary>
    public void add_collection_set(CollectionSet collection_set, int set_idx, Player player) {
        if (collection_set) {
            collection_set.update_display_percentage();
        }

        GameObject new_collection_set = null;
        GameObject trade_in_icon_pos = null;
        TextMesh name_text_mesh = null;
        TextMesh trade_in_amount_text_mesh = null;
        Transform collection_set_arrangement_copy = null;
        CollectionSetTemplate col_set_template = null;
        UIBtnChangePanel trade_in_button = null;

        int cur_trade_in_level = 0;
        int max_trade_in_level = 0;

        new_collection_set = (GameObject)GameObject.Instantiate(m_collection_set_template);

        if (!new_collection_set) {
            Debug.LogError("Could not create new collection set, check m_collection_set_template in PrizeScreen!");
            return;
        }

        // The set identifier makes each row object's name distinct.
        new_collection_set.name = "CollectionSetUI" + collection_set.get_identifier();

        col_set_template = new_collection_set.GetComponent<CollectionSetTemplate>();
        if (!col_set_template) {
            Debug.LogError("No CollectionSetTemplate component on CollectionSetTemplate prefab!");
            return;
        }

        int prize_idx = 0;
        // Each prize's count text comes from the template slot for that prize's rarity.
        foreach (Prize prize in collection_set) {
            add_prize_into_collection_set(prize, collection_set, col_set_template.get_prize_count_text_from_rarity(prize.get_rarity_type()), prize_idx);
            ++prize_idx;
        }

        // The set supplies a copy of its prize arrangement, which is reparented under the
        // template's arrangement parent so it scrolls with the row.
        collection_set_arrangement_copy = collection_set.get_prize_screen_arrangement_copy();
        if (collection_set_arrangement_copy) {
            GameObject col_set_arrangement_parent = col_set_template.get_arrangement_parent();
            if (col_set_arrangement_parent) {
                collection_set_arrangement_copy.transform.parent = col_set_arrangement_parent.transform;
            }
        }
        else {
            Debug.LogError("Prize screen arrangement is null in collect set " + collection_set.get_name());
        }

        name_text_mesh = col_set_template.get_name_text_mesh();
        if (name_text_mesh) {
            name_text_mesh.text = collection_set.get_name();
        }

        cur_trade_in_level = collection_set.current_trade_in_level();
        // Stored as the maximum minus one; with a maximum of 4 the level text reads "Level 1/3"
        // and counts up to 3.
        max_trade_in_level = collection_set.get_max_trade_in_level() - 1;

        trade_in_icon_pos = col_set_template.get_trade_in_icon_pos();
        // There is no previous icon yet, so the call only places the first icon; its result is
        // kept so the level-change handler can retire it later.
        SpriteBase trade_in_icon = set_up_trade_in_icon(null, collection_set, new_collection_set, set_idx, cur_trade_in_level, trade_in_icon_pos);

        trade_in_button = col_set_template.get_trade_in_button();
        if (trade_in_button) {
            // Slot set_idx is filled only when the template has a trade button, which is why
            // update() and the pulse read only set slots.
            m_trade_in_collection_buttons[set_idx] = trade_in_button;
            m_pulsating_base_scale[set_idx] = trade_in_button.gameObject.transform.localScale;

            trade_in_button.changeType = UIBtnChangePanel.ChangeType.BringIn;
            trade_in_button.panelManager = m_sell_collection_confirmation_panel_mgr;
            trade_in_button.panel = m_sell_collection_confirmation_panel.name;
            // Both trade buttons bring in the same confirmation panel; their delegates pass this
            // row's set so the panel text and confirm action match the tapped row.
            trade_in_button.AddInputDelegate(delegate(ref POINTER_INFO ptr) {
                trade_in_logic(ref ptr, collection_set);
            });
        }

        UIBtnChangePanel trade_in_locked_button = col_set_template.get_locked_trade_in_button();

        if (trade_in_locked_button) {
            m_trade_in_collection_locked_buttons[set_idx] = trade_in_locked_button;

            trade_in_locked_button.changeType = UIBtnChangePanel.ChangeType.BringIn;
            trade_in_locked_button.panelManager = m_sell_collection_confirmation_panel_mgr;
            trade_in_locked_button.panel = m_sell_collection_confirmation_panel.name;
            trade_in_locked_button.AddInputDelegate(delegate(ref POINTER_INFO ptr) {
                trade_locked_logic(ref ptr, collection_set);
            });
        }

        trade_in_amount_text_mesh = col_set_template.get_trade_in_rank_text_mesh();
        if (trade_in_amount_text_mesh) {
            trade_in_amount_text_mesh.text = collection_set.get_trade_in_rank_display_string();
            m_rank_text_meshes[set_idx] = trade_in_amount_text_mesh;
            m_rank_text_meshes[set_idx].text = collection_set.get_trade_in_rank_display_string();
        }

        PrizeTradeInButton trade_in_prize_rarity_btn = null;
        // Walks every rarity from VERY_COMMON to VERY_RARE inclusive. Cheat builds connect each
        // template button to spawn_prize, and other builds deactivate the buttons.
        for (int rarity_idx = (int)CollectionSetManager.RarityTypes.VERY_COMMON;
                                rarity_idx <= (int)CollectionSetManager.RarityTypes.VERY_RARE;
                               ++rarity_idx) {
            trade_in_prize_rarity_btn = col_set_template.get_prize_trade_in_btn_from_rarity((CollectionSetManager.RarityTypes)rarity_idx);
            if (!trade_in_prize_rarity_btn) {
                continue;
            }

            if (m_is_cheat_build) {
                trade_in_prize_rarity_btn.init(collection_set.get_identifier(), this.spawn_prize);
            }
            else {
                trade_in_prize_rarity_btn.gameObject.active = false;
            }
        }

        TextMesh trade_in_level_text_mesh = col_set_template.get_trade_in_level_text_mesh();
        if (trade_in_level_text_mesh) {
            // Example with a maximum of 4 (stored as 3): level 1 shows "Level 1/3", and level 3 or
            // above clears and permanently hides the text. A maximum of 1 or less hides it from
            // the start.
            if (max_trade_in_level > 0) {
                if (cur_trade_in_level >= max_trade_in_level) {
                    var force_deactivate = trade_in_level_text_mesh.gameObject.GetComponent<ForceDeactivate>();
                    force_deactivate.stay_disabled = true;
                    force_deactivate.gameObject.active = false;

                    trade_in_level_text_mesh.text = String.Empty;
                }
                else {
                    trade_in_level_text_mesh.text = "Level " + cur_trade_in_level + "/" + max_trade_in_level;
                }
            }
            else {
                var force_deactivate = trade_in_level_text_mesh.gameObject.GetComponent<ForceDeactivate>();
                force_deactivate.stay_disabled = true;
                force_deactivate.gameObject.active = false;
            }
        }

        // Runs on every trade-in level change: it plays a sound, swaps the icon and updates the
        // level text.
        collection_set.register_trade_in_level_changed_handler(delegate(int new_level) {
            SoundManager sound_mgr = SoundManager.get_instance();
            if (sound_mgr) {
                sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_TRADE_IN_COLLECTION, false);
            }

            // Reassigning the captured local means the next change retires this icon rather than
            // the first one.
            trade_in_icon = set_up_trade_in_icon(trade_in_icon, collection_set, new_collection_set, set_idx, new_level, trade_in_icon_pos);
            TextMesh level_text_mesh = col_set_template.get_trade_in_level_text_mesh();
            // Example with a maximum of 4: new level 3 gives 3 + 1 >= 4, so "Max Level"; new level
            // 2 gives "Level 2/3". A maximum of 1 or less leaves the text unchanged.
            if (collection_set.get_max_trade_in_level() > 1) {
                if (new_level + 1 >= collection_set.get_max_trade_in_level()) {
                    if (level_text_mesh) {
                        level_text_mesh.text = "Max Level";
                    }
                } else { // Less than max level.
                    if (level_text_mesh) {
                        level_text_mesh.text = "Level " + new_level + "/" + max_trade_in_level;
                    }
                }
            }
        });

        // Locked rows show the lock icon with the required level and record it on the template,
        // whose own level-gained handler can then unlock the row.
        if (player) {
            if (collection_set.get_collection_set_unlock_level() <= player.get_current_level()) {
                col_set_template.toggle_level_locked_icon(false);
            }
            else {
                col_set_template.toggle_level_locked_icon(true);
                TextMesh level_locked_text = col_set_template.get_level_locked_text_mesh();
                if (level_locked_text) {
                    level_locked_text.text = "Level " + collection_set.get_collection_set_unlock_level().ToString();
                }

                col_set_template.level_unlocked = collection_set.get_collection_set_unlock_level();
                player.on_level_gained_event += col_set_template.check_level_locked;
            }
        }
        else {
            Debug.LogError("Player is null in add_collection_set()!");
        }

        // Appended after the top spacer and earlier rows, so list order matches the sorted set
        // order.
        m_scroll_list.AddItem(new_collection_set);
    }

    /// <summary>
    /// Gets the icon for the given level. When it differs from the previous one, the old icon is
    /// disabled for good and the new one is placed at the marker and given bonus text. It returns
    /// the current icon, or null, for the caller to keep.
    /// </summary>
    SpriteBase set_up_trade_in_icon(SpriteBase previous_trade_in_icon, CollectionSet collection_set, GameObject new_collection_set, int set_idx, int cur_trade_in_level, GameObject trade_in_icon_pos) {
        // Instantiate trade-in icon copy corresponding to the current trade-in level and position it appropriately if we got one defined by designers.
        SpriteBase trade_in_icon = collection_set.get_trade_in_icon_copy(cur_trade_in_level);
        if (trade_in_icon != previous_trade_in_icon) {
            // Permanently deactivate the previously used icon if we have one due to changes in cur_trade_in_level.
            if (previous_trade_in_icon) {
                var trade_in_icon_disable = previous_trade_in_icon.gameObject.AddComponent<ForceDeactivate>();
                trade_in_icon_disable.stay_disabled = true;
                trade_in_icon_disable.stay_off_forever = true;
                previous_trade_in_icon.gameObject.active = false;
            }

            if (trade_in_icon) {
                if (trade_in_icon_pos) {
                    // Reparenting can change localScale, so the original local scale is saved and
                    // put back after the move.
                    var scale = trade_in_icon.transform.localScale;
                    trade_in_icon.transform.parent = new_collection_set.transform;
                    trade_in_icon.transform.position = trade_in_icon_pos.transform.position;
                    trade_in_icon.transform.localRotation = Quaternion.identity;
                    trade_in_icon.transform.localScale = scale;
                }

                // Set up bonus text, if we have one for the trade-in icon (since it will spawn a prefab every time a level is raised so we need to always reapply the text for it).
                TextMesh trade_in_bonus_value_tm = trade_in_icon.GetComponentInChildren<TextMesh>();
                if (trade_in_bonus_value_tm) {
                    var assoc_bonus = collection_set.get_associated_bonus();
                    if (assoc_bonus) {
                        string bonus_text = assoc_bonus.get_trade_in_text(collection_set.current_trade_in_level());
                        if (bonus_text != null) {
                            trade_in_bonus_value_tm.text = bonus_text;
                            // Recording the new icon's text mesh lets update() keep refreshing the
                            // bonus text on whichever icon is current.
                            m_trade_in_bonus_values[set_idx] = trade_in_bonus_value_tm;
                        }
                    }
                }
            }
            else {
                Debug.LogWarning("could not find trade-in icon for " + collection_set.get_name());
            }
        }

        return trade_in_icon;
    }

    /// <summary>
    /// Input handler for a row's trade button: drags are passed on to the scroll list so the list
    /// still scrolls from a button, and taps prepare the confirmation panel.
    /// </summary>
    void trade_in_logic(ref POINTER_INFO ptr, CollectionSet collection_set) {
        switch (ptr.evt) {
            case POINTER_INFO.INPUT_EVENT.DRAG: {
                m_scroll_list.OnInput(ptr);
                break;
            }
            case POINTER_INFO.INPUT_EVENT.TAP: {
                // The description for the current level is shown only when MathHelper.within
                // accepts the level against the description count; otherwise a warning is logged
                // and the text keeps its last value.
                if (MathHelper.within(collection_set.current_trade_in_level(), 0, collection_set.get_associated_bonus().get_custom_description().Length)) {
                    m_sell_collection_confirm_text.text = "Trade in " + collection_set.get_name() +
                                                          "\n" + collection_set.get_associated_bonus().get_custom_description(collection_set.current_trade_in_level()) + "?";
                }
                else {
                    Debug.LogWarning("could not set text " + collection_set.current_trade_in_level() + "/" + collection_set.get_associated_bonus().get_custom_description().Length);
                }

                // Rebinding on every tap makes the shared confirm button act on the set that was
                // tapped most recently.
                m_sell_collection_confirm_btn.SetInputDelegate(delegate(ref POINTER_INFO ptr2) {
                    sell_confirm_button_logic(ref ptr2, collection_set);
                });
                break;
            }
        }
    }

    /// <summary>
    /// Input handler for the locked trade button: drags scroll the list, and a tap explains why
    /// trading is unavailable.
    /// </summary>
    void trade_locked_logic(ref POINTER_INFO ptr, CollectionSet collection_set) {
        switch (ptr.evt) {
            case POINTER_INFO.INPUT_EVENT.DRAG: {
                m_scroll_list.OnInput(ptr);
                break;
            }
            case POINTER_INFO.INPUT_EVENT.TAP: {
                if (MathHelper.within(collection_set.current_trade_in_level(), 0, collection_set.get_associated_bonus().get_custom_description().Length)) {
                    m_sell_collection_confirm_text.text = "Can't trade in " + collection_set.get_name() +
                                                          "\n" + collection_set.get_associated_bonus().get_custom_description()[collection_set.current_trade_in_level()] + ".";
                }
                else {
                    Debug.LogWarning("Could not set text " + collection_set.current_trade_in_level() + "/" + collection_set.get_associated_bonus().get_custom_description().Length);
                }
                // The confirm button is hidden, so the locked message offers no confirm action.
                m_sell_collection_confirm_btn.gameObject.active = false;

                break;
            }
        }
        m_sell_collection_confirm_btn.SetInputDelegate(delegate(ref POINTER_INFO ptr2) {
            sell_confirm_button_logic(ref ptr2, collection_set);
        });
    }

    /// <summary>
    /// Only a tap on the confirm button trades in; the first trade ever also requests the
    /// first-rank-up help tip before the trade.
    /// </summary>
    void sell_confirm_button_logic(ref POINTER_INFO ptr, CollectionSet collection_set) {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
            if (!m_traded_in_for_first_time) {
                m_traded_in_for_first_time = true;
                GameUIManager gui_mgr = GameUIManager.get_instance();
                if (gui_mgr) {
                    gui_mgr.display_help_message(HelpTipItem.HelpItemTypes.RANKED_UP_FIRST_TIME);
                }
            }

            collection_set.trade_in_tier();
        }
    }

    /// <summary>
    /// Level-gained handler that walks the locked-object slots from the end and stops at the first
    /// null slot. Rows whose unlock level is at or below the new level get their lock renderers
    /// turned off and their arrangement renderers turned on.
    /// </summary>
    void check_level_locked_objects(int new_level) {
        for (int i = m_level_locked_objects.Length - 1; i >= 0; --i) {
            if (m_level_locked_objects[i] == null) {
                break;
            }

            if (m_collection_sets[i].get_collection_set_unlock_level() <= new_level) {
                UnityHelper.set_renderer_recursively(m_level_locked_objects[i].transform, false);
                UnityHelper.set_renderer_recursively(m_prize_arrangements[i].transform, true);
            }
        }
    }

    /// <summary>
    /// Brings this panel in only when it is not already current, then scrolls straight to the given
    /// normalized position.
    /// </summary>
    public void show_puzzle(float place_to_scroll_to) {
        if (m_game_ui_manager.CurrentPanel != m_panel) {
            m_game_ui_manager.BringIn(m_panel);
        }

        m_can_jump = false;
        m_scroll_list.ScrollListTo(place_to_scroll_to);
    }

    /// <summary>
    /// Stored as 1 or 0 under a fixed key; the scene number is not used.
    /// </summary>
    public void save_instance_data(int scene_number) {
        SaveSystem.set_int("PrizesScreen::ranked_up", m_traded_in_for_first_time ? 1 : 0);
    }

    public void load_instance_data(int scene_number) {
        // Any nonzero stored value loads as true, and a missing key defaults to false.
        var ranked_up_int = SaveSystem.get_int("PrizesScreen::ranked_up", 0);
        m_traded_in_for_first_time = (ranked_up_int == 0) ? false : true;
    }

    /// <summary>
    /// Waits for the mission screen to close, then shows the collected-piece message and the
    /// navigation tip. Scrolling is enabled 0.15 seconds later, even when there is no
    /// GameUIManager.
    /// </summary>
    public IEnumerator show_first_collection_and_show_tool_tips(string message_text) {
        GameUIManager gui_mgr = GameUIManager.get_instance();
        if (gui_mgr) {
            // Polls every 0.15 seconds rather than every frame.
            while (gui_mgr.is_mission_screen_up()) {
                yield return new WaitForSeconds(0.15f);
            }

            MessageManager.display_message_static(MessageManager.MessageTypes.MSG_PUZZLE_PIECE_COLLECTED, message_text);

            gui_mgr.display_help_message(HelpTipItem.HelpItemTypes.NAVIGATE_PRIZE_SCREEN, TRADE_BUTTON_SCALE_OVER_TIME_DURATION_INVERSE);
        }
        yield return new WaitForSeconds(0.15f);
        set_scrolling_enabled(true);
    }

    public void show_how_to_get_to_this_screen_tool_tip() {
        // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
        // first.
        gameObject.active = true;
        StartCoroutine(this.show_how_to_get_to_this_screen_tool_tip_coroutine());
    }

    public IEnumerator show_how_to_get_to_this_screen_tool_tip_coroutine() {
        GameUIManager gui_mgr = GameUIManager.get_instance();
        if (gui_mgr) {
            yield return StartCoroutine(gui_mgr.wait_until_main_panel_is_active());
            gui_mgr.display_help_message(HelpTipItem.HelpItemTypes.HOW_TO_GET_TO_PRIZE_SCREEN);
        }
    }

    /// <summary>
    /// Maps a set identifier to its sorted index; if no set matches, the previous index is kept.
    /// </summary>
    public void set_show_collection_set(int set_id) {
        for (int i = 0; i < m_collection_sets.Length; ++i) {
            if (m_collection_sets[i] != null && m_collection_sets[i].get_identifier() == set_id) {
                m_index_of_collection_set_to_show = i;
                break;
            }
        }
    }

    public void show_collection_set_and_then_show_tip() {
        show_collection_set();
        StartCoroutine(this.wait_and_show_tip_coroutine());
    }

    /// <summary>
    /// Scrolls to index times the per-set step, clamped to 0..1; with a step of 0.13125, index 3
    /// gives 0.39375, and index 8 clamps to 1.
    /// </summary>
    public void show_collection_set() {
        if (m_game_ui_manager.CurrentPanel != m_panel) {
            m_game_ui_manager.BringIn(m_panel);
        }

        m_scroll_list.ScrollListTo(Mathf.Clamp01(m_index_of_collection_set_to_show * m_delta_collection_scroll_position));
    }

    /// <summary>
    /// Waits m_show_tip_wait_time seconds after show_collection_set before showing the spending
    /// tip.
    /// </summary>
    IEnumerator wait_and_show_tip_coroutine() {
        yield return new WaitForSeconds(m_show_tip_wait_time);
        GameUIManager gui_mgr = GameUIManager.get_instance();
        if (gui_mgr) {
            gui_mgr.display_help_message(HelpTipItem.HelpItemTypes.SPEND_FIRST_PRIZE_LINE_TIP);
        }
        else {
            Debug.LogWarning("Tried to display help for spending a prize line but could not get GameUIManager reference.");
        }
    }

    public bool is_active_screen() {
        return m_game_ui_manager.CurrentPanel == m_panel;
    }

    /// <summary>
    /// Resets the confirmation panel immediately, moves it to layer 9, activates this screen and
    /// recomputes every set's display percentage.
    /// </summary>
    public void on_bring_in() {
        m_sell_collection_confirmation_panel_mgr.DismissImmediate();
        UIPanelManager.SetLayerRecursively(m_sell_collection_confirmation_panel.gameObject, 9);

        gameObject.active = true;

        if (m_collection_sets != null) {
            for (int i = 0; i < m_collection_sets.Length; ++i) {
                m_collection_sets[i].update_display_percentage();
            }
        }
    }

    /// <summary>
    /// Moves the scroll position linearly from its current value to the target over amount_of_time,
    /// one step per frame. A call made while another is running logs a warning and does nothing.
    /// </summary>
    IEnumerator scroll_to_position_lerped(float amount_of_time, float scroll_to_pos) {
        if (m_scroll_to_position_lerped_locked) {
            Debug.LogWarning("Attempting to call locked coroutine scroll_to_position_lerped().");
            yield break;
        }
        m_scroll_to_position_lerped_locked = true;
 
        float start_pos = m_scroll_list.ScrollPosition;
        float end_timestamp = Time.time + amount_of_time;
        float duration_inverse = 1.0f / amount_of_time;

        while (Time.time < end_timestamp) {
            // t is the elapsed fraction; for a 0.5 s lerp with 0.2 s left, t = 1 - 0.2 * 2 = 0.6.
            float t = 1.0f - Mathf.Clamp01((end_timestamp - Time.time) * duration_inverse);
            m_scroll_list.ScrollPosition = Mathf.Lerp(start_pos, scroll_to_pos, t);
            yield return new WaitForEndOfFrame();
        }

        // The loop can end slightly short of t = 1, so the final assignment places the list
        // exactly on the target.
        m_scroll_to_position_lerped_locked = false;
        m_scroll_list.ScrollPosition = scroll_to_pos;
    }

    public UIPanel get_prizes_panel() {
        return m_panel;
    }

    /// <summary>
    /// With ascending stops, this picks the stop after the last one the position has reached; for
    /// stops [0, 0.3, 0.6, 1], position 0.45 goes to 0.6. A position below every stop goes to 0.
    /// </summary>
    public void move_list_down() {
        if (m_scroll_list.touchScroll) {
            float scroll_to = 0.0f;
            for (int i = 0; i < m_scroll_locations.Length - 1; ++i) {
                if (m_scroll_list.ScrollPosition >= m_scroll_locations[i]) {
                    scroll_to = m_scroll_locations[i + 1];
                }
            }
            StartCoroutine(this.scroll_to_position_lerped(0.5f, scroll_to));
        }
    }

    public bool can_jump() {
        return m_can_jump;
    }

    public void set_can_jump(bool can_jump) {
        m_can_jump = can_jump;
    }

    /// <summary>
    /// Pulses the trade button for the set chosen by set_show_collection_set; the index is fixed
    /// when the coroutine starts.
    /// </summary>
    public void pulsate_current_trade_button() {
        m_pulsating_current_trade_button = true;
        StartCoroutine(this.pulsate_current_trade_button_coroutine(m_index_of_collection_set_to_show));
    }

    public void stop_pulsating_current_trade_button() {
        m_pulsating_current_trade_button = false;
    }

    IEnumerator pulsate_current_trade_button_coroutine(int index) {
        if (!m_pulsating_current_trade_button) {
            yield break;
        }

        // The index is fixed when the pulse starts, and the button pulses between its own base
        // scale and that scale grown.
        GameObject pulsate_button = m_trade_in_collection_buttons[index].gameObject;
        pulsate_button.transform.localScale = m_pulsating_base_scale[index]; /* Fallback */

        // The flag is checked only after a full grow-and-shrink cycle, so stopping lets the
        // current cycle finish before the scale is reset.
        while (m_pulsating_current_trade_button) {
            for (float t = 0.0f; t < 1.0f; ) {
                yield return new WaitForFixedUpdate();
                pulsate_button.transform.localScale = Vector3.Lerp(m_pulsating_base_scale[index], m_pulsating_base_scale[index] * PULSE_MAX_SIZE, t);
                // Progress advances by the fixed timestep over 0.4 s; with a 0.02 s fixed step
                // each half cycle takes 20 fixed updates.
                t += Time.fixedDeltaTime * TRADE_BUTTON_SCALE_OVER_TIME_DURATION_INVERSE;
            }
            for (float t = 0.0f; t < 1.0f; ) {
                yield return new WaitForFixedUpdate();
                pulsate_button.transform.localScale = Vector3.Lerp(m_pulsating_base_scale[index] * PULSE_MAX_SIZE, m_pulsating_base_scale[index], t);
                t += Time.fixedDeltaTime * TRADE_BUTTON_SCALE_OVER_TIME_DURATION_INVERSE;
            }
        }
        // Leaves the button exactly at its recorded base scale once pulsing stops.
        pulsate_button.transform.localScale = m_pulsating_base_scale[index]; /* Fallback */
    }
}
