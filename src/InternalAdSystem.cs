using UnityEngine;

/// <summary>
/// Rotates one visible ad button at a time. Buying ad removal stops the rotation and shows the
/// no-ads banner instead.
/// </summary>
public class InternalAdSystem : MonoBehaviour {

	[System.Serializable]
	private class AdDescription
	{
		public UIBtnWWW internal_ad_button; // what is actually displayed on the screen
		public string android_address = string.Empty;
		public string amazon_address = string.Empty;
		public string iphone_address = string.Empty;
	}
	
	[SerializeField] private AdDescription[] m_ad_descriptions;
	[SerializeField] private GameObject m_black_overlay;
	[SerializeField] private ForceDeactivate m_no_ads_banner;
	private ForceDeactivate[] m_no_ads_banner_items;
	[SerializeField] private float m_ad_cycle_time = 60.0f;
	private ForceDeactivate[] m_internal_ad_buttons;
	private int m_current_ad;
	private bool m_ads_removed = false;
	private const float AMOUNT_TO_MOVE_INACTIVE_BLACK_BANNER = 5.0f;
	// There should be only one InternalAdSystem at a time, exploit that fact
	private static InternalAdSystem s_instance = null;
	private static bool s_allow_display = true;
	private static bool s_allow_internal_ads = true;
	
	public void Awake( ){
		// A second instance only logs, and s_instance keeps pointing at the first.
		if (!s_instance) {
			s_instance = this;
		}
		else {
			Debug.LogError("More than one InternalAdSystem in scene");
		}
	}

	public static InternalAdSystem get_instance() {
		return s_instance;
	}

	// Use this for initialization
	void Start( ) {
		
		// get the list of ads
		gameObject.SetActiveRecursively(true); // for some funky reason, gets null objects if this isn't run
		// GetComponentsInChildren skips inactive objects, so the tree is switched on first. It is
		// then switched off again, leaving only this root active.
		m_internal_ad_buttons = gameObject.GetComponentsInChildren<ForceDeactivate>();
		gameObject.SetActiveRecursively(false);
		gameObject.active=true;
		 
		// make them all are disabled initially
		foreach (ForceDeactivate ad_button in m_internal_ad_buttons) {
		 	ad_button.stay_disabled = true;
		}
		 
		// grab links from button icons for reference later
		for (int i = 0; i < m_ad_descriptions.Length; ++i) {
			// Only the Amazon and Android addresses are used here.
			m_ad_descriptions[i].internal_ad_button.URL = Platforms.IsAmazon ? m_ad_descriptions[i].amazon_address : m_ad_descriptions[i].android_address;
		}
		
		if (m_no_ads_banner)
		{
			m_no_ads_banner_items = m_no_ads_banner.GetComponentsInChildren<ForceDeactivate>();
			m_no_ads_banner.stay_disabled = true;
			m_no_ads_banner.gameObject.active = false;
			foreach (ForceDeactivate ad_banner_item in m_no_ads_banner_items)
			{
				ad_banner_item.stay_disabled = true;
				ad_banner_item.gameObject.active = false;
			}
		}
		
		if (m_black_overlay) {
			// The black banner shows only when internal ads are disallowed. It is hidden by
			// disabling its renderer and moving it up 5 units, while the object itself stays
			// active.
			set_black_banner_enabled(!s_allow_internal_ads);
			m_black_overlay.active = true;
		}
		
		// randomize starting ad
		m_current_ad = Random.Range(0, m_internal_ad_buttons.Length);
		
		// skip ads until you find one appropriate for this platform
		if (Platforms.IsAmazon) {
			skip_non_amazon_ads();
		}
		// Needs at least one ad button, since the start index is drawn from 0 to Length-1.
		m_internal_ad_buttons[m_current_ad].stay_disabled = false;
		m_internal_ad_buttons[m_current_ad].gameObject.active = true; // if it is disabled from the get-go, going to next one will pick that one twice in a row
		
		// initially delay for a set amount of time before cycling
		InvokeRepeating("cycle_internal_ad",m_ad_cycle_time, m_ad_cycle_time);
	}
	
	private void cycle_internal_ad( ) {
		if (m_ads_removed == false) {
			// update the current ad
			m_internal_ad_buttons[m_current_ad].stay_disabled = true;
			// Post-increment, then wrap. For example, with three buttons, index 2 becomes 3 and
			// then 0.
			m_internal_ad_buttons[m_current_ad++].gameObject.active=false;
			if (m_current_ad >= m_internal_ad_buttons.Length) {
				m_current_ad = 0;
			}
			
			// skip ads until you find one appropriate for this platform
			if (Platforms.IsAmazon) {
				skip_non_amazon_ads();
			}
			// Cleared even when display isn't allowed, so the ad can be switched on later without
			// ForceDeactivate turning it off again.
			m_internal_ad_buttons[m_current_ad].stay_disabled = false;
			
			// don't turn it on if the game says check that!
			if (s_allow_display) {
				m_internal_ad_buttons[m_current_ad].gameObject.active=true;
			}
		}
	}
	
	private void skip_non_amazon_ads( ) {
		// Runs up to Length+1 steps. If no ad has an Amazon address, the index stays wherever the
		// last step left it.
		for (int i = 0; i <= m_internal_ad_buttons.Length; ++i) { // loops through enough times to check every possible ad
			AdDescription description = null;
			for (int j = 0; j < m_ad_descriptions.Length; ++j) {
				// Buttons are matched to descriptions by GameObject. A button with no description
				// is accepted as is.
				if (m_internal_ad_buttons[m_current_ad].gameObject == m_ad_descriptions[j].internal_ad_button.gameObject) {
					description = m_ad_descriptions[j];
					break;
				}
			}

			if (description != null) {
				if (description.amazon_address.Length == 0) {
					if (++m_current_ad >= m_internal_ad_buttons.Length) {
						m_current_ad = 0;
					}
				}
				else {
					break;
				}
			}
		}
	}
	
	static public void set_allow_display(bool allow_display) {
		s_allow_display = allow_display;
		
		if (s_instance != null) {
			if (s_instance.m_ads_removed == false) {
				if (s_instance.m_black_overlay)
				{
					// The overlay follows the flag only until ads are removed.
					s_instance.m_black_overlay.active = allow_display;
				}
			}
		}
	}
		
	static public void set_show_internal_ads(bool allow_internal_ads) { // used when AdSystem has a 'no ad available' status
		s_allow_internal_ads = allow_internal_ads;
		
		if (s_instance != null) {
			if (s_instance.m_ads_removed == false) {
				// Inverted: allowing internal ads hides the black banner.
				s_instance.set_black_banner_enabled(!allow_internal_ads); 
			}
		}
	}
	
	private void set_black_banner_enabled(bool enabled)
	{
		if (m_black_overlay)
		{
			m_black_overlay.renderer.enabled = enabled;
			m_black_overlay.transform.localPosition = enabled? Vector3.zero : Vector3.up*AMOUNT_TO_MOVE_INACTIVE_BLACK_BANNER;
		}
	}
	
	public void remove_ads_purchased() {
		// Both calls run before m_ads_removed is set, so they still reach the overlay. Later calls
		// leave it alone.
		set_allow_display(false);
		
		// remove all the visible stuff
		foreach (ForceDeactivate ad_button in m_internal_ad_buttons) {
			ad_button.stay_disabled = true;
			ad_button.gameObject.active = false;
		}
		set_show_internal_ads(true);
		m_ads_removed = true;
		
		if (m_no_ads_banner)
		{
			m_no_ads_banner.stay_disabled = false;
			// s_allow_display was just set to false, so the banner stays inactive here. Clearing
			// stay_disabled lets it stay on once something activates it.
			m_no_ads_banner.gameObject.active = s_allow_display;
			foreach (ForceDeactivate ad_banner_item in m_no_ads_banner_items)
			{
				ad_banner_item.stay_disabled = false;
				ad_banner_item.gameObject.active = s_allow_display;
			}
		}
	}
}
