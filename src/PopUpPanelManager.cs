using UnityEngine;
using System.Collections;

/// <summary>
/// Panel manager that reports every panel change to GameUIManager so the main panel's back handling
/// tracks the popups.
/// </summary>
public class PopUpPanelManager : UIPanelManager
{
    GameUIManager m_game_ui_manager = null;
    
    /// <summary>
    /// Initializes this instance and grabs a reference to GameUIManaer
    /// </summary>
    public void init( GameUIManager gui_mgr )
    {
        if (gui_mgr)
        { 
            m_game_ui_manager = gui_mgr;
        }
        else
        {
            Debug.LogWarning ( "initializing popup panel manager with invalid GameUIManager reference" );
        }
    }
    
    /// <summary>
    /// In the case that we back out of a popup, let the game UI manager know so the engagement can continue.
    /// </summary>
    public void on_panel_dismiss()
    {
        //If we are dimissing a pop up period, we should always go back to the main panel with a back press
        m_game_ui_manager.set_consider_main_panel_active( true );
    }
	
	/// <summary>
	/// In the case that we back out of a popup, let the game UI manager know so the engagement can continue.
	/// Play a success noise.
	/// </summary>
	public void on_panel_dismiss_with_ok()
	{
		SoundManager manager = SoundManager.get_instance();
		if (manager != null)
			manager.play_sound( SoundItem.SoundEnum.SOUND_OK, false);
		
        this.on_panel_dismiss();
	}
	
	/// <summary>
	/// In the case that we back out of a popup, let the game UI manager know so the engagement can continue.
	/// Play a cancel noise.
	/// </summary>
	public void on_panel_dismiss_with_cancel()
	{
		SoundManager manager = SoundManager.get_instance();
		if (manager != null)
			manager.play_sound( SoundItem.SoundEnum.SOUND_CANCEL, false);
		
        this.on_panel_dismiss();
	}
    
    
    public IEnumerator wait_until_pop_up_is_dismissed ()
    {
        // Yields once per frame until no panel is current.
        while ( CurrentPanel )
        {
            yield return new WaitForEndOfFrame ();
        }
    }
    
    /// <summary>
    /// Moves the forward.
    /// </summary>
    public override bool MoveForward( )
    {
        // The base move runs first so curPanel already holds the new panel when it is reported.
        bool r = base.MoveForward( );
        
        if ( m_game_ui_manager )
        {
            m_game_ui_manager.switched_to_sub_panel( curPanel );
            m_game_ui_manager.set_consider_main_panel_active( false );
        }        
        
        return r;
    }
    
    /// <summary>
    /// Moves the back.
    /// </summary>
    public override bool MoveBack( )
    {
        bool r = base.MoveBack ();
        
        if ( m_game_ui_manager )
        {
            m_game_ui_manager.switched_to_sub_panel( curPanel );
            m_game_ui_manager.set_consider_main_panel_active( false );
        }
        
        return r;        
    }
    
    /// <summary>
    /// Bring in the specified panel.
    /// </summary>
    public override void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
    {
        base.BringIn (panel, dir);
        
        if ( m_game_ui_manager )
        {
            m_game_ui_manager.switched_to_sub_panel( panel );
            m_game_ui_manager.set_consider_main_panel_active( false );
        }
    }
    
    /// <summary>
    /// Dismiss a panel in the specified direction.
    /// </summary>
    public override void Dismiss( MENU_DIRECTION dir )
    {
        // Reports no sub panel and turns main panel handling back on only after the base dismiss
        // has run.
        base.Dismiss (dir);
        
        if ( m_game_ui_manager )
        {
            m_game_ui_manager.switched_to_sub_panel( null );
            
            //Change whether the game looks for a back button pressed..
            on_panel_dismiss();
        }
    }
}
