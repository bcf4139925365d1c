/*
 * Each frame, shows how much cooldown is left on every configured offer. The remaining time is
 * looked up under the offer name plus "_Cooldown" and written into that offer's text. While time
 * remains, the offer's dimmer is shown and its buy button is hidden. Once the time runs out, the
 * text is cleared and the button comes back.
 */
using UnityEngine;
using CoreTech;

/// <summary>
/// Holds one offer's parts, set in the inspector. Update dereferences the text, dimmer and button
/// for every entry on every frame.
/// </summary>
[System.Serializable]
internal class IAPCooldownParts {
	[SerializeField] public string m_offer_name;
	[SerializeField] public TextMesh m_cooldown_text;
	[SerializeField] public GameObject m_dimmer_object;
	[SerializeField] public GameObject m_buy_button_object;
}

public class IAPCooldownHandler : MonoBehaviour {
	
	[SerializeField] private IAPCooldownParts[] m_iap_values;

	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Calls to this method are kept only when DEBUG or UNITY_EDITOR is defined. It logs one error
	/// for each missing field of each entry.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void validity_checks() {
		foreach (IAPCooldownParts iap_value in m_iap_values)
		{
			if (iap_value.m_offer_name == null)
			{
				Debug.LogError("IAPCooldownHandler cannot have a null offer string");
			}
			if (iap_value.m_dimmer_object == null)
			{
				Debug.LogError("IAPCooldownHandler cannot have a null GameObject for IAP with offer name '" + iap_value.m_offer_name + "'");
			}
			if (iap_value.m_cooldown_text == null)
			{
				Debug.LogError("IAPCooldownHandler cannot have a null cooldown TextMesh for IAP with offer name '" + iap_value.m_offer_name + "'");
			}
			if (iap_value.m_buy_button_object == null)
			{
				Debug.LogError("IAPCooldownHandler cannot have a null buy button GameObject for IAP with offer name '" + iap_value.m_offer_name + "'");
			}
		}
	}
	// Update is called once per frame
	void Update () {
		foreach (IAPCooldownParts iap_value in m_iap_values)
		{
			string offer_cooldown_name = iap_value.m_offer_name + "_Cooldown";
			System.TimeSpan time_remaining = TimerManager.get_time_remaining(offer_cooldown_name);
			
			string time_as_string = string.Empty;
			// Only positive time gets any text. Zero or negative time leaves the string empty,
			// which blanks the label.
			if (time_remaining.TotalSeconds > 0.0)
            {
                // Shows the two largest units, starting at the largest non-zero one. For example,
                // 1 day 5 hours gives "1d:05hr", 3 minutes 7 seconds gives "3m:07s", and 7 seconds
                // gives "07s".
                if (time_remaining.Days > 0)
                {
                    time_as_string = string.Format("{0}d:{1:D2}hr", time_remaining.Days, time_remaining.Hours);
                }
                else if (time_remaining.Hours > 0)
                {
                    time_as_string = string.Format("{0}hr:{1:D2}m", time_remaining.Hours, time_remaining.Minutes);
                }
                else if (time_remaining.Minutes > 0)
                {
                    time_as_string = string.Format("{0}m:{1:D2}s", time_remaining.Minutes, time_remaining.Seconds);
                }
                else
                {
                    time_as_string = string.Format("{0:D2}s", time_remaining.Seconds);
                }
            }
			
			// set our text visibility
            iap_value.m_cooldown_text.text = time_as_string;
			
			// do they still have time to complete this purchase?
			iap_value.m_dimmer_object.SetActive(time_remaining.TotalSeconds > 0.0);
			// The two conditions are complementary, so exactly one of the dimmer and the buy
			// button is active for each offer.
			iap_value.m_buy_button_object.SetActive(time_remaining.TotalSeconds <= 0.0);
		}
	}
}
