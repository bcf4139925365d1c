/*
 * Draws a two-point line from the claw downward and animates it while the renderer is enabled.
 * set_laser_enabled turns the renderer on and starts a coroutine that alternately widens and
 * narrows the start width over roughly 0.6-second passes. The coroutine also drifts both ends
 * around a red-yellow-green color cycle, fades the start alpha, and re-follows the claw every
 * frame. It exits after the pass in which the renderer was disabled. While it runs, a claw-switch
 * request turns the laser off until the switch completes, then back on. init must run first to
 * fetch the renderer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Laser : MonoBehaviour
{
	private const float 	LASER_PULSATE_DURATION				 = 0.6f; 
	/// <summary>
	/// Multiplying deltaTime by this makes one width pass take about 0.6 seconds.
	/// </summary>
	private const float 	LASER_PULSATE_DURATION_INVERSE 		 = 1.0f / LASER_PULSATE_DURATION;
	private const float 	LASER_WIDTH_THIN					 = 0.023f;
	private const float 	LASER_WIDTH_THICK					 = 0.0365f;
	private const float 	LASER_WIDTH_END_POINT				 = 0.009f;
	private const float 	NUM_COLOR_WHEEL_SEGMENTS			 = 4.0f;
	/// <summary>
	/// Each of the four color segments covers a quarter of the 0-to-1 cycle.
	/// </summary>
	private const float 	COLOR_WHEEL_SEGMENT_LENGTH			 = 1.0f / NUM_COLOR_WHEEL_SEGMENTS;
	private const float 	LASER_START_POINT_ALPHA_MINIMUM		 = 0.27f;
	/// <summary>
	/// Start-point alpha is remapped into 0.27 to 1.0 so it stays at or above 0.27.
	/// </summary>
	private const float 	LASER_START_POINT_ALPHA_MINIMUM_COMPLEMENT = 1.0f - LASER_START_POINT_ALPHA_MINIMUM;
	private const float 	LASER_END_POINT_COLOR_PHASE_OFFSET	 = 0.20f;
	/// <summary>
	/// At 0.05 per second of deltaTime, the color phase takes about 20 seconds to go round once.
	/// </summary>
	private const float 	COLOR_TRANSITION_SPEED 				 = 0.05f;
	
	/// <summary>
	/// Start offset is used only when a PrizeClaw exists without a rope attachment point; the end
	/// offset puts the far end 1.28 units below the source.
	/// </summary>
	private readonly Vector3 LASER_START_POINT_OFFSET 			 = new Vector3( 0.00f, -0.17f, 0.00f );
	private readonly Vector3 LASER_END_POINT_OFFSET 			 = new Vector3( 0.00f, -1.28f, 0.00f );
	
	[SerializeField]
	private Transform 		m_claw_transform;
	
	LineRenderer 			m_line_renderer;

	Color 					m_laser_color_start_point 			 = Color.red;
	Color 					m_laser_color_end_point 			 = Color.red;
	float 					m_laser_width_start_point 			 = Laser.LASER_WIDTH_THIN;
	/// <summary>
	/// True while the current pass widens from thin to thick; it also sets which way the start
	/// alpha fades.
	/// </summary>
	bool 					m_laser_expanding 					 = true;
	
	public void init()
	{
		this.m_line_renderer = GetComponent<LineRenderer>();
		if( this.m_line_renderer != null )
		{
			// Each init assigns a new additive particle material to the renderer.
			this.m_line_renderer.material = new Material( Shader.Find("Particles/Additive") );
		}
		else
		{
			Debug.LogError( "The line renderer was null on the laser powerup!" );
		}
		
		if( this.m_claw_transform == null )
		{
			Debug.LogError( "The claw transform is not hooked up to the laser powerup!" );
		}
	}

	public void set_laser_enabled( bool is_enabled )
	{
		this.m_line_renderer.enabled = is_enabled;
		if( is_enabled )
		{
			// Each call with true starts a new coroutine instance.
			StartCoroutine( pulsate_laser() );
		}
	}

	private IEnumerator pulsate_laser()
	{
		// The subscription lasts for the whole animation and is removed after the loop ends.
		PrizeClawManager prize_claw_manager = PrizeClawManager.get_instance();
		if( prize_claw_manager )
		{
			prize_claw_manager.register_claw_event_handler( this.turn_off_laser_during_claw_switch, PrizeClawManager.ClawEventEnum.CLAW_SWITCH_REQUEST );
		}
		
		this.m_laser_color_start_point = Color.red;
		this.m_laser_color_end_point   = Color.red;
		this.m_line_renderer.SetColors( this.m_laser_color_start_point, this.m_laser_color_end_point );
		
		this.m_laser_width_start_point = Laser.LASER_WIDTH_THIN;
		this.m_line_renderer.SetWidth( this.m_laser_width_start_point, Laser.LASER_WIDTH_END_POINT );
		
		// The source is the rope attachment point when the claw provides one. Otherwise it is the
		// claw transform, offset down 0.17 only when a PrizeClaw exists without an attachment
		// point.
		Transform laser_source_transform = this.m_claw_transform;
		Vector3 laser_start_point_offset = Vector3.zero;
		PrizeClaw prize_claw = this.m_claw_transform.GetComponentInChildren<PrizeClaw>();
		if( prize_claw )
		{
			Transform rope_attachment_transform = prize_claw.get_rope_attachment_point();
			if( rope_attachment_transform != null )
			{
				laser_source_transform 	= rope_attachment_transform;
			}
			else 
			{
				laser_start_point_offset = this.LASER_START_POINT_OFFSET;
			}
		}
		// Positions are set once before the loop so the line is in place before the first pass.
		this.m_line_renderer.SetPosition( 0, laser_source_transform.position + laser_start_point_offset );
		this.m_line_renderer.SetPosition( 1, laser_source_transform.position + LASER_END_POINT_OFFSET  );
		
		float initial_width = Laser.LASER_WIDTH_THIN;
		float target_width  = Laser.LASER_WIDTH_THICK;
		float start_point_color_sample_alpha = 0.00f;
        this.m_laser_expanding = true;
		while( this.m_line_renderer.enabled )
		{
			float alpha = 0.00f;
			while( alpha < 1.00f )
			{
				// SmoothStep eases the width; halfway through an expanding pass it is about
				// 0.02975, the mean of thin and thick.
				this.m_laser_width_start_point = Mathf.SmoothStep( initial_width, target_width, alpha );
				this.m_line_renderer.SetWidth( this.m_laser_width_start_point, Laser.LASER_WIDTH_END_POINT );
				
				// The color phase keeps advancing across passes and wraps back into the 0-to-1
				// range.
				start_point_color_sample_alpha += Time.deltaTime * Laser.COLOR_TRANSITION_SPEED;
				if( start_point_color_sample_alpha > 1.00f )
				{
					start_point_color_sample_alpha -= 1.00f;
				}
				
				// The end point lags the start by 0.2 of the cycle: a start of 0.5 gives an end of
				// 0.3.
				float end_point_color_sample_alpha = start_point_color_sample_alpha - Laser.LASER_END_POINT_COLOR_PHASE_OFFSET;
				if( end_point_color_sample_alpha < 0.0f )
				{
					end_point_color_sample_alpha = 0.8f + start_point_color_sample_alpha;
				}
				
				float transparency_theta = 0.00f;
				// Expanding passes fade start alpha from 1.0 toward 0.27; contracting passes bring
				// it back up.
				if( this.m_laser_expanding )
				{
					transparency_theta = 1.00f - alpha;
				}
				else 
				{
					transparency_theta = alpha;
				}
				
				this.m_laser_color_end_point 			= sample_color_wheel_normalized( end_point_color_sample_alpha );
				this.m_laser_color_start_point 			= sample_color_wheel_normalized( start_point_color_sample_alpha );
				this.m_laser_color_start_point.a 		= transparency_theta * Laser.LASER_START_POINT_ALPHA_MINIMUM_COMPLEMENT + Laser.LASER_START_POINT_ALPHA_MINIMUM;
				this.m_line_renderer.SetColors( this.m_laser_color_start_point, this.m_laser_color_end_point );
				
				this.m_line_renderer.SetPosition( 0, laser_source_transform.position + laser_start_point_offset );
				this.m_line_renderer.SetPosition( 1, laser_source_transform.position + LASER_END_POINT_OFFSET  );
				
				// Yields once per frame; alpha then advances by that frame's deltaTime.
				yield return new WaitForEndOfFrame();
				alpha += Time.deltaTime * Laser.LASER_PULSATE_DURATION_INVERSE;
			}
			
			// Swaps the width endpoints so the next pass runs the other way.
			if( this.m_laser_expanding )
			{
				initial_width = Laser.LASER_WIDTH_THICK;
				target_width = Laser.LASER_WIDTH_THIN;
				this.m_laser_expanding = false;
			}
			else 
			{
				initial_width = Laser.LASER_WIDTH_THIN;
				target_width = Laser.LASER_WIDTH_THICK;
				this.m_laser_expanding = true;
			}
		}
		
		if( prize_claw_manager )
		{
			prize_claw_manager.unregister_claw_event_handler( this.turn_off_laser_during_claw_switch, PrizeClawManager.ClawEventEnum.CLAW_SWITCH_REQUEST );
		}
	}
	
	/// <summary>
	/// Maps a 0-to-1 phase to a color: segment 0 runs red to yellow, 1 yellow to green, 2 green
	/// back to yellow, and 3 yellow back to red. Example: 0.3 is segment 1 with local 0.2, eased to
	/// 0.104, giving red 0.896 and green 1.
	/// </summary>
	private Color sample_color_wheel_normalized( float alpha )
	{
		int partition_id = Mathf.FloorToInt( alpha * Laser.NUM_COLOR_WHEEL_SEGMENTS );
		float segment_alpha = ( alpha - partition_id * Laser.COLOR_WHEEL_SEGMENT_LENGTH ) * Laser.NUM_COLOR_WHEEL_SEGMENTS;
		
		segment_alpha = Mathf.SmoothStep( 0.0f, 1.0f, segment_alpha );
		
		Color color = new Color( 0, 0, 0, 1.0f );
		switch( partition_id )
		{
		case 0:
			color.r = 1.00f;
			color.g = segment_alpha;
			break;
		case 1:
			color.r = 1.00f - segment_alpha;
			color.g = 1.00f;
			break;
		case 2:
			color.g = 1.00f;
			color.r = segment_alpha;
			break;
		case 3:
			color.g = 1.00f - segment_alpha;
			color.r = 1.00f;
			break;
		// A phase of exactly 1, or one below 0, lands here and yields plain red.
		default:
			return Color.red;
		}
		
		return color;
	}
	
	/// <summary>
	/// Disabling the renderer lets the coroutine finish its pass and drop this handler; a handler
	/// for the completed switch is then added.
	/// </summary>
	private void turn_off_laser_during_claw_switch()
	{
		this.set_laser_enabled( false );
		
		PrizeClawManager prize_claw_manager = PrizeClawManager.get_instance();
		if( prize_claw_manager )
		{
			prize_claw_manager.register_claw_event_handler( this.reset_laser_after_claw_switch, PrizeClawManager.ClawEventEnum.CLAW_SWITCH );
		}
	}
	
	/// <summary>
	/// Re-enabling starts a fresh coroutine, which subscribes to switch requests again, and this
	/// one-shot handler then removes itself.
	/// </summary>
	private void reset_laser_after_claw_switch()
	{
		this.set_laser_enabled( true );
		
		PrizeClawManager prize_claw_manager = PrizeClawManager.get_instance();
		if( prize_claw_manager )
		{
			prize_claw_manager.unregister_claw_event_handler( this.reset_laser_after_claw_switch, PrizeClawManager.ClawEventEnum.CLAW_SWITCH );
		}
	}
};
