using UnityEngine;
using System.Collections;

public class ShopArrows : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_arrows;
    /// <summary>
    /// Scroll positions the scrolllist will lerp between if
    /// one of the arrows is tapped. The values are descending values
    /// from the top of the shop to the bottom;
    /// </summary>
    [SerializeField]
    private float[] m_scroll_locations;

    //Arrow Blink Variables
    [SerializeField]
    private int m_num_blink_times;
    [SerializeField]
    private float m_arrow_blink_time;
    /// <summary>
    /// If fade time exceeds half the blink time the fade-in and fade-out ranges overlap and the
    /// fade-in branch wins.
    /// </summary>
    [SerializeField]
    private float m_arrow_blink_fade_time; // Should be < blink_time
    [SerializeField]
    private float m_arrow_blink_period;    //How often the arrow should blink,
    [SerializeField]
    private float m_arrow_wait_to_return;   //How long to wait before returning to the loacation before hitting the arrow button
    [SerializeField]
    private UIScrollList m_scroll_list;

    private float begin_time_stamp;
    private float time_since_began;
    private float blinks_phase;
    private float blink_phase;

    private bool m_scroll_to_position_lerped_locked;

    void Start()
    {
        if (!m_scroll_list)
            Debug.LogWarning("ShopArrows: m_scroll_list not setup!");

        begin_time_stamp = Time.time;
    }

    void Update()
    {
        time_since_began = Time.time - begin_time_stamp;
        // Each cycle of m_arrow_wait_to_return restarts the blink pattern; with wait 3 and period
        // 1, time 4.5 gives blinks_phase 1.5 and blink_phase 0.5.
        blinks_phase = time_since_began % m_arrow_wait_to_return;
        blink_phase = blinks_phase % m_arrow_blink_period;
        foreach (GameObject go in m_arrows)
        {
            // Arrows are forced active every frame, overriding anything that hid them.
            go.SetActiveRecursively(true);
        }

        if (blink_phase < m_arrow_blink_fade_time)
        {
            // Alpha rises from 0 to 0.5 over the fade time; with fade 0.2 and phase 0.1 alpha is
            // 0.25.
            Color c = new Color(0.5f, 0.5f, 0.5f, (blink_phase / m_arrow_blink_fade_time) * 0.5f);
            foreach (GameObject go in m_arrows)
                go.renderer.material.color = c;
        }
        else if (blink_phase >= m_arrow_blink_time - m_arrow_blink_fade_time)
        {
            // Alpha falls back toward 0 as the phase reaches the blink time; any phase past the
            // blink time gives a negative alpha.
            Color c = new Color(0.5f, 0.5f, 0.5f, ((m_arrow_blink_time - blink_phase) / m_arrow_blink_fade_time) * 0.5f);
            foreach (GameObject go in m_arrows)
                go.renderer.material.color = c;
        }
        else
        {
            // Color.gray is 0.5 on every channel including alpha, matching the peak of both fades.
            foreach (GameObject go in m_arrows)
                go.renderer.material.color = Color.gray;
        }
    }

    /// <summary>
    /// Lerps the scroll list to the given position over the given time.
    /// </summary>
    private IEnumerator scroll_to_position_lerped(float amount_of_time, float scroll_to_pos)
    {
        // A call made while a scroll is running is dropped with a warning, not queued.
        if (m_scroll_to_position_lerped_locked)
        {
            Debug.LogWarning("attempting to call locked coroutine scroll_to_position_lerped");
        }
        else
        {
            m_scroll_to_position_lerped_locked = true;

            float start_pos = m_scroll_list.ScrollPosition;
            float end_timestamp = Time.time + amount_of_time;
            while (Time.time < end_timestamp)
            {
                // t runs from 0 to 1 over the duration; clamping keeps a late frame from
                // overshooting.
                float t = 1.0f - (Mathf.Clamp01((end_timestamp - Time.time) / amount_of_time));
                m_scroll_list.ScrollPosition = Mathf.Lerp(start_pos, scroll_to_pos, t);
                yield return new WaitForEndOfFrame();
            }

            m_scroll_to_position_lerped_locked = false;
            // The final assignment lands exactly on the target, since the loop can end with t just
            // under 1.
            m_scroll_list.ScrollPosition = scroll_to_pos;
        }
    }

    public void move_list_down()
    {
        float scroll_pos = 0.0f;
        // Scroll locations descend, so the first location at or below the current position is
        // the stop reached and the next one lower is chosen; with none matching, 0 is used.
        for (int i = 0; i < m_scroll_locations.Length; i++)
        {
            if (m_scroll_list.ScrollPosition >= m_scroll_locations[i])
            {
                if (i >= m_scroll_locations.Length - 1)
                    continue;
                else
                {
                    scroll_pos = m_scroll_locations[i + 1];
                    break;
                }
            }
        }

        StartCoroutine(scroll_to_position_lerped(.5f, scroll_pos));
    }

    public void move_list_up()
    {
        // Defaults to the last, lowest location; an empty array throws here.
        float scroll_pos = m_scroll_locations[m_scroll_locations.Length - 1];
        // Stops at i = 1, so index 0 is never compared and the i <= 0 test below is never true.
        // The last location at or above the current position is the stop reached, and the next
        // one higher is chosen.
        for (int i = m_scroll_locations.Length - 1; i > 0; i--)
        {
            if (m_scroll_list.ScrollPosition <= m_scroll_locations[i])
            {
                if (i <= 0)
                    continue;
                else
                {
                    scroll_pos = m_scroll_locations[i - 1];
                    break;
                }
            }
        }

        StartCoroutine(scroll_to_position_lerped(0.5f, scroll_pos));
    }
}
