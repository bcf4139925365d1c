/*
 * Provides static touch helpers. pre_update scans the current touches for double taps. The other
 * methods wrap touch queries and map a touch into viewport space or into a box-local space.
 * Double-tap detection uses two shared timestamps, the previous and the latest touch start, for
 * all touch indices at once. Only phases seen by a pre_update call count, so it needs to run every
 * frame.
 */
using UnityEngine;

public class InputHelper : MonoBehaviour {
	
	private const float DOUBLE_TAP_TIME_LIMIT = 0.5f;
	private const float LOCAL_TOUCH_SKIN_FACTOR = 1.3f;
	
	/// <summary>
	/// -9000 puts both start times far in the past. No release counts as a double tap until two
	/// touches have begun.
	/// </summary>
	private static float s_last_touch_began_time = -9000.0f;
	private static float s_touch_began_time = -9000.0f;
	
	public delegate void TouchCallback(int touch);
	static private event TouchCallback s_double_tap_event;
	
	static public void pre_update() {
		int num_touch = get_touch_count();
		for (int i = 0; i < num_touch; ++i) {
			
			// are any buttons registered as double taps?
			TouchPhase phase = get_touch_phase(i);
			// Began moves the latest start into the previous slot. Ended fires the callback if
			// that previous start was under 0.5 s ago. For example, starts at 2.0 and 2.3 with a
			// release at 2.4 give 0.4, so the callback fires with index i.
			if (phase == TouchPhase.Began) {
				
				// previous press
				s_last_touch_began_time = s_touch_began_time;
				// this press
				s_touch_began_time = Time.time;
				
			} else if (phase == TouchPhase.Ended) {
				
				// button had been released within the time limit
				if (Time.time - s_last_touch_began_time < DOUBLE_TAP_TIME_LIMIT) {
					
					// callback if anyone is registered to receive it
					if (s_double_tap_event != null) {
						s_double_tap_event(i);
					}
				}
			}
		}
	}
	static public void post_update() {}
	
	static public int get_touch_count( ) {
		return Input.touchCount;
	}
	static public Vector2 get_touch_delta_position(int index) {
		return Input.GetTouch(index).deltaPosition;
	}
	static public TouchPhase get_touch_phase(int index) {
		return Input.GetTouch(index).phase;
	}
	static public Vector2 get_touch_position(int index) {
		return Input.GetTouch(index).position;
	}
	
	/// <summary>
	/// Builds the ray from the mouse position, not from any touch.
	/// </summary>
	static public Ray get_screen_point_to_ray( ) {
		return Camera.main.ScreenPointToRay(Input.mousePosition);
	}
	
	static public void register_double_tap_callback(TouchCallback cb) {
		s_double_tap_event += cb;
	}
	
	/// <summary>
	/// Pushes both start times back into the far past, so the next tap cannot pair with a touch
	/// that began before the reset.
	/// </summary>
	static public void reset_double_tap( ) {
		s_last_touch_began_time = -9000.0f;
		s_touch_began_time = -9000.0f;
	}
	
	static public Vector2 get_touch_viewport_position(int index) {
		// An out-of-range index is only logged. Execution continues and the same index is still
		// passed on.
		if (index >= get_touch_count()) {
			Debug.LogError("InputHelper.get_touch_viewport_position passed out of bounds index ("+index+"/"+get_touch_count()+")");
		}
		
		return Camera.main.ScreenToViewportPoint(get_touch_position(index));
	}
	
	static public Vector2 get_touch_viewport_local_square_position (int index, Vector2 center, float halfwidth, float halfheight, ref bool touched) {
		if (index >= get_touch_count()) {
			Debug.LogError("InputHelper.get_touch_viewport_local_square_position passed out of bounds index ("+index+"/"+get_touch_count()+")");
		}
		
		// For example, with center (0.5, 0.5) and halfwidth 0.25, a touch at viewport x 0.8 gives
		// (0.8 - 0.5) / 0.25 = 1.2.
		Vector2 pos = get_touch_viewport_position(index)-center;
		
		// make values normalized between -1 and 1
		pos.x /= halfwidth;
		// From here, ±1 marks the box edge. touched accepts up to ±1.3, so x 1.2 counts as touched
		// but is returned clamped to 1.0. A touch in its Ended phase is never touched.
		pos.y /= halfheight;
	
		// can you actually touch me? clamps value to a region slightly smaller than normal
		touched = (get_touch_phase(index) != TouchPhase.Ended && 
				   pos.x >= -LOCAL_TOUCH_SKIN_FACTOR && 
				   pos.x <= LOCAL_TOUCH_SKIN_FACTOR && 
				   pos.y >= -LOCAL_TOUCH_SKIN_FACTOR && 
				   pos.y <= LOCAL_TOUCH_SKIN_FACTOR);

		// same with clamping, but reliably -1 to 1
		return new Vector2(Mathf.Clamp(pos.x, -1.0f, 1.0f), Mathf.Clamp(pos.y, -1.0f, 1.0f));
	}
}
