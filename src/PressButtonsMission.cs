/*
 * Completes once every button in a list has been tapped. On start or resume, each non-null button
 * gets a Pulse component and an input delegate. A tap stops that button's pulse, unregisters it,
 * marks its slot in m_buttons_pressed, and ends the mission once every slot is true. Only the
 * completion count is saved, so tap progress does not survive a reload.
 */
using System;
using UnityEngine;

public class PressButtonsMission : MissionBase
{
    [SerializeField]
    [HideInInspector]
    private UIButton[] m_buttons_to_press = { };

    [SerializeField]
    [HideInInspector]
    private float m_button_pulse_rate = 0.3f;

    [HideInInspector]
    [SerializeField]
    private int m_size_entry = 0;

    private bool[] m_buttons_pressed;

    public override void init_mission()
    {
        base.init_mission();
        // This runs after base.init_mission, which has already replaced \total using the
        // serialized completion amount.
        m_completion_amount = m_buttons_to_press.Length;
    }

    protected override bool start_or_resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        base.start_or_resume_mission(end_mission_callback, update_mission_callback);

        if (m_buttons_to_press == null || m_buttons_to_press.Length == 0)
        {
            return false;
        }

        // A fresh array is made on each start or resume, so earlier taps are forgotten.
        m_buttons_pressed = new bool[m_buttons_to_press.Length];

        for (int i = 0; i < m_buttons_to_press.Length; i++)
        {
            if (m_buttons_to_press[i])
            {
                Pulse pulse = m_buttons_to_press[i].gameObject.AddComponent<Pulse>();
                if (pulse)
                {
                    pulse.set_pulse_rate(m_button_pulse_rate);
                    pulse.start_pulse();
                }

                // Removal elsewhere builds a new delegate for the same target and method, which
                // compares equal to this one.
                m_buttons_to_press[i].AddInputDelegate(new EZInputDelegate(button_press_event_handler));
            }
        }

        return true;
    }

    public void stop_all_button_pulse()
    {
        for (int i = 0; i < m_buttons_to_press.Length; i++)
        {
            if(m_buttons_to_press[i])
            {
                stop_button_pulse(m_buttons_to_press[i].gameObject);

                m_buttons_to_press[i].RemoveInputDelegate(new EZInputDelegate(button_press_event_handler));
            }
        }
    }

    public void button_press_event_handler(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // The Pulse is looked up on the hit collider's object, so the collider must sit on the
            // same object the Pulse was added to.
            Pulse pulse = ptr.hitInfo.collider.gameObject.GetComponent<Pulse>();
            if (pulse)
            {
                pulse.stop_pulse();
                Destroy(pulse);
            }
            set_button_pressed(ptr.hitInfo.collider.gameObject);
        }
    }

    private void set_button_pressed(GameObject button)
    {
        if (!button)
        {
            return;
        }
        // When no button matches, the loop leaves index equal to the array length.
        int index = 0;
        for (; index < m_buttons_to_press.Length; index++)
        {
            if(!m_buttons_to_press[index])
            {
                continue;
            }
            if (m_buttons_to_press[index].gameObject == button)
            {
                m_buttons_to_press[index].RemoveInputDelegate(new EZInputDelegate(button_press_event_handler));
                break;
            }
        }
        if (MathHelper.within(index, 0, m_buttons_pressed.Length))
        {
            m_buttons_pressed[index] = true;
        }
        // m_current_amount only drives the progress display. Completion is decided by the flags
        // below.
        ++m_current_amount;
        update_mission_callback();
        for (int i = 0; i < m_buttons_pressed.Length; i++)
        {
            if (!m_buttons_pressed[i])
            {
                return;
            }
        }
        end_mission();
    }

    public override void remove_mission_callbacks()
    {
        // A null flag array means the mission never started. Pressed buttons are skipped because
        // their tap already removed the delegate and the Pulse.
        if(m_buttons_pressed != null)
        {
            for (int i = 0; i < m_buttons_to_press.Length; i++)
            {
                if (!m_buttons_to_press[i] || m_buttons_pressed[i])
                {
                    continue;
                }
                m_buttons_to_press[i].RemoveInputDelegate(new EZInputDelegate(button_press_event_handler));
                stop_button_pulse(m_buttons_to_press[i].gameObject);
            }
        }
    }

    public void stop_button_pulse(GameObject button)
    {
        if (!button)
        {
            return;
        }
        Pulse pulse = button.GetComponent<Pulse>();
        if (pulse)
        {
            pulse.stop_pulse();
            Destroy(pulse);
        }
    }

    /// <summary>
    /// Progress is never written, so a reload starts taps from scratch.
    /// </summary>
    public override void save_instance_data(int scene, int mission_list_id)
    {
        if (m_mission_id > -1)
        {
            SaveSystem.set_int("MGM::s_" + scene + "::lst_" + mission_list_id + ":msn_" + m_mission_id + ":tim_cmpl", m_times_completed);
        }
    }

    public override void load_instance_data(int scene, int mission_list_id)
    {
        if (m_mission_id > -1)
        {
            m_times_completed = SaveSystem.get_int("MGM::s_" + scene + "::lst_" + mission_list_id + ":msn_" + m_mission_id + ":tim_cmpl", m_times_completed);
        }
    }

    public override void skip_mission()
    {
        // Unlike remove_mission_callbacks, this goes through every button, pressed or not.
        stop_all_button_pulse();
    }
}
