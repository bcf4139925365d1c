/*
 * Runs a shop panel where items are bought either with in-game bonus currency through a confirm
 * dialog, or as in-app offers through IAPManager. init gathers the child ShopItem, ShopHelp and
 * panel components, wires their input delegates and the IAP success and failure events, and seeds
 * one-time-unlock items from m_saved_unlocks. load_instance_data fills m_saved_unlocks from
 * SaveSystem, and the success coroutine writes it back after each currency purchase.
 * ButtonDelegate routes a tap either to IAPManager, guarded by m_processing_shop_request and a
 * cooldown timer, or through try_to_purchase_item to the cannot-afford or confirm screens.
 * m_currently_selected_item carries the chosen item from the tap to the later confirm or IAP
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CoreTech;

public class ShopScreen : MonoBehaviour 
{
	private GameUIManager m_game_ui_manager;
	private ShopItem[] m_shop_buttons;
	private UIPanelBase[] m_child_ui_panels;
	private ShopHelp[] m_shop_help_buttons;
	/// <summary>
	/// Holds one uint128 per unlock type, indexed by (int)UnlockTypes, with a flag per item
	/// identifier read by get_index and set by set_index. There are seven entries, and
	/// load_instance_data replaces each of them with a fresh uint128 before reading saves.
	/// </summary>
	private uint128[] m_saved_unlocks = new uint128[7];
	/// <summary>
	/// Turns on the whole hierarchy, collects and wires children, then hides the children again
	/// while leaving the root active. Because init seeds one-time items from m_saved_unlocks,
	/// calling load_instance_data first lets those items show their saved state.
	/// </summary>
	public void init(GameUIManager gui_manager, LevelManager level_manager, Player player)
	{
		m_game_ui_manager = gui_manager;

		// Children are switched on so GetComponentsInChildren also finds objects that start
		// inactive. The end of init hides them again once wiring is done.
		gameObject.SetActiveRecursively(true);

		// Get Children
		m_shop_buttons = gameObject.GetComponentsInChildren<ShopItem>();
		// is_shop_panel checks against this array, and drag input is hooked onto every panel in
		// it.
		m_child_ui_panels = gameObject.GetComponentsInChildren<UIPanelBase>();
		m_shop_help_buttons = gameObject.GetComponentsInChildren<ShopHelp>();
		
		if (gui_manager)
		{
			// Whenever the GUI manager switches to the shop panel, this refreshes item states and
			// counters.
			gui_manager.register_panel_change_delegate(shop_open_set_up, GameUIManager.PanelChange.PANEL_SHOP);
			// After a pause, the setup runs again only if the shop is the open panel.
			gui_manager.m_return_from_pause_action += update_shop_from_pause;
		}

		if (m_shop_buttons.Length <= 0)
		{
			Debug.LogError("ShopScreen: no ShopItems in children!");
		}

		// Every panel and every button under it reports to on_any_input, so a horizontal drag
		// anywhere in the shop can swipe back to the main panel.
		foreach (UIPanelBase child_panel in m_child_ui_panels)
		{
			child_panel.AddInputDelegate(on_any_input);

			UIButton[] child_buttons = child_panel.gameObject.GetComponentsInChildren<UIButton>();

			foreach (UIButton child_button in child_buttons)
			{
				child_button.AddInputDelegate(on_any_input);
			}
		}

		UIScrollList[] scroll_lists = gameObject.GetComponentsInChildren<UIScrollList>();
		foreach (UIScrollList list in scroll_lists)
		{
			list.AddInputDelegate(on_any_input);
		}

		// Back buttons set in the editor to call a method named like DISMISSED_FUNCTION_NAME are
		// pointed at this instance, so their call reaches shop_dismissed here.
		UIBtnChangePanel[] back_buttons = gameObject.GetComponentsInChildren<UIBtnChangePanel>();
		foreach (UIBtnChangePanel current_button in back_buttons)
		{
			if (current_button.methodToInvoke == DISMISSED_FUNCTION_NAME)
			{
				current_button.scriptWithMethodToInvoke = this;
			}
		}

		if (gui_manager)
		{
			// Switching to the main panel by any route closes open dialogs and unsubscribes from
			// consumable changes.
			gui_manager.register_panel_change_delegate(shop_dismissed, GameUIManager.PanelChange.PANEL_MAIN);
		}

		// There are three cases. One-time unlocks take their purchased state from the saved flag.
		// The remove-ads and second-machine items are left to load_instance_data. All other items
		// start as not purchased.
		for (int i = 0; i < m_shop_buttons.Length; i++)
		{
			if (m_shop_buttons[i].does_unlock_once())
			{
				if (!m_shop_buttons[i].uses_storekit()) {
					// The unlock type doubles as the index into m_saved_unlocks. For example, an
					// item whose type casts to 2 and whose identifier is 5 reads flag 5 of
					// m_saved_unlocks[2].
					int unlock_type = (int)m_shop_buttons[i].get_unlock_type();
					if (!MathHelper.within(unlock_type, 0, m_saved_unlocks.Length)) {
						Debug.LogError("ShopScreen: index out of bounds on unlock type, item: " + m_shop_buttons[i]);
					}
					m_shop_buttons[i].init(m_saved_unlocks[unlock_type].get_index(m_shop_buttons[i].get_unlocked_identifier()), level_manager);
				}
				else {
					Debug.LogError("StoreKitItem (" + m_shop_buttons[i] + ") should never have \"unlock_once\" set.");
				}
			}
			else if (m_shop_buttons[i] != m_remove_ads_item && 
				     m_shop_buttons[i] != m_unlock_second_machine_item) 
			{
				m_shop_buttons[i].init(false, level_manager);
			}

			// Every item's button, in-app offers included, routes taps to ButtonDelegate.
			m_shop_buttons[i].get_shop_button().AddInputDelegate(ButtonDelegate);
			if (player) 
			{
				m_shop_buttons[i].shop_open_set_up(player.get_current_level());
			}
		}

		foreach (ShopHelp help_button in m_shop_help_buttons)
		{
			help_button.init();
			help_button.get_shop_help_button().AddInputDelegate(ButtonHelpDelegate);
		}

		if (!m_communicating_sprite)
		{
			Debug.LogError("Communicating sprite not hooked up on Shop Screen!");
		}
		else
		{
			m_communicating_sprite.init();
		}

		// These subscriptions are removed in uninit, which should run before this object goes away
		// so IAPManager.Instance stops calling it.
		IAPManager.Instance.on_purchase_successful_event += on_purchase_successful_listener;
		IAPManager.Instance.on_purchase_failed_event += on_purchase_failed_listener;

		// Deactivating recursively and then reactivating only the root leaves the root active with
		// all children hidden.
		gameObject.SetActiveRecursively(false);
		gameObject.active = true;
	}

	public void uninit()
	{
		IAPManager.Instance.on_purchase_successful_event -= on_purchase_successful_listener;
		IAPManager.Instance.on_purchase_failed_event -= on_purchase_failed_listener;
	}

	/// <summary>
	/// Finds the ShopItem whose button raised the event with a linear search and forwards
	/// ptr.active to it. It returns when no item matches, and only a TAP goes on to buy.
	/// </summary>
	private void ButtonDelegate(ref POINTER_INFO ptr)
	{
		int item_index = 0;
		for (; item_index < m_shop_buttons.Length; ++item_index)
		{
			if (m_shop_buttons[item_index] && 
			    ((UIButton)ptr.targetObj) == m_shop_buttons[item_index].get_shop_button()) 
			{
				m_shop_buttons[item_index].SetActive(ptr.active);
				break;
			}
		}

		// item_index reaches Length only when the search found no matching button.
		if (item_index >= m_shop_buttons.Length)
		{
			return;
		}

		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && 
		    ((UIButton)ptr.targetObj) == m_shop_buttons[item_index].get_shop_button())
		{
			if (m_shop_buttons[item_index].uses_storekit())
			{
				// The offline message shows only when a communicating sprite exists. Without one,
				// the request goes ahead.
				if (Application.internetReachability == NetworkReachability.NotReachable &&
				    m_communicating_sprite)
				{
					m_communicating_sprite.show_internet_connection_required_text();
					return;
				}

				IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(m_shop_buttons[item_index].get_product_id());
				// on_purchase_successful_listener starts the "_Cooldown" timer. While it has
				// seconds left, taps on that offer do nothing.
				if (TimerManager.get_time_remaining(offer.Name + "_Cooldown").TotalSeconds > 0)
				{
					return;
				}

				// The flag blocks a second IAP request until the success, failure or invalid
				// handler resets it. If IAPManager is not ready, the sprites still show but no
				// purchase starts and the flag stays false, so another tap can try again.
				if (!m_processing_shop_request)
				{
					m_currently_selected_item = m_shop_buttons[item_index];

					if (m_communicating_sprite)
					{
						m_communicating_sprite.show_communicating_sprite();
					}

					if (IAPManager.Instance.ReadyForPurchases)
					{
						CentralMetricsHandler.Instance.refresh_global_game_data();
						offer.purchase();
						
						m_processing_shop_request = true;
					}
					
					if (m_loading_sprite) 
					{
						// Animation 0 runs while waiting. The failure listener plays animation 1,
						// and success stops the animation.
						m_loading_sprite.PlayAnim(0);
					}
				}
			}
			else
			{
				try_to_purchase_item(m_shop_buttons[item_index]);
			}
		}
	}

	/// <summary>
	/// On a tap, hides every help popup except the tapped one, then shows the tapped one.
	/// found_index starts at Length to mean not found, so a tap from an unknown button hides all of
	/// them.
	/// </summary>
	private void ButtonHelpDelegate(ref POINTER_INFO ptr)
	{
		int found_index = m_shop_help_buttons.Length;
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			for (int i = 0; i < m_shop_help_buttons.Length; ++i)
			{
				if ((UIButton)ptr.targetObj != m_shop_help_buttons[i].get_shop_help_button())
				{
					m_shop_help_buttons[i].hideHelp();
				}
				else
				{
					found_index = i;
				}
			}

			if (found_index < m_shop_help_buttons.Length)
			{
				m_shop_help_buttons[found_index].showHelp();
			}
		}
	}

	/// <summary>
	/// Converts the pixel drag delta to viewport units by subtracting the viewport point of zero,
	/// so delta.x is a fraction of screen width. The threshold scales with frame time: at 60 fps it
	/// is 3 × 0.0167 ≈ 0.05, so a rightward drag of more than about 5% of the screen in one frame
	/// brings in MainPanel.
	/// </summary>
	private void on_any_input(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG &&
			m_gui_camera)
		{
			Vector3 delta = m_gui_camera.ScreenToViewportPoint(ptr.inputDelta) - 
							m_gui_camera.ScreenToViewportPoint(Vector3.zero);
	 
			if (m_game_ui_manager &&
				delta.x > DRAG_SPEED_THRESHOLD_FOR_SWITCHING * Time.deltaTime)
			{
				m_game_ui_manager.BringIn("MainPanel", UIPanelManager.MENU_DIRECTION.Forwards);
			}
		}
	}

	/// <summary>
	/// Subscribers are called from confirm_purchase_item with the item bought with currency, before
	/// the currency is spent.
	/// </summary>
	public delegate void ShopItemPurchasedDelegate(ShopItem shop_item);
	public void register_shop_item_purchased_delegate(ShopItemPurchasedDelegate shop_item_purchased_delegate)
	{
		m_shop_item_purchased_delegates += shop_item_purchased_delegate;
	}

	public void unregister_shop_item_purchased_delegate(ShopItemPurchasedDelegate shop_item_purchased_delegate)
	{
		m_shop_item_purchased_delegates -= shop_item_purchased_delegate;
	}

	/// <summary>
	/// Each unlock type has its own multicast action. confirm_purchase_item invokes it with 1, and
	/// only for joystick and claw unlocks.
	/// </summary>
	private Dictionary< ShopItemUnlocked.UnlockTypes, System.Action< int > > m_on_buy_shop_item_event = new Dictionary<ShopItemUnlocked.UnlockTypes, System.Action<int>>();
	/// <summary>
	/// For a new key, current_action starts as null, and null plus the handler is just the handler.
	/// </summary>
	public void register_on_buy_shop_item_event(System.Action< int > buy_shop_item_action, ShopItemUnlocked.UnlockTypes shop_item_type)
	{
		System.Action< int > current_action;

		if (m_on_buy_shop_item_event.TryGetValue(shop_item_type, out current_action))
		{
			current_action += buy_shop_item_action;
			m_on_buy_shop_item_event[shop_item_type] = current_action;
		}
		else
		{
			current_action += buy_shop_item_action;
			m_on_buy_shop_item_event.Add(shop_item_type, current_action);
		}
	}

	/// <summary>
	/// Removing the last handler stores null under the key. confirm_purchase_item checks for null
	/// before invoking.
	/// </summary>
	public void unregister_on_buy_shop_item_event(System.Action< int > buy_shop_item_action, ShopItemUnlocked.UnlockTypes shop_item_type)
	{
		System.Action< int > current_action;

		if (m_on_buy_shop_item_event.TryGetValue(shop_item_type, out current_action))
		{
			current_action -= buy_shop_item_action;
			m_on_buy_shop_item_event[shop_item_type] = current_action;
		}
	}

	public void update_shop_from_pause()
	{
		if (m_game_ui_manager &&
			m_game_ui_manager.is_shop_open())
		{
			shop_open_set_up();
		}
	}

	private void activate_shop_item_purchased_delegate(ShopItem shop_item)
	{
		if (m_shop_item_purchased_delegates != null)
		{
			m_shop_item_purchased_delegates(shop_item);
		}
	}

	/// <summary>
	/// Returns early if init has not run (m_shop_buttons is null) or there is no player. Otherwise
	/// it refreshes each non-IAP item for the current level, updates the counters, subscribes once
	/// to consumable changes, and clears m_is_dismissing so dialogs can open again.
	/// </summary>
	public void shop_open_set_up()
	{
		Player player = Player.get_instance();
		if (m_shop_buttons == null ||
		    player == null)
		{
			return;
		}

		for (int i = 0; i < m_shop_buttons.Length; ++i)
		{
			if (m_shop_buttons[i] &&
			    !m_shop_buttons[i].uses_storekit())
			{
				m_shop_buttons[i].shop_open_set_up(player.get_current_level());
			}
		}

		update_level_and_coin_amount();

		// The flag prevents a second subscription when setup runs again from pause or from
		// pulse_buy_buttons_of_type.
		if (player &&
		    !m_have_registered_consumables_changed)
		{
			m_have_registered_consumables_changed = true;
			player.on_consumables_changed_event += on_consumables_changed_listener;
		}

		m_is_dismissing = false;
	}

	private const float TIME_BETWEEN_IAP_REQUESTS = 3;
	/// <summary>
	/// shop_dismissed sets this flag. While it is set, the confirm and cannot-afford dialogs refuse
	/// to open, until shop_open_set_up clears it.
	/// </summary>
	private bool m_is_dismissing = false;
	/// <summary>
	/// Closes any open dialog first, each playing its own sound, then blocks new dialogs and drops
	/// the consumables subscription.
	/// </summary>
	public void shop_dismissed()
	{
		if (m_cannot_afford_item_screen &&
		    m_cannot_afford_item_screen.active)
		{
			deactivate_cannot_afford_screen();
		}

		if (m_confirm_purchase_item_screen &&
			m_confirm_purchase_item_screen.active)
		{
			cancel_purchase_item();
		}

		m_is_dismissing = true;

		Player player = Player.get_instance();
		if (player)
		{
			m_have_registered_consumables_changed = false;
			player.on_consumables_changed_event -= on_consumables_changed_listener;
		}
	}

	private bool m_have_registered_consumables_changed = false;
	private void on_consumables_changed_listener()
	{
		update_level_and_coin_amount();
	}

	/// <summary>
	/// Writes the same value into every mesh of each array. Any array may be null and is then
	/// skipped.
	/// </summary>
	public void update_level_and_coin_amount()
	{
		Player player = Player.get_instance();

		if (player)
		{
			if (m_store_level_count != null)
			{
				foreach (TextMesh current_text_mesh in m_store_level_count)
				{
					current_text_mesh.text = player.get_current_level() + "";
				}
			}

			if (m_store_coin_count != null)
			{
				foreach (TextMesh current_text_mesh in m_store_coin_count)
				{
					current_text_mesh.text = player.get_current_bonus_currency() + "";
				}
			}

			if (m_store_grab_count != null)
			{
				foreach (TextMesh current_text_mesh in m_store_grab_count)
				{
					current_text_mesh.text = player.get_current_consumable_count() + "";
				}
			}
		}
	}

	/// <summary>
	/// Compares by reference against the panels found in init, so it returns false before init.
	/// </summary>
	public bool is_shop_panel(UIPanelBase panel)
	{
		if (m_child_ui_panels != null)
		{
			for (int i = 0; i < m_child_ui_panels.Length; ++i)
			{
				if (panel == m_child_ui_panels[i])
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Checks run in order: a level lock wins over a trade lock, which wins over cost. Messages are
	/// indexed by cannot_afford_text, so m_cannot_afford_messages needs at least three entries in
	/// enum order. Lock messages hide the coin button.
	/// </summary>
	private void try_to_purchase_item(ShopItem shop_item)
	{
		if (shop_item.is_item_level_locked())
		{
			activate_cannot_afford_screen(false);
			m_cannot_afford_textmesh.text = m_cannot_afford_messages[(int)cannot_afford_text.Level_Locked];
			return;
		}

		if (shop_item.is_item_trade_locked())
		{
			activate_cannot_afford_screen(false);
			m_cannot_afford_textmesh.text = m_cannot_afford_messages[(int)cannot_afford_text.Trade_Locked];
			return;
		}

		Player player = Player.get_instance();
		// A cost equal to the balance passes; for example, an item costing 100 with 100 coins in
		// hand goes to the confirm dialog.
		if (player &&
		    shop_item.get_currency_cost() <= player.get_current_bonus_currency())
		{
			display_confirm_purchase_item(shop_item);
		}
		else
		{
			activate_cannot_afford_screen(true);
			m_cannot_afford_textmesh.text = m_cannot_afford_messages[(int)cannot_afford_text.Money_Locked];
		}
	}

	/// <summary>
	/// Clones the item's main icon under the confirm icon location, disables UISettings on the
	/// copy, and sets its render queue. The copy is kept in m_currently_selected_icon until a
	/// dialog handler destroys it.
	/// </summary>
	private void set_up_icon(ShopItem shop_item)
	{
		if (m_confirm_purchase_icon_location)
		{
			GameObject icon_object = shop_item.get_main_icon();
			if (icon_object)
			{
				m_currently_selected_icon = Instantiate(icon_object) as GameObject;
				if (m_currently_selected_icon)
				{
					m_currently_selected_icon.transform.parent = m_confirm_purchase_icon_location;
					m_currently_selected_icon.transform.localPosition = Vector3.zero;
					m_currently_selected_icon.transform.localRotation = Quaternion.Euler(Vector3.zero);
					// The result is 0.65 of the cloned prefab's own local scale, not an absolute
					// size.
					m_currently_selected_icon.transform.localScale = m_currently_selected_icon.transform.localScale * 0.65F;

					UISettings icon_settings = m_currently_selected_icon.GetComponent<UISettings>();
					if (icon_settings)
					{
						icon_settings.enabled = false;
					}

					DepthManager.setup_render_queue(m_currently_selected_icon, DepthManager.DepthValues.DEPTH_UI7);
				}
			}
		}
	}

	/// <summary>
	/// The dialog shows only while the shop is active, the screen is assigned and no dismissal is
	/// under way. It records the item that confirm_purchase_item will buy.
	/// </summary>
	private void display_confirm_purchase_item(ShopItem shop_item)
	{
		if (gameObject.active &&
		    m_confirm_purchase_item_screen &&
		    !m_is_dismissing)
		{	
			if (m_item_description_text_mesh)
			{
				m_item_description_text_mesh.text = m_confirm_purchase_prefix + "\n" + shop_item.get_product_name() + "?";
			}

			m_confirm_purchase_item_screen.SetActiveRecursively(true);
			m_currently_selected_item = shop_item;
		}
	}

	/// <summary>
	/// Re-checks affordability with can_spend_bonus_currency_amount, and if that fails it only
	/// closes the dialog. On success the order is: notify delegates, play the sound, unlock or
	/// invoke, spend with item_name, then start the success coroutine, which saves.
	/// </summary>
	public void confirm_purchase_item()
	{
		if (m_confirm_purchase_item_screen &&
		    m_confirm_purchase_item_screen.active)
		{
			Player player = Player.get_instance();
			SoundManager sound_manager = SoundManager.get_instance();

			if (player &&
			    player.can_spend_bonus_currency_amount(m_currently_selected_item.get_currency_cost()))
			{
				activate_shop_item_purchased_delegate(m_currently_selected_item);

				if (sound_manager)
				{
					sound_manager.play_sound(SoundItem.SoundEnum.SOUND_PURCHASE_SOUND, false);
				}

				string item_name = "";
				// Repeatable items run invoke_method on every purchase. One-time items are marked
				// purchased and their saved flag is set.
				if (!m_currently_selected_item.does_unlock_once()) 
				{
					m_currently_selected_item.invoke_method();
				}
				else
				{
					m_currently_selected_item.set_item_purchased(true);
					m_currently_selected_item.turn_on();

					m_saved_unlocks[(int)m_currently_selected_item.get_unlock_type()].set_index(m_currently_selected_item.get_unlocked_identifier(), true);

					// item_name is set for four types, but only joystick and claw also set
					// unlock_item and so reach the per-type listeners. Other types leave item_name
					// empty.
					if (MathHelper.within((int)m_currently_selected_item.get_unlock_type(), 0, s_item_types.Length))
					{
						ShopItemUnlocked.UnlockTypes unlock_item = ShopItemUnlocked.UnlockTypes.UNLOCK_NONE;

						switch (m_currently_selected_item.get_unlock_type())
						{
							case ShopItemUnlocked.UnlockTypes.UNLOCK_JOYSTICK:
								item_name = "Joystick";
								unlock_item = ShopItemUnlocked.UnlockTypes.UNLOCK_JOYSTICK;
								break;
							case ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW:
								item_name = "Claw";
								unlock_item = ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW;
								break;
							case ShopItemUnlocked.UnlockTypes.UNLOCK_MACHINE_FRAMES:
								item_name = "MachineFrame";
								break;
							case ShopItemUnlocked.UnlockTypes.UNLOCK_BACKGROUND:
								item_name = "PuzzleFrame";
								break;
						}

						System.Action<int> event_listener;
						if (unlock_item != ShopItemUnlocked.UnlockTypes.UNLOCK_NONE &&
							m_on_buy_shop_item_event.TryGetValue(unlock_item, out event_listener))
						{
							if (event_listener != null)
							{
								event_listener(1);
							}
						}
					}
				}

				// item_name and the product name are passed along with the cost; item_name is
				// empty for repeatable items.
				player.actually_spend_amount(m_currently_selected_item.get_currency_cost(), item_name, m_currently_selected_item.get_product_name());

				StartCoroutine(display_purchase_successful());
			}

			// The dialog closes whether or not the spend happened.
			m_confirm_purchase_item_screen.SetActiveRecursively(false);
		}
	}

	/// <summary>
	/// The cancel sound plays only if the dialog was open, but the cloned icon is destroyed in
	/// either case.
	/// </summary>
	public void cancel_purchase_item()
	{
		if (m_confirm_purchase_item_screen &&
		    m_confirm_purchase_item_screen.active)
		{
			m_confirm_purchase_item_screen.SetActiveRecursively(false);

			SoundManager sound_manager = SoundManager.get_instance();
			if (sound_manager)
			{
				sound_manager.play_sound(SoundItem.SoundEnum.SOUND_CANCEL, false);
			}
		}

		if (m_currently_selected_icon)
		{
			Destroy(m_currently_selected_icon);
			m_currently_selected_icon = null;
		}
	}

	/// <summary>
	/// With show_iap_button false, this hides the first direct child whose name contains "coin" in
	/// any letter case. The next SetActiveRecursively(true) reactivates that child along with the
	/// rest.
	/// </summary>
	public void activate_cannot_afford_screen(bool show_iap_button)
	{
		if (gameObject.active &&
			m_cannot_afford_item_screen &&
		    !m_is_dismissing)
		{
			m_cannot_afford_item_screen.SetActiveRecursively(true);

			if (!show_iap_button)
			{
				foreach (Transform item in m_cannot_afford_item_screen.transform)
				{
					if (item.name.ToLower().Contains("coin"))
					{
						item.gameObject.active = false;
						break;
					}
				}
			}

			if (m_currently_selected_icon)
			{
				Destroy(m_currently_selected_icon);
				m_currently_selected_icon = null;
			}
		}
	}

	/// <summary>
	/// The OK sound plays only if the screen was open, but the icon is destroyed in either case.
	/// </summary>
	public void deactivate_cannot_afford_screen()
	{
		if (m_cannot_afford_item_screen &&
		    m_cannot_afford_item_screen.active)
		{
			m_cannot_afford_item_screen.SetActiveRecursively(false);

			SoundManager sound_manager = SoundManager.get_instance();
			if (sound_manager)
			{
				sound_manager.play_sound(SoundItem.SoundEnum.SOUND_OK, false);
			}
		}

		if (m_currently_selected_icon)
		{
			Destroy(m_currently_selected_icon);
			m_currently_selected_icon = null;
		}
	}

	/// <summary>
	/// Refreshes the counters, shows the success screen with the icon moved onto it, saves the
	/// unlocks for the current scene, waits m_display_success_time seconds (2 by default), then
	/// hides the screen. Without a success screen, only the counters are refreshed.
	/// </summary>
	IEnumerator display_purchase_successful()
	{
		update_level_and_coin_amount();

		if (m_purchase_successful_screen)
		{
			if (m_purchase_successful_text_mesh)
			{
				m_purchase_successful_text_mesh.text = m_purchase_successful_prefix + "\n" + m_currently_selected_item.get_product_name();
			}

			m_purchase_successful_screen.SetActiveRecursively(true);
			if (m_currently_selected_icon)
			{
				m_currently_selected_icon.transform.parent = m_purchase_successful_icon_location;
				m_currently_selected_icon.transform.localPosition = Vector3.zero;
			}

			GameBase game = GameBase.get_instance();
			if (game)
			{
				save_instance_data(game.get_scene_number());
			}

			yield return new WaitForSeconds(m_display_success_time);

			deactivate_purchase_successful();
		}
	}

	/// <summary>
	/// Hides the success screen if it is still shown and destroys the icon copy. The coroutine
	/// calls this after its wait.
	/// </summary>
	public void deactivate_purchase_successful()
	{
		if (m_purchase_successful_screen.active)
		{	
			m_purchase_successful_screen.SetActiveRecursively(false);
		}

		if (m_currently_selected_icon)
		{
			Destroy(m_currently_selected_icon);
			m_currently_selected_icon = null;
		}
	}

	/// <summary>
	/// Shows the invalid-receipt text and releases the request flag so another offer can be tapped.
	/// </summary>
	private void purchase_invalid()
	{
		if (m_communicating_sprite)
		{
			m_communicating_sprite.show_invalid_receipt_text();
		}

		reset_processing_shop_request();
	}

	/// <summary>
	/// A "Coins" amount takes precedence over "Grabs": an offer with both grants only coins.
	/// Entitlements are then applied, the loader is stopped, success is shown, the cooldown
	/// restarts and the request flag is cleared.
	/// </summary>
	private void on_purchase_successful_listener(IAPOffer offer)
	{
		Dictionary<string, int> consumable_info = offer.consumable_info;
		int amount = 0;
		Player player = Player.get_instance();

		// Coins go to bonus currency tagged "IAP".
		if (consumable_info.TryGetValue("Coins", out amount))
		{
			if (player)
			{
				player.change_current_bonus_currency(amount, false, false, "IAP", "");
				update_level_and_coin_amount();
			}
		}
		else if (consumable_info.TryGetValue("Grabs", out amount) && player)
		{
			player.increment_premium_consumables(amount, true);
			update_level_and_coin_amount();
		}
				
		if (offer.has_entitlements())
		{
			Dictionary<string, List<string>> entitlement_info = offer.entitlement_info;
			List<string> machine_ids = null;

			// "Machine" is checked first, so an offer carrying both Machine and NoAds takes only
			// the machine branch. A machine list without "Space" does nothing.
			if (entitlement_info.TryGetValue("Machine", out machine_ids))
			{
				if (machine_ids.Contains("Space"))
				{
					GameClawz game = (GameClawz)GameBase.get_instance();
					if (game)
					{
						game.activate_second_machine();
						if (m_currently_selected_item &&
						    m_currently_selected_item.get_shop_button())
						{
							m_currently_selected_item.get_shop_button().controlIsEnabled = false;
						}
							
						// The badge goes on the parent of the second-machine item, as in
						// load_instance_data and second_machine_unlocked.
						create_game_object_with_parent(m_item_unlocked_prefab, m_unlock_second_machine_item.transform.parent);
					}
				}
			}
			else if (entitlement_info.ContainsKey("NoAds"))
			{
				GameUIManager gui = GameUIManager.get_instance();
				if (gui)
				{
					gui.set_ads_disabled();
					if (m_currently_selected_item &&
					    m_currently_selected_item.get_shop_button())
					{
						m_currently_selected_item.get_shop_button().controlIsEnabled = false;
					}
						
					create_game_object_with_parent(m_item_purchased_prefab, m_remove_ads_item.transform.parent);
				}
			}
		}

		if (m_loading_sprite) 
		{
			m_loading_sprite.StopAnim();
		}

		if (m_communicating_sprite)
		{
			m_communicating_sprite.communication_successful();
		}

		// Clear the cool down timer and reset it
		float cooldown_time = ABVariables.get_iap_cooldown(offer.Name);
		// A cooldown of zero or less sets no timer. For example, 300 makes the timer end 300
		// seconds after the current UTC time, and until then ButtonDelegate ignores taps on this
		// offer.
		if (cooldown_time > 0.0F)
		{
			TimerManager.clear_timer(offer.Name + "_Cooldown");
			TimerManager.add_date_timer(offer.Name + "_Cooldown", System.DateTime.UtcNow.AddSeconds(cooldown_time), true);
		}

		reset_processing_shop_request();
	}

	/// <summary>
	/// Adds the consumables with the IAP reward type, then refreshes the counters. It logs and
	/// returns when there is no player.
	/// </summary>
	public void apply_purchase(int numer_of_consumables)
	{
		Player player = Player.get_instance();
		if (!player)
		{
			Debug.LogError("Can't find player!");
			return;
		}

		player.increment_current_consumable(numer_of_consumables, false, Player.GrabRewardType.IAP);
		update_level_and_coin_amount();
	}

	/// <summary>
	/// Plays loader animation 1, shows the failure state, and releases the request flag.
	/// </summary>
	private void on_purchase_failed_listener(string error)
	{
		Debug.LogWarning("called purchase failed with: " + error);

		if (m_loading_sprite) 
		{
			m_loading_sprite.PlayAnim(1);
		}

		if (m_communicating_sprite)
		{
			m_communicating_sprite.communication_failed();
		}

		reset_processing_shop_request();
	}

	private void reset_processing_shop_request()
	{
		m_processing_shop_request = false;
	}

	/// <summary>
	/// Only the array's Length is read, as the upper bound of the range check in
	/// confirm_purchase_item.
	/// </summary>
	static private string[] s_item_types = { "PuzzleFrame", "Claw", "Joystick", "MachineFrame" };

	/// <summary>
	/// Walks the types from UNLOCK_BACKGROUND up to but not including UNLOCK_SIZE, storing each
	/// uint128 as s_array_size words. The enum prints by name, so scene 1, the claw type and word 0
	/// give "Store1::UNLOCK_CLAW::0". The uint-to-int cast keeps the bits, and load casts them
	/// back.
	/// </summary>
	public void save_instance_data(int scene)
	{
		for (ShopItemUnlocked.UnlockTypes i = ShopItemUnlocked.UnlockTypes.UNLOCK_BACKGROUND; i != ShopItemUnlocked.UnlockTypes.UNLOCK_SIZE; ++i)
		{
		    for (int j = 0; j < uint128.s_array_size; ++j)
		    {
				SaveSystem.set_int("Store" + scene + "::" + i + "::" + j, (int)(m_saved_unlocks[(int)i].value_array[j]));
		    }
		}
	}

	/// <summary>
	/// Missing keys default to 0, so nothing counts as bought. It then sets up the remove-ads and
	/// second-machine items that init skipped.
	/// </summary>
	public void load_instance_data(int scene, bool ads_disabled)
	{
		for (int i = 0; i < m_saved_unlocks.Length; ++i) {
			m_saved_unlocks [i] = new uint128 ();
		}

		for (ShopItemUnlocked.UnlockTypes i = ShopItemUnlocked.UnlockTypes.UNLOCK_BACKGROUND; i != ShopItemUnlocked.UnlockTypes.UNLOCK_SIZE; ++i)
		{
		    for (int j = 0; j < uint128.s_array_size; ++j)
		    {
		        m_saved_unlocks[(int)i].value_array[j] = (uint)(SaveSystem.get_int("Store" + scene + "::" + i + "::" + j, 0));
		    }
		}

		if (m_remove_ads_item &&
		    m_remove_ads_item.get_IAP_purchase_type() == ShopItem.IAP_purchase_type.IAP_REMOVE_ADS)
		{
			m_remove_ads_item.init(false, null);
			// When ads are already disabled, the button is switched off and the purchased badge is
			// added beside the item.
			m_remove_ads_item.get_shop_button().controlIsEnabled = !ads_disabled;
			if (ads_disabled)
			{
				create_game_object_with_parent(m_item_purchased_prefab, m_remove_ads_item.transform.parent);
			}
		}
		else
		{
			Debug.LogError("Remove ads item is improperly hooked up in ShopScreen!");
		}

		if (m_unlock_second_machine_item &&
		    m_unlock_second_machine_item.get_IAP_purchase_type() == ShopItem.IAP_purchase_type.IAP_SECOND_MACHINE)
		{
			GameClawz game = (GameClawz)GameBase.get_instance();
			if (game)
			{
				m_unlock_second_machine_item.init(false, null);
				m_unlock_second_machine_item.get_shop_button().controlIsEnabled = !game.is_second_machine_unlocked();
				if (game.is_second_machine_unlocked())
				{
					create_game_object_with_parent(m_item_unlocked_prefab, m_unlock_second_machine_item.transform.parent);
				}
			}
		}
		else if (scene == 0)
		{
			Debug.LogError("Unlock second machine item is improperly hooked up in ShopScreen!");
		}
	}

	/// <summary>
	/// Briefly activates the item so its button can be switched off, hides it again, and adds the
	/// unlocked badge to its parent.
	/// </summary>
	public void second_machine_unlocked()
	{
		if (m_unlock_second_machine_item)
		{
			m_unlock_second_machine_item.gameObject.SetActiveRecursively(true);
			m_unlock_second_machine_item.get_shop_button().controlIsEnabled = false;
			m_unlock_second_machine_item.gameObject.SetActiveRecursively(false);
			create_game_object_with_parent(m_item_unlocked_prefab, m_unlock_second_machine_item.transform.parent);
		}
	}

	public ShopItem[] get_shop_buttons()
	{
		return m_shop_buttons;
	}

	/// <summary>
	/// Setting transform.parent keeps the world transform, so the prefab's own local position,
	/// scale and rotation are restored afterwards relative to the new parent.
	/// </summary>
	private void create_game_object_with_parent(GameObject prefab, Transform prefab_parent)
	{
		if (!prefab)
		{
			Debug.LogError("Prefab is NULL in instantiate_prefab_with_parent.");
			return;
		}

		if (!prefab_parent)
		{
			Debug.LogError("Parent is NULL in instantiate_prefab_with_parent.");
			return;
		}

		GameObject new_object = Instantiate(prefab) as GameObject;
		Vector3 local_position = new_object.transform.localPosition;
		Vector3 local_scale = new_object.transform.localScale;
		Quaternion local_rotation = new_object.transform.localRotation;

		new_object.transform.parent = prefab_parent;
		new_object.transform.localPosition = local_position;
		new_object.transform.localScale = local_scale;
		new_object.transform.localRotation = local_rotation;
	}

	/// <summary>
	/// Runs shop_open_set_up first so the purchased and locked states are current. Only items of
	/// the given type that are unbought and not locked then pulse.
	/// </summary>
	public void pulse_buy_buttons_of_type(ShopItemUnlocked.UnlockTypes unlock_type)
	{
		if (m_shop_buttons == null ||
		    m_shop_buttons.Length == 0)
		{
			return;
		}

		shop_open_set_up();

		for (int i = 0; i < m_shop_buttons.Length; ++i)
		{
			if (m_shop_buttons[i] &&
			    m_shop_buttons[i].get_unlock_type() == unlock_type &&
			    !m_shop_buttons[i].is_item_purchased() &&
			    !m_shop_buttons[i].is_item_level_locked() &&
			    !m_shop_buttons[i].is_item_trade_locked())
			{
				GameObject buy_button = m_shop_buttons[i].get_buy_button_object();
				if (buy_button)
				{
					// A Pulse is added only when the button has none, so the one that
					// stop_pulse_buy_buttons_of_type removes is the only one.
					Pulse pulse = buy_button.GetComponent<Pulse>();
					if (!pulse)
					{
						pulse = buy_button.AddComponent<Pulse>();
					}
					if (pulse)
					{
						pulse.start_pulse();
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops and removes the Pulse on every item of the type, whether or not it is bought.
	/// </summary>
	public void stop_pulse_buy_buttons_of_type(ShopItemUnlocked.UnlockTypes unlock_type)
	{
		if (m_shop_buttons == null ||
		    m_shop_buttons.Length == 0)
		{
			return;
		}

		for (int i = 0; i < m_shop_buttons.Length; ++i)
		{
			if (m_shop_buttons[i] &&
			    m_shop_buttons[i].get_unlock_type() == unlock_type)
			{
				GameObject buy_button = m_shop_buttons[i].get_buy_button_object();
				if (buy_button)
				{
					Pulse pulse = buy_button.GetComponent<Pulse>();
					if (pulse)
					{
						pulse.stop_pulse();
						Destroy(pulse);
					}
				}
			}
		}
	}

	/// <summary>
	/// Values 0, 1 and 2 index m_cannot_afford_messages.
	/// </summary>
	public enum cannot_afford_text {
		Money_Locked,
		Level_Locked,
		Trade_Locked
	}
	
	[SerializeField] private PackedSprite m_loading_sprite;
	
	[SerializeField] private GameObject m_confirm_purchase_item_screen;
	[SerializeField] private Transform m_confirm_purchase_icon_location;
	[SerializeField] private TextMesh m_item_description_text_mesh;
	/// <summary>
	/// The confirm text is this prefix, a newline, the product name and "?".
	/// </summary>
	[SerializeField] private string m_confirm_purchase_prefix = "Are you sure you want\nto spend coins on ";
	
	[SerializeField] private GameObject m_purchase_successful_screen;
	[SerializeField] private Transform m_purchase_successful_icon_location;
	/// <summary>
	/// This is in seconds, the wait in display_purchase_successful.
	/// </summary>
	[SerializeField] private float m_display_success_time = 2.0F;
	[SerializeField] private TextMesh m_purchase_successful_text_mesh;
	[SerializeField] private string m_purchase_successful_prefix = "You have successfully\npurchased";
	
	[SerializeField] private GameObject m_cannot_afford_item_screen;
	[SerializeField] private Transform m_cannot_afford_icon_location;
	[SerializeField] private TextMesh m_cannot_afford_textmesh;
	[SerializeField] private string[] m_cannot_afford_messages;
	
	[SerializeField] private TextMesh[] m_store_level_count;
	[SerializeField] private TextMesh[] m_store_coin_count;
	[SerializeField] private TextMesh[] m_store_grab_count;
	[SerializeField] private Camera m_gui_camera;

	[SerializeField] private CommunicatingSprite m_communicating_sprite;

	/// <summary>
	/// Both items are skipped by init's loop and set up in load_instance_data. Badge prefabs are
	/// placed under their parents.
	/// </summary>
	[SerializeField] private ShopItem m_remove_ads_item;
	[SerializeField] private ShopItem m_unlock_second_machine_item;

	/// <summary>
	/// The purchased prefab marks the remove-ads item, and the unlocked prefab marks the
	/// second-machine item.
	/// </summary>
	[SerializeField] GameObject m_item_purchased_prefab;
	[SerializeField] GameObject m_item_unlocked_prefab;

	private ShopItemPurchasedDelegate m_shop_item_purchased_delegates;

	/// <summary>
	/// Must equal the string the back buttons name in methodToInvoke, which init matches against.
	/// </summary>
	private const string DISMISSED_FUNCTION_NAME = "shop_dismissed";
	/// <summary>
	/// Measured in viewport widths per second, multiplied by Time.deltaTime in on_any_input.
	/// </summary>
	private const float DRAG_SPEED_THRESHOLD_FOR_SWITCHING = 3;

	/// <summary>
	/// Set only when IAPManager accepted a purchase call, and cleared by
	/// reset_processing_shop_request.
	/// </summary>
	private bool m_processing_shop_request = false;
	/// <summary>
	/// Set by an IAP tap or the confirm dialog, and read by confirm_purchase_item, the success
	/// coroutine and the IAP success listener.
	/// </summary>
	private ShopItem m_currently_selected_item;
	/// <summary>
	/// Each dialog handler that closes destroys this and sets it back to null.
	/// </summary>
	private GameObject m_currently_selected_icon;
}
