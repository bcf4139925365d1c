/*
 * Collects the HelpTipItems under this object into an array indexed by tip type. It brings a tip's
 * panel in through a PopUpPanelManager and arms a one-shot tap handler on the tip's
 * UIBtnChangePanel, which hides the tip and raises the static dismissed event. init clears every
 * subscriber of that event, so subscribe after init.
 */
using UnityEngine;


public class HelpTipManager : MonoBehaviour {
	
	private HelpTipItem[] m_help_items;
	public static System.Action<HelpTipItem.HelpItemTypes> s_help_tip_dismissed_event = null;
	
	public void init() {
		s_help_tip_dismissed_event = null;
		// Activates the whole hierarchy first, because GetComponentsInChildren without the
		// inactive flag finds only active components.
		gameObject.SetActiveRecursively(true);
		HelpTipItem[] help_items = gameObject.GetComponentsInChildren<HelpTipItem>();
		m_help_items = new HelpTipItem[(int)HelpTipItem.HelpItemTypes.HELP_SIZE];
		foreach(HelpTipItem help_item in help_items) {
			// A tip set to HELP_SIZE or NONE would index outside the array, so it is skipped. Two
			// tips of one type leave only the last found.
			if(help_item.get_help_item_type() != HelpTipItem.HelpItemTypes.HELP_SIZE &&
			   help_item.get_help_item_type() != HelpTipItem.HelpItemTypes.NONE) {
				m_help_items[(int)help_item.get_help_item_type()] = help_item;
				help_item.init();
			}
		}
	}
	
	public void bring_in_help_tip(HelpTipItem.HelpItemTypes help_item_type, PopUpPanelManager pop_up_panel_manager) {
		// help_item_type must lie within 0..HELP_SIZE-1. An empty slot, or a manager that has not
		// run init, only logs a warning.
		if(m_help_items != null && m_help_items[(int)help_item_type]) {
			pop_up_panel_manager.BringIn(m_help_items[(int)help_item_type].get_panel());
			GameObject parent_object = m_help_items[(int)help_item_type].gameObject;
			UIBtnChangePanel panel = m_help_items[(int)help_item_type].gameObject.GetComponentInChildren<UIBtnChangePanel>();
			if(parent_object && panel) {
				// Declared before assignment so the anonymous method can refer to itself and
				// unregister after the first tap.
				EZInputDelegate dismissal_handler = null;
				dismissal_handler = delegate(ref POINTER_INFO p_info) {
					if(p_info.evt == POINTER_INFO.INPUT_EVENT.TAP) {
						parent_object.SetActiveRecursively(false);
						panel.RemoveInputDelegate(dismissal_handler);
						if(s_help_tip_dismissed_event != null) { s_help_tip_dismissed_event(help_item_type); }
					}
				}; 
				panel.AddInputDelegate(dismissal_handler);
			}
		} else {
			Debug.LogWarning("Invalid HelpTip " + m_help_items + " " + help_item_type);
		}
	}
	
	public void dismissed_help_tip(HelpTipItem help_tip) {
		UIBtnChangePanel panel = help_tip.gameObject.GetComponentInChildren<UIBtnChangePanel>();
		if(panel) {
			panel.SetInputDelegate(null);
		}
		// Raises the dismissed event without hiding the tip object.
		if(s_help_tip_dismissed_event != null) { s_help_tip_dismissed_event(help_tip.get_help_item_type()); }
	}
	
}
