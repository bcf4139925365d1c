/*
 * Drives a bonus button. A press asks BonusManager to activate this item's bonus type and, if it
 * is accepted, plays a one-shot activation animation over the button. init wires the button and
 * must run before set_button_enabled, which swaps between a level-locked overlay and the live
 * button and shows an unlock help tip once. That tip is tracked in m_unlocked_state, which the
 * save and load methods persist per scene.
 */
using System.Collections;

using UnityEngine;

public class BonusItem : MonoBehaviour 
{
	public enum ButtonStates
	{
		Normal = 0,
		Over,
		Active,
		Disabled,
	}
	
	[SerializeField] UIActionBtn m_button_script;
	[SerializeField] protected bool m_can_be_used_during_grab = true;
	[SerializeField] protected BonusManager.BonusTypes m_bonus_type;
	[SerializeField] GameObject	 m_level_locked_object;		//holds the sprite/objects that show when the player isn't yet the correct level
	[SerializeField] TextMesh	 m_level_locked_button_text;//text showing what level you need to unlock the button
	
	//static strings
	[SerializeField] string m_name;
	[SerializeField] string m_bonus_description;

	//For ad door (custom description based on bonus tier)
	[SerializeField] protected string[] m_custom_description;

	[SerializeField] int m_cost;
	[SerializeField] int m_level_unlocked;

	protected BonusManager m_bonus_manager;
	
	[SerializeField] SpriteBase m_trade_in_icon_prefab;

	PackedSprite m_activated_animation_sprite;
	
	//which collection this item is associated to
	int m_associated_collection_id;
	
	/// <summary>
	/// Zero until the unlock help tip has been shown; set_button_enabled raises it to 1.
	/// </summary>
	int m_unlocked_state;
	
	//
	// Methods
	//
	public void init(int id, BonusManager bonus_mgr)
	{
		m_associated_collection_id = id;

		//make sure the animated button item is turned off
		if (m_button_script)
		{
			// The button is given this method's name as a string, so renaming activate_bonus would
			// no longer match it.
			m_button_script.scriptWithMethodToInvoke = this;
			m_button_script.methodToInvoke = "activate_bonus";
			m_button_script.gameObject.SetActiveRecursively( true );

			PackedSprite[] packed_sprites = m_button_script.gameObject.GetComponentsInChildren<PackedSprite>();

			foreach (PackedSprite sprite in packed_sprites)
			{
				// Only the first matching child sprite is kept as the activation animation, and it
				// starts hidden until play_animation shows it.
				if (sprite.name.Contains("ctivate")) //need to look for both 'activate' and 'Activate'
				{
					m_activated_animation_sprite = sprite;
					m_activated_animation_sprite.gameObject.active = false;
					break;
				}
			}

		}

		//Check for level-locking
		if (m_level_locked_object!= null && m_level_locked_button_text)
		{
			// The overlay text shows the unlock level, and the overlay starts hidden until
			// set_button_enabled decides.
			m_level_locked_button_text.text = "" + m_level_unlocked;
			m_level_locked_object.gameObject.SetActiveRecursively(false);
		}

		m_bonus_manager = bonus_mgr;
	}
	 
	public virtual string get_trade_in_text(int trade_in_tier)
	{
		return null;
	}
	
	public virtual SpriteBase get_trade_in_icon_prefab(int trade_in_tier)
	{
		return m_trade_in_icon_prefab;
	}
	
	public virtual void activate_bonus() 
	{
		// The manager receives the inverse flag, meaning blocked during a grab, and the animation
		// plays only when the manager reports success.
		if (m_bonus_manager && m_bonus_manager.activate_bonus(m_bonus_type, !m_can_be_used_during_grab))
		{
			//play animation HERE
			if (m_activated_animation_sprite && !m_activated_animation_sprite.gameObject.active)
			{
				StartCoroutine(play_animation());
			}
		}
	}

	public virtual int get_num_trade_in_tiers()
	{
		return 1;
	}

	/// <summary>
	/// The base item has a single tier, so the tier is ignored here; BonusItemWithGenericReward
	/// overrides this to use it.
	/// </summary>
	public virtual void activate_bonus(int trade_in_level) 	//trade in level = for when the bonus can be purchased via multiple levels (2nd Phase Out, stronger Phase Out, etc)
	{
		activate_bonus();
	}

	IEnumerator play_animation()
	{
		if (m_activated_animation_sprite)
		{			
			// Hiding the button renderer below also tells set_button_enabled that an animation is
			// running.
			m_activated_animation_sprite.gameObject.active = true;
						
			//turn off the 'main' button sprite so we don't get any visual interference
			m_button_script.gameObject.renderer.enabled = false;
			
			//play the activation animation
			m_activated_animation_sprite.PlayAnim( 0 );
			
			while ( m_activated_animation_sprite.IsAnimating() )
			{
				yield return new WaitForEndOfFrame();
			}

			m_activated_animation_sprite.gameObject.active = false;
			
			m_button_script.gameObject.renderer.enabled = true;
		}
	}
	
	public string get_name()
	{
		return m_name;
	}
	
	public string get_bonus_description()
	{
		return m_bonus_description;
	}

	public string[] get_custom_description()
	{
		return m_custom_description;
	}

	public virtual string get_custom_description(int tier)
	{
		if (MathHelper.within(tier, 0, m_custom_description.Length))
		{
			return m_custom_description[tier];
		}

		return "";
	}

	public BonusManager.BonusTypes get_bonus_type()
	{
		return m_bonus_type;
	}
	
	public int get_associated_collection_id()
	{
		return m_associated_collection_id;
	}

	public int get_bonus_cost()
	{
		return m_cost;
	}

	public int get_level_unlocked()
	{
		return m_level_unlocked;
	}

	public bool set_button_enabled(bool enabled, int player_level)
	{
		if (m_button_script != null)
		{
			// The swap to the overlay runs only when the visuals are not already in their locked
			// form, so repeated calls don't re-toggle objects; with no overlay assigned, nothing
			// swaps.
			if (player_level < m_level_unlocked)
			{
				if (m_level_locked_object)
				{
					if (m_level_locked_object.gameObject.active == false || m_button_script.gameObject.active == true)
					{
						if (m_activated_animation_sprite)
						{
							m_activated_animation_sprite.gameObject.active = false;
						}

						m_level_locked_object.gameObject.SetActiveRecursively(true);
						m_button_script.gameObject.SetActiveRecursively(false);
					}
				}
			}
			else
			{
				// The tip fires once: m_unlocked_state is raised even when no GameUIManager
				// exists, and the bomb and laser sight types show no tip.
				if (0 == m_unlocked_state)
				{
					GameUIManager ui_mgr = GameUIManager.get_instance();

					if (ui_mgr)
					{
						switch(m_bonus_type)
						{
						case BonusManager.BonusTypes.BONUS_BOMB:
							break;

						case BonusManager.BonusTypes.BONUS_TOSS_A_PRIZE:
							ui_mgr.display_help_message( HelpTipItem.HelpItemTypes.UNLOCKED_TOSS_A_PRIZE );
							break;
							
						case BonusManager.BonusTypes.BONUS_MAGNET_CLAW:
							ui_mgr.display_help_message( HelpTipItem.HelpItemTypes.UNLOCKED_MAGNET_CLAW );
							break;

						case BonusManager.BonusTypes.BONUS_STRONG_CLAW:
							ui_mgr.display_help_message( HelpTipItem.HelpItemTypes.UNLOCKED_STRONG_ARM );
							break;

						case BonusManager.BonusTypes.BONUS_LASER_SIGHT:
							break;

						case BonusManager.BonusTypes.BONUS_PHASE_OUT:
							ui_mgr.display_help_message( HelpTipItem.HelpItemTypes.UNLOCKED_PHASE_OUT );
							break;

						case BonusManager.BonusTypes.BONUS_TRACTOR_BEAM:
							ui_mgr.display_help_message( HelpTipItem.HelpItemTypes.UNLOCKED_TRACTOR_BEAM );
							break;

						case BonusManager.BonusTypes.BONUS_BLACK_HOLE:
							ui_mgr.display_help_message( HelpTipItem.HelpItemTypes.UNLOCKED_BLACK_HOLE );
							break;
						}
					}

					m_unlocked_state ++;
				}

				if (m_level_locked_object)
				{
					if (m_level_locked_object.gameObject.active == true || m_button_script.gameObject.active == false)
					{
						// A disabled renderer means play_animation is mid-run, so the activation
						// sprite is left for it to finish.
						if (m_activated_animation_sprite && m_button_script.gameObject.renderer.enabled)
						{
							m_activated_animation_sprite.gameObject.active = false;
						}

						m_level_locked_object.gameObject.SetActiveRecursively(false);
						m_button_script.gameObject.SetActiveRecursively(true);
					}
				}

				m_button_script.controlIsEnabled = true;
				
				// Example: with unlock level 5 and player level 5, the button is set Active, or
				// Disabled when enabled is false; at player level 4 the overlay shows instead.
				if (enabled)
				{
					m_button_script.SetState((int)ButtonStates.Active);
				}
				else
				{
					m_button_script.SetState((int)ButtonStates.Disabled);
				}
			}
		}

		// The result depends only on the level check, so it holds even when no button script is
		// assigned.
		return player_level >= m_level_unlocked;
	}

	public void save_instance_data(int scene)
	{
		// The key joins scene, GameObject name and suffix with no separator, e.g. scene 2 and an
		// object named Bomb give Bonus_item::scene_2::Bombunlocked_state, so renaming the object
		// loses its saved state.
		SaveSystem.set_int("Bonus_item::scene_" + scene + "::" + name + "unlocked_state", m_unlocked_state);
	}

	public void load_instance_data(int scene)
	{
		// The current value is the default, so a missing key leaves the field unchanged.
		m_unlocked_state = SaveSystem.get_int("Bonus_item::scene_" + scene + "::" + name + "unlocked_state", m_unlocked_state);
	}
}
