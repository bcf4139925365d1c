using UnityEngine;
using System.Collections;

// Awarded to:
//  Level up TextMesh
//  Blue, Red, and Gold progress bars
public class LevelUpHUD : MonoBehaviour
{
    // Public Members
    [SerializeField] private UIProgressBar[] m_progress_bar;
    /// <summary>
    /// One speed per progress bar, indexed like m_progress_bar, in bar fraction per second; init
    /// logs an error if the two arrays differ in length.
    /// </summary>
    [SerializeField] private float[] m_progress_update_speed;
    [SerializeField] private float m_level_icon_transition_time = 3.0f;
    [SerializeField] private float m_bonus_change_time = 1.5f;
    [SerializeField] private float m_xp_bar_reset_time = 3.0f;
    [SerializeField] private bool m_level_using_panel = false;
    [SerializeField] private GameObject m_level_icon;
    [SerializeField] private TextMesh m_level_icon_text_mesh;
    [SerializeField] private UIPanel m_bonus_icon;

    // Private Members
    private GameObject[] m_current_bonus_sprite = new GameObject[2]; // 0 Unmirrored | 1 Mirrored
    private UIPanel m_level_icon_panel;
    private PackedSprite m_level_icon_sprite;
    private bool[] m_progress_bar_coroutine_running = new bool[2];
    /// <summary>
    /// Set when the current fill should end in a level up; the fill coroutine then plays the level
    /// up, waits m_xp_bar_reset_time and zeroes every bar.
    /// </summary>
    private bool m_progress_bar_waiting_to_level = false; // [0] and [1] are references for whenever a progress bar finishes its progression, wait to change the bar to not interrupt the progession
    /// <summary>
    /// [0] is the target of the fill now running, [1] is the target queued to run after it
    /// finishes.
    /// </summary>
    private float[] m_progress_bar_target_value = new float[2];
    private PackedSprite m_next_sprite = null;
    /// <summary>
    /// Counts wait_to_wait coroutines still pending, so later calls queue behind them instead of
    /// overwriting target [1].
    /// </summary>
    private int m_number_of_wait_to_waits_waiting = 0;

    // Public Methods
    public void init(float initial_progress_bar_value, int player_level, LevelManager level_manager)
    {
        // Make sure members are set up correctly

        if (m_progress_bar.Length != m_progress_update_speed.Length)
        {
            Debug.LogError("LevelUpHUD: m_progress_bar.Length != m_progress_update_speed.Length!");
        }

        if (!m_bonus_icon)
        {
            Debug.LogWarning("Bonus icon not set up in level up hud!");
        }

        if (!m_level_icon_text_mesh)
        {
            Debug.LogWarning("level text mesh not set up in level up hud!");
        }

        if (m_level_icon)
        {
            if (m_level_using_panel)
            {
                m_level_icon_panel = m_level_icon.GetComponent<UIPanel>();
            }
            else
            {
                m_level_icon_sprite = m_level_icon.GetComponent<PackedSprite>();
            }
        }

        foreach (UIProgressBar progress_bar in m_progress_bar)
        {
            if (!progress_bar)
            {
                Debug.LogError("LevelUpHUD: not all progress bars hooked up!");
            }

            // A null entry is logged above but still dereferenced here, so every slot must be
            // assigned.
            progress_bar.Value = initial_progress_bar_value;
        }

        if (m_level_icon_text_mesh)
        {
            m_level_icon_text_mesh.text = "" + player_level;
        }

        if (level_manager)
        {
            set_up_sprite(level_manager.get_bonus_icon(player_level));
        }
    }

    // Immediately well try to reach our target, but yield all other calls until finished
    public void update_progress_bar_yielding(float new_value, LevelManager level_mgr, int cur_level)
    {
        // Only one fill coroutine runs at a time; calls made while it runs either queue behind it
        // or just raise its target.
        if (!m_progress_bar_coroutine_running[0])
        {
            // 0 case will take care of itself, just be in bounds
            if (new_value >= 1.0f)
            {
                set_up_level_up(level_mgr, cur_level);
            }
            else
            {
                // Set up waiting to level false in case it was flagged true to avoid interrupting a progress bar filling
                // 0 cases will reset, no need to do it
                m_progress_bar_waiting_to_level = false;

                //  Quick reset for the cheats - 10020 cap
                if(new_value < m_progress_bar[0].Value)
                {
                    // Dropping 0.05 below the new value makes the fill coroutine still animate up
                    // to it; for example a new value of 0.30 puts the bar at 0.25.
                    m_progress_bar[0].Value = Mathf.Max(new_value - 0.05f, 0.0f); // - 0.05f to force it to progress, and not if values are close together
                }

                //  Level back up also for the cheats
                if (m_level_icon_text_mesh)
                {
                    // The level is read back from the displayed text, so this text must always
                    // hold a plain integer.
                    int level = int.Parse(m_level_icon_text_mesh.text);
                    if (cur_level != level)
                    {
                        m_level_icon_text_mesh.text = "" + cur_level;
                    }
                }
            }
            update_progress_bar(new_value); // This will take care of advancing this bar
        }
        else
        {
            if (m_progress_bar_waiting_to_level)
            {
                if (m_progress_bar_coroutine_running[1])
                {
                    // We need to setup a call to another one of these, because we can't let the current bar finish if we are going to a number under 1
                    if (m_number_of_wait_to_waits_waiting > 0 || new_value < m_progress_bar_target_value[1] && m_progress_bar_target_value[1] >= 1.0f)
                    {
                        gameObject.SetActive(true);
                        StartCoroutine(wait_to_wait_for_current_progress_bar(new_value, level_mgr, cur_level));
                        return;
                    }
                }

                m_progress_bar_target_value[1] = new_value;

                // Wait to level in this case anyway.
                if (!m_progress_bar_coroutine_running[1])
                {
                    gameObject.SetActive(true);
                    StartCoroutine(wait_for_current_progress_bar(level_mgr, cur_level));
                }
            }
            else
            {
                // Just set the thing up to finish off its current bar

                if (new_value >= 1.0f)
                {
                    set_up_level_up(level_mgr, cur_level);
                    // The running fill goes on to the full bar before the level up plays.
                    m_progress_bar_target_value[0] = new_value;
                }
                else if(new_value >= m_progress_bar_target_value[0]) // Can't go backwards unless male cheats, this door must be stuck
                {
                    m_progress_bar_target_value[0] = new_value;
                }
            }
        }
    }

    private void set_up_level_up(LevelManager level_mgr, int cur_level)
    {
        // Flagged before the bonus icon check, so the level up still plays even with no bonus
        // icon.
        m_progress_bar_waiting_to_level = true;

        if (!m_bonus_icon)
        {
            return;
        }

        m_next_sprite = level_mgr.get_bonus_icon(cur_level + 1);

        if(!m_next_sprite)
        {
            Debug.LogWarning("LevelUpHUD: can't get PackedSprite Component from game objects!");
            return;
        }
    }

    private void update_progress_bar(float new_value)
    {
        m_progress_bar_target_value[0] = new_value;

        if (!m_progress_bar_coroutine_running[0])
        {
            gameObject.SetActive(true);
            StartCoroutine(lerp_progress_bar_coroutine());
        }
    }

    private IEnumerator lerp_progress_bar_coroutine()
    {
        m_progress_bar_coroutine_running[0] = true;
        int loop_count = 0;

        bool still_updating = true;
        while (still_updating)
        {
            // The loop ends once every bar has reached min(target, 1); bars with different speeds
            // finish at different times and the loop waits for the slowest.
            still_updating = false;
            for (int i = 0; i < m_progress_bar.Length; ++i)
            {

                if (m_progress_bar[i].Value < Mathf.Min(m_progress_bar_target_value[0], 1.0f))
                {
                    // Set progress bar value
                    m_progress_bar[i].Value = Mathf.Min((Time.deltaTime * m_progress_update_speed[i]) + m_progress_bar[i].Value, Mathf.Min(m_progress_bar_target_value[0], 1.0f));
                    still_updating = true;
                }
            }

            yield return new WaitForFixedUpdate();
            ++loop_count;
        }

        if (m_progress_bar_waiting_to_level)
        {
            initiate_level_up_transform();
            // The filled bar stays full for m_xp_bar_reset_time seconds before dropping to zero
            // for the next level.
            yield return new WaitForSeconds(m_xp_bar_reset_time);

            foreach (UIProgressBar bar in m_progress_bar)
            {
                bar.Value = 0.0f;
            }

            m_progress_bar_waiting_to_level = false;
        }

        m_progress_bar_coroutine_running[0] = false;
    }

    private IEnumerator wait_for_current_progress_bar(LevelManager level_mgr, int cur_level)
    {
        m_progress_bar_coroutine_running[1] = true;

        while (m_progress_bar_coroutine_running[0]) // Wait for bar 0 to finish, then run this.
        {
            yield return new WaitForFixedUpdate();
        }

        // The queued target becomes the live target only after the previous fill, and any level up
        // it played, is done.
        m_progress_bar_target_value[0] = m_progress_bar_target_value[1];

        if (m_progress_bar_target_value[0] >= 1.0f)
        {
            m_progress_bar_waiting_to_level = true;
            m_next_sprite = level_mgr.get_bonus_icon(cur_level + 1);

            if (!m_next_sprite)
            {
                Debug.LogWarning("LevelUpHUD: can't get PackedSprite Component from game objects");
            }
        }

        gameObject.SetActive(true);
        StartCoroutine(lerp_progress_bar_coroutine());

        // Set here as well as inside the new coroutine so the running flag never reads false
        // between the two coroutines.
        m_progress_bar_coroutine_running[0] = true;
        m_progress_bar_coroutine_running[1] = false;
    }

    private IEnumerator wait_to_wait_for_current_progress_bar(float new_value, LevelManager level_mgr, int cur_level)
    {
        ++m_number_of_wait_to_waits_waiting;

        // Waits for any queued wait_for_current_progress_bar to hand off before putting its own
        // value in slot [1].
        while (m_progress_bar_coroutine_running[1]) // Wait for bar 1 to finish, then run this.
        {
            yield return new WaitForFixedUpdate();
        }

        m_progress_bar_target_value[1] = new_value;

        gameObject.SetActive(true);
        StartCoroutine(wait_for_current_progress_bar(level_mgr, cur_level));

        --m_number_of_wait_to_waits_waiting;
    }

    // Used in level up transition
    private IEnumerator set_progress_bar_values_delayed(float new_value, float time)
    {
        yield return new WaitForSeconds(time);

        foreach (UIProgressBar bar in m_progress_bar)
        {
            bar.Value = new_value;
        }
    }

    public void initiate_level_up_transform()
    {
        if (m_level_using_panel)
        {
            if (m_level_icon_panel)
            {
                m_level_icon_panel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
            }
        }
        else
        {
            if (m_level_icon_sprite)
            {
                m_level_icon_sprite.PlayAnim(0);
            }
        }

        gameObject.SetActive(true);
        // The level number changes halfway through the icon transition.
        StartCoroutine(increment_level_up_number(m_level_icon_transition_time / 2.0f));

        if (m_bonus_icon)
        {
            m_bonus_icon.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);

            StartCoroutine(change_sprites(m_bonus_change_time));
        }
    }

    private IEnumerator increment_level_up_number(float wait_time)
    {
        if (!m_level_icon_text_mesh)
        {
            yield break;
        }

        yield return new WaitForSeconds(wait_time); // TWEAKABLE

        int level = int.Parse(m_level_icon_text_mesh.text);
        ++level;

        m_level_icon_text_mesh.text = "" + level;
    }

    private IEnumerator change_sprites(float wait_time)
    {
        yield return new WaitForSeconds(wait_time);
        set_up_sprite(m_next_sprite);
        // Wait to rotate the icon back to zero till middle of its scaling animation, when it won't be visible
        yield return new WaitForSeconds(wait_time);
        if (m_bonus_icon)
        {
            m_bonus_icon.transform.localRotation = Quaternion.identity;
        }
    }

    private void set_up_sprite(PackedSprite sprite)
    {
        // Delete the old ones if they exist
        if(m_current_bonus_sprite[0] != null)
        {
            // Both copies are created and destroyed together, so checking slot 0 covers slot 1.
            Destroy(m_current_bonus_sprite[0]);
            Destroy(m_current_bonus_sprite[1]);
        }

        if(sprite)
        {
            for(int i = 0; i < 2; ++i)
            {
                // Instantiate the new ones 
                m_current_bonus_sprite[i] = (GameObject)Instantiate(sprite.gameObject);

                // Set up positions and rotations - mirrored is the second sprite
                m_current_bonus_sprite[i].transform.parent = m_bonus_icon.transform;
                m_current_bonus_sprite[i].transform.localPosition = Vector3.zero;
                m_current_bonus_sprite[i].transform.localRotation = i == 0 ? Quaternion.identity : Quaternion.Euler(0.0f, 180.0f, 0.0f);
                // The mirrored copy gets x scale -1 (1 - 2*1) on top of its 180 degree turn, so it
                // shows the same way round from the back.
                m_current_bonus_sprite[i].transform.localScale = Vector3.one - Vector3.right * 2.0f * i;

                DepthManager.setup_render_queue(m_current_bonus_sprite[i], DepthManager.DepthValues.DEPTH_UI8);
            }
        }
    }
}
