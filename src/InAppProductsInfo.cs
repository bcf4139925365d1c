/*
 * Fills the price and savings labels of each row in a shop scroll list. Start always takes the
 * saved-data path: when SaveSystem's flag is 1 it loads base per-unit values, then prices rows
 * from m_product_prices; otherwise it blanks the cost labels. product_list_received is used only
 * when IAPManager is ready. It derives base per-unit prices from the 25-grabs and 500-coins
 * offers, then prices each row from its live offer. Rows whose name contains "EmptySpace" are
 * always skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class InAppProductsInfo : MonoBehaviour {

	private UIScrollList m_scroll_list;
	private string PATH_TO_COST_TEXT = "Buy/Cost/CostText";
	private string PATH_TO_SAVINGS_TEXT = "Savings/SavingsText";
	private string PATH_TO_SHOP_ITEM = "Buy/ItemButton";
	private float m_coins_base_value = 1;
	private float m_grabs_base_value = 1;
	
	/// <summary>
	/// Product id to display price string, read by product_list_received_failed.
	/// </summary>
	private Dictionary<string, string> m_product_prices = new Dictionary<string, string>();
	[SerializeField]
	private int m_long_string_length = 10;
	[SerializeField]
	private int m_longest_string_length = 13;
	[SerializeField]
	private float m_long_str_character_size = .03f;
	[SerializeField]
	private float m_longest_str_character_size = .025f;
	
	private void Awake() {
		m_scroll_list = GetComponent<UIScrollList>();
		if(m_scroll_list == null) {
			Debug.LogError(gameObject.name + " does not have a UI scroll list script");
		}
	}
	
	private void Start() {
		product_list_received_failed();
	}
	
	private void product_list_received() {
		if(!IAPManager.Instance.ReadyForPurchases) {
			product_list_received_failed();
			return;
		}
		IAPOffer item_offer = IAPManager.Instance.get_offer_by_name("25_grabs");
		if(item_offer != null) {
			m_grabs_base_value = parse_price_string(item_offer.Price) / 25;
		}
		item_offer = IAPManager.Instance.get_offer_by_name("500_coins");
		if(item_offer != null) {
			m_coins_base_value = parse_price_string(item_offer.Price) / 500;
		}
		// Each non-EmptySpace row must have a Buy/ItemButton child, since FindChild's result is
		// used without a check.
		GameObject[] scene_items = m_scroll_list.sceneItems;
		if(scene_items != null && scene_items.Length > 0) {
			foreach(GameObject item in scene_items) {
				if(item.name.Contains("EmptySpace")) { continue; }
				Transform game_item = item.transform;
				string product_id = "";
				ShopItem shop_item = game_item.FindChild(PATH_TO_SHOP_ITEM).GetComponent<ShopItem>();
				if(shop_item) {
					product_id = shop_item.get_product_id();
					item_offer = IAPManager.Instance.get_offer_by_offer_id(product_id);
					if(item_offer != null) {
						float price = parse_price_string(item_offer.Price);
						set_cost_text(game_item, item_offer.Price);
						// The savings badge is only filled for a price that parses to more than 0.
						if(price > 0) {
							set_savings_text(game_item, product_id, price);
						}
					}
				}
			}
		}
	}
	
	private void product_list_received_failed() {
		GameObject[] scene_items = m_scroll_list.sceneItems;
		if(scene_items != null) {
			if(SaveSystem.get_int("IAP_DATA_PREVIOUSLY_SAVED", 0) == 1) {
				load_iap_info();
				foreach(GameObject item in scene_items) {
					if(item.name.Contains("EmptySpace")) { continue; }
					string price_text = string.Empty;
					Transform game_item = item.transform;
					ShopItem shop_item = game_item.FindChild(PATH_TO_SHOP_ITEM).GetComponent<ShopItem>();
					if(shop_item && m_product_prices.TryGetValue(shop_item.get_product_id(), out price_text)) {
						set_cost_text(game_item, price_text);
						float price = parse_price_string(price_text);
						if(price > 0) {
							set_savings_text(game_item, shop_item.get_product_id(), price);
						}
					}
				} 
			} else {
				foreach(GameObject item in scene_items) {
					if(item.name.Contains("EmptySpace")) { continue; }
					// With no saved data, cost labels are emptied rather than left showing stale
					// text.
					Transform item_cost_ref = item.transform.FindChild(PATH_TO_COST_TEXT);
					if(item_cost_ref) {
						TextMesh item_cost_ref_text_mesh = item_cost_ref.GetComponent<TextMesh>();
						if(item_cost_ref_text_mesh) {
							item_cost_ref_text_mesh.text = "";
						}
					}
				}
			}
		}
	}
	
	private void set_cost_text(Transform item, string price) {
		Transform cost_ref = item.FindChild(PATH_TO_COST_TEXT);
		if(cost_ref) {
			TextMesh cost_ref_text_mesh = cost_ref.GetComponent<TextMesh>();
			if(cost_ref_text_mesh) {
				cost_ref_text_mesh.text = price;
				// Price strings longer than 13 characters get size 0.025, those of 10 to 13 get
				// 0.03, and shorter ones keep their current size.
				if(cost_ref_text_mesh.text.Length > m_longest_string_length) {
					cost_ref_text_mesh.characterSize = m_longest_str_character_size;
				} else if(cost_ref_text_mesh.text.Length >= m_long_string_length) {
					cost_ref_text_mesh.characterSize = m_long_str_character_size;
				}
			}
		}
	}
	
	private void set_savings_text(Transform item, string product_ID, float price) {
		Transform savings_ref = item.FindChild("Savings");
		if(savings_ref) {
			ForceDeactivate savings_ref_script = savings_ref.GetComponent<ForceDeactivate>();
			if(savings_ref_script) {
				// Clearing both flags lets the Savings object show again.
				savings_ref_script.stay_disabled = false;
				savings_ref_script.stay_off_forever = false;
				Transform savings_text = item.FindChild(PATH_TO_SAVINGS_TEXT);
				if(savings_text) {
					TextMesh savings_text_mesh = savings_text.GetComponent<TextMesh>();
					if(savings_text_mesh) {
						// Units per unit of price, weighed against the grabs base when the product
						// id contains "grabs" in any case, and the coins base otherwise.
						savings_text_mesh.text = compute_savings_percentage(get_purchase_amount(product_ID)/price, product_ID.ToLower().Contains("grabs") ? m_grabs_base_value : m_coins_base_value) + "%\nFREE";
					}
				}
			}
		}
	}
	
	private int get_purchase_amount(string product_ID) {
		IAPOffer iap_offer = IAPManager.Instance.get_offer_by_offer_id(product_ID);
		// The offer for product_ID must exist. A Coins count is preferred; otherwise the Grabs
		// count is used, and 0 if neither is present.
		Dictionary<string, int> consumables = iap_offer.consumable_info;
		int purchase_amount = 0;
		if(!consumables.TryGetValue("Coins", out purchase_amount)) {
			consumables.TryGetValue("Grabs", out purchase_amount);
		}
		return purchase_amount;
	}
	
	private int compute_savings_percentage(float units_per_price, float base_price_per_unit) {
		// If 25 grabs cost 12.50, the base is 0.5 per grab. A 100-grab pack at 40.00 gives 2.5
		// grabs per unit of price; 2.5*0.5 = 1.25, so the result is ceil(25) = 25.
		return Mathf.CeilToInt(((units_per_price*base_price_per_unit)-1)*100);
	}
	
	private void load_iap_info() {
		// Both base values default to 1 when nothing was saved.
		m_grabs_base_value = SaveSystem.get_float("m_grabs_base_value", 1);
		m_coins_base_value = SaveSystem.get_float("m_coins_base_value", 1);
	}
	
	private float parse_price_string(string price_string) {
		if(price_string == null) {
			return 0;
		}
		float price = 0;
		// Drops one leading character at a time until the rest parses, so "$4.99" becomes 4.99 in
		// a culture with a dot decimal separator. A null string, trailing text such as " USD", or
		// a string that never parses yields 0.
		while(price_string.Length > 0) {
			if(float.TryParse(price_string, out price)) {
				return price;
			}
			price_string = price_string.Remove(0, 1);
		}
		return 0;
	}
}
