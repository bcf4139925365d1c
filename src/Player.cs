/*
 * A single Player component tracks grabs (consumables), premium grabs, bonus currency, level and
 * XP, and stores them through SaveSystem. Per-scene values use keys of the form "scene<N>::name",
 * while the bonus currency and the zero-grab flags use shared "Player::" keys. Every change
 * updates the true value, raises the matching events, saves, and may start a coroutine that eases
 * a float display value toward the new total for the UI. Awake registers the singleton, init
 * supplies the managers and limits, and load_instance_data sets the scene number; before that
 * call, m_current_scene is 0, so saves go to "scene0" keys. When grabs reach zero, the
 * out-of-grabs screen is shown after a claw event and a delay, or after an interstitial ad is
 * dismissed.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour {

    // Currency Event Functions
    public delegate void CurrencyCallback(int amount_gained);

    // Leveling Event Functions
    public delegate void XPChangedDelegate(float xp_gained, float previous_xp_amount, float new_xp_amount_before_leveling_up, float current_xp_amount, float xp_to_next_level);
    public delegate void LevelChangedDelegate(int new_level, int xp_earned_over_last_level);    

    /// <summary>
    /// The reward source passed to on_grabs_gained_event; inside this class only FreeGrabs and IAP
    /// are chosen, and any other value comes from the reward_type argument callers pass.
    /// </summary>
    public enum GrabRewardType {
        OfflineRegen,
        OnlineRegen,
        DailyBonus,
        LevelUp,
        Mission,
        Prizeline,
        Gem,
        IAP,
        FreeGrabs
    }

    /// <summary>
    /// The amount is the value after any limit clamp, so it can be 0: with limit 50 and 55 grabs, a
    /// limited gain of 3 becomes Max(0, 50 - 55) = 0.
    /// </summary>
    public event Action<int, GrabRewardType> on_grabs_gained_event;

    /// <summary>
    /// Raised after every decrement and every non-premium increment; in the premium path it fires
    /// before the display count and the save are updated.
    /// </summary>
    public event Action on_consumables_changed_event;

    /// <summary>
    /// Raised once per level crossed inside gain_xp's loop, with the new level and the floored XP
    /// that level required.
    /// </summary>
    public event LevelChangedDelegate        on_level_changed_event;
    /// <summary>
    /// Raised once for each gain_xp call that gets past the guard, cap and zero-requirement checks.
    /// </summary>
    public event XPChangedDelegate           on_xp_gained_event;

    /// <summary>
    /// Gets the final level after all level-ups in one gain_xp call; on_gained_levels_event gets
    /// how many levels were crossed, and neither fires when no level was gained.
    /// </summary>
    public  event Action<int>                                on_level_gained_event;
    public  event Action<int>                                on_gained_levels_event;
    /// <summary>
    /// Carries the delta after any multiplier, with the source string.
    /// </summary>
    public  event Action<int, string>                        on_currency_earned_event;
    /// <summary>
    /// Carries the spent amount as a positive number, plus the source and the item bought.
    /// </summary>
    public  event Action<int, string, string>                on_currency_spent_event;
    /// <summary>
    /// Raised only by actually_spend_amount after its change call, whatever that call returned.
    /// </summary>
    public  event Action                                     m_on_currency_spent_event;
    /// <summary>
    /// Invoked only for earnings whose caller passes can_callback true; managed through the
    /// register/unregister methods.
    /// </summary>
    private event CurrencyCallback                           m_currency_gained;
    
    /// <summary>
    /// Also used as the delay before saved bonus XP is granted on load.
    /// </summary>
    private const float TIME_AFTER_GRAB_TO_SHOW_POPUP = 2.0f; // adding time in case we want to add an interstitial

    public delegate void LevelCallback(int cur_lvl, float exp_gained, float cur_exp, float max_exp);

    private LevelManager    m_level_manager;
    private LinkBtnManager  m_link_btn_mgr;
    /// <summary>
    /// Starts at 1; load_instance_data never lets a saved level below 1 through.
    /// </summary>
    private int             m_current_level              = 1;
    /// <summary>
    /// Set only by load_instance_data and used in most per-scene save keys.
    /// </summary>
    private int             m_current_scene;
    private float           m_current_xp;
    private int             m_current_consumables_count  = 40;
    private int             m_premium_consumables_count;
    /// <summary>
    /// The cap for increments made with use_limit; unlimited increments can push the count past it.
    /// </summary>
    private int             m_consumable_limit;
    private int             m_num_consumables_regened_offline;
    /// <summary>
    /// A float that the count-up coroutine eases toward the real count; the getter floors it, so
    /// 12.7 shows as 12.
    /// </summary>
    private float           m_current_consumable_display_count;

    [SerializeField]
    private int             m_starting_bonus_currency_amounts = 30;
    private int             m_bonus_currency                 = 30;
    private float           m_bonus_display_currency;
    /// <summary>
    /// The value the currency coroutine moves toward; it is rewritten on every change, so a running
    /// animation picks up the newest total.
    /// </summary>
    private int             m_bonus_currency_target_val      = -1;
    [SerializeField]
    private float           m_change_currency_delta_value    = .05f;
    private int             m_consumable_amount_target_val   = -1;
    [SerializeField]
    private float           m_change_consumable_amount_delta_value = .05f;

    /// <summary>
    /// Set on reaching zero only when a link button manager exists, and cleared once grabs are back
    /// to 10 or more; it drives the Facebook button.
    /// </summary>
    private bool            m_hit_zero_consumables;
    /// <summary>
    /// Once true, it stays true in the code below and is saved as "1".
    /// </summary>
    private bool            m_hit_zero_consumables_for_first_time;

    /// <summary>
    /// Keeps one currency animation loop at a time; later starts only retarget it.
    /// </summary>
    private bool            m_changing_bonus_currency;
    private bool            m_changing_consumable_amount;

    private static Player   s_instance;
    /// <summary>
    /// Static reentry flag: a gain_xp call made while another is inside its level loop (for
    /// example, from a level effect or level-changed handler) logs an error and is dropped.
    /// </summary>
    private static bool     s_gained_xp_guard = false;

    /// <summary>
    /// True from scheduling the out-of-grabs popup until it is actually attempted; exposed through
    /// is_waiting_for_popup_or_interstitial.
    /// </summary>
    private bool            m_waiting_for_popup_or_interstitial;
    /// <summary>
    /// At -1, the Time.time comparison passes from the start of the game.
    /// </summary>
    private float           m_time_before_can_show_interstitials = -1f;

    /// <summary>
    /// The first Player woken becomes the instance returned by get_instance; later ones log an
    /// error but stay alive.
    /// </summary>
    public void Awake() {
        if (!s_instance) {
            s_instance = this;
        } else {
            Debug.LogError("More than one Player in scene!");
        }
    }

    public static Player get_instance() {
        return s_instance;
    }

    /// <summary>
    /// Must run before load_instance_data, which uses the limit set here as a floor (init limit 50
    /// and saved limit 40 give 50) and the starting amount as the default count.
    /// </summary>
    public void init(LevelManager level_manager, LinkBtnManager link_btn_mgr, int consumable_limit, int consumable_starting_amount) {
        m_current_consumables_count = consumable_starting_amount;
        m_consumable_limit = consumable_limit;
        m_level_manager = level_manager;
        m_link_btn_mgr = link_btn_mgr;
    }

    public bool has_consumables() {
        return m_current_consumables_count > 0;
    }

    public int get_current_consumable_count() {
        return m_current_consumables_count;
    }

    public int get_current_consumable_display_count() {
        return Mathf.FloorToInt(m_current_consumable_display_count);
    }

    public int get_current_bonus_currency() {
        return m_bonus_currency;
    }

    public int get_current_bonus_display_currency() {
        return Mathf.FloorToInt(m_bonus_display_currency);
    }

    /// <summary>
    /// Clamps the count at 0. Every call that leaves 0 grabs re-enables the Facebook button and
    /// hooks the delayed out-of-grabs popup to the next claw drop or return.
    /// </summary>
    public void decrement_current_consumable(int amount) {
        this.m_current_consumables_count -= amount;
        if (m_current_consumables_count < 0) {
            m_current_consumables_count = 0;
        }

        if (m_current_consumables_count == 0) {
            if (!m_hit_zero_consumables_for_first_time) { 
                m_hit_zero_consumables_for_first_time = true;
            }

            // Show facebook button and special message in shop
            if (m_link_btn_mgr) {
                m_hit_zero_consumables = true;
                m_link_btn_mgr.enable("FacebookLinkBtn");
            }
            PrizeClawManager prize_claw_mgr = PrizeClawManager.get_instance();
            if (prize_claw_mgr) {
                // Both events use the same handler, which removes both hooks on the first one that
                // fires, so only one popup is scheduled.
                prize_claw_mgr.register_claw_event_handler(wait_to_show_out_of_consumables_screen, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
                prize_claw_mgr.register_claw_event_handler(wait_to_show_out_of_consumables_screen, PrizeClawManager.ClawEventEnum.CLAW_RETURNED);
            }
        }
        // The display is set at once, with no animation, so a spent grab shows right away; a
        // count-up still running is retargeted to the new count.
        m_current_consumable_display_count = m_current_consumables_count;
        m_consumable_amount_target_val = m_current_consumables_count;
        
        // Saved immediately under the current scene's key, so a spent grab persists even without a
        // later save_instance_data.
        SaveSystem.set_int("scene" + m_current_scene + "::m_current_consumable_count", m_current_consumables_count);

        if (on_consumables_changed_event != null) {
            on_consumables_changed_event();
        }
    }

    /// <summary>
    /// Runs on whichever claw event comes first. Invoke finds the target by method name, so
    /// renaming show_out_of_consumables_screen breaks the delayed call silently.
    /// </summary>
    private void wait_to_show_out_of_consumables_screen() {
        PrizeClawManager prize_claw_mgr = PrizeClawManager.get_instance();
        if (prize_claw_mgr) {
            prize_claw_mgr.unregister_claw_event_handler(wait_to_show_out_of_consumables_screen, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
            prize_claw_mgr.unregister_claw_event_handler(wait_to_show_out_of_consumables_screen, PrizeClawManager.ClawEventEnum.CLAW_RETURNED);
        }
           
        m_waiting_for_popup_or_interstitial = true;
        Invoke("show_out_of_consumables_screen", TIME_AFTER_GRAB_TO_SHOW_POPUP);
    }

    /// <summary>
    /// If an ad is up, it waits for the ad's dismissal and retries. Otherwise, it shows the screen
    /// only if the count is still 0, since grabs may have been gained during the delay. When an
    /// OutOfGrabs interstitial is allowed, it tries to show one and uses the after-pause variant of
    /// the screen.
    /// </summary>
    private void show_out_of_consumables_screen() {
        if (AdSystem.is_interstitial_active()) {
            AdSystem.OnInterstitialDismissedEvent += show_out_of_consumables_screen_after_interstitial;
        }
        else {
            m_waiting_for_popup_or_interstitial = false;

            if (m_current_consumables_count == 0) {
                GameUIManager game_UI_manager = GameUIManager.get_instance();
                if (game_UI_manager) {
                    if (Time.time > m_time_before_can_show_interstitials && AdSystemForPrizeClaw.can_show_interstitial(AdSystemForPrizeClaw.InterstitialPlacements.OutOfGrabs)) {
                        show_out_of_consumables_interstitial();
                        game_UI_manager.show_out_of_consumables_screen_after_pause();
                    }
                    else {
                        game_UI_manager.show_out_of_consumables_screen();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes before retrying, so one dismissal causes one retry; the retry can subscribe
    /// again if another interstitial is active.
    /// </summary>
    private void show_out_of_consumables_screen_after_interstitial() {
        AdSystem.OnInterstitialDismissedEvent -= show_out_of_consumables_screen_after_interstitial;
        show_out_of_consumables_screen();
    }

    public bool is_waiting_for_popup_or_interstitial() {
        return m_waiting_for_popup_or_interstitial;
    }

    /// <summary>
    /// Adds its own gates to the caller's: the grab timer must exceed the configured display time,
    /// and ads must not be permanently removed. The caller picks the after-pause screen whether or
    /// not these gates let the ad through.
    /// </summary>
    private void show_out_of_consumables_interstitial() {
        GameBase game_base = GameBase.get_instance();
        if (game_base && game_base.get_consumable_timer() > GameBase.get_play_haven_interstitial_display_time()) {                                
            GameUIManager game_UI_manager = GameUIManager.get_instance();
            if (game_UI_manager && !game_UI_manager.are_ads_permanently_removed() && Time.time > m_time_before_can_show_interstitials)
                AdSystemForPrizeClaw.show_interstitial(AdSystemForPrizeClaw.InterstitialPlacements.OutOfGrabs);
        }
    }

    /// <summary>
    /// Routes the reward to the scene saved under "TJLastGameLoaded" (default 0). For the current
    /// scene, it goes through the normal unlimited increment. Otherwise, it adds straight into that
    /// scene's saved count, with no events or display update; with saved 5 and amount 10, the
    /// stored value becomes 15. Without a GameBase instance, nothing happens.
    /// </summary>
    public void increment_current_consumable_from_tapjoy(int amount) {
        GameBase game_base = GameBase.get_instance();
        if (game_base) {
            if (SaveSystem.get_int("TJLastGameLoaded", 0) == game_base.get_scene_number()) {   // If we are in the right scene, add via regular means
                increment_current_consumable(amount, false, GrabRewardType.FreeGrabs);
                return;
            } else {                                                                        // else, add to what is saved to the other scene's grab count
                int saved_grab_count = SaveSystem.get_int("scene" + SaveSystem.get_int("TJLastGameLoaded", 0) + "::m_current_consumable_count", 0);
                saved_grab_count += amount;
                SaveSystem.set_int("scene" + SaveSystem.get_int("TJLastGameLoaded", 0) + "::m_current_consumable_count", saved_grab_count);
            }   
        }
    }

    /// <summary>
    /// Ignores zero or negative amounts. With use_limit, the gain is clamped to the space left
    /// (limit 50, count 48, amount 5 gives 2), and the regen sound and text pulse play even if the
    /// clamp leaves 0.
    /// </summary>
    public void increment_current_consumable(int amount, bool use_limit, GrabRewardType reward_type) {
        if (amount <= 0) {
            return;
        }

        if (use_limit) {
            if (m_current_consumables_count + amount > m_consumable_limit) {
                amount = Mathf.Max(0, m_consumable_limit - m_current_consumables_count);
            }

            SoundManager sound_mgr = SoundManager.get_instance();
            if (sound_mgr) {
                sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_GRAB_REGENERATED, false);
            }
            GameUIManager game_ui_manager = GameUIManager.get_instance();
            if (game_ui_manager) {
                game_ui_manager.pulsate_consumable_text();
            }
        }

        m_current_consumables_count += amount;
        
        if (on_grabs_gained_event != null) {
            on_grabs_gained_event(amount, reward_type);
        }

        // Hide the facebook button if it happens to be showing
        if (m_hit_zero_consumables && m_link_btn_mgr != null && m_current_consumables_count >= 10) {
            m_hit_zero_consumables = false;
            m_link_btn_mgr.hide_button("FacebookLinkBtn");
        }

        // Gains above one are eased through the coroutine; a single (or clamped-to-zero) gain
        // snaps the display at once.
        if (amount > 1) {
            StartCoroutine(change_consumable_amount(m_current_consumables_count));
        }
        else {
            m_current_consumable_display_count = m_current_consumables_count;
        }
        SaveSystem.set_int("scene" + m_current_scene + "::m_current_consumable_count", m_current_consumables_count);

        if (on_consumables_changed_event != null) {
            on_consumables_changed_event();
        }
    }

    /// <summary>
    /// The first positive gain while the premium count is 0 or less hooks
    /// decrement_premium_consumable to every claw lowering, so each drop uses one premium grab.
    /// With increment_total_grabs false, only the premium counter and the hook change, with no
    /// events or save, which is how load_instance_data restores saved premium grabs.
    /// </summary>
    public void increment_premium_consumables(int amount, bool increment_total_grabs) {
        if (amount > 0) {
            if (m_premium_consumables_count <= 0) {
                PrizeClawManager prize_claw_mgr = PrizeClawManager.get_instance();
                if (prize_claw_mgr) {
                    prize_claw_mgr.register_claw_event_handler(decrement_premium_consumable, PrizeClawManager.ClawEventEnum.CLAW_LOWERING);
                }
            }
            m_premium_consumables_count += amount;


            if (increment_total_grabs) {
                m_current_consumables_count += amount;
                
                if (on_grabs_gained_event != null) {
                    on_grabs_gained_event(amount, GrabRewardType.IAP);
                }

                if (on_consumables_changed_event != null)
                    on_consumables_changed_event();

                if (amount > 1) {
                    StartCoroutine(change_consumable_amount(m_current_consumables_count));
                }
                else {
                    m_current_consumable_display_count = m_current_consumables_count;
                }
                SaveSystem.set_int("scene" + m_current_scene + "::m_current_consumable_count", m_current_consumables_count);
                SaveSystem.set_int("scene" + m_current_scene + "::m_premium_consumable_count", m_premium_consumables_count);
            }
        }
    }

    /// <summary>
    /// Pairs with increment_premium_consumables: it removes the claw-lowering hook when the count
    /// reaches 0, so the next premium purchase registers it again.
    /// </summary>
    private void decrement_premium_consumable() {
        if (this.m_premium_consumables_count > 0) {
            m_premium_consumables_count -= 1;
            if (m_premium_consumables_count <= 0) {
                PrizeClawManager prize_claw_mgr = PrizeClawManager.get_instance();
                if (prize_claw_mgr) {
                    prize_claw_mgr.unregister_claw_event_handler(decrement_premium_consumable, PrizeClawManager.ClawEventEnum.CLAW_LOWERING);
                }
            }
        }
    }

    public int get_max_consumable_limit() {
        return m_consumable_limit;
    }

    /// <summary>
    /// No lower bound is applied, and the new limit is saved right away for the current scene.
    /// </summary>
    public void increment_max_consumable_limit(int increment_amount) {
        m_consumable_limit += increment_amount;
        SaveSystem.set_int("scene" + m_current_scene + "::max_consumables", m_consumable_limit);
    }

    /// <summary>
    /// The XP, level, counts and limit are stored per scene; the bonus currency and both zero flags
    /// use shared "Player::" keys, so every scene reads the same balance.
    /// </summary>
    public void save_instance_data(int scene) {
        SaveSystem.set_float("scene" + scene + "::m_current_xp", m_current_xp);
        SaveSystem.set_int  ("scene" + scene + "::m_current_level", m_current_level);
        SaveSystem.set_int  ("scene" + scene + "::m_current_consumable_count", m_current_consumables_count);
        SaveSystem.set_int  ("scene" + scene + "::m_premium_consumable_count", m_premium_consumables_count);
        SaveSystem.set_int  ("scene" + scene + "::max_consumables", m_consumable_limit);
        SaveSystem.set_int  ("Player::bonus_currency", m_bonus_currency);
        // bool.ToString gives "True" or "False", which is the exact text load_instance_data
        // compares against.
        SaveSystem.set_string("Player::hit_zero_consumables", m_hit_zero_consumables.ToString());
        SaveSystem.set_string("Player::hit_0_first", (m_hit_zero_consumables_for_first_time) ? "1" : "0");
    }

    /// <summary>
    /// Stores the scene first, so every later save uses its keys. Each read defaults to the value
    /// already held, which usually comes from init.
    /// </summary>
    public void load_instance_data(BonusManager bonus_mgr, GameClawz game_clawz, int scene) {
        this.m_current_scene = scene;
        m_current_xp                            = SaveSystem.get_float  ("scene" + scene + "::m_current_xp", m_current_xp);
        m_current_level                         = Mathf.Max(SaveSystem.get_int ("scene" + scene + "::m_current_level", m_current_level), 1);
        // Taking the Max means a saved limit can raise, but never lower, the limit passed to init.
        m_consumable_limit                      = Mathf.Max(SaveSystem.get_int ("scene" + m_current_scene + "::max_consumables", m_consumable_limit), m_consumable_limit);
        m_current_consumables_count             = SaveSystem.get_int ("scene" + scene + "::m_current_consumable_count", m_current_consumables_count);
        m_current_consumable_display_count      = m_current_consumables_count;
        m_hit_zero_consumables                  = SaveSystem.get_string ("Player::hit_zero_consumables", "False") == "True";
        m_hit_zero_consumables_for_first_time   = SaveSystem.get_string ("Player::hit_0_first", "0") == "1";
        int prem_count                        = Mathf.Max(SaveSystem.get_int ("scene" + scene + "::m_premium_consumable_count", m_premium_consumables_count), 0);
        // Goes through the increment path so the claw-lowering hook is registered for the restored
        // premium grabs; the saved count is added to whatever premium count is already held.
        this.increment_premium_consumables(prem_count, false);
        
        m_bonus_currency = SaveSystem.get_int("Player::bonus_currency", m_starting_bonus_currency_amounts);
        m_bonus_display_currency = m_bonus_currency;
        
        // Pending bonus XP for this scene is granted after the popup delay and then cleared by the
        // coroutine.
        int bonus_xp = SaveSystem.get_int("scene" + scene + "::bonus_xp", 0);
        if (bonus_xp > 0) {
            StartCoroutine(gain_bonus_xp_after_time(bonus_xp, TIME_AFTER_GRAB_TO_SHOW_POPUP, scene));
        }
    }

    /// <summary>
    /// The grant is not multiplied; the saved key is zeroed after gain_xp, which has already saved
    /// the new XP.
    /// </summary>
    private IEnumerator gain_bonus_xp_after_time(int bonus_xp, float time, int scene) {
        yield return new WaitForSeconds(time);
        gain_xp(bonus_xp, false);
        SaveSystem.set_int("scene" + scene + "::bonus_xp", 0);
    }

    /// <summary>
    /// With level 3, 80 XP, a gain of 50 and requirements of 100 then 150: XP becomes 130, the UI
    /// gets ratio 1.3, the level becomes 4 with event (4, 100), XP becomes 30, the UI gets 0.2, and
    /// the XP event reports (50, 80, 130, 30, 150).
    /// </summary>
    public void gain_xp(float gained_xp, bool can_be_double) {
        if (s_gained_xp_guard) {
            Debug.LogError("gain_xp called while guard was active!");
            return;
        }

        // The BonusManager multiplier is applied before the guard, so a dropped reentrant call
        // still reads it.
        if (can_be_double) {
            BonusManager bonus_mgr = BonusManager.get_instance();
            if (bonus_mgr) {
                gained_xp *= bonus_mgr.get_money_and_xp_multiplier();
            }
        }
        s_gained_xp_guard = true;

        if (!m_level_manager) {
            Debug.LogError("LevelManager not set up properly!");
            s_gained_xp_guard = false;
            return;
        }

        int level_cap = m_level_manager.get_level_cap();
        // At or above the cap, the gained XP is discarded and nothing is saved.
        if (m_current_level >= level_cap) {
            s_gained_xp_guard = false;
            return;
        }        
        float previous_xp = m_current_xp;
        m_current_xp += gained_xp;
        float new_xp_amount_before_leveling_up = m_current_xp;

        float xp_to_level_up = m_level_manager.get_xp_to_next(m_current_level); // XP to level up
        // A zero requirement would let the loop below subtract nothing forever, so the call exits
        // early.
        if (xp_to_level_up == 0) {
            s_gained_xp_guard = false;
            return;
        }
        int level_gained_count = 0;

        GameUIManager game_ui_manager = GameUIManager.get_instance();
        if (game_ui_manager) {
            float amt_ratio = m_current_xp / xp_to_level_up;
            game_ui_manager.gain_xp(amt_ratio, m_level_manager, m_current_level);
        }

        // One call can cross several levels, paying each level's requirement in turn.
        while (m_current_xp >= xp_to_level_up) {
            // The effect is keyed to the level being left, before the increment.
            m_level_manager.activate_level_effect(this, m_current_level);

            ++m_current_level;
            if (on_level_changed_event != null) {
                on_level_changed_event(m_current_level, Mathf.FloorToInt(xp_to_level_up));
            }

            // Called once per level, so a jump from 9 to 12 still passes through level 10.
            try_enable_link_button();

            m_current_xp -= xp_to_level_up;

            ++level_gained_count;

            // On reaching the cap, the leftover XP stays in m_current_xp and xp_to_level_up keeps
            // the last level's requirement.
            if (m_current_level >= level_cap) {
                break;
            }

            xp_to_level_up = m_level_manager.get_xp_to_next(m_current_level);

            if (game_ui_manager) {
                float amt_ratio = m_current_xp / xp_to_level_up;
                game_ui_manager.gain_xp(amt_ratio, m_level_manager, m_current_level);
            }
        }

        // Play an effect if we gained any amount of levels!
        if (level_gained_count > 0) {
            SoundManager sound_mgr = SoundManager.get_instance();
            if (sound_mgr) {
                sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_LEVEL_UP, false);
            }

            FXManager fx_mgr = FXManager.get_instance();
            if (fx_mgr) {                
                fx_mgr.activate_fx(FXManager.FXTypes.FX_LEVEL_UP, 0f, 0f, 0f);
            }
        }

        // The guard is released before the level and XP events, so their handlers can call gain_xp
        // again.
        s_gained_xp_guard = false;

        if (level_gained_count > 0) {
            if (on_level_gained_event != null) {
                on_level_gained_event(m_current_level);
            }
            if (on_gained_levels_event != null) {
                on_gained_levels_event(level_gained_count);
            }
        }

        if (on_xp_gained_event != null) {
            on_xp_gained_event(gained_xp, previous_xp, new_xp_amount_before_leveling_up, m_current_xp, xp_to_level_up);
        }
        // Every call that gets this far saves all the instance data for the current scene.
        save_instance_data(m_current_scene);
    }

    private void try_enable_link_button() {
        // Fires only at exactly level 10.
        if (m_current_level == 10 && m_link_btn_mgr != null) {
            m_link_btn_mgr.enable("MarketLinkBtn");
        }
    }

    public bool get_hit_zero_consumables() {
        return m_hit_zero_consumables;
    }

    public int get_current_level() {
        if (!m_level_manager) {
            Debug.LogError("LevelManager not set up properly!");
            return 0;
        }
        // Reports no level above the cap, and 0 when no LevelManager is set.
        return Mathf.Min(m_current_level, m_level_manager.get_level_cap());
    }

    public float get_current_xp() {
        if (!m_level_manager) {
            Debug.LogError("LevelManager not set up properly!");
            return 0f;
        }
        int level_cap = m_level_manager.get_level_cap();
        if (m_current_level < level_cap) {
            return m_current_xp;
        }

        // Max level, don't show anything.
        return m_level_manager.get_xp_to_next(level_cap - 1);
    }

    public float get_xp_to_next() {
        if (!m_level_manager) {
            Debug.LogError("LevelManager not set up properly!");
            return 0f;
        }

        int level_cap = m_level_manager.get_level_cap();
        if (m_current_level < level_cap) {
            return m_level_manager.get_xp_to_next(m_current_level);
        }

        // Max level, don't show anything.
        return m_level_manager.get_xp_to_next(level_cap - 1);
    }

    public float get_xp_ratio() {
        float total_xp_required = get_xp_to_next();
        // Avoids dividing by a zero requirement, returning an empty bar instead.
        if (total_xp_required < float.Epsilon) {
            return 0f;
        }

        return get_current_xp() / total_xp_required;
    }

    /// <summary>
    /// Writes through PlayerPrefs directly, not SaveSystem, storing the current time as two ints
    /// under per-scene keys.
    /// </summary>
    public static void set_log_off_time(int scene) {
        TimeHelper.TimeStruct time_struct = TimeHelper.get_current_time_struct();
        PlayerPrefs.SetInt("scene" + scene + "::last_logoff_top", time_struct.top_half);
        PlayerPrefs.SetInt("scene" + scene + "::last_logoff_bot", time_struct.bottom_half);
    }

    public int get_num_consumables_regenerated_offline() {
        return m_num_consumables_regened_offline;
    }

    public void register_bonus_currency_gained_callback(CurrencyCallback cb) {
        m_currency_gained += cb;
    }

    public void unregister_bonus_currency_gained_callback(CurrencyCallback cb) {
        m_currency_gained -= cb;
    }

//-------------------------------------
// Bonus Currency Functions
//-------------------------------------

    /*  1. Currency can be doubled from purchases, so some functions call with can_be_double set to true
        2. This function also can be told NOT to callback, because purchasing prizes has a specific callback
    */
    public bool change_current_bonus_currency(int delta, bool can_be_double, bool can_callback, string change_source_type, string item_bought = "") {        
        // Rejects any change that would take the balance below zero and returns false: with a
        // balance of 30, a delta of -40 changes nothing. A delta of 0 takes the spending branch
        // and raises a spent event of 0.
        if (m_bonus_currency + delta >= 0) {
            if (delta > 0) {
                // This will likely be unused, as multipliers only take effect when allowed from
                // The funtion calling this one.
                if (can_be_double) {
                    BonusManager bonus_mgr = BonusManager.get_instance();
                    if (bonus_mgr) {
                        // The multiplier is applied after the balance check, which does not matter
                        // here because the delta is positive.
                        delta *= bonus_mgr.get_money_and_xp_multiplier();
                    }
                }

                m_bonus_currency += delta;
                if (on_currency_earned_event != null)
                    on_currency_earned_event(delta, change_source_type);

                if (can_callback && m_currency_gained != null) {
                    m_currency_gained(delta);
                }

                GameUIManager game_ui_manager = GameUIManager.get_instance();
                if (game_ui_manager) {
                    game_ui_manager.pulsate_coin_count_text();                    
                }
            }
            else {
                m_bonus_currency += delta;
                if (on_currency_spent_event != null)
                    on_currency_spent_event(-delta, change_source_type, item_bought);
            }
            // If an animation is already running, this only retargets it.
            StartCoroutine(change_bonus_currency(m_bonus_currency));
            return true;
        }
        return false;
    }

    /// <summary>
    /// True whenever amount is no larger than the balance, so a zero or negative amount always
    /// passes.
    /// </summary>
    public bool can_spend_bonus_currency_amount(int amount) {
        if (amount > m_bonus_currency) {
            return false;
        }
        return true;
    }

    public void actually_spend_amount(int amount, string spend_source_type, string item_bought) {
        change_current_bonus_currency(-amount, false, true, spend_source_type, item_bought);
        if (m_on_currency_spent_event != null)
            m_on_currency_spent_event();
    }

    /// <summary>
    /// Eases the display value toward the target once per fixed update, moving a fraction of the
    /// remaining gap without overshooting. From 30 toward 130 at 0.05, it goes 35, 39.75, and so
    /// on, and stops once the display's ceiling (rising) or floor (falling) equals the target.
    /// Mathf.Sign(0) is 1, so a display already at the target ends at once.
    /// </summary>
    private IEnumerator change_bonus_currency(int target_val) {
        m_bonus_currency_target_val = target_val;

        // Don't want to start more than one coroutine, since it's based on a delta count
        if (m_changing_bonus_currency) {
            yield break;
        }

        m_changing_bonus_currency = true;

        GameUIManager game_ui_manager = GameUIManager.get_instance();
        if (game_ui_manager) {
            game_ui_manager.set_coin_sprite_animating(true);
        }                        

        while (true) {
            float delta = m_bonus_currency_target_val - m_bonus_display_currency;            

            // Check if we have reached the target
            if ((Mathf.Sign(delta) < 0 && Mathf.FloorToInt(m_bonus_display_currency) == m_bonus_currency_target_val)
           || (Mathf.Sign(delta) > 0 && Mathf.CeilToInt(m_bonus_display_currency) == m_bonus_currency_target_val)) {
                break;
            }
            
            // Drift towards the target amount
            m_bonus_display_currency += Mathf.Sign(delta) * Mathf.Min(m_change_currency_delta_value * Mathf.Abs(delta), Mathf.Abs(delta));
                                       
            yield return new WaitForFixedUpdate();
        }
        // Snapping to the exact target removes the fractional remainder left by the ceiling or
        // floor check.
        m_bonus_display_currency = m_bonus_currency_target_val;

        if (game_ui_manager) {
             game_ui_manager.set_coin_sprite_animating(false);            
             game_ui_manager.end_pulsate_coin_count_text();
        }
        
        m_changing_bonus_currency = false;
    }    

    /// <summary>
    /// The same easing as the currency animation, driven by m_change_consumable_amount_delta_value
    /// and without the coin sprite calls.
    /// </summary>
    private IEnumerator change_consumable_amount(int target_val) {
        m_consumable_amount_target_val = target_val;

        // Don't want to start more than one coroutine, since it's based on a delta count
        if (m_changing_consumable_amount) {
            yield break;
        }

        m_changing_consumable_amount = true;
        while (true) {
            float delta = m_consumable_amount_target_val - m_current_consumable_display_count;

            // Check if we have reached the target
            if ((Mathf.Sign(delta) < 0 && Mathf.FloorToInt(m_current_consumable_display_count) == m_consumable_amount_target_val)
           || (Mathf.Sign(delta) > 0 && Mathf.CeilToInt(m_current_consumable_display_count) == m_consumable_amount_target_val)) {
                break;
            }

            // Drift towards the target amount
            m_current_consumable_display_count += Mathf.Sign(delta) * Mathf.Min(m_change_consumable_amount_delta_value * Mathf.Abs(delta), Mathf.Abs(delta));

            yield return new WaitForFixedUpdate();
        }
        // Snaps to the target, which may have been replaced by later increments or by
        // decrement_current_consumable during the loop.
        m_current_consumable_display_count = m_consumable_amount_target_val;
        
        m_changing_consumable_amount = false;
    }

//-------------------------------------    
// CrossPromo
//-------------------------------------   
    public void redeem_crosspromo_points(int points) {

    }

//-------------------------------------    
// AdColony
//-------------------------------------
    public void redeem_adColony_points(int points) {
        // AdColony points become free grabs with no limit; zero or negative points are ignored by
        // the increment.
        increment_current_consumable(points, false, GrabRewardType.FreeGrabs);
    }
}
