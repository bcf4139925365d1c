/*
 * Scales an object back and forth between the scale recorded at start_pulse and 1.3 times that
 * scale. A timer runs up to m_pulse_rate seconds and back down to zero. Enabling the object starts
 * the pulse, and stop_pulse restores the recorded scale.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
	private const float MAX_PULSE_SCALE = 1.3f;

    [SerializeField]
    private float m_pulse_rate = 1;

    private bool m_is_pulsing;
    private float m_timer;
    private Vector3 m_initial_scale = Vector3.one;
    private Vector3 m_max_pulse_size = Vector3.one * MAX_PULSE_SCALE;
    private float m_direction = 1;

	void OnEnable()
	{
		start_pulse();
	}

    public void start_pulse()
    {
        // The guard stops a second start from recording an already enlarged scale as the base.
        if (!m_is_pulsing)
        {
            m_is_pulsing = true;
            m_initial_scale = gameObject.transform.localScale;
            m_max_pulse_size = MAX_PULSE_SCALE * m_initial_scale;
        }
    }

    public void stop_pulse()
    {
        m_is_pulsing = false;
        transform.localScale = m_initial_scale;
    }

    void Update()
    {
        if (!m_is_pulsing)
        {
            return;
        }

        // m_direction flips at each end, so one full grow-and-shrink takes twice m_pulse_rate. For
        // example, with rate 1 and timer 0.5, the scale is 1.15 times the base.
        m_timer += Time.deltaTime * m_direction;
        if (m_direction > 0)
        {
            if (m_timer >= m_pulse_rate)
            {
                m_timer = m_pulse_rate;
                m_direction = -1;

            }
        }
        else
        {
            if (m_timer <= 0)
            {
                m_timer = 0;
                m_direction = 1;
            }
        }

        float time_to_percent = m_timer / m_pulse_rate;
        transform.localScale = Vector3.Lerp(m_initial_scale, m_max_pulse_size, time_to_percent);
    }

    public void set_pulse_rate(float new_rate)
    {
        m_pulse_rate = new_rate;
    }
}
