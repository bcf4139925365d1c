/*
 * Draws attention to a free-grabs button. activate plays the particles and starts a coroutine that
 * lerps the button's scale from base to max, swapping the ends after each half pulse. deactivate
 * clears the flag and the particles; the loop then exits and restores the base scale. Coroutines
 * stop when the object is deactivated, but the flag survives, so OnEnable restarts the effect and
 * OnDisable puts the scale back.
 */
using UnityEngine;
using System.Collections;

public class FreeGrabsAlert : MonoBehaviour {
	[SerializeField]
	private ParticleSystem m_free_grabs_alert = null;
	
	[SerializeField]
	private Transform m_free_grabs_button_transform = null;
	
	private bool m_free_grabs_alert_active = false;
	
	[SerializeField]
	private Vector3 m_free_grabs_base_scale = new Vector3(1f, 1f, 1f );

	[SerializeField]
	private Vector3 m_free_grabs_max_scale = new Vector3(1.1f, 1.1f, 1.1f );
	
	[SerializeField]
	private float m_button_pulse_speed = 4f;
	
	private void OnEnable()
	{
		if ( m_free_grabs_alert_active )
			activate();
	}
	
	private void OnDisable()
	{
		if ( m_free_grabs_alert_active )
			reset_pulse_scale();
	}
	
	
	public void activate()
	{
		m_free_grabs_alert_active = true;
		
		if ( m_free_grabs_alert != null ) m_free_grabs_alert.Play();
		
		StartCoroutine( pulsate_button() );
	}
	
	public void deactivate()
	{
		m_free_grabs_alert_active = false;
		if ( m_free_grabs_alert != null ) {
			m_free_grabs_alert.Pause();
			m_free_grabs_alert.Clear();
		}
	}
	
	
	private IEnumerator pulsate_button()
	{
		yield return new WaitForFixedUpdate();
		if( m_free_grabs_button_transform == null ) {
			yield break;
		}
		Vector3 initial_scale = m_free_grabs_base_scale;
		Vector3 target_scale = m_free_grabs_max_scale;
		while( m_free_grabs_alert_active ) {
			float pulse_index = 0;
			while( pulse_index < 1 ) {
				// Lets deactivate end the pulse mid-way instead of waiting for a half pulse to
				// finish.
				if( !m_free_grabs_alert_active ) {
					break;
				}
				m_free_grabs_button_transform.localScale = Vector3.Lerp( initial_scale, target_scale, pulse_index );
				yield return new WaitForFixedUpdate();
				// With 0.02 s steps and a speed of 4, each step adds 0.08, so a half pulse takes
				// 13 steps, about a quarter second.
				pulse_index += Time.deltaTime * m_button_pulse_speed;
			}
			Vector3 temp_scale_for_swap = initial_scale;
			initial_scale = target_scale;
			target_scale = temp_scale_for_swap;
		}
		reset_pulse_scale();
	}
	
	private void reset_pulse_scale()
	{
		if( m_free_grabs_button_transform != null )
			m_free_grabs_button_transform.localScale = m_free_grabs_base_scale;
	}
}
