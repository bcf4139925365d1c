/*
 * On Start, moves each IAP row's title and item button to fixed local x positions. It adds a
 * ForceDeactivate to each cost background and flags it, and the savings badge's existing one, to
 * stay off. When Platforms.IsAmazonUnlocked is set, it removes the remove-ads entry from the
 * scroll list.
 */
using UnityEngine;


public class IAPLayoutFormatter : MonoBehaviour {
	
	[SerializeField]
	private Transform[] m_iap_title;
	
	[SerializeField]
	private Transform[] m_item_button;
	
	[SerializeField]
	private Transform[] m_cost_background;
	
	[SerializeField]
	private Transform m_1000_grabs_savings;
	
	[SerializeField]
	private UIListItemContainer m_remove_ads;
	
	private float TITLE_X_POSITION = -0.03736f;
	private float UNLOCK_SPACE_TITLE_X_POSITION = -0.1172102f;
	private float ITEM_X_POSITION = 0.1370762f;
	
	// Use this for initialization
	void Start () {
		// The title array's length drives the loop, so the button and cost-background arrays need
		// at least as many entries, matched by index.
		int arr_size = m_iap_title.Length;
		Vector3 pos_conversion = Vector3.zero;
		for(int i = 0; i < arr_size; ++i) {
			if(m_iap_title[i]) {
				pos_conversion = m_iap_title[i].localPosition;
				// Titles whose parent name contains "space", in any letter case, use the other x
				// position.
				if(m_iap_title[i].parent.name.ToLower().Contains("space")) {
					pos_conversion.x = UNLOCK_SPACE_TITLE_X_POSITION;
				} else {
					pos_conversion.x = TITLE_X_POSITION;
				}
				m_iap_title[i].localPosition = pos_conversion;
			}
			if(m_item_button[i]) {
				pos_conversion = m_item_button[i].localPosition;
				pos_conversion.x = ITEM_X_POSITION;
				m_item_button[i].localPosition = pos_conversion;
			}
			if(m_cost_background[i]) {
				// A new ForceDeactivate is added to the cost background on every Start.
				ForceDeactivate force_deactivate_component = m_cost_background[i].gameObject.AddComponent<ForceDeactivate>();
				if(force_deactivate_component) {
					force_deactivate_component.stay_disabled = true;
					force_deactivate_component.stay_off_forever = true;
				}
			}
		}
		if(m_1000_grabs_savings) {
			ForceDeactivate force_deactivate_component = m_1000_grabs_savings.GetComponent<ForceDeactivate>();
			if(force_deactivate_component) {
				force_deactivate_component.stay_disabled = true;
				force_deactivate_component.stay_off_forever = true;
			}
		}
		if(Platforms.IsAmazonUnlocked) {
			UIScrollList scroll_list = gameObject.GetComponent<UIScrollList>();
			if(scroll_list != null && m_remove_ads != null) {
				scroll_list.RemoveItem(m_remove_ads, false);
			}
		}
	}
}
