/*
 * Keeps an on-screen mission progress bar and its texts in step with the mission system. init
 * checks the serialized references, hides the new-mission sprite at zero scale, and subscribes
 * mission_updated to the mission system's update delegate and the info screen's bring-in action,
 * then calls it once to fill the values. mission_updated stores the amount and completion target
 * and writes the texts without animation. update moves the bar toward amount / completion; Unity
 * does not call it on its own, so a caller must run it each frame. set_text with animation runs a
 * coroutine that waits for the main panel, pops the sprite and swaps the texts while the mission
 * text is shrunk.
 */
using UnityEngine;
using System.Collections;

public class MissionHUD : MonoBehaviour
{
	/// <summary>
	/// The bar falls 2.5 times faster than it rises, so a reset for a new mission empties it
	/// quickly.
	/// </summary>
	private const float RESET_BAR_MULTIPLIER = 2.5f;

	[SerializeField] private UIProgressBar m_progress_bar = null;
	[SerializeField] private float m_progress_update_speed = 0.0f;
	[SerializeField] private TextMesh m_mission_text_mesh = null;
	[SerializeField] private TextMesh m_progress_text_mesh = null;
	[SerializeField] private SpriteBase m_new_mission_sprite = null;

	private float m_amount = 0.0f;
	private float m_completion_amount = 0.0f;

	/// <summary>
	/// Set while the animation coroutine runs; a second coroutine that finds it set logs a warning
	/// and drops its texts.
	/// </summary>
	private bool m_animate_new_mission_text_coroutine_lock = false;
	private float m_animation_total_duration = 2.0f;
	private float m_animation_scale_transition_duration = 0.25f;

	public void init(MissionInfoScreen mission_info_screen)
	{
		if (!m_progress_bar)
		{
			Debug.LogError("progress bar not hooked up to mission HUD!");
		}
		if (m_progress_update_speed <= 0.0f)
		{
			Debug.LogError("invalid progress bar speed on mission HUD!");
		}
		if (!m_mission_text_mesh)
		{
			Debug.LogError("mission text mesh not hooked up to mission HUD!");
		}
		if (!m_progress_text_mesh)
		{
			Debug.LogError("progress text mesh not hooked up to mission HUD!");
		}

		if (m_new_mission_sprite)
		{
			m_new_mission_sprite.renderer.enabled = false;
			m_new_mission_sprite.transform.localScale = new Vector3(0.0f, 0.0f, m_new_mission_sprite.transform.localScale.z);
		}

		if (mission_info_screen)
		{
			mission_info_screen.m_on_mission_info_bring_in += mission_updated;
		}
        
		MissionSystemBase mission_system = MissionSystemBase.get_instance();
		if (mission_system)
		{
			mission_system.m_mission_updated_delegate += mission_updated;
			mission_updated();
		}
	}

	public void update()
	{
		float desired_amount = 1.0f;
		// Target fraction, for example amount 3 of 4 gives 0.75; a completion of zero or less
		// gives 0.
		if (m_completion_amount > 0.0f)
		{
			desired_amount = m_amount / m_completion_amount;
		}
		else
		{
			desired_amount = 0.0f;
		}

		if (m_progress_bar.Value < desired_amount)
		{
			// With speed 0.5 and a 0.02 s frame the bar rises 0.01 per frame, capped at the target
			// so it never overshoots; falling uses 0.025 per frame and is capped the same way.
			m_progress_bar.Value = Mathf.Min(desired_amount, m_progress_bar.Value + Time.deltaTime * m_progress_update_speed);
		}
		else if (m_progress_bar.Value > desired_amount)
		{
			m_progress_bar.Value = Mathf.Max(desired_amount, m_progress_bar.Value - Time.deltaTime * m_progress_update_speed * RESET_BAR_MULTIPLIER);
		}
	}

	private IEnumerator animate_new_mission_text_coroutine(string new_mission_text, string new_progress_text)
	{
		// The lock is checked only after this wait, so two calls made while the main panel is
		// hidden both wait, and the later one is then rejected.
		yield return StartCoroutine(GameUIManager.get_instance().wait_until_main_panel_is_active());
		
		if (m_animate_new_mission_text_coroutine_lock)
		{
			Debug.LogWarning("attempting to animate mission text with more than one coroutine");
		}
		else
		{
			m_animate_new_mission_text_coroutine_lock = true;

			m_new_mission_sprite.renderer.enabled = true;
			m_new_mission_sprite.Animating = true;

			bool have_not_swapped_text = true;

			float start_timestamp = Time.time;
			while (Time.time < start_timestamp + m_animation_total_duration)
			{
				// The sprite's z scale serves as its full size: x and y grow from 0 to it over the
				// first 0.25 s, hold, and shrink over the last 0.25 s; with a 2 s total, t = 1.9
				// gives 0.1 / 0.25 = 0.4 of full size.
				float scale_factor = m_new_mission_sprite.transform.localScale.z;
				float t = Time.time - start_timestamp;
				if (t < m_animation_scale_transition_duration)
				{
					scale_factor *= t / m_animation_scale_transition_duration;
				}
				else if (t >= m_animation_total_duration - m_animation_scale_transition_duration)
				{
					scale_factor *= (m_animation_total_duration - t) / m_animation_scale_transition_duration;
				}

				m_new_mission_sprite.transform.localScale = new Vector3(scale_factor, scale_factor, m_new_mission_sprite.transform.localScale.z);
				
				// The mission text shrinks from 1 to 0 over the first 0.125 s (t = 0.0625 gives
				// 0.5), both texts are swapped on the first frame after that, then the text grows
				// back and reaches 1 at t = 0.25.
				if (t < 0.5f * m_animation_scale_transition_duration)
				{
					m_mission_text_mesh.transform.localScale = Mathf.Clamp01(1.0f - t * 2.0f / m_animation_scale_transition_duration) * Vector3.one;
				}
				else if (have_not_swapped_text)
				{
					m_mission_text_mesh.text = new_mission_text;
					m_progress_text_mesh.text = new_progress_text;
					have_not_swapped_text = false;
				}
				else
				{
					m_mission_text_mesh.transform.localScale = Mathf.Clamp01((t - 0.5f * m_animation_scale_transition_duration) * 2.0f / m_animation_scale_transition_duration) * Vector3.one;
				}
				
				yield return new WaitForEndOfFrame();
			}
			
			m_new_mission_sprite.renderer.enabled = false;
			m_new_mission_sprite.Animating = false;

			// Restores full text scale however the last frame left it.
			m_mission_text_mesh.transform.localScale = Vector3.one;

			m_animate_new_mission_text_coroutine_lock = false;
		}
	}

	private void mission_updated()
	{
		MissionSystemBase mission_system = MissionSystemBase.get_instance();
		if (mission_system)
		{
			mission_system.get_current_mission_values(out m_amount, out m_completion_amount);

			// Progress text reads like "3 / 4", built from the same values that update uses for
			// the bar.
			set_text(mission_system.get_current_mission_string(false), m_amount.ToString() + " / " + m_completion_amount.ToString(), false);
		}
	}

	public void set_text(string new_mission_text, string new_progress_text, bool should_animate)
	{
		if (should_animate)
		{
			// Activates the object first, since Unity cannot start a coroutine on an inactive
			// GameObject.
			gameObject.active = true;
			StartCoroutine(animate_new_mission_text_coroutine(new_mission_text, new_progress_text));
		}
		else
		{
			m_mission_text_mesh.text = new_mission_text;
			m_progress_text_mesh.text = new_progress_text;
		}
	}

	public void reset_bar(float bar_value)
	{
		m_progress_bar.Value = bar_value;
	}
}
