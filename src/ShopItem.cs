/*
 * Drives one shop button: its cost and description text, its level and trade-in locks, its
 * purchase state and platform product id, and a shrink-on-press effect. init must be called before
 * use. It reads the UIButton, fills the text meshes, registers unlock-once items with the
 * LevelManager and the trade-in handler with a CollectionSet, and applies the purchased state. For
 * unlock-once items with a paired ShopItemUnlocked, the purchase state swaps which button is
 * shown: this one while unbought, the paired one after. shop_open_set_up recomputes the lock flags
 * from the player level and the trade-in level.
 */
using UnityEngine;
using System.Collections;

public class ShopItem : MonoBehaviour
{
	public enum IAP_purchase_type
	{
		IAP_NONE,       // not a storekit button
		IAP_COINS,      // purchase IAP_COINS for the bag
		IAP_GRABS,      // purchase IAP_GRABS for the joystick
		IAP_REMOVE_ADS,  // remove ads from the game
		IAP_SECOND_MACHINE // purchase second machine for the game
	}
    
    
	
	[SerializeField]
	private int m_level_item_unlocks;	 //what item requires to go but sticks after
	
	[SerializeField]
	private ForceDeactivate m_level_locked_icon;    //the lock icon that will be displayed if on of teh item requirements is not met
	
    [SerializeField]
    private bool m_storekit_button;     // true if it is a storekit button that uses an item_id
    [SerializeField]
    private string m_product_id_string_android; // this is the product id for android
    [SerializeField]
    private string m_product_id_string_amazon; // this is the product id for the amazon items
    [SerializeField]
    private string m_product_id_string_amazon_unlocked; // this is the product id for the amazon unlocked items
    [SerializeField]
    private string m_product_id_string_iphone; // this is the product id for iphone
    [SerializeField]
    private IAP_purchase_type m_iap_purchase_type;
    /// <summary>
    /// Unlock-once items with a paired button are registered with the LevelManager, and this button
    /// hides once they are purchased.
    /// </summary>
    [SerializeField]
    private bool m_unlocks_once;        // is the shop item only unlocked using currency once.  unless it is a 'shared_time_limit'
    [SerializeField]
    private ShopItemUnlocked m_unlocked_button; //reference to the pair button
    [SerializeField]
	private PackedSprite[] m_icons; //the icon displayed if the item is not unlocked
	
    [SerializeField]
    private int m_number_of_consumables_gained;    // defines how many coins/grabs this button get when bought

	[SerializeField]
	private string m_product_name = "default item name";
	
	[SerializeField]
	private string m_method_to_invoke; //an item has it's own function to invoke if it needs something done before this script takes over, such as spawning a number of items
	
	[SerializeField]
	private string[] m_item_description = new string[]{"Description of the item", "each line is represented by" , "a new element in the array"};
	
	[SerializeField]
	private float m_currency_cost;  /// IGood product cost
	
	[SerializeField]
	private TextMesh m_cost_text_mesh;
	
	[SerializeField]
	private TextMesh m_description_text_mesh;
	
	[SerializeField]
	private MonoBehaviour m_script_with_method_to_invoke;
	
	[SerializeField]
	private DepthManager.DepthValues m_render_depth_value = DepthManager.DepthValues.DEPTH_UI2;
	
	[SerializeField]
	private CollectionSet m_collection_set_to_check_trade_in_level_of;
	[SerializeField]
	private int m_trade_in_level_item_unlocks;

    //the shared time limit is for the 24 hour timer for packs like the joystick pack
    [SerializeField]
    private bool m_has_shared_time_limit;   // a shared time limit indicates that this item can be bought everyday and the timer is shared among many items
    
    [SerializeField]
    private bool m_should_shrink_on_tap;
    [SerializeField]
    private GameObject m_buy_button_object;

    
    private UIButton m_shop_button;
	private TextMesh m_level_locked_text_mesh;
	
	private bool m_purchased;
	
	private bool m_level_locked;
	private bool m_trade_in_level_locked;
    private bool m_locked_icon_fade_coroutine_running;

    private const string PRIZELINE_LOCKED_TEXT = "Prizeline";
    private const float LOCKED_ICON_FADE_HALF_PULSE_DURATION = 2.5f; // measured in Seconds
    /// <summary>
    /// Reciprocal of the half-pulse duration, so t gains fixedDeltaTime / 2.5 per step and one fade
    /// direction lasts 2.5 seconds.
    /// </summary>
    private const float LOCKED_ICON_FADE_HALF_PULSE_DURATION_INVERSE = 0.4f; // 1.0f / LOCKED_ICON_FADE_HALF_PULSE_DURATION
    private const float BUTTON_SHRINK_FACTOR = 0.9f;

    /// <summary>
    /// Scale restored after each press. It stays Vector3.one unless shrink-on-tap is enabled.
    /// </summary>
    private Vector3 m_cached_local_scale = Vector3.one;
    
	public void init( bool unlocked, LevelManager level_manager)
	{
		m_shop_button = gameObject.GetComponent<UIButton>();
		if(!m_shop_button)
		{
			Debug.LogError( "ShopItem " + name + ": No UIButton Script on object.");
		}

        if (m_cost_text_mesh)
		{
			// The cost is shown as the float, so a fractional cost such as 2.5 prints "2.5", while
			// get_currency_cost truncates it to 2.
			m_cost_text_mesh.text = "" + m_currency_cost;
		}
		if (m_description_text_mesh)
		{
			m_description_text_mesh.text = "" + get_description_consolidated();
		}	
		if (m_level_locked_icon) 
		{
			m_level_locked_text_mesh = m_level_locked_icon.gameObject.GetComponentInChildren<TextMesh>();
			if(m_level_locked_text_mesh)
			{
                // The level requirement takes priority for the lock text. A trade-in requirement
                // alone shows the Prizeline label, and with neither the text stays as authored.
                if (m_level_item_unlocks > 0)
                    m_level_locked_text_mesh.text = "Level "+m_level_item_unlocks;
                else if (m_trade_in_level_item_unlocks > 0)
                    m_level_locked_text_mesh.text = PRIZELINE_LOCKED_TEXT;
			}
		}

        DepthManager.setup_render_queue(gameObject, m_render_depth_value);

        if (m_unlocks_once && m_unlocked_button)
        {
			//register it with the level manager
			if(level_manager)
			{
				level_manager.register_level_item_unlocks(m_level_item_unlocks, m_unlocked_button.get_unlock_item_type());
			}
            // A default item counts as unlocked whatever the caller passed, and its checkbox is
            // checked.
            if (m_unlocked_button.is_default())
            {
                unlocked = true;
            }

            if (unlocked)
            {
                m_unlocked_button.check_checkbox();
            }
        }

        // Runs for every item, but changes visibility only for unlock-once items that have a
        // paired button.
        set_item_purchased(unlocked);

        if (m_should_shrink_on_tap)
        {
            m_shop_button.AddInputDelegate(shrink_button_on_tap);
            // The scale at this point becomes the size that is restored after each press.
            m_cached_local_scale = transform.localScale;
        }

        if (m_collection_set_to_check_trade_in_level_of)
        {
            m_collection_set_to_check_trade_in_level_of.register_trade_in_level_changed_handler(check_for_unlock_on_trade_in);
        }
    }
    
    private void check_for_unlock_on_trade_in(int current_trade_level)
    {
        // Fires only when the new level is exactly one below the requirement. This matches the +1
        // rule in shop_open_set_up, so the message appears on the change that makes the item
        // available.
        if (current_trade_level + 1 == m_trade_in_level_item_unlocks
            && m_unlocked_button)
        {
            if (m_unlocked_button.get_unlock_item_type() == ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW)
                MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_FRAME_AVAILABLE);
            else if (m_unlocked_button.get_unlock_item_type() == ShopItemUnlocked.UnlockTypes.UNLOCK_JOYSTICK)
                MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_JOYSTICK_AVAILABLE);
            else if (m_unlocked_button.get_unlock_item_type() == ShopItemUnlocked.UnlockTypes.UNLOCK_MACHINE_FRAMES)
                MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_MACHINE_ITEM_AVAILABLE);
            else
                Debug.Log("Shop item has no unlock type.");
        }
    }

    public void set_item_purchased(bool purchased)
	{
		m_purchased = purchased;

        if (m_unlocks_once && m_unlocked_button)
        {
		
		    // When purchased, this button and its children hide and the paired unlocked button
		    // shows with the icons; when unpurchased, the reverse happens.
		    gameObject.SetActiveRecursively(!purchased);
            m_unlocked_button.set_active(purchased);
		    m_unlocked_button.gameObject.SetActiveRecursively(purchased);

            if (purchased)
            {
                m_unlocked_button.init(m_icons, m_render_depth_value);
            }
        }
	}
	
	public bool is_item_level_locked()
	{
		return m_level_locked;	
	}
	public bool is_item_trade_locked()
	{
		return m_trade_in_level_locked;
	}
	
	public bool has_collection_set_attached()
	{
		return m_collection_set_to_check_trade_in_level_of != null;	
	}
	
	public void shop_open_set_up(int player_level)
	{
		// Recomputed on each call from the passed player level. For example, level 4 against a
		// requirement of 5 locks the item, and level 5 does not.
		m_level_locked = (player_level < m_level_item_unlocks); 
		
		if(m_collection_set_to_check_trade_in_level_of)
		{
			// Without a collection set, this flag keeps its previous value, which is false unless
			// it was set earlier.
			m_trade_in_level_locked = m_collection_set_to_check_trade_in_level_of.current_trade_in_level() + 1 < m_trade_in_level_item_unlocks;
		}
		
		if((m_level_locked) || (m_trade_in_level_locked))
		{
			if(m_level_locked_icon)
			{
				// Either lock clears stay_disabled on the lock icon; when both locks are clear,
				// the flag is set so the icon stays off.
				m_level_locked_icon.stay_disabled = false;
			}
		}
		else if(m_level_locked_icon)
		{
			m_level_locked_icon.stay_disabled = true;
		}
	}
	
	/// <summary>
	/// Pulses the lock icon's alpha, and its text's alpha on black, between 1.0 and 0.2, reversing
	/// direction every 2.5 seconds of fixed updates. It loops while the running flag stays set. A
	/// second start while one is running exits at once.
	/// </summary>
	private IEnumerator locked_icon_fade_coroutine()
	{
        if (m_locked_icon_fade_coroutine_running)
            yield break;

        m_locked_icon_fade_coroutine_running = true;

		float start = 1.0f;
		float end = 0.2f;
		while (m_locked_icon_fade_coroutine_running)
		{
			float t = 0.0f;
			while (t < 1.0f)
			{
				float alpha = Mathf.Lerp(start, end, t);
				Color temp_color = new Color(m_level_locked_icon.renderer.material.color.r,
                    m_level_locked_icon.renderer.material.color.g,
                    m_level_locked_icon.renderer.material.color.b,
                    alpha);
				m_level_locked_icon.renderer.material.color = temp_color;
				temp_color = new Color(0.0f, 0.0f, 0.0f, alpha);
				if(m_level_locked_text_mesh)
				{
					m_level_locked_text_mesh.renderer.material.color = temp_color;
				}
				
				yield return new WaitForFixedUpdate();
				
				// t advances after the yield, so the last alpha written in a sweep is just short
				// of the end value when start and end swap.
				t += Time.fixedDeltaTime * LOCKED_ICON_FADE_HALF_PULSE_DURATION_INVERSE;
			}
			
			float temp = start;
			start = end;
			end = temp;
		}
		
	}

	public int get_level_item_unlocks()
	{
		return m_level_item_unlocks;	
	}

	public void set_level_item_unlocks(int new_level)
	{
		m_level_item_unlocks = new_level;
	}
	

	public UIButton get_shop_button()
	{
		return m_shop_button;
	}

    public string get_product_id()
    {
        // Amazon-unlocked builds take priority, then Amazon; every other platform gets the Android
        // id.
        if (Platforms.IsAmazonUnlocked)
        {
            return m_product_id_string_amazon_unlocked;
        }
        
        return Platforms.IsAmazon ? m_product_id_string_amazon : m_product_id_string_android;
    }
	
	public bool is_item_purchased()
	{
		return m_purchased;
	}
	
    public int get_number_of_consumables_gained()
    {
        return m_number_of_consumables_gained;
    }

	public bool uses_storekit()
	{
		return m_storekit_button;
	}

	public int get_currency_cost()
	{
		// Truncates toward zero, so a cost of 9.9 returns 9.
		return (int)m_currency_cost;
	}
	
	public void set_currency_cost(int new_cost)
	{
		m_currency_cost = new_cost;
	}

	public string get_product_name()
	{
		return m_product_name;
	}

	public IAP_purchase_type get_IAP_purchase_type()
	{
		return m_iap_purchase_type;
	}

	public int get_unlocked_index()
	{
		if(m_unlocked_button)
		{
			return m_unlocked_button.get_unlocked_item_index();
		}
		
		return -1;
	}

    public bool has_shared_time_limit()
    {
        return m_has_shared_time_limit;
    }

    public int get_unlocked_identifier()
    {
        if (m_unlocked_button)
        {
            return m_unlocked_button.get_unlocked_item_identifier();
        }

        return -1;
    }

    public bool does_unlock_once()
    {
        return m_unlocks_once;
    }

    public ShopItemUnlocked.UnlockTypes get_unlock_type()
    {
        if (m_unlocked_button)
            return m_unlocked_button.get_unlock_item_type();

        // Without a paired button, the type is read from the invoked method's name. A name
        // containing grabs wins over one containing energy, and anything else is UNLOCK_NONE.
        if (m_method_to_invoke.Contains("grabs"))
            return ShopItemUnlocked.UnlockTypes.UNLOCK_GRABS;

        if (m_method_to_invoke.Contains("energy"))
            return ShopItemUnlocked.UnlockTypes.UNLOCK_ENERGY;

        return ShopItemUnlocked.UnlockTypes.UNLOCK_NONE;
    }

    public string[] get_description()
    {
        return m_item_description;
    }
	public string get_description_consolidated()
	{
		// Joins the description lines with newlines. For example, the default three lines become
		// one string with two line breaks; an empty array gives null.
		if (m_item_description.Length > 0)
		{
			string temp_str = m_item_description[0];
			for(int i = 1; i < m_item_description.Length; i++)
			{
				temp_str += "\n" + m_item_description[i];
			}
			
			return temp_str;
		}
		
		return null;
	}

    public void invoke_method()
    {
        // Invoke calls the named method on that script after a zero delay, so the name must match
        // one of its methods exactly.
        if (m_script_with_method_to_invoke != null && m_method_to_invoke != "")
            m_script_with_method_to_invoke.Invoke(m_method_to_invoke, 0.0f);
	}

    public void turn_on()
    {
        if (m_unlocked_button)
        {
            m_unlocked_button.turn_on_off_item();
        }    
	}

	public void OnEnable()
	{
        // A purchased item hides itself again whenever it is enabled, so re-enabling a parent does
        // not bring back a bought button.
        if (m_purchased)
		{
            gameObject.SetActiveRecursively(false);
		}
	}

    public void SetActive(bool active)
    {
        if (m_icons != null)
        {
            for (int i = 0; i < m_icons.Length; ++i)
            {
                // Icons need at least two animations. Index 1 plays when active and index 0
                // otherwise; icons with fewer animations are left as they are.
                if (m_icons[i] && m_icons[i].animations.Length >= 2)
                {
                    if (active)
                        m_icons[i].PlayAnim(1);
                    else
                    {
                        m_icons[i].PlayAnim(0);
                    }
                }
            }
        }
    }

    public GameObject get_main_icon()
    {
        if (m_icons != null && m_icons.Length > 0 && m_icons[0] != null)
            return m_icons[0].gameObject;

        return null;
    }

    private void shrink_button_on_tap(ref POINTER_INFO p_info)
    {
        // A press shrinks the button to 90 percent of the cached scale. Release, tap and
        // release-off restore that scale, and other events leave it unchanged.
        switch (p_info.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                transform.localScale = m_cached_local_scale * BUTTON_SHRINK_FACTOR;
                break;
                
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                transform.localScale = m_cached_local_scale;
                break;
        }
    }

    public GameObject get_buy_button_object()
    {
        return m_buy_button_object;
    }
}
