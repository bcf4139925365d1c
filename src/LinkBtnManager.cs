using System.Collections;
using UnityEngine;

public class LinkBtnManager : MonoBehaviour
{
    public enum LinkBtnStatus
    {
        DISABLED = 0,
        ENABLED = 1,
        USED = 2
    }

    [SerializeField] private LinkBtn[] m_link_buttons;
    [SerializeField] private GameObject m_start_obj;
    [SerializeField] private GameObject m_end_obj;
    [SerializeField] private float m_transition_time = 2.0f;

    /// <summary>
    /// Runtime status per button, at the same index as m_link_buttons; it is only created by
    /// load_instance_data, which must run before init.
    /// </summary>
    private LinkBtnManager.LinkButtonDescriptions[] m_link_button_descriptions;

    // Transition Members
    private Vector3 m_start_pos = Vector3.zero;
    private Vector3 m_end_pos = Vector3.zero;
    private Quaternion m_rotation = Quaternion.identity;

    // Top node on the button list - if a link button set to DISABLED becomes a head, it will be removed
    private LinkBtn m_top_priority_button = null;

    // Top node's coroutine is disabled when the old complete is hidden
    private LinkBtn m_current_button = null;
    private bool m_displaying = false; // block multiple transitions at once
    /// <summary>
    /// Non-null while a button copy is on screen; a new button is only shown once this is null
    /// again.
    /// </summary>
    private GameObject m_current_button_obj = null; // block non-transitions, while being displayed - EX:  Take Screenshot will wait for this to be null

    private bool m_can_show_link_buttons = false; // set up by NetworkStateManager

    /// <summary>
    /// In seconds; how often the display coroutine checks again for a connection while offline.
    /// </summary>
    private const float TIME_BETWEEN_NETWORK_CHECKS = 5.0f;
    private static LinkBtnManager s_instance = null;

    // Public Methods

    public static LinkBtnManager get_instance()
    {
        return LinkBtnManager.s_instance;
    }

    private void Awake()
    {
        if (!LinkBtnManager.s_instance)
        {
            LinkBtnManager.s_instance = this;
        }
        else
        {
            Debug.LogError("More than one LinkBtnManager in scene!");
        }
    }

    public void init(Player player)
    {
        if (m_link_buttons.Length == 0)
        {
            Debug.LogWarning("No link buttons set up on LinkBtnManager");
        }
        if (m_start_obj == null || m_end_obj == null)
        {
            Debug.LogWarning("Start or end object is not hooked up in LinkBtnManager");
        }
        else
        {
            m_start_pos = m_start_obj.transform.localPosition;
            m_end_pos = m_end_obj.transform.localPosition;
            m_rotation = m_start_obj.transform.rotation;
        }

        if (player != null)
        {
            // Disable facebook if consumables are large enough
            if (player.get_current_consumable_count() >= 10 && is_button_enabled("FacebookLinkBtn"))
            {
                hide_button("FacebookLinkBtn");
            }

            // Market link button is enabled after some time has passed since level 10
            if (player.get_current_level() > 10 && !is_button_used("MarketLinkBtn"))
            {
                StartCoroutine(wait_to_enable_coroutine("MarketLinkBtn"));
            }
        }

        // Hook up to events managed by NetworkStateManager
        set_can_show_link_buttons(NetworkStateManager.isConnected);
        // Must be removed in quit_to_main, otherwise the static event keeps calling this manager
        // after it is gone.
        NetworkStateManager.OnConnectedEvent += this.set_can_show_link_buttons;

        check_for_new_priority();
    }

    public void quit_to_main()
    {
        NetworkStateManager.OnConnectedEvent -= this.set_can_show_link_buttons;
    }

    public void check_for_new_priority()
    {
        // Find first node the highest priority and enabled
        m_top_priority_button = null;
        for (int i = 0; i < m_link_button_descriptions.Length; ++i)
        {
            if (m_link_button_descriptions[i].status == LinkBtnManager.LinkBtnStatus.ENABLED)
            {
                // The comparison is strict, so a later button with the same priority never
                // replaces an earlier one.
                if (m_top_priority_button == null || m_link_buttons[i].get_priority() > m_top_priority_button.get_priority())
                {
                    m_top_priority_button = m_link_buttons[i];
                }
            }
        }

        // Nothing starts while a transition runs or a button is already showing; the hide and use
        // paths call this again once they are done.
        if (!m_displaying && m_current_button_obj == null && m_top_priority_button != null)
        {
            StartCoroutine(display_top_priority_button());
        }
    }

    // Hook up to events managed by NetworkStateManager
    private void set_can_show_link_buttons(bool show)
    {
        m_can_show_link_buttons = show;
    }

    private IEnumerator wait_to_enable_coroutine(string id)
    {
        // Wait three minutes
        yield return new WaitForSeconds(180.0f);
        enable(id);
    }

    private IEnumerator display_top_priority_button()
    {
        // The button stays queued until the network is reported as connected, checking every
        // TIME_BETWEEN_NETWORK_CHECKS seconds; meanwhile it counts as displaying, so no second copy
        // is queued.
        m_displaying = true;
        while (!m_can_show_link_buttons)
        {
            yield return new WaitForSeconds(TIME_BETWEEN_NETWORK_CHECKS);
        }

        m_current_button = m_top_priority_button;

        // Make sure they've hooked up the start obj in the link button manager first (and the button
        // was not hidden while this waited)
        if (m_start_obj != null && m_current_button != null)
        {
            // Instantiate and move the top priority LinkBtn into view (DEBUG - store the object being displayed to remove in case it becomes disabled)
            m_current_button_obj = (GameObject)GameObject.Instantiate(m_current_button.gameObject, Vector3.zero, m_rotation);
            m_current_button_obj.transform.parent = m_start_obj.transform.parent;

            // How much the sprite will be lerped
            float lerp_step_value = 1.0f / m_transition_time;
            m_displaying = true;

            float t = 0.0f;
            GameObject shown_obj = m_current_button_obj;
            while (t <= 1.0f)
            {
                yield return new WaitForEndOfFrame();
                // The button was used, and removed, while it slid in (a next one has its own slide).
                if (shown_obj == null || m_current_button_obj != shown_obj)
                {
                    yield break;
                }
                if (t >= 1.0f)
                {
                    t = 1.0f;
                    m_current_button_obj.transform.localPosition = Vector3.Lerp(m_start_pos, m_end_pos, t);
                    break;
                }

                m_current_button_obj.transform.localPosition = Vector3.Lerp(m_start_pos, m_end_pos, t);
                t += lerp_step_value * Time.deltaTime;
            }

            // Snaps to the end position, since t's last step can stop just short of 1.
            m_current_button_obj.transform.localPosition = m_end_pos; // Floating point strangeness - is there a more elegant way?
        }
        m_displaying = false;
    }

    public void enable(string id)
    {
        // Search for button descriptor - can be improved to a dictionary or binary search if more buttons become available
        for (int i = 0; i < m_link_button_descriptions.Length; ++i)
        {
            if (m_link_button_descriptions[i].identifier == id)
            {
                // Status order DISABLED < ENABLED < USED means enable never brings back a used
                // button.
                if (m_link_button_descriptions[i].status < LinkBtnManager.LinkBtnStatus.ENABLED)
                {
                    m_link_button_descriptions[i].status = LinkBtnManager.LinkBtnStatus.ENABLED;
                }

                break;
            }
        }

        check_for_new_priority();
    }

    public bool is_button_enabled(string id)
    {
        // Search for button descriptor - can be improved to a dictionary or binary search if more buttons become available
        for (int i = 0; i < m_link_button_descriptions.Length; ++i)
        {
            if (m_link_button_descriptions[i].identifier == id)
            {
                return m_link_button_descriptions[i].status == LinkBtnManager.LinkBtnStatus.ENABLED;
            }
        }

        return false;
    }

    public bool is_button_used(string id)
    {
        // Search for button descriptor - can be improved to a dictionary or binary search if more buttons become available
        for (int i = 0; i < m_link_button_descriptions.Length; ++i)
        {
            if (m_link_button_descriptions[i].identifier == id)
            {
                return m_link_button_descriptions[i].status == LinkBtnManager.LinkBtnStatus.USED;
            }
        }

        return false;
    }

    // hide_button will only succeed on enabled buttons
    public void hide_button(string id)
    {
        // Search for button descriptor - can be improved to a dictionary or binary search if more buttons become available
        for (int i = 0; i < m_link_button_descriptions.Length; ++i)
        {
            if (m_link_button_descriptions[i].identifier == id && m_link_button_descriptions[i].status == LinkBtnManager.LinkBtnStatus.ENABLED)
            {
                m_link_button_descriptions[i].status = LinkBtnManager.LinkBtnStatus.DISABLED;
                break;
            }
        }

        if (m_current_button != null && m_current_button.get_identifier() == id)
        {
            // The button now on screen slides out first; the hide coroutine then checks for the
            // next button.
            StartCoroutine(hide_button_coroutine());
        }
        else
        {
            check_for_new_priority(); // Check for new priority will hide the old sprite first - old sprite is already hidden, so check for new priority here
        }
    }

    public IEnumerator hide_button_coroutine()
    {
        m_displaying = true;
        // Thing is we want to check to see if the same button stopped this thing.  Because then we shouldn't bother hiding the button and check for a new priority.
        // Just do it all again.

        // How much the sprite will be lerped
        float lerp_step_value = 1.0f / m_transition_time;

        float t = 0.0f;
        while (t <= 1.0f)
        {
            yield return new WaitForEndOfFrame();
            if (m_current_button_obj != null)
            {
                if (t >= 1.0f)
                {
                    t = 1.0f;
                    m_current_button_obj.transform.localPosition = Vector3.Lerp(m_end_pos, m_start_pos, t);
                    break;
                }
                m_current_button_obj.transform.localPosition = Vector3.Lerp(m_end_pos, m_start_pos, t);
            }
            t += lerp_step_value * Time.deltaTime;
        }

        Destroy(m_current_button_obj); // Remove this link button from the scene, because the user used it or it became disabled
        m_current_button_obj = null;
        m_current_button = null;
        m_displaying = false;

        check_for_new_priority();
    }

    public void save_instance_data()
    {
        // Save button status
        foreach (LinkBtnManager.LinkButtonDescriptions lb_description in m_link_button_descriptions)
        {
            // The key is built from the identifier, so identifiers must be unique and stay the
            // same across saves.
            SaveSystem.set_int("LinkBtnDesc_" + lb_description.identifier + "::status_", (int)lb_description.status);
        }
    }

    public void load_instance_data()
    {
        // This is initialized in the beginning - because we need it to restore button status and won't always get save_instance_data called on every item
        m_link_button_descriptions = new LinkBtnManager.LinkButtonDescriptions[m_link_buttons.Length];
        if (m_link_buttons.Length > 0)
        {
            // Load button status
            for (int i = 0; i < m_link_buttons.Length; ++i)
            {
                m_link_button_descriptions[i] = new LinkBtnManager.LinkButtonDescriptions();
                m_link_button_descriptions[i].identifier = m_link_buttons[i].get_identifier();
                // A button with no saved status starts DISABLED until something enables it.
                m_link_button_descriptions[i].status = (LinkBtnManager.LinkBtnStatus)SaveSystem.get_int(("LinkBtnDesc_" + m_link_buttons[i].get_identifier()) + "::status_", (int)LinkBtnManager.LinkBtnStatus.DISABLED);
            }
        }
    }

    // Callbacks

    public void link_button_used(string identifier)
    {
        foreach (LinkBtnManager.LinkButtonDescriptions lb_description in m_link_button_descriptions)
        {
            if(lb_description.identifier == identifier)
            {
                // LinkButtonDescriptions is a class, so changing the loop variable changes the
                // stored entry.
                lb_description.status = LinkBtnManager.LinkBtnStatus.USED;
            }
        }

        // A used button is removed at once, with no slide-out.
        m_displaying = false;
        Destroy(m_current_button_obj); // Remove this link button from the scene, because the user used it or it became disabled
        m_current_button_obj = null;
        m_current_button = null;

        check_for_new_priority();
    }

    // Private / Protected Fields

    // Substance for backing the status of LinkButtons
    private class LinkButtonDescriptions
    {
        public string identifier = string.Empty;
        public LinkBtnManager.LinkBtnStatus status;
    }
}
