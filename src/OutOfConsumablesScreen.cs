/*
 * Popup shown when the player has no consumables. It hides itself after init, shows a countdown to
 * the next consumable while active, and closes once a consumable is available or a button sends
 * the player to free offers or the shop. Showing and dismissing also switch GameUIManager's
 * main-panel handling off and on.
 */
using UnityEngine;

public class OutOfConsumablesScreen : MonoBehaviour
{
    [SerializeField]
    private UIButton m_free_consumables_button;
    [SerializeField]
    private UIButton m_go_to_shop_button;
    [SerializeField]
    private TextMesh m_respawn_timer;
    private Player m_player = null;
    private GameClawz m_game = null;
    
    // Use this for initialization
    public void init()
    {
        // Without the timer text, nothing else is set up: neither button gets a delegate and the
        // popup is not hidden.
        if ( m_respawn_timer == null )
        {
            Debug.LogWarning ("No Text mesh included in children!");
            return;
        }

        if (m_free_consumables_button != null)
        {
            // On Amazon, the free-consumables button is hidden and never wired; show_respawn_popup
            // hides it again.
            if (Platforms.IsAmazon)
                m_free_consumables_button.gameObject.active = false;
            else
                m_free_consumables_button.AddInputDelegate(free_button_delegate);
        }

        if (m_go_to_shop_button != null)
        {
            m_go_to_shop_button.AddInputDelegate(shop_button_delegate);
        }

        m_player = Player.get_instance();
        m_game = (GameClawz) GameBase.get_instance ();
        gameObject.SetActiveRecursively( false );
    }
    
    /// <summary>
    /// This is not Unity's Update, so other code must call it while the popup is active for the
    /// countdown and auto-close to work.
    /// </summary>
    public void update()
    {
        if (gameObject.active)
        {
            if (m_player && m_player.get_current_consumable_count () > 0)
            {
                dismiss_respawn_popup();
            }
            else if (m_game)
            {
                // Seconds are rounded and padded to two digits, so 7.6 shows as 0:08.
                m_respawn_timer.text = "0:" + Mathf.RoundToInt (m_game.get_consumable_timer ()).ToString ("00");
            }
        }
    }
    
    public void show_respawn_popup()
    {
        GameUIManager gui_manager = GameUIManager.get_instance ();
        if ( gui_manager )
           gui_manager.set_consider_main_panel_active( false );

        JoystickManager joystick_manager = JoystickManager.get_instance ();
        if ( joystick_manager )
           joystick_manager.center_joystick ();  

        
        // Activating recursively turns on every child, so the Amazon branch below has to hide the
        // free button again.
        gameObject.SetActiveRecursively( true );

        if (Platforms.IsAmazon)
        {
            m_free_consumables_button.gameObject.SetActiveRecursively(false);
        }
    }
    
    public void dismiss_respawn_popup()
    {
        GameUIManager gui_manager = GameUIManager.get_instance ();
        if ( gui_manager )
           gui_manager.set_consider_main_panel_active( true );
        
        gameObject.SetActiveRecursively( false );
    }

    private void free_button_delegate (ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            // Closes the popup before the free-offer screen is shown.
            this.dismiss_respawn_popup();

            GameUIManager gui_manager = GameUIManager.get_instance();
            if (gui_manager != null)
                gui_manager.show_tapjoy();
        }
    }
    
    private void shop_button_delegate (ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            this.dismiss_respawn_popup();
			        
            GameUIManager gui_manager = GameUIManager.get_instance ();
            if ( gui_manager )
            {
               gui_manager.bring_in_shop_panel ();
            }
        }
    }
}
