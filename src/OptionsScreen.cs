/*
 * Sets the music, sound and notification toggle buttons to match their current on/off state, wires
 * each to call a method on this screen, and shows the app version.
 */
using UnityEngine;

public class OptionsScreen : MonoBehaviour
{
    [SerializeField] private TextMesh       m_version_text_mesh;
    [SerializeField] private UIStateToggleBtn m_music_switch;
    [SerializeField] private UIStateToggleBtn m_sound_switch;
    [SerializeField] private UIStateToggleBtn m_notification_switch;
    
    public void init()
    {
        // The music and sound switches are set up only when a SoundManager exists, but the
        // notification switch does not depend on it.
        SoundManager manager = SoundManager.get_instance();
        if (manager)
        {
            if (m_music_switch)
            {
                m_music_switch.gameObject.active = true;
                if (manager.is_music_on())
                {
                    m_music_switch.SetToggleState("true");
                }
                else
                {
                    m_music_switch.SetToggleState("false");
                }

                // The method is named by a string, so it must be changed together with
                // toggle_music_on_off if that method is renamed; the same holds for the other two
                // switches.
                m_music_switch.methodToInvoke = "toggle_music_on_off";
                m_music_switch.scriptWithMethodToInvoke = this;
            }

            if (m_sound_switch)
            {
                m_sound_switch.gameObject.active = true;
                if (manager.is_sound_on())
                {
                    m_sound_switch.SetToggleState("true");
                }
                else
                {
                    m_sound_switch.SetToggleState("false");
                }

                m_sound_switch.methodToInvoke = "toggle_sound_on_off";
                m_sound_switch.scriptWithMethodToInvoke = this;
            }
        }

        if ( m_notification_switch )
        {
            m_notification_switch.gameObject.active = true;
            // Reads the static flag in Notification, which its init loads from PlayerPrefs.
            if ( Notification.are_notifications_on() )
            {
                m_notification_switch.SetToggleState ("true");
            }
            else
            {
                m_notification_switch.SetToggleState ("false");
            }
            
            m_notification_switch.methodToInvoke = "toggle_notification_on_off";
            m_notification_switch.scriptWithMethodToInvoke = this;

        }

        if (m_version_text_mesh != null)
        {
            // Example: Version 1 and Revision 4 display as v1.4.
            m_version_text_mesh.text = "v" + AppInfo.Instance.Version.ToString() + "." + AppInfo.Instance.Revision.ToString();
        }
    }
    
    public void toggle_music_on_off ()
    {
        SoundManager manager = SoundManager.get_instance();
        if (manager)
        {
            manager.toggle_music();
        }
    }
    
    public void toggle_sound_on_off()
    {
        SoundManager manager = SoundManager.get_instance();
        if (manager)
        {
            manager.toggle_sound();
        }
    }
    
    public void toggle_notification_on_off()
    {
        // Flips the flag and persists it at once; the switch's shown state is not set here.
        Notification.toggle_notifications ();
    }
    
    public void deactivate_options_screen()
    {
        GameUIManager manager = GameUIManager.get_instance();
        if (manager)
        {
            // Hides the options panel through the UI manager, and does nothing if there is no
            // manager.
            manager.set_options_panel_active(false);
        }
    }

    public TextMesh get_version_text_mesh()
    {
        return m_version_text_mesh;
    }
}
