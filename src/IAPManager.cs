/*
 * Builds the store's offer list in initialize by reading a comma-separated offer file under the
 * application's base directory and turning each action field into an instance of the
 * IAPOfferAction subclass whose IAPOfferActionName matches it. After loading, it marks itself
 * ready and restores entitlements for products the billing store reports as owned. Offers are then
 * looked up by name or product id, and IAPOffer calls back into report_purchase_successful or
 * report_purchase_failed, which raise the matching events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// The store's offers, read from the offer data shipped with the game, and the outcome of their purchases.
public class IAPManager : Singleton<IAPManager>
{
    // One offer a line: name, product id, price, then its actions, each an action name and its value.
    private const string OFFERS_FILE = "Data/iap_offers.txt";

    public event Action<IAPOffer> on_purchase_successful_event;
    // The argument is the store's error.
    public event Action<string> on_purchase_failed_event;

    private readonly List<IAPOffer> m_offers = new List<IAPOffer>();
    /// <summary>
    /// False until initialize has read the offer file; nothing here sets it back to false.
    /// </summary>
    private bool m_ready_for_purchases = false;

    public bool ReadyForPurchases
    {
        get { return m_ready_for_purchases; }
    }

    /// <summary>
    /// A new list on each call, in file order, so a caller can change it without touching the
    /// offers.
    /// </summary>
    public List<string> all_offer_ids
    {
        get
        {
            List<string> offer_ids = new List<string>();
            foreach (IAPOffer offer in m_offers)
            {
                offer_ids.Add(offer.OfferId);
            }
            return offer_ids;
        }
    }

    public void initialize()
    {
        // A second start reads the offers again.
        m_offers.Clear();
        // Each action is made from the class named for it with IAPOfferActionName.
        Dictionary<string, Type> action_types = new Dictionary<string, Type>();
        // Only the assembly that declares IAPOfferAction is scanned; when two classes share an
        // action name, whichever GetTypes returns last wins.
        foreach (Type type in typeof(IAPOfferAction).Assembly.GetTypes())
        {
            IAPOfferActionNameAttribute action_name = type.GetCustomAttribute<IAPOfferActionNameAttribute>();
            // The attribute alone is not enough: the class must also derive from IAPOfferAction,
            // or the cast when creating it would fail.
            if (action_name != null && typeof(IAPOfferAction).IsAssignableFrom(type))
            {
                action_types[action_name.Name] = type;
            }
        }
        foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, OFFERS_FILE)))
        {
            // A # counts only as the line's first character; a # after leading spaces is not
            // skipped.
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] fields = line.Split(',');
            IAPOffer offer = new IAPOffer(fields[0].Trim(), fields[1].Trim(), fields[2].Trim());
            for (int i = 3; i < fields.Length; ++i)
            {
                // Splits at the first space only: "Coins 500" gives the name "Coins" and the value
                // "500", so a value may hold spaces, and an action with no space gets an empty
                // value.
                string[] action_text = fields[i].Trim().Split(new char[] { ' ' }, 2);
                Type action_type;
                if (!action_types.TryGetValue(action_text[0], out action_type))
                {
                    // A bad action is logged and dropped, but its offer is still added with its
                    // other actions.
                    Debug.LogError("IAPManager: offer " + offer.Name + " has the unknown action " + action_text[0]);
                    continue;
                }
                IAPOfferAction action = (IAPOfferAction)Activator.CreateInstance(action_type);
                if (!action.initialize(action_text.Length > 1 ? action_text[1] : string.Empty))
                {
                    Debug.LogError("IAPManager: offer " + offer.Name + " has the unreadable action " + fields[i].Trim());
                    continue;
                }
                offer.add_action(action_text[0], action);
            }
            m_offers.Add(offer);
        }
        m_ready_for_purchases = true;

        // Only entitlement actions are restored for owned products; consumables are not given
        // again.
        List<string> owned_products = BillingStore.get_owned_products();
        foreach (IAPOffer offer in m_offers)
        {
            if (owned_products.Contains(offer.OfferId))
            {
                offer.restore_entitlements();
            }
        }
    }

    public IAPOffer get_offer_by_name(string name)
    {
        // Find returns null when no offer matches; with duplicate names, the first in file order
        // is returned.
        return m_offers.Find(offer => offer.Name == name);
    }

    public IAPOffer get_offer_by_offer_id(string offer_id)
    {
        return m_offers.Find(offer => offer.OfferId == offer_id);
    }

    public void report_purchase_successful(IAPOffer offer)
    {
        // With no listener the report is dropped.
        if (on_purchase_successful_event != null)
        {
            on_purchase_successful_event(offer);
        }
    }

    public void report_purchase_failed(string error)
    {
        if (on_purchase_failed_event != null)
        {
            on_purchase_failed_event(error);
        }
    }
}
