/*
 * Flies a bomb from its position at init to a target point. When its countdown runs out, it pushes
 * nearby spawned objects and spawns an explosion effect. init fixes the start, target and speed,
 * and update then advances both the flight and the countdown by the frame time.
 */
using UnityEngine;

public class BonusBomb : MonoBehaviour
{
	Vector3 m_start_location;
	Vector3 m_target_location;

	float m_lerp_factor;
	float m_lerp_delta_modifier = 1f;
	[SerializeField] float m_time_until_explosion = 2f;
	[SerializeField] float m_time_bomb_travels = 1f;

	[SerializeField] float m_explosion_force = 2f;
	[SerializeField] float m_explosion_radius = 1.5f;
	[SerializeField] float m_explosion_lift = 1f;

	float m_delta_y;

	public void init(Vector3 target_location)
	{
		m_start_location = transform.position;
		m_target_location = target_location;
		// With a travel time of 0.5 the factor grows by twice the frame time, so it reaches 1
		// after about half a second.
		m_lerp_delta_modifier = 1f / m_time_bomb_travels;
		m_delta_y = m_target_location.y - m_start_location.y;
	}

	public void update()
	{
		if (m_lerp_factor <= 1.0f)
		{
			m_lerp_factor += (Time.deltaTime * m_lerp_delta_modifier);

			// Mathf.Lerp clamps the final overshoot past 1 on x and z, while the height follows
			// quadraticIn over a duration of 1 to match the factor's range.
			transform.position = new Vector3( Mathf.Lerp( m_start_location.x, m_target_location.x, m_lerp_factor), 
												EZAnimation.quadraticIn( m_lerp_factor, m_start_location.y, m_delta_y, 1f ),
												Mathf.Lerp( m_start_location.z, m_target_location.z, m_lerp_factor));
		}

		m_time_until_explosion -= Time.deltaTime;

		// The countdown starts at spawn, not at landing, and did_explode reports this same
		// condition to callers.
		if (m_time_until_explosion < 0.0f)
		{
			//do an explosion shebang!
			explode();
		}
	}

	public void explode()
	{
		//push the spawned objects around the bomb
		Spawner spawner = Spawner.get_instance();

		//blow it up
		if (spawner)
		{
			spawner.cause_explosion_to_spawned_objects(m_explosion_force, transform.position, m_explosion_radius, m_explosion_lift);
		}

		FXManager fxmgr = FXManager.get_instance();

		if (fxmgr)
		{
			fxmgr.clone_and_activate_fx(FXManager.FXTypes.FX_EXPLOSION, transform.position);
		}
	}

	public bool did_explode()
	{
		return (m_time_until_explosion < 0);
	}
}
