/*
 * A shop button for one unlockable item that the player equips by tapping it. init sets up the tap
 * delegate and render depths, registers the item in a ShopItemGroup keyed by its unlock type, and
 * resets it to off. Each tap runs turn_on_off_item, which updates the group, redraws this button
 * through set_icons_active and tells the matching manager singleton to use this item's index.
 * check_checkbox reads those managers back through is_on, so the button can show the item already
 * in use. init must run before any tap, because m_group is only assigned there.
 */
using UnityEngine;

public class ShopItemUnlocked : UIStateToggleBtn {
    private const string EQUIP_STR = "EQUIP";
    private const string ON_STR = "ON";
    
    /// <summary>
    /// init casts these values to int to pick the group, so UNLOCK_NONE becomes -1.
    /// </summary>
    public enum UnlockTypes {
        UNLOCK_NONE = -1,
        UNLOCK_BACKGROUND,
        UNLOCK_CLAW,
        UNLOCK_JOYSTICK,
        UNLOCK_MACHINE_FRAMES,
        UNLOCK_SECOND_MACHINE,
        UNLOCK_GRABS,
        UNLOCK_ENERGY,
        UNLOCK_SIZE
    };
    [SerializeField]
    int m_shop_item_id;

    [SerializeField]
    int m_unlock_index;

    [SerializeField]
    UnlockTypes m_unlock_type = UnlockTypes.UNLOCK_NONE;

    [SerializeField]
    PackedSprite m_equip_checkbox = null;

    [SerializeField]
    TextMesh m_equip_text = null;

    [SerializeField]
    bool m_default_item_in_set = false;

    ShopItemGroup m_group = null;
    /// <summary>
    /// Only set_icons_active writes this flag, and turn_on_off_item reads it to decide between
    /// turning on and turning off.
    /// </summary>
    bool m_is_active = false;
    /// <summary>
    /// When this is false, OnEnable deactivates the object and all its children every time it is
    /// enabled.
    /// </summary>
    bool m_can_be_active = true;

    /// <summary>
    /// In set_icons_active, animation 1 marks these icons as selected and animation 0 as
    /// deselected.
    /// </summary>
    PackedSprite[] m_icons = null;

    public void init(PackedSprite[] icons, DepthManager.DepthValues render_depth) {
        SetInputDelegate(turn_on_off_item_delegate);
        // The child objects always get DEPTH_UI3, while the button's own renderer takes the
        // render_depth argument.
        foreach (Transform t in gameObject.transform) {
            DepthManager.setup_render_queue(t.gameObject, DepthManager.DepthValues.DEPTH_UI3);
        }
        DepthManager.setup_render_queue(gameObject.renderer, render_depth);

        // set up the group to be somewhat mutually exclusive with these classes of items the player can only toggle a few of them at a time
        m_group = ShopItemGroup.add_to_group(this, (int) m_unlock_type);

        // set to the 'off' state at start up
        SetToggleState((int) eButtonState.OFF);
        m_icons = icons;

        // turn on the default item for this type won't deal with actually equipping the item
        if (m_default_item_in_set) {
            m_group.set_default(this);
        }
    }

    // allows client to explicitly set this item as active or not
    public void set_active(bool active) {
        m_can_be_active = active;
    }

    public int get_unlocked_item_index() {
        return m_unlock_index;
    }

    public int get_unlocked_item_identifier() {
        return m_shop_item_id;
    }

    public UnlockTypes get_unlock_item_type() {
        return m_unlock_type;
    }

    public bool is_default() {
        return m_default_item_in_set;
    }

    void turn_on_off_item_delegate(ref POINTER_INFO ptr) {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
            turn_on_off_item();
        }
    }

    public void turn_on_off_item() {
        // An inactive item first deactivates the rest of its group and then turns itself on.
        if (!m_is_active) {
            // this is not toggled on so toggle on my self and deactivate everyone else in my group
            m_group.deactivate_all_but(this);
            set_icons_active(true);
        } else if (is_type_togglable(m_unlock_type)) {
            // if I am my item type allows it to be toggled off turn off my self and turn on the default item for my group
            set_icons_active(false);
            m_group.activate_default();
        }

        // This switch runs after either branch, and also when neither branch applied. Types other
        // than these four make no manager call.
        switch(m_unlock_type) {
            case UnlockTypes.UNLOCK_CLAW:
            PrizeClawManager claw_man = PrizeClawManager.get_instance();
            // The Unity object converts to false when no instance exists, and then the call is
            // skipped.
            if (claw_man) {
                claw_man.switch_claw(m_unlock_index);
            }
            break;

            case UnlockTypes.UNLOCK_JOYSTICK:
            JoystickManager joy_man = JoystickManager.get_instance();
            if (joy_man) {
                joy_man.toggle_joystick(m_unlock_index);
            }
            break;

            case UnlockTypes.UNLOCK_BACKGROUND:
            PuzzleFrameManager puzzle_man = PuzzleFrameManager.get_instance();
            if (puzzle_man) {
                puzzle_man.set_frame(m_unlock_index);
            }
            break;
            
            case UnlockTypes.UNLOCK_MACHINE_FRAMES:
            MachineFrameManager frame_man = MachineFrameManager.get_instance();
            if (frame_man) {
                frame_man.toggle_machine_frame(m_unlock_index);
            }
            break;

            default:
            break;
        }
    }

    bool is_type_togglable(UnlockTypes unlock_type) {
        switch(unlock_type) {
            case UnlockTypes.UNLOCK_BACKGROUND:
            return true;

            default:
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the manager exists and its current index equals m_unlock_index. It
    /// returns false for types without a manager and when the instance is missing.
    /// </summary>
    bool is_on() {
        switch(m_unlock_type) {
            case UnlockTypes.UNLOCK_CLAW:
            PrizeClawManager claw_man = PrizeClawManager.get_instance();
            if (claw_man) {
                return m_unlock_index == claw_man.get_current_claw_idx();
            }
            break;
            
            case UnlockTypes.UNLOCK_JOYSTICK:
            JoystickManager joy_man = JoystickManager.get_instance();
            if (joy_man) {
                return m_unlock_index == joy_man.get_current_joystick_idx();
            }
            break;

            case UnlockTypes.UNLOCK_BACKGROUND:
            PuzzleFrameManager puzzle_man = PuzzleFrameManager.get_instance();
            if (puzzle_man) {
                return m_unlock_index == puzzle_man.get_current_puzzle_frame_idx();
            }
            break;
            
            case UnlockTypes.UNLOCK_MACHINE_FRAMES:
            MachineFrameManager frame_man = MachineFrameManager.get_instance();
            if (frame_man) {
                return m_unlock_index == frame_man.get_current_machine_frame_idx();
            }
            break;

            default:
            break;
        }

        return false;
    }

    public void set_icons_active(bool active) {
        // The object is made active before the state changes, so the animations below can play.
        gameObject.active = true;
        m_is_active = active;
        if (active) {
            // 'selected'
            SetToggleState((int) eButtonState.ON);

            if (m_icons != null) {
                for (int ii = 0; ii < m_icons.Length; ii++) {
                    // Null icons are skipped, and playing animation 1 needs at least two
                    // animations.
                    if (m_icons[ii] && m_icons[ii].animations.Length >= 2) {
                        m_icons[ii].PlayAnim(1);
                    }
                }
            }
            // The checkbox stays visible in both states. It plays animation 1 when selected, stops
            // animating when deselected, and its text shows ON_STR or EQUIP_STR.
            if (m_equip_checkbox) {
                m_equip_checkbox.gameObject.active = true;
                m_equip_checkbox.PlayAnim(1);
                if (m_equip_text) {
                    m_equip_text.text = ON_STR;
                }
            }
        } else {
            // 'deselected'
            SetToggleState((int) eButtonState.OFF);
            
            if (m_icons != null) {
                for (int ii = 0; ii < m_icons.Length; ii++) {
                    if (m_icons[ii] && m_icons[ii].animations.Length >= 2) {
                        m_icons[ii].PlayAnim(0);
                    }
                }
            }
            if (m_equip_checkbox) {
                m_equip_checkbox.gameObject.active = true;
                m_equip_checkbox.StopAnim();
                if (m_equip_text) {
                    m_equip_text.text = EQUIP_STR;
                }
            }
        }
    }

    override protected void OnEnable() {
        if (!m_can_be_active) {
            gameObject.SetActiveRecursively(false);
        } else {
            base.OnEnable();
        }
    }

    public void check_checkbox() {
        // This can only mark the item as selected. An item that is not in use keeps whatever state
        // it already has.
        if (is_on()) {
            set_icons_active(true);
        }
    }

    public override void OnDestroy() {
        base.OnDestroy();

        // Destroying any single item clears ShopItemGroup's static state.
        ShopItemGroup.empty_static_variables();
    }
}
