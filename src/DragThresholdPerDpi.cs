/*
 * Converts a drag threshold given in inches to pixels for the UIManager on the same object; 0.05
 * in at 320 dpi gives 16. Without a UIManager, or when Screen.dpi reports 0 or less, the threshold
 * is left unchanged.
 */
using UnityEngine;

public class DragThresholdPerDpi : MonoBehaviour {
	[SerializeField]
		float m_drag_threshold_in_inches = 0.05f;
	
	void Start () {
		UIManager ui_manager_script = gameObject.GetComponent<UIManager>();
		if( !ui_manager_script ) {
			Debug.Log( "No UIManager on gameObject with DragThresholdPerDpi" );
			return;
		}
		
		if( Screen.dpi <= 0 ) {
			return;
		}
		
		float dpi = DisplayMetricsAndroid.DensityDPI;
		float new_drag_threshold = m_drag_threshold_in_inches * dpi;
		ui_manager_script.dragThreshold = new_drag_threshold;
	}
}
