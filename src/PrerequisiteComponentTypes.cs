/*
 * Maps prerequisite kinds to their classes by position: each enum value's ordinal matches its
 * entry in s_prerequisite_types, so both must keep the same order.
 */
using UnityEngine;

public abstract class PrerequisiteComponentTypes
{
    public enum PrerequisiteTypes
    {
        Level,
        UnlockedItem,
        ItemPurchased,
        Currency,
        Purchasing
    }
    
    public static System.Type[] s_prerequisite_types = 
    {
        typeof(LevelPrerequisite),
        typeof(UnlockedItemPrerequisite),
        typeof(ItemPurchasedPrerequisite),
        typeof(CurrencyPrerequisite),
        typeof(PurchasingPrerequisite),
    };
}
