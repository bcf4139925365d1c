/*
 * Holds one joystick model's upgrade ranks and tilts its mesh toward the stick input.
 * center_joystick or reorient_joystick record a start and a target rotation, and update then
 * slerps between them by a caller-supplied fraction. init must run first so the resting rotation
 * is captured; it also sends the energy regen rank's value to the bonus manager.
 */
using UnityEngine;

public class Joystick : MonoBehaviour {
    [SerializeField]
    private TextMesh m_consumable_count = null;
    [SerializeField]
    private PackedSprite m_consumable_timer = null;

    private Quaternion m_base_rotation = Quaternion.identity;
    private Quaternion m_start_rotation = Quaternion.identity;
    private Quaternion m_final_rotation = Quaternion.identity;
    private Vector2 m_move_direction = Vector2.zero;
    [SerializeField]
    private int m_accuracy_rank = 1;
    [SerializeField]
    private int m_xp_increase_rank = 1;
    [SerializeField]
    private int m_energy_regen_rank = 1;

    public void init()
    {
        m_base_rotation = transform.localRotation;

        BonusManager bonus_manager = BonusManager.get_instance();
        JoystickManager joy_manager = JoystickManager.get_instance();
        if (bonus_manager && joy_manager)
            bonus_manager.set_joystick_energy_regen_time(joy_manager.get_energy_regen_rank_value(m_energy_regen_rank));
    }

    public GameObject get_parent()
    {
        return transform.parent.gameObject;
    }

    /// <summary>
    /// The target becomes the resting rotation and the start the current pose, so update eases back
    /// instead of snapping.
    /// </summary>
    public void center_joystick()
    {
        m_move_direction = Vector2.zero;
        m_start_rotation = transform.localRotation;
        m_final_rotation = m_base_rotation;
    }

    /// <summary>
    /// Each input unit tilts by max_angle_of_rotation degrees, e.g. x = 0.5 with 30 gives 15.
    /// is_y_up chooses whether x turns around the Y axis or the Z axis. The tilt is composed with
    /// the resting rotation.
    /// </summary>
    public void reorient_joystick(float x, float y, bool is_y_up, float max_angle_of_rotation)
    {
        m_move_direction.x = x;
        m_move_direction.y = y;
        m_start_rotation = transform.localRotation;
        if (is_y_up)
            m_final_rotation = Quaternion.Euler(-y * max_angle_of_rotation,
                                                -x * max_angle_of_rotation,
                                                        0 );
        else
            m_final_rotation = Quaternion.Euler(-y * max_angle_of_rotation,
                                                        0,
                                                x * max_angle_of_rotation );
        m_final_rotation = m_final_rotation * m_base_rotation;
    }

    public Vector2 get_move_direction()
    {
        return m_move_direction;
    }

    public TextMesh get_consumable_count()
    {
        return m_consumable_count;
    }

    /// <summary>
    /// Maps the 0..1 position to a frame of the current animation, truncated: 0.5 of 12 frames
    /// gives frame 6, and exactly 1 gives the frame count itself.
    /// </summary>
    public void set_consumable_timer(float normalized_position)
    {
        if (m_consumable_timer && m_consumable_timer.GetCurAnim() != null)
        {
            int set_frame = (int)(normalized_position * m_consumable_timer.GetCurAnim().GetFrameCount());
            m_consumable_timer.SetCurFrame(set_frame);
        }
    }

    /// <summary>
    /// timer is the slerp fraction: 0 gives the pose captured at the last reorient or center, 1 the
    /// target.
    /// </summary>
    public void update(float timer)
    {
        transform.localRotation = Quaternion.Slerp( m_start_rotation,
                                                    m_final_rotation,
                                                    timer);
    }

    public int get_accuracy_rank()
    {
        return m_accuracy_rank;
    }

    public int get_xp_increase_rank()
    {
        return m_xp_increase_rank;
    }

    public int get_energy_regen_rank()
    {
        return m_energy_regen_rank;
    }
}
