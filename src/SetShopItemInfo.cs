/*
 * On start, fills each shop item's info panel with the rank values of the claw or joystick it
 * unlocks. The ItemInfo and ShopItemUnlocked components under this object are paired by their
 * position. m_is_claw_item picks whether the ranks come from PrizeClawManager or JoystickManager.
 * Both managers must exist, or nothing is filled.
 */
using UnityEngine;

public class SetShopItemInfo : MonoBehaviour
{
    [SerializeField]
    private bool m_is_claw_item = true;

    void Start()
    {
        ItemInfo[] items
            = gameObject.GetComponentsInChildren<ItemInfo>();
        ShopItemUnlocked[] unlocks = gameObject.GetComponentsInChildren<ShopItemUnlocked>();

        if (items.Length == 0)
        {
            Debug.Log("No ClawItemInfo on any of the Claw Shop Shopbuttons object");
            return;
        }
        if (unlocks.Length == 0)
        {
            Debug.Log("No ShopItemUnlocked scripts found in the claw shop.");
            return;
        }

        PrizeClawManager prize_claw_manager = PrizeClawManager.get_instance();
        if(!prize_claw_manager)
        {
            Debug.Log("PrizeClawManager is null");
            return;
        }

        JoystickManager joystick_manager = JoystickManager.get_instance();
        if (!joystick_manager)
        {
            Debug.Log("JoystickManager is null");
            return;
        }

        // j is the index of the current ShopItemUnlocked in unlocks, and so of the ItemInfo it
        // fills. It advances for every entry, including those whose unlocked item index is below
        // 0, so unlocks[2] always writes to items[2].
        int j = 0;
        foreach (ShopItemUnlocked shop_unlocked in unlocks)
        {
            if (shop_unlocked.get_unlocked_item_index() >= 0)
            {
                // Once unlocks outnumber items, the remaining entries have no panel, so the whole
                // method ends here.
                if (j >= items.Length)
                    return;

                if (m_is_claw_item)
                {
                    PrizeClaw claw = prize_claw_manager.get_prize_claw(shop_unlocked.get_unlocked_item_index());

                    if (claw)
                    {
                        items[j].set_strength_text(claw.get_strength_rank());
                        items[j].set_coin_increase_text(claw.get_coin_increase_rank());
                        items[j].set_stability_text(claw.get_stability_rank());
                    }
                }
                else
                {
                    // Joystick ranks come through the JoystickParent's joystick; a missing parent
                    // or joystick leaves that panel unchanged.
                    JoystickParent joystick_parent = joystick_manager.get_unlockable_joystick(shop_unlocked.get_unlocked_item_index());

                    if (joystick_parent)
                    {
                        Joystick joystick = joystick_parent.get_joystick();
                        if (joystick)
                        {
                            items[j].set_accuracy_text(joystick.get_accuracy_rank());
                            items[j].set_xp_increase_text(joystick.get_xp_increase_rank());
                            items[j].set_energy_regen_text(joystick.get_energy_regen_rank());
                        }
                    }
                }
            }
            j++;
        }
    }
}
