using UnityEngine;

[RequireComponent( typeof( UIButton ) )]
public class PrizeTradeInButton : MonoBehaviour
{
	[SerializeField]
	private CollectionSetManager.RarityTypes m_prize_rarity;
	
	private System.Action< int, int > m_button_pressed_delegate;
	
	int m_collection_set_id = 0;
	
	/// <summary>
	/// Init the specified prize trade in button.
	/// </summary>
	public void init( int collection_set_id, System.Action< int, int > button_pressed_handler )
	{
		m_collection_set_id = collection_set_id;
		
		if( button_pressed_handler != null )
		{
			// The handler is replaced, so calling init again leaves one call per tap.
			m_button_pressed_delegate = button_pressed_handler;
		}
		
        UIButton button = this.gameObject.GetComponent< UIButton >();
		if( !button )
		{
			Debug.Log( "no ui button found on prize trade in button" );
			return;
		}
		
		button.RemoveInputDelegate( button_pressed_event );
		button.AddInputDelegate( button_pressed_event );
	}
	
	/// <summary>
	/// Listens to button pressed events.
	/// </summary>
	public void button_pressed_event( ref POINTER_INFO ptr )
    {
        // Only taps trigger; the handler receives the set id and the rarity as an int.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
		      if( m_button_pressed_delegate != null )
			       m_button_pressed_delegate( m_collection_set_id, ( int ) m_prize_rarity );
        }
	}
}
