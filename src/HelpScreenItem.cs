/*
 * Holds one help page's text lines, which init joins into one newline-separated string, and the
 * item's list scroll position, clamped to 0..1.
 */
using UnityEngine;

public class HelpScreenItem : MonoBehaviour {
	
	[SerializeField]
	private string[] m_help_text = {"Help Item Description"};
	
	private string m_consolidated_help_text;
	
	private float m_scroll_position;
	
	public float scroll_position {
		get { return m_scroll_position; } 
		set { m_scroll_position = Mathf.Clamp(value,0,1); }
	}
		
	public void init() {
		// m_help_text needs at least one entry.
		m_consolidated_help_text = m_help_text[0];
		for(int i = 1; i < m_help_text.Length; i++) {
			m_consolidated_help_text += "\n" + m_help_text[i];
		}
	}
	
	public string get_help_text() {
		return m_consolidated_help_text;
	}
}
