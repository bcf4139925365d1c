/*
 * Shows a status text during store communication. show_communicating_sprite activates the object
 * and cycles the trailing dots once a second while m_communicating is true. The success, failure,
 * invalid-receipt and connection messages replace the text, clear that flag and start a coroutine
 * that hides the object after m_dismiss_wait_time seconds. init must run first to pick the base
 * text and size; until then m_base_text is empty.
 */
using UnityEngine;
using System.Collections;

public class CommunicatingSprite : MonoBehaviour 
{
	[SerializeField]
	TextMesh m_communicating_text = null;
	
	bool m_communicating = false;
	
	[SerializeField]
	float m_dismiss_wait_time = 3.0f;
	
	[SerializeField]
	string m_google_play_base_text = "Communicating with GooglePlay";
	
	[SerializeField]
	string m_amazon_base_text = "Communicating with Amazon";

	[SerializeField]
	float m_android_text_size = 0.034f;
	
	[SerializeField]
	string m_iPhone_base_text = "Communicating with iTunes";
	
	[SerializeField]
	float m_iPhone_text_size = 0.040f;
	
	[SerializeField]
	string m_invalid_product_text = "Invalid product receipt.";
	
	string m_base_text = string.Empty;
	/// <summary>
	/// Starts at 2 so that the first tick after the initial "..." shows "."; the cycle then runs
	/// "." → ".." → "...".
	/// </summary>
	int 	m_elipses_state = 2;
	
	// Use this for initialization
	public void init() 
	{
		if ( !m_communicating_text )
		{
			Debug.LogWarning("Communicating text mesh not hooked up on communicating sprite!");
			return;
		}
		// Any non-Amazon platform gets the GooglePlay text, and the character size is the Android
		// value in every case.
		m_base_text = (Platforms.IsAmazon)?m_amazon_base_text:m_google_play_base_text;
		m_communicating_text.characterSize = m_android_text_size;
	}
	
	public void show_communicating_sprite()
	{
		// A hide timer or ellipsis loop left from an earlier request stops here.
		StopAllCoroutines();
		if ( m_communicating_text ) {
			m_communicating_text.text = m_base_text + "...";
		}
		
		m_elipses_state = 2;
		gameObject.SetActiveRecursively(true);
		m_communicating = true;
		StartCoroutine( animate_elipses() );
	}
	
	public void hide_communicating_sprite()
	{
		if ( m_communicating ) {
			StopCoroutine("animate_elipses");
			m_communicating = false;
		}
		gameObject.SetActiveRecursively(false);
	}
	
	public void communication_failed()
	{
		if ( m_communicating )
			m_communicating = false;
		
		if ( m_communicating_text )
			m_communicating_text.text = "Purchase Failed.";
		
		// 3 matches no case in animate_elipses, so a tick that is still waiting can't overwrite
		// the result message.
		m_elipses_state = 3;
		StartCoroutine( hide_after_wait() );
	}
	
	public void show_internet_connection_required_text()
	{
		if ( m_communicating_text )
			m_communicating_text.text = "Internet Connection Required.";
		
		// Activates the object itself, so this message works while the sprite is hidden.
		gameObject.SetActiveRecursively(true);
		m_communicating = false;
		m_elipses_state = 3;
		StartCoroutine( hide_after_wait() );
	}
	
	public void show_invalid_receipt_text()
	{
		if ( m_communicating )
			m_communicating = false;
		
		if ( m_communicating_text )
			m_communicating_text.text = m_invalid_product_text;
		
		m_elipses_state = 3;
		StartCoroutine( hide_after_wait() );
		
	}
	
	public void communication_successful()
	{
		if ( m_communicating )
			m_communicating = false;
		
		if ( m_communicating_text )
			m_communicating_text.text = "Purchase Successful.";
		
		m_elipses_state = 3;
		StartCoroutine( hide_after_wait() );
	}
	
	public IEnumerator animate_elipses()
	{
		if ( m_communicating_text )
		{
			// The flag is read only after each one-second wait, so clearing it ends the loop at
			// the next tick.
			while ( m_communicating )
			{
				yield return new WaitForSeconds(1.0f);
				
				switch( m_elipses_state )
				{
				case 0:
					m_communicating_text.text = m_base_text + "..";
					++m_elipses_state;
					break;
				case 1:
					m_communicating_text.text = m_base_text + "...";
					++m_elipses_state;
					break;
				case 2:
					m_communicating_text.text = m_base_text + ".";
					m_elipses_state = 0;
					break;
				}
				
			}
		}
	}
	
	public IEnumerator hide_after_wait()
	{
		yield return new WaitForSeconds(m_dismiss_wait_time);
		
		hide_communicating_sprite();
	}
}
