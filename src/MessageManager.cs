/*
 * Keeps one template per message type and one anchor per screen location, and shows copies of
 * those templates on request. display_message counts the message at once and starts
 * wait_to_display. That coroutine waits until the location's anchor is empty, and, for messages
 * barred from showing outside the main panel, until that panel is active. It then places the copy
 * and hands it to MessageItem.init. The counter therefore covers both waiting and visible
 * messages. It falls when MessageItem destroys the copy or when the location has no anchor, and
 * other code polls it through get_message_counter.
 */
using UnityEngine;
using System.Collections;

public class MessageManager : MonoBehaviour
{
public enum MessageLocations
{
    LOC_TOP = 0,
    LOC_CENTER,
    LOC_BOTTOM,
    LOC_LEFT,
    LOC_RIGHT,
    LOC_TOP_LEFT,
    LOC_TOP_RIGHT,
    LOC_BOT_LEFT,
    LOC_BOT_RIGHT,
    LOC_CENTER_ROTATED,

    /// <summary>
    /// Count of the real locations, used to size m_positions.
    /// </summary>
    LOC_MAX_VALUE,
}

public enum MessageTypes
{
    MSG_NONE = -1,
    
    // Message Manager Bonus Messages
    MSG_PRIZE_COLLECTED = 0,
    MSG_NEW_MISSION_INTERRUPTED,
    MSG_BONUS_FLICK_POWER_USED,
    MSG_BONUS_STRONG_GRIP_POWER_USED,
    MSG_BONUS_MAGNET_CLAW_POWER_USED,
    MSG_BONUS_LASER_POWER_USED,
    MSG_BONUS_PHASE_OUT_POWER_USED,
    MSG_BONUS_TRACTOR_BEAM_POWER_USED,
    MSG_EXTRA_GRABS,
    MSG_EXTRA_XP,
    MSG_EXTRA_COINS,
    MSG_COIN_SHOWER,
    MSG_FAST_CLAW,
    MSG_NEW_CLAW_AVAILABLE,
    MSG_NEW_FRAME_AVAILABLE,
    MSG_NEW_JOYSTICK_AVAILABLE,
    MSG_NEW_MACHINE_ITEM_AVAILABLE,
    MSG_OUT_OF_GRABS,
    MSG_COLLECTION_BONUS,
    MSG_PUZZLE_SCREEN_COMPLETE,
    MSG_PUZZLE_PIECE_COLLECTED,
    MSG_BONUS_ENERGY,
    MSG_ENERGY_MAX_INCREASE,
    MSG_BONUS_COINS_XP,
    MSG_GEM_COLLECTED,
    MSG_SPACE_MACHINE_UNLOCKED,
    MSG_GEM_BOOST,
    
    /// <summary>
    /// Count of the real types, used to size m_messages.
    /// </summary>
    MSG_SIZE,
}

[SerializeField] private Transform   m_top_message_location;
[SerializeField] private Transform   m_center_message_location;
[SerializeField] private Transform   m_bottom_message_location;
[SerializeField] private Transform   m_left_message_location;
[SerializeField] private Transform   m_right_message_location;
[SerializeField] private Transform   m_top_left_message_location;
[SerializeField] private Transform   m_top_right_message_location;
[SerializeField] private Transform   m_bottom_left_message_location;
[SerializeField] private Transform   m_bottom_right_message_location;
[SerializeField] private Transform   m_center_rotated_message_location;
[SerializeField] private MessageItem[] m_display_messages;
MessageItem[] m_messages;
Transform[]  m_positions;
[SerializeField] private float m_start_relative_scale = 0.75f;
[SerializeField] private float m_max_relative_scale = 1.5f;
[SerializeField] private float m_iphone_size_increase_factor = 1.5f;
/// <summary>
/// Messages accepted by display_message and not yet destroyed or discarded.
/// </summary>
int m_messages_showing = 0;

private void Awake()
{
    // The first instance to wake stays the shared one; later ones only log an error.
    if (!s_instance)
    {
        s_instance = this;
    }
    else
    {
        Debug.LogError("More than one MessageManager in scene!");
    }
}

private static MessageManager s_instance = null;

public static MessageManager get_instance()
{
    return s_instance;
}

public void init()
{
    if (m_display_messages != null && m_display_messages.Length > 0)
    {
        // Lookup indexed by type. A later template of the same type overwrites an earlier one, and
        // types without a template stay null, so display_message ignores them.
        m_messages = new MessageItem[(int)MessageTypes.MSG_SIZE];
        foreach (MessageItem message in m_display_messages)
        {
            if (message)
            {
                if (message.get_message_type() != MessageTypes.MSG_NONE &&
                    message.get_message_type() != MessageTypes.MSG_SIZE)
                {
                    m_messages[(int)message.get_message_type()] = message;
                }
            }
        }
    }

    // Indexed by location, so each anchor must sit at its MessageLocations value.
    m_positions = new Transform[(int)MessageLocations.LOC_MAX_VALUE];
    m_positions[(int)MessageLocations.LOC_TOP] = m_top_message_location;
    m_positions[(int)MessageLocations.LOC_CENTER] = m_center_message_location;
    m_positions[(int)MessageLocations.LOC_BOTTOM] = m_bottom_message_location;
    m_positions[(int)MessageLocations.LOC_LEFT] = m_left_message_location;
    m_positions[(int)MessageLocations.LOC_RIGHT] = m_right_message_location;
    m_positions[(int)MessageLocations.LOC_TOP_LEFT] = m_top_left_message_location;
    m_positions[(int)MessageLocations.LOC_TOP_RIGHT] = m_top_right_message_location;
    m_positions[(int)MessageLocations.LOC_BOT_LEFT] = m_bottom_left_message_location;
    m_positions[(int)MessageLocations.LOC_BOT_RIGHT] = m_bottom_right_message_location;
    m_positions[(int)MessageLocations.LOC_CENTER_ROTATED] = m_center_rotated_message_location;
}

public static void display_message_static(MessageTypes message_type)
{
    MessageManager msg_mgr = get_instance();
    if (msg_mgr)
    {
        msg_mgr.display_message(message_type, null);
    }
}


public static void display_message_static(MessageTypes message_type, string message_text)
{
    MessageManager msg_mgr = get_instance();
    if (msg_mgr)
    {
        msg_mgr.display_message(message_type, message_text);
    }
}


public void display_message(MessageTypes message_type, string message_text)
{
    if (message_type != MessageTypes.MSG_NONE &&
        message_type != MessageTypes.MSG_SIZE)
    {
        if (m_messages != null && m_messages[(int)message_type])
        {
            // Counted before the coroutine starts, so a message waiting for its turn already keeps
            // the count above zero.
            inc_message_counter();
            StartCoroutine(wait_to_display(message_type, message_text));
        }
    }
}

IEnumerator wait_to_display(MessageTypes message_type, string message_text)
{
    if (m_messages[(int)message_type])
    {
        // copy the message gameobject
        MessageItem message_item = (MessageItem)Instantiate(m_messages[(int)message_type]);

        // turn off its rendering so the player doesnt see it pop.
        message_item.renderer.enabled = false;
        // move it to the origin to begin, this is because the parent is set onto a
        // position, so we have to have it at the origin
        // so that we can enable rendering after it has been aligned to its parent
        message_item.transform.position = Vector3.zero;
        int previous_layer = message_item.gameObject.layer;
        message_item.gameObject.layer = 0; // 0 is the default layer. so that we can update its position without disturbing anyone else
        
        if (message_text != null)
        {
            var text_mesh = message_item.gameObject.GetComponentInChildren<TextMesh>();
            if (text_mesh)
            {
                text_mesh.text = message_text;
            }
        }

        if (m_positions[(int)message_item.get_message_location()])
        {
            // One message per location at a time: copies are parented to the anchor and destroyed
            // when done, so an empty anchor means the previous message is gone.
            while (m_positions[(int)message_item.get_message_location()].childCount > 0)
            {
                yield return new WaitForEndOfFrame();
            }
            // Before we post the message wait if we aren't allowed to pop up at any time
            message_item.transform.parent = m_positions[(int)message_item.get_message_location()];
            if (!message_item.can_pop_up_outside_main())
            {
                var gui_mgr = GameUIManager.get_instance();
                if (gui_mgr)
                {
                    yield return new WaitForSeconds(0.25f);
                    // The short pause and the wait for the main panel only delay placement; the
                    // lifetime does not start until init below.
                    yield return StartCoroutine(gui_mgr.wait_until_main_panel_is_active());
                }
            }
            message_item.transform.localRotation = Quaternion.identity;
            message_item.transform.localPosition = Vector3.zero;
            
            message_item.renderer.enabled = true;
            
            // init starts the lifetime, so time spent waiting above does not count against it.
            message_item.init(m_start_relative_scale, m_max_relative_scale);
            message_item.gameObject.layer = previous_layer;

        }
        else
        {
            // Without an anchor the copy is discarded and the count taken in display_message is
            // given back.
            dec_message_counter();
            Destroy(message_item.gameObject);
        }
    }
}

public void inc_message_counter()
{
    ++m_messages_showing;
}

public void dec_message_counter()
{
    --m_messages_showing;
}

public int get_message_counter()
{
    return m_messages_showing;
}
}
