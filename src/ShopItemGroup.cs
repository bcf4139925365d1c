/*
 * Groups ShopItemUnlocked buttons by an integer id in a static registry. It switches their icons
 * off together, or all but one of them, and can turn on the group's default. Groups are created on
 * demand by add_to_group and stay in s_groups until empty_static_variables clears the registry.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopItemGroup
{
    private int m_group_id;
    private ShopItemUnlocked m_default_item;
    private List<ShopItemUnlocked> m_shop_items = new List<ShopItemUnlocked>();

    private ShopItemGroup(int id)
    {
        m_group_id = id;
        // The constructor is private and adds the new group to the registry, so groups come only
        // from add_to_group and each one can be found by id.
        s_groups.Add(this);
    }

    static List<ShopItemGroup> s_groups = new List<ShopItemGroup>();

    ~ShopItemGroup()
    {
        s_groups.Remove(this);
    }

    public static ShopItemGroup add_to_group(ShopItemUnlocked shop_item, int group_id)
    {
        ShopItemGroup group = null;
        // Linear search: the first group with a matching id is reused, so one id maps to one group
        // as long as creation goes through here.
        foreach (ShopItemGroup iter in s_groups)
        {
            if (iter.m_group_id == group_id)
            {
                group = iter;
                break;
            }
        }
        if (group == null)
        {
            group = new ShopItemGroup(group_id);
        }

        // Adding the same item twice lists it twice; remove_shop_item then drops only one of those
        // entries.
        group.add_shop_item(shop_item);

        return group;
    }

    public static ShopItemGroup get_group(int group_id)
    {
        foreach (ShopItemGroup iter in s_groups)
        {
            if (iter.m_group_id == group_id)
                return iter;
        }

        return null;
    }

    public void add_shop_item(ShopItemUnlocked shop_item)
    {
        m_shop_items.Add(shop_item);
    }

    public void remove_shop_item(ShopItemUnlocked shop_item)
    {
        if (m_shop_items.Contains(shop_item))
            m_shop_items.Remove(shop_item);
    }

    public void deactivate_all()
    {
        foreach (ShopItemUnlocked iter in m_shop_items)
            iter.set_icons_active(false);
    }
    public void deactivate_all_but(ShopItemUnlocked shop_item)
    {
        foreach (ShopItemUnlocked iter in m_shop_items)
        {
            if (iter != shop_item)
                iter.set_icons_active(false);
        }
    }
    public void set_default(ShopItemUnlocked default_item)
    {
        m_default_item = default_item; 
    }
    public void activate_default()
    {
        if (m_default_item)
            m_default_item.set_icons_active(true);
    }

    public static void empty_static_variables()
    {
        s_groups.Clear();
    }
}
