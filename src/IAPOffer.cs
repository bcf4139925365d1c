using System.Collections.Generic;

// An offer of the store: its name, product id, price and the actions buying it carries out.
public class IAPOffer
{
    private readonly string m_name;
    private readonly string m_offer_id;
    private readonly string m_price;
    private readonly List<IAPOfferAction> m_actions = new List<IAPOfferAction>();
    // Each consumable action's amount and each entitlement action's descriptions, by action name.
    private readonly Dictionary<string, int> m_consumable_info = new Dictionary<string, int>();
    private readonly Dictionary<string, List<string>> m_entitlement_info = new Dictionary<string, List<string>>();

    public IAPOffer(string name, string offer_id, string price)
    {
        m_name = name;
        m_offer_id = offer_id;
        m_price = price;
    }

    public string Name
    {
        get { return m_name; }
    }

    // The product id the store knows the offer by.
    public string OfferId
    {
        get { return m_offer_id; }
    }

    public string Price
    {
        get { return m_price; }
    }

    public Dictionary<string, int> consumable_info
    {
        get { return m_consumable_info; }
    }

    public Dictionary<string, List<string>> entitlement_info
    {
        get { return m_entitlement_info; }
    }

    public void add_action(string action_name, IAPOfferAction action)
    {
        m_actions.Add(action);
        IAPOfferActionConsumable consumable = action as IAPOfferActionConsumable;
        if (consumable != null)
        {
            int amount;
            m_consumable_info.TryGetValue(action_name, out amount);
            m_consumable_info[action_name] = amount + consumable.get_num_consumables();
        }
        IAPOfferActionEntitlement entitlement = action as IAPOfferActionEntitlement;
        if (entitlement != null)
        {
            if (!m_entitlement_info.ContainsKey(action_name))
            {
                m_entitlement_info[action_name] = new List<string>();
            }
            m_entitlement_info[action_name].Add(entitlement.get_entitlement_description());
        }
    }

    public bool has_entitlements()
    {
        return m_entitlement_info.Count > 0;
    }

    // Asks the store to sell the offer. The developer payload is for stores that carry one back; this one doesn't.
    public void purchase(string developer_payload = null)
    {
        BillingStore.purchase(m_offer_id, on_purchase_approved, on_purchase_failed);
    }

    // Unlocks the entitlements the store says are owned and aren't unlocked here.
    public void restore_entitlements()
    {
        foreach (IAPOfferAction action in m_actions)
        {
            IAPOfferActionEntitlement entitlement = action as IAPOfferActionEntitlement;
            if (entitlement != null)
            {
                entitlement.restore();
            }
        }
    }

    private void on_purchase_approved(string product_id)
    {
        foreach (IAPOfferAction action in m_actions)
        {
            action.unlock_from_purchase();
        }
        IAPManager.Instance.report_purchase_successful(this);
    }

    private void on_purchase_failed(string product_id, string error)
    {
        IAPManager.Instance.report_purchase_failed(error);
    }
}
