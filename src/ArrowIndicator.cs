/*
 * Drives an on-screen arrow that slides back and forth between two marker positions while shown,
 * and hides itself when any of its dismissal buttons is tapped. init resolves the two end points
 * once, and Update then ping-pongs the arrow's local position between them. enable and disable
 * pair the renderer toggle with registering or removing the tap handler, so buttons only dismiss a
 * visible arrow.
 */
using UnityEngine;

public class ArrowIndicator : MissionIndicator
{
	[SerializeField]
	private Transform m_start_pos_object;
	[SerializeField]
	private Transform m_end_pos_object;
	private Vector3 m_start_position = Vector3.zero;
	private Vector3 m_end_position = Vector3.zero;
	[SerializeField]
	private float m_move_time;
	[SerializeField]
	private UIButton[] m_dismissal_buttons;
	private Transform m_cached_transform;
	private float m_move_timer;
	private bool m_invert_direction = false;
	private bool m_enabled = false;

	public override void init()
	{
		base.init();

		if (m_dismissal_buttons == null || m_dismissal_buttons.Length == 0)
		{
			Debug.LogError("m_dismissal_buttons not set up in ArrowIndicator!");
		}

		disable();
		m_start_position = setup_arrow_position(m_start_pos_object);
		m_end_position = setup_arrow_position(m_end_pos_object);
		m_cached_transform = transform; // caching this for performance reasons
	}

	private Vector3 setup_arrow_position(Transform position_object)
	{
		if (position_object)
		{
			// The marker's local offset is rotated by its rotation, scaled by its local scale, and
			// then shifted by this arrow's own local position; a missing marker yields the origin.
			Vector3 arrow_position = position_object.rotation * position_object.localPosition;
			arrow_position.Scale(position_object.localScale);
			arrow_position += transform.localPosition;
			return arrow_position;
		}

		return Vector3.zero;
	}

	private void Update()
	{
		if (m_enabled)
		{
			// With m_move_time 1 and the timer at 0.25, progress is 0.25, so the arrow sits a
			// quarter of the way along the current leg; at 1 the timer restarts at 0 and the leg
			// reverses.
			m_move_timer += Time.deltaTime;

			if (m_move_timer >= m_move_time)
			{
				m_move_timer = 0.0f;
				m_invert_direction = !m_invert_direction;
			}

			float progress_value = m_move_timer / m_move_time;

			if (m_invert_direction)
			{
				m_cached_transform.localPosition = Vector3.Lerp(m_start_position, m_end_position, progress_value);
			}
			else
			{
				m_cached_transform.localPosition = Vector3.Lerp(m_end_position, m_start_position, progress_value);
			}
		}
	}

	private void register_dismissal_button_delegates()
	{
		if (m_dismissal_buttons == null)
		{
			return;
		}

		for (int i = 0; i < m_dismissal_buttons.Length; ++i)
		{
			if (m_dismissal_buttons[i])
			{
				m_dismissal_buttons[i].AddInputDelegate(on_tap_event_handler);
			}
		}
	}

	public void on_tap_event_handler(ref POINTER_INFO ptr)
	{
		// Only a tap dismisses the arrow; other pointer events on the buttons are ignored.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			disable();
		}
	}

	public void unregister_dismissal_button_delegates()
	{
		if (m_dismissal_buttons == null)
		{
			return;
		}

		for (int i = 0; i < m_dismissal_buttons.Length; ++i)
		{
			if (m_dismissal_buttons[i])
			{
				m_dismissal_buttons[i].RemoveInputDelegate(on_tap_event_handler);
			}
		}
	}

	public override void enable()
	{
		base.enable();
		m_enabled = true;
		UnityHelper.set_renderer_recursively(transform, true);
		register_dismissal_button_delegates();
	}

	public override void disable()
	{
		// Handlers are removed first, so a hidden arrow never reacts to a later tap.
		unregister_dismissal_button_delegates();
		UnityHelper.set_renderer_recursively(transform, false);
		m_enabled = false;
		base.disable();
	}
}
