/*
 * Shows six stat ranks as plain integer text in TextMeshes assigned in the inspector, one setter
 * per stat. A setter whose TextMesh is unassigned logs an error and changes nothing.
 */
using UnityEngine;


public class ItemInfo : MonoBehaviour {
	
	[SerializeField]
	private TextMesh m_strength_text;
	[SerializeField]
	private TextMesh m_coin_increase_text;
	[SerializeField]
	private TextMesh m_stability_text;
	[SerializeField]
	private TextMesh m_accuracy_text;
	[SerializeField]
	private TextMesh m_xp_increase_text;
	[SerializeField]
	private TextMesh m_energy_regen_text;
	
	/// <summary>
	/// Each setter is independent, so callers may update any subset of stats in any order.
	/// </summary>
	public void set_strength_text(int rank) {
		if(m_strength_text) {
			m_strength_text.text = rank.ToString();
		} else {
			Debug.LogError("Strength TextMesh not hooked up");
		}
	}
	
	public void set_coin_increase_text(int rank) {
		if(m_coin_increase_text) {
			m_coin_increase_text.text = rank.ToString();
		} else {
			Debug.LogError("Coin Increase TextMesh not hooked up");
		}
	}
	
	public void set_stability_text(int rank) {
		if(m_stability_text) {
			m_stability_text.text = rank.ToString();
		} else {
			Debug.LogError("Stability TextMesh not hooked up");
		}
	}
	
	public void set_accuracy_text(int rank) {
		if(m_accuracy_text) {
			m_accuracy_text.text = rank.ToString();
		} else {
			Debug.LogError("Accuracy TextMesh not hooked up");
		}
	}
	
	public void set_xp_increase_text(int rank) {
		if(m_xp_increase_text) {
			m_xp_increase_text.text = rank.ToString();
		} else {
			Debug.LogError("XP Increace TextMesh not hooked up");
		}
	}
	
	public void set_energy_regen_text(int rank) {
		if(m_energy_regen_text) {
			m_energy_regen_text.text = rank.ToString();
		} else {
			Debug.LogError("Energy Regen TextMesh not hooked up");
		}
	}
}
