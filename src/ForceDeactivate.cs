/*
 * Keeps a GameObject off while stay_disabled is set. Start switches it off for good when
 * m_stay_off_forever is checked, and OnEnable switches it back off on each later activation, with
 * its children when m_affect_children is set.
 */
using UnityEngine;

public class ForceDeactivate : MonoBehaviour
{
	[SerializeField] private bool m_stay_off_forever;
	[SerializeField] private bool m_affect_children = true;
	private bool m_stay_disabled = false;
	
	private void Start() {
		if (m_stay_off_forever) {
			m_stay_disabled = true;
			
			if (m_affect_children) {
				gameObject.SetActiveRecursively (false);
			}
			gameObject.active = false;
		}
	}
	
	public bool stay_disabled {
		get { return m_stay_disabled; }
		set { m_stay_disabled = value; }
	}
	public bool stay_off_forever {
		set { m_stay_off_forever = value;} 
	}
	
	public void OnEnable(){
		if (m_stay_disabled) {
			if (m_affect_children) {
				gameObject.SetActiveRecursively (false);
			}
			else {
				gameObject.active = false;
			}
		}
		else {
			// When not held off, turning the object back on also turns on every child.
			if (m_affect_children) {
				gameObject.SetActiveRecursively (true);
			}
		}
	}
}
