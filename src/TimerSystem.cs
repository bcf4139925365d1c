using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The running timers on the HUD: each one's title and time left, one a line, until it ends.
public class TimerSystem : MonoBehaviour
{
    // Seconds left on a timer kept by its owner.
    public delegate float GetTimeDelegate();

    private class Timer
    {
        public string m_title;
        public float m_seconds_left;
        public GetTimeDelegate m_get_time;
    }

    [SerializeField] private TextMesh m_text_mesh = null;

    private List<Timer> m_timers = new List<Timer>();

    // A timer that counts down the given seconds itself.
    public void add_timer(float seconds, string title)
    {
        Timer timer = new Timer();
        timer.m_title = title;
        timer.m_seconds_left = seconds;
        m_timers.Add(timer);
    }

    // A timer whose time left is asked of its owner each frame.
    public void add_timer(GetTimeDelegate get_time_delegate, string title)
    {
        Timer timer = new Timer();
        timer.m_title = title;
        timer.m_get_time = get_time_delegate;
        m_timers.Add(timer);
    }

    public void update()
    {
        StringBuilder text = new StringBuilder();
        for (int i = m_timers.Count - 1; i >= 0; --i)
        {
            Timer timer = m_timers[i];
            if (timer.m_get_time != null)
            {
                timer.m_seconds_left = timer.m_get_time();
            }
            else
            {
                timer.m_seconds_left -= Time.deltaTime;
            }
            if (timer.m_seconds_left <= 0f)
            {
                m_timers.RemoveAt(i);
                continue;
            }
            int seconds = Mathf.CeilToInt(timer.m_seconds_left);
            text.Insert(0, string.Format("{0} {1}:{2:D2}\n", timer.m_title, seconds / 60, seconds % 60));
        }
        if (m_text_mesh)
        {
            m_text_mesh.text = text.ToString().TrimEnd('\n');
        }
    }
}
