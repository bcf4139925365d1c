using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class FPSDisplay : MonoBehaviour
{
	// constants
	private const float RECALCULATE_INTERVAL = 1.0f;
	private const float GOOD_FPS = 30.0f;
	private const float BAD_FPS = 12.0f;
	/// <summary>
	/// 1/(30-12) = 1/18, so 21 FPS maps to 0.5 on the red-to-green scale.
	/// </summary>
	private const float FPS_COLOR_NORMALIZER = 1.0f/(GOOD_FPS-BAD_FPS); // normalizing number that compresses all FPS values between BAD_FPS and GOOD_FPS
	/// <summary>
	/// Up to ten one-second samples, so the average covers roughly the last ten seconds.
	/// </summary>
	private const uint MAX_FPS_AVERAGES = 10;
	
	// editor properties
	public TextMesh m_fps_text_mesh = null;
	
	// internal bookkeeping
	private float[] m_fps_checks;
	private uint m_current_fps_average_index = 0;
	private float m_time_accumulator = 0.0f;
	private uint m_frame_counter = 0;
	private float m_lowest_fps = float.PositiveInfinity;
	private float m_highest_fps = 0.0f;
	private float m_average_fps = 0.0f;
	
	// which type of FPS do you want displayed
	private enum DisplayMode {AverageFPS, LowestFPS, HighestFPS, SIZE};
	private DisplayMode m_current_display_mode = DisplayMode.AverageFPS;
	private readonly string[] m_display_mode_prefixes = {" AVG", " LOW", "HIGH"};
	
  public void Start( )
	{
		m_fps_checks = new float[MAX_FPS_AVERAGES];
		
		// Replaces whatever was assigned in the inspector; RequireComponent keeps a TextMesh on
		// the object.
		m_fps_text_mesh = gameObject.GetComponent<TextMesh>();
		if (!m_fps_text_mesh) {
			Debug.LogWarning("No TextMesh on the FPSDisplay object!");
		}
    }
	
	// runs every frame
    public void Update( )
    {
		// sum up the amount of time since the last count
		m_time_accumulator += Time.deltaTime;
		++m_frame_counter;
		
		// if enough time has passed to count rendered frames
		if (m_time_accumulator >= RECALCULATE_INTERVAL){
			
			// calc the FPS average
			float fps = m_frame_counter / m_time_accumulator;
			
			// reset timer
			m_time_accumulator = 0;
			// Time past the interval is dropped, not carried into the next one. For example, 45
			// frames over 1.02 s gives 44.1 FPS.
			m_frame_counter = 0;
			
			// add to the ring buffer of values
			m_fps_checks[m_current_fps_average_index] = fps;
			++m_current_fps_average_index;
			if (m_current_fps_average_index >= MAX_FPS_AVERAGES){ 
				// reset ring buffer index
				m_current_fps_average_index = 0;
			}
			
			// calc average FPS
			float total = 0.0f;
			uint average_counter = 0;
			for (uint i = 0; i < m_fps_checks.Length; ++i){
				if (m_fps_checks[i] > 0.0f){
					// only add it if the slot has a value (will be zero at start)
					total += m_fps_checks[i];
					++average_counter;
				}
			}
			// real world can't be infinitely fast, so only run this if there was at least one value to average against
			if (average_counter>0) {
				m_average_fps = total/average_counter;
				
				// also check for highest and lowest values
				if (m_average_fps < m_lowest_fps) m_lowest_fps = m_average_fps;
				if (m_average_fps > m_highest_fps) m_highest_fps = m_average_fps;
			}
			
			if (m_fps_text_mesh) 
			{
				// determine text output
				
				// which prefix to use for this display mode
				int prefix_index = Mathf.Min((int) m_current_display_mode, (int)DisplayMode.HighestFPS);
				string out_prefix = m_display_mode_prefixes[prefix_index];
				
				float display_value = 0.0f;
				switch (m_current_display_mode) {
					
				case DisplayMode.AverageFPS:
					display_value = m_average_fps;
					break;
					
				case DisplayMode.LowestFPS:
					display_value = m_lowest_fps;
					break;
					
				case DisplayMode.HighestFPS:
					display_value = m_highest_fps;
					break;
				}
				
				// output text
				m_fps_text_mesh.text = out_prefix+" FPS: "+display_value.ToString("00.00");
				
				// For example, 21 FPS gives (21-12)/18 = 0.5, which is yellow. 12 FPS or below is
				// pure red, and 30 or above is pure green.
				float green_amount = Mathf.Min(Mathf.Max(display_value-BAD_FPS,0.0f)*FPS_COLOR_NORMALIZER, 1.0f); // fills only from BAD_FPS to GOOD_FPS
				m_fps_text_mesh.renderer.material.color = new Color(1.0f-green_amount, green_amount, 0.0f, 1.0f);
			}
		}
    }
	
	// reset the counter
	public void reset( ){
		// throw away prior measurements
		m_lowest_fps = float.PositiveInfinity;
		m_highest_fps = 0.0f;
		m_average_fps = 0.0f;
		m_time_accumulator = 0.0f;
		m_frame_counter = 0;
		m_current_fps_average_index = 0;
		for (uint i = 0; i < m_fps_checks.Length; ++i){
			m_fps_checks[i] = 0;
		}
	}
  
	// cycles the display mode when called - to be used for button scripts elsewhere
	public void cycle_display_mode( ){
		// cycles between the three display modes - if they are added to while this code is unchanged, they will get cycled through!
		m_current_display_mode = (DisplayMode) ((((int)m_current_display_mode)+1) % ((int)DisplayMode.SIZE));
	}
}
