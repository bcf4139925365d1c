/*
 * Shows a small on-screen button that opens the sibling CheatMenu component. Start renames the
 * object so CheatStarter can find it, keeps it across scene loads in debug builds and deactivates
 * it otherwise. Update turns the menu on after a touch or mouse release over the button, and the
 * menu turns itself off to hide.
 */
using UnityEngine;
using CoreTech;

public class CheatButton : MonoBehaviour
{
	[SerializeField]
	private GUITexture m_cheat_texture = null;
	private CheatMenu m_cheat_menu = null;
	private bool m_cheats_enabled = false;

	//===============================================
	private void Awake()
	{
		// Only a debug build enables the cheats; in a release build the menu turns itself off in Start.
		if ( Debug.isDebugBuild )
		{
			m_cheats_enabled = true;
		}
	}
	
	//===============================================
	private void Start()
	{
		// Rename the object
		this.gameObject.name = "CheatMenu";
		
		// Get the menu script
		m_cheat_menu = (CheatMenu)this.gameObject.GetComponent( "CheatMenu" );
		m_cheat_menu.enabled = false;
		
		// Set the position and scale of the button...
		float width_ratio = Screen.width/320.0f;
		float height_ratio = Screen.height/480.0f;
		// With zero position and scale, the GUITexture is drawn only from pixelInset, in screen
		// pixels.
		m_cheat_texture.transform.position = Vector3.zero;
		m_cheat_texture.transform.localScale = Vector3.zero;
		// Size is 40% of the texture, scaled from the 320x480 reference. On a 320x480 screen a
		// 100-pixel-tall texture is 40 pixels tall with its bottom at 480-40-75 = 365, so its top
		// is 75 pixels below the screen top.
		m_cheat_texture.pixelInset = new Rect( 0.0f,
												Screen.height - (m_cheat_texture.texture.height*height_ratio*0.4f) - 75.0f,
												m_cheat_texture.texture.width*width_ratio*0.4f,
												m_cheat_texture.texture.height*height_ratio*0.4f );
		
		if ( m_cheats_enabled )
		{
			Debug.LogWarning( "WARNING: CHEAT MENU ENABLED" );
			DontDestroyOnLoad( this );
		}
		else
		{
			this.gameObject.SetActiveRecursively( false );
		}
	}
	
	//===============================================
	private void show_cheat_menu()
	{
		m_cheat_menu.enabled = true;
	}
	
	//===============================================
	private void hide_cheat_menu()
	{
		m_cheat_menu.enabled = false;
	}
	
	//===============================================
	private void Update()
	{
        foreach( Touch touch_instance in Input.touches)
        {
            if (m_cheat_texture.HitTest(touch_instance.position))
            {
                m_cheat_menu.enabled = true;
            }
        }
        
		if ( Input.GetMouseButtonUp( 0 ) && m_cheat_texture.HitTest( Input.mousePosition ))
		{
			m_cheat_menu.enabled = true;
		}
	}
}
