/*
 * Animates one pop-up message. init records the current scale as the final size, and a coroutine
 * grows the message from a smaller start size past a larger peak and back down. The message then
 * stays for the rest of its lifetime before it is destroyed and the MessageManager's counter is
 * lowered. A message that may not appear outside the main panel hides its renderer while that
 * panel is inactive, and the hidden time is added to its lifetime.
 */
using UnityEngine;
using System.Collections;

public class MessageItem : MonoBehaviour
{
[SerializeField] private MessageManager.MessageTypes m_message_type = MessageManager.MessageTypes.MSG_NONE;
[SerializeField] private MessageManager.MessageLocations m_message_locations = MessageManager.MessageLocations.LOC_CENTER;
/// <summary>
/// Fraction of the lifetime spent on the grow-and-settle animation: 0.15 of 2 s is 0.3 s.
/// </summary>
[SerializeField] private float m_percent_of_time_animating = 0.15f;
/// <summary>
/// Seconds the message exists. Zero or less starts no coroutine, so this class neither destroys the
/// message nor lowers the counter.
/// </summary>
[SerializeField] private float m_message_lifetime = 2;
[SerializeField] private bool  m_can_pop_up_outside_main = false;
Vector3 m_final_size = Vector3.one;
Vector3 m_start_size = Vector3.one;
Vector3 m_max_size = Vector3.one;
private float m_start_scale = 0.75f;
private float m_max_scale = 1.5f;


public void init(float start_scale, float max_scale)
{
    m_start_scale = start_scale;
    m_max_scale = max_scale;

    // The current local scale is taken as the resting size. With a scale of 1, the values 0.75 and
    // 1.5 give a start size of 0.75 and a peak of 1.5.
    m_final_size = transform.localScale;
    m_start_size = m_final_size * m_start_scale;
    m_max_size = m_final_size * m_max_scale;

    if (m_message_lifetime > 0)
    {
        StartCoroutine(wait_for_destruction(m_message_lifetime, m_message_lifetime*m_percent_of_time_animating));
    }
    
    DepthManager.setup_render_queue(gameObject, DepthManager.DepthValues.DEPTH_UI10);
}

public MessageManager.MessageTypes get_message_type()
{
    return m_message_type;
}

public MessageManager.MessageLocations get_message_location()
{
    return m_message_locations;
}

public bool can_pop_up_outside_main()
{
    return m_can_pop_up_outside_main;
}

IEnumerator wait_for_destruction(float time_message_lasts, float time_animation_lasts)
{
    if (time_message_lasts > 0)
    {
        float cur_time = 0;
        Vector3 scale = Vector3.one;

        GameUIManager game_ui_manager = GameUIManager.get_instance();
        Renderer cached_renderer = renderer;

        if (game_ui_manager)
        {
            while (cur_time <= time_animation_lasts)
            {
                // if we're not allowed to pop up outside of the game's main ui, and the game's main ui isn't active, do not render
                if (!m_can_pop_up_outside_main && !game_ui_manager.is_main_panel_active() && cached_renderer.enabled)
                {
                    cached_renderer.enabled = false;
                }
                else if (m_can_pop_up_outside_main || game_ui_manager.is_main_panel_active())
                {
                    if (!cached_renderer.enabled)
                    {
                        cached_renderer.enabled = true;
                    }
                }

                // scaled_time runs from 0 to 2. Below 1, calc_cubic goes from the start size to
                // the peak; from 1, it goes from the peak to the final size. z is pinned to 1.
                float scaled_time = 2*cur_time/time_animation_lasts;
                scale.x = calc_cubic(scaled_time, m_start_size.x, m_max_size.x, m_final_size.x);
                scale.y = calc_cubic(scaled_time, m_start_size.y, m_max_size.y, m_final_size.y);
                scale.z = 1;
                transform.localScale = scale;
                
                yield return new WaitForEndOfFrame();
                cur_time += Time.deltaTime;
            }
        }

        transform.localScale = m_final_size;
        // Turns the remaining lifetime into an end time; a 2 s lifetime after a 0.3 s animation
        // leaves 1.7 s.
        float delay = Time.time + time_message_lasts - cur_time;
        // if we postpone messages until the main ui is active, dont start the lifetime of that message until we're display'ing it
        if (!m_can_pop_up_outside_main && game_ui_manager)
        {
            // This countdown is put off by every frame the main panel is hidden, so hidden time
            // does not count against the lifetime.
            while (delay > Time.time)
            {
                // if we're not allowed to pop up outside of the game's main ui, and the game's main ui isn't active, do not render
                if (!game_ui_manager.is_main_panel_active() && cached_renderer.enabled)
                {
                    cached_renderer.enabled = false;
                }
                else if (game_ui_manager.is_main_panel_active() && !cached_renderer.enabled)
                {
                    cached_renderer.enabled = true;
                }
                if (!game_ui_manager.is_main_panel_active())
                {
                    delay += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            yield return new WaitForSeconds(time_message_lasts-cur_time);
        }
        Destroy(gameObject);

        // Matches the increment made when MessageManager accepted this message.
        MessageManager.get_instance().dec_message_counter();
    }
}

/// <summary>
/// A cubic segment from b to d with end slopes u and v: t=0 gives b and t=1 gives d. The first half
/// rises with slope 0.75 and arrives flat at the peak; the second leaves the peak flat and ends
/// with slope -0.75. For example, start 0.75 and peak 1.5 at t=0.5 give x1=0.375 and a result of
/// 0.375+0.75+0.09375=1.21875.
/// </summary>
float calc_cubic(float time_twice_over_duration, float start, float max, float end)
{
    float t, a, b, d;
    float u, v;
    float ease_in_speed = 0.75f;
    float ease_out_speed = 0.75f;

	if (time_twice_over_duration < 1.0f)
	{
		a = 0;
		b = start;
		d = max;
		u = ease_in_speed;
		v = 0;
	}
	else
	{
		a = 1;
		b = max;
		d = end;
		u = 0;
		v = -ease_out_speed;
	}

	t = time_twice_over_duration - a;

	var one_minus_t = 1-t;
	
	var c = d - b;
	
	var x1 = (u - c) * one_minus_t + (c - v) * t;
	
    return (one_minus_t * b + t * d + t * one_minus_t *  x1);
}

}
