/*
 * Runs a sub-panel manager that brings in a hideable button bar, hides that bar again after a
 * timer, and shows tutorial arrows that pulse and bob beside chosen HUD items. Arrow requests go
 * through a FIFO queue. show_menu adds a request and starts a coroutine that waits for its turn at
 * the head of the queue, for all counted messages to finish and for any pop-up to close. It then
 * shows the arrow, or first brings in the bar. Bringing any panel in replays every queued arrow,
 * and dismissing drops the head arrow if it lives on the bar. Every panel change is reported to
 * the GameUIManager passed to init, which must run before the other methods.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainSubHUDManager : UIPanelManager
{
    /// <summary>
    /// Each ArrowInstanceData in m_arrows carries one of these values, and get_index_for_arrow maps
    /// a value back to its slot.
    /// </summary>
    public enum Arrows {None=0, Prize=1, Shop=2, Options=3, Help=4, Menu=5, Power1=6, Power2=7, Power3=8, Power4=9, SIZE=10};

    /// <summary>
    /// One half of a pulse, from small to large or back, takes this many seconds. The inverse turns
    /// Time.deltaTime into progress, so 0.5 s gives 2 units of progress per second and a full pulse
    /// of 1 s.
    /// </summary>
    private const float PULSATING_ARROW_SCALE_DURATION = 0.5f;
    private const float PULSATING_ARROW_SCALE_DURATION_INVERSE = 1/PULSATING_ARROW_SCALE_DURATION;

    /// <summary>
    /// The sideways bob runs twice as fast, at 0.25 s per half and 4 units of progress per second,
    /// so the arrow moves back and forth twice in each pulse.
    /// </summary>
    private const float MOVING_ARROW_SCALE_DURATION = PULSATING_ARROW_SCALE_DURATION/2.0f;
    private const float MOVING_ARROW_SCALE_DURATION_INVERSE = 1/MOVING_ARROW_SCALE_DURATION;

    /// <summary>
    /// Seconds the button bar stays in after the reveal button is pressed, before wait_for_hud_hide
    /// dismisses it.
    /// </summary>
    [SerializeField] private float               m_time_before_hud_hides = 5;
    [SerializeField] private UIPanel             m_hideable_hud;
    [SerializeField] private UIButton            m_hud_reveal_button;

    /// <summary>
    /// Multipliers of the pulsating object's saved base scale at the two ends of a pulse; 0.9 to
    /// 1.1 swings a unit scale by ten percent either way.
    /// </summary>
    [SerializeField] private float               m_pulsating_scale_from = 0.9f;
	[SerializeField] private float               m_pulsating_scale_to = 1.1f;
	/// <summary>
	/// Offsets added to the arrow's resting position at the two ends of its bob.
	/// </summary>
	[SerializeField] private Vector3             m_arrow_move_from = new Vector3(-0.1f, 0, 0);
    [SerializeField] private Vector3             m_arrow_move_to = new Vector3(0.1f, 0, 0);
	[SerializeField] private ArrowInstanceData[] m_arrows;

    /// <summary>
    /// True while a hide timer is running; start_wait_for_hud_hide uses it to treat a second press
    /// as a hide request.
    /// </summary>
    private bool                                 m_waiting;
    private GameUIManager                        m_game_ui_manager_ref;
    /// <summary>
    /// Shared run flag for all animation coroutines. Clearing it lets each one finish its current
    /// cycle and then restore the resting scale or position.
    /// </summary>
    private bool                                 m_pulsating;
    /// <summary>
    /// Arrow requests in order. Only the head may be shown, and entries leave only through
    /// stop_an_arrow_on_hideable_hud, since turn_on_arrows_if_pending puts each one back.
    /// </summary>
    private Queue<Arrows>                        m_arrow_queue;

public void init(GameUIManager game_ui_manager)
{
    m_game_ui_manager_ref = game_ui_manager;
    // Any panel change outside the sub panels hides the bar at once.
    game_ui_manager.register_panel_change_delegate(hide_hud_immediate, GameUIManager.PanelChange.PANEL_ALL_NOT_SUB);

    if (m_hud_reveal_button)
    {
        // The reveal button calls the parameterless start_wait_for_hud_hide by name, so it uses
        // the configured delay.
        m_hud_reveal_button.scriptWithMethodToInvoke = this;
        m_hud_reveal_button.methodToInvoke = "start_wait_for_hud_hide";
    }

    m_arrow_queue = new Queue<Arrows>();
    // Resting positions and scales are captured here, so the arrows and pulsating objects must be
    // in their resting layout when init runs.
    load_tutorial_objects();
}

private void load_tutorial_objects()
{
    if (m_arrows == null)
    {
        Debug.LogWarning("Trying to load arrows but they aren't hooked "+
                            "up yet!");
        return;
    }

    foreach (ArrowInstanceData arrow_instance in m_arrows)
    {
        ForceDeactivate arrow_ptr = arrow_instance.get_arrow();
        GameObject pulsating_object = arrow_instance.get_pulsating_object();

        if (arrow_ptr)
        {
            if (pulsating_object)
            {
                // The stored base position is an offset from the pulsating object, so the
                // animation follows that object if it moves. For example, an arrow at (3,1,0) and
                // an object at (2,1,0) store (1,0,0).
                arrow_instance.set_base_position(arrow_ptr.transform.position -
                                                    pulsating_object.transform.position);
            }

            // Make sure the arrow stays disabled until we're ready for it to
            // become active
            arrow_ptr.stay_disabled = true;
            arrow_ptr.gameObject.active = false;
        }

        if (pulsating_object)
        {
            // Save off the pulsating base scale
            arrow_instance.set_pulsating_base_scale(pulsating_object.transform.localScale);
        }
    }
}

private void start_wait_for_hud_hide()
{
    start_wait_for_hud_hide(m_time_before_hud_hides);
}

private void start_wait_for_hud_hide(float time)
{
    if (m_waiting && curPanel == m_hideable_hud)
    {
        // Needs to be reset because per design, the second click of the hide button under the arrow
        // needs to act as if the window is hidden, and the way to know that the window is hidden is 
        // this this... so we'll be pretending it's hidden when it really isn't
        Dismiss();
        stop_waiting_for_hud_hide();
    }
    else
    {
        BringIn("HideableButtonsPanel");
        // Started by name because StopCoroutine with a string only stops coroutines started with
        // that same string, which stop_waiting_for_hud_hide relies on.
        StartCoroutine("wait_for_hud_hide", time);
    }
}

/// <summary>
/// Runs the hide timer. The flag brackets the wait, so a press during it is seen as a hide request.
/// </summary>
public IEnumerator wait_for_hud_hide(float time)
{
    m_waiting = true;
    yield return new WaitForSeconds(time);

    // if our current panel is this one then dismiss, otherwise the user had pushed to go
    // into this panel, and the timer had already started. So to keep this panel we'll do nothing
    if (curPanel == m_hideable_hud)
    {
        Dismiss();
    }
    m_waiting = false;
}

public void hide_hud_immediate()
{
    // if our current panel is this one then dismiss, otherwise the user had pushed to go
    // into this panel, and the timer had already started. So to keep this panel we'll do nothing
    if (curPanel == m_hideable_hud)
    {
        stop_waiting_for_hud_hide();
        Dismiss();
    }
}

public void stop_waiting_for_hud_hide()
{
    StopCoroutine("wait_for_hud_hide");
    m_waiting = false;
}

/// <summary>
/// Each navigation override lets the base class move first and then reports the resulting curPanel
/// to the game UI manager.
/// </summary>
public override bool MoveForward()
{
    bool ret_val = base.MoveForward();
    m_game_ui_manager_ref.switched_to_sub_panel(curPanel);
    return ret_val;
}

public override bool MoveBack()
{
    bool ret_val = base.MoveBack();
    m_game_ui_manager_ref.switched_to_sub_panel(curPanel);
    return ret_val;
}

/// <summary>
/// Besides reporting the new panel, this replays every queued arrow. That is how an arrow waiting
/// for the bar appears once show_menu_coroutine has brought the bar in.
/// </summary>
public override void BringIn(UIPanelBase panel, UIPanelManager.MENU_DIRECTION dir)
{
    base.BringIn(panel, dir);
    m_game_ui_manager_ref.switched_to_sub_panel(panel);
    turn_on_arrows_if_pending();
}

private void turn_on_arrows_if_pending()
{
    // The count is taken before looping so each entry is visited exactly once. Dequeuing and
    // re-enqueuing rotates the queue a full turn and leaves its order unchanged; for example,
    // [Shop, Menu] ends as [Shop, Menu].
    int count = m_arrow_queue.Count;

    // this is because if show_menu_coroutine hasn't finished then our peak won't match
    // our arrow type
    for (int i = 0; i < count; ++i)
    {
        Arrows arrow_type = m_arrow_queue.Dequeue();
        int arrow_index = get_index_for_arrow(arrow_type);
        if (MathHelper.within(arrow_index, 0, m_arrows.Length))
        {
            m_arrows[arrow_index].set_is_showing(true);
            // Passing false keeps these coroutines from bringing the bar in again, so they show
            // the arrow directly once it is their turn.
            StartCoroutine(show_menu_coroutine(arrow_type, false));
        }
        m_arrow_queue.Enqueue(arrow_type);
    }
}

/// <summary>
/// The head arrow is cleared before base.Dismiss changes the panel. Afterwards no sub panel is
/// reported and the main panel counts as active again.
/// </summary>
public override void Dismiss(MENU_DIRECTION dir)
{
    stop_an_arrow_on_hideable_hud();
    base.Dismiss(dir);
    m_game_ui_manager_ref.switched_to_sub_panel(null);
    m_game_ui_manager_ref.set_consider_main_panel_active(true);
}

public void show_menu(Arrows which)
{
    // Requests made while the object is inactive are dropped, since Unity cannot start coroutines
    // on an inactive object.
    if (gameObject.active)
    {
        m_arrow_queue.Enqueue(which);
        StartCoroutine(show_menu_coroutine(which, true));
    }
}

public void show_menu_and_tool_tips(Arrows which, HelpTipItem.HelpItemTypes helpTip)
{
    m_game_ui_manager_ref.display_help_message(helpTip);
    show_menu(which);
}

private IEnumerator show_menu_coroutine(Arrows which, bool bring_in_hidable_hud)
{
    if (m_arrows == null)
    {
        Debug.LogWarning("show_menu_coroutine cannot deal with the "+
                            "nonexistence of arrows!");
        yield break;
    }

    // Polls once a second until this arrow is at the head or is the only entry. With [Shop, Menu],
    // a Menu request keeps waiting while Shop is the head.
    while (m_arrow_queue.Count > 1 && m_arrow_queue.Peek() != which)
    {
        yield return new WaitForSeconds(1.0f);
    }

    // Then waits frame by frame until MessageManager counts no messages and no pop-up panel is
    // open.
    while (MessageManager.get_instance().get_message_counter() > 0 ||
            m_game_ui_manager_ref.get_pop_up_panel_manager().CurrentPanel != null)
    {
        yield return new WaitForEndOfFrame();
    }

    int index = get_index_for_arrow(which);
    if (index >= 0)
    {
        // An arrow on the hidden button bar comes with the bar: bringing it in turns on the pending arrows.
        if (bring_in_hidable_hud && m_arrows[index].is_on_hideable_hud() && curPanel != m_hideable_hud)
        {
            BringIn(m_hideable_hud);
            yield break;
        }
        // The showing flag is what restart_animating and is_showing_arrow read.
        m_arrows[index].set_is_showing(true);
        m_arrows[index].set_arrow_visible(true);
        start_animating(m_arrows[index]);
    }
}

/// <summary>
/// Each call starts a fresh pair of coroutines. All of them read m_pulsating, so stop_pulsating
/// ends every pair together.
/// </summary>
private void start_animating(ArrowInstanceData arrow)
{
    m_pulsating = true;

    StartCoroutine(start_pulsating_coroutine(arrow));
    StartCoroutine(start_moving_arrow_animation(arrow));
}

/// <summary>
/// Does nothing once stop_pulsating has cleared the flag; otherwise it restarts both animations for
/// every arrow marked showing.
/// </summary>
public void restart_animating()
{
    if (m_pulsating )
    {
		turn_on_arrows_if_pending();
        // Do in reverse order because want the smaller ones (the prize locations)
        // to be initially selected
        for (int index = m_arrows.Length-1; index >= 0; --index)
        {
            if (m_arrows[index] != null && m_arrows[index].is_showing())
            {
                StartCoroutine(start_pulsating_coroutine(m_arrows[index]));
                StartCoroutine(start_moving_arrow_animation(m_arrows[index]));
            }
        }
    }
}

public void stop_pulsating()
{
    if (m_arrows == null)
    {
        Debug.LogWarning("Trying to stop arrows from pulsating but they "+
                            "aren't hooked up yet!");
        return;
    }

    for (int index = m_arrows.Length-1; index >= 0; --index)
    {
        if (m_arrows[index] != null)
        {
            // Positions and scales are restored at once here. Coroutines still running restore
            // them again when they see the cleared flag.
            m_arrows[index].reset_position_and_scale();
        }
    }

    m_pulsating = false;
}

/// <summary>
/// Swings the pulsating object's scale between the from and to multiples of its base scale, at 1 s
/// per full pulse, until m_pulsating is cleared.
/// </summary>
private IEnumerator start_pulsating_coroutine(ArrowInstanceData arrow)
{
    if (arrow == null)
    {
        Debug.LogWarning("start_pulsating_coroutine received null arrow!");
        yield break;
    }

    GameObject pulsate_object       = arrow.get_pulsating_object();
    Vector3    pulsating_base_scale = arrow.get_pulsating_base_scale();

    if (m_pulsating && pulsate_object)
    {
        Transform pulsate_transform = pulsate_object.transform;

        pulsate_transform.localScale = pulsating_base_scale;

        // Starting at 1 makes the first subtraction land on 0. Each half keeps its overshoot: a
        // half ending at 1.04 makes the next start at 0.04 rather than 0, so the timing does not
        // drift with frame length.
        float time_twice_over_duration = 1;

        // The flag is only checked after both halves, so once it is cleared the object finishes
        // its current pulse before the reset below.
        while (m_pulsating)
        {
            time_twice_over_duration -= 1;
            while (time_twice_over_duration < 1)
            {
                // With base scale 1, from 0.9 and to 1.1, a progress of 0.5 gives a scale of 1.0.
                pulsate_transform.localScale = Vector3.Lerp(pulsating_base_scale*m_pulsating_scale_from,
                                                       pulsating_base_scale*m_pulsating_scale_to,
                                                       time_twice_over_duration);

                yield return new WaitForEndOfFrame();

                time_twice_over_duration += Time.deltaTime*PULSATING_ARROW_SCALE_DURATION_INVERSE;
            }

            time_twice_over_duration -= 1;
            while (time_twice_over_duration < 1)
            {
                pulsate_transform.localScale = Vector3.Lerp(pulsating_base_scale*m_pulsating_scale_to,
                                                       pulsating_base_scale*m_pulsating_scale_from,
                                                       time_twice_over_duration);

                yield return new WaitForEndOfFrame();

                time_twice_over_duration += Time.deltaTime*PULSATING_ARROW_SCALE_DURATION_INVERSE;
            }
        }

        // Make sure to set it right back to where it should be
        pulsate_transform.localScale = pulsating_base_scale;
    }
}

/// <summary>
/// Bobs the arrow sideways around its resting point, two bobs per pulse. The resting point is
/// recomputed every frame from the pulsating object's current position.
/// </summary>
private IEnumerator start_moving_arrow_animation(ArrowInstanceData arrow)
{
    if (arrow == null)
    {
        Debug.LogWarning("start_moving_arrow_animation received null "+
                            "arrow!");
        yield break;
    }

    ForceDeactivate arrow_ptr = arrow.get_arrow();
    GameObject      pulsating_obj = arrow.get_pulsating_object();
    Vector3         base_position = arrow.get_base_position();

    // Needs both the arrow and the pulsating object, since the arrow's position is stored relative
    // to that object.
    if (m_pulsating && arrow_ptr && pulsating_obj)
    {
        Transform arrow_transform = arrow_ptr.transform;
        Transform pulsating_obj_transform = pulsating_obj.transform;

        arrow_transform.position = base_position + pulsating_obj_transform.position;

        float time_twice_over_duration = 1;

        while (m_pulsating)
        {
            time_twice_over_duration -= 1;
            while (time_twice_over_duration < 1)
            {
                // An offset of (1,0,0), an object at (2,1,0) and a progress of 0.25 between
                // (-0.1,0,0) and (0.1,0,0) put the arrow at (2.95,1,0).
                arrow_transform.position = base_position +
                                            pulsating_obj_transform.position +
                                            Vector3.Lerp(m_arrow_move_from, m_arrow_move_to,
                                                   time_twice_over_duration);

                yield return new WaitForEndOfFrame();

                time_twice_over_duration += Time.deltaTime*MOVING_ARROW_SCALE_DURATION_INVERSE;
            }

            time_twice_over_duration -= 1;
            while (time_twice_over_duration < 1)
            {
                arrow_transform.position = base_position +
                                            pulsating_obj_transform.position +
                                            Vector3.Lerp(m_arrow_move_to, m_arrow_move_from,
                                                   time_twice_over_duration);

                yield return new WaitForEndOfFrame();

                time_twice_over_duration += Time.deltaTime*MOVING_ARROW_SCALE_DURATION_INVERSE;
            }
        }

        // Make sure gets set back to where it should be
        arrow_transform.position = base_position + pulsating_obj_transform.position;
    }
}

/// <summary>
/// Stops the animation and turns every arrow off but leaves the queue as it is, so a later BringIn
/// shows the queued arrows again.
/// </summary>
public void hide_arrows()
{
    if (m_arrows == null)
    {
        Debug.LogWarning("Trying to stop arrows from pulsating but they "+
                            "aren't hooked up yet!");
        return;
    }

    stop_pulsating();

    // Do in reverse order because want the smaller ones (the prize locations)
    // to be initially selected
    for (int index = m_arrows.Length-1; index >= 0; --index)
    {
        // need to at least make sure it's disabled first
        if (m_arrows[index] != null)
        {
            m_arrows[index].set_arrow_visible(false);
            m_arrows[index].set_is_showing(false);
        }
    }
}

/// <summary>
/// Only the head of the queue is checked. If it lives on the bar it is hidden and removed, letting
/// the next request reach the head; an arrow off the bar stays queued.
/// </summary>
private void stop_an_arrow_on_hideable_hud()
{
    if (m_arrow_queue.Count > 0)
    {
        Arrows arrow_type = m_arrow_queue.Peek();
        int arrow_index = get_index_for_arrow(arrow_type);
        if (MathHelper.within(arrow_index, 0, m_arrows.Length))
        {
            ArrowInstanceData arrow = m_arrows[arrow_index];
            if (arrow != null && arrow.is_on_hideable_hud())
            {
                arrow.set_arrow_visible(false);
                arrow.set_is_showing(false);
                m_arrow_queue.Dequeue();
            }
        }
    }
}

/// <summary>
/// True if any arrow is flagged showing, whether or not its animation is running.
/// </summary>
public bool is_showing_arrow()
{
    if (m_arrows == null)
    {
        Debug.LogWarning("Trying to check panel state of arrows but they "+
                            "aren't hooked up yet!");
        return false;
    }

    for (int index = m_arrows.Length-1; index >= 0; --index)
    {
        if (m_arrows[index] != null && m_arrows[index].is_showing())
        {
            return true;
        }
    }
    return false;
}

/// <summary>
/// Searches from the end, so when two entries share a type the later one wins. Returns -1 for no
/// match or no arrow array, and callers check for that before indexing.
/// </summary>
public int get_index_for_arrow(Arrows which)
{
    if (m_arrows != null)
    {
        for (int index = m_arrows.Length-1; index >= 0; --index)
        {
            if (m_arrows[index] != null &&
                m_arrows[index].get_arrow_type() == which)
            {
                return index;
            }
        }
    }

    return -1;
}

[Serializable]
private class ArrowInstanceData
{
    [SerializeField] private ForceDeactivate m_arrow;

    [SerializeField] private GameObject      m_pulsating_object;

    [SerializeField] private UIButton[]      m_animation_dismissal_buttons;

    [SerializeField] private Arrows          m_arrow_type;

    /// <summary>
    /// An arrow on the bar needs the bar brought in before it can show, and it is dropped from the
    /// queue when the bar is dismissed.
    /// </summary>
    [SerializeField] private bool            m_is_on_hideable_hud = true;

    private bool                             m_showing = false;

    private Vector3                          m_pulsating_base_scale = Vector3.one;
    
    /// <summary>
    /// Offset from the pulsating object, not a world position.
    /// </summary>
    private Vector3                          m_base_position = Vector3.zero;

/// <summary>
/// Does nothing without a pulsating object, because the resting position is relative to it.
/// </summary>
public void reset_position_and_scale()
{
    if (m_pulsating_object)
	{
        if ( m_arrow )
        {
            m_arrow.transform.position = m_base_position +
                                            m_pulsating_object.transform.position;
        }
        m_pulsating_object.transform.localScale = m_pulsating_base_scale;
    }
}

public void set_arrow_visible(bool is_visible)
{
    if ( m_arrow != null )
    {
        // stay_disabled is kept as the inverse of the active state.
        m_arrow.stay_disabled = !is_visible;
        m_arrow.gameObject.active = is_visible;
    }
}

public ForceDeactivate get_arrow()
{
    return m_arrow;
}

public GameObject get_pulsating_object()
{
    return m_pulsating_object;
}

public UIButton[] get_animation_dismissal_button()
{
    return m_animation_dismissal_buttons;
}

public Arrows get_arrow_type()
{
    return m_arrow_type;
}

public bool is_on_hideable_hud()
{
    return m_is_on_hideable_hud;
}

public bool is_showing()
{
    return m_showing;
}

public void set_is_showing(bool new_val)
{
    m_showing = new_val;
}

public Vector3 get_pulsating_base_scale()
{
    return m_pulsating_base_scale;
}

public void set_pulsating_base_scale(Vector3 new_scale)
{
    m_pulsating_base_scale = new_scale;
}

public Vector3 get_base_position()
{
    return m_base_position;
}

public void set_base_position(Vector3 new_position)
{
    m_base_position = new_position;
}

}
}
