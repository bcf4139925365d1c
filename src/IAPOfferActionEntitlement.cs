// An action that unlocks something for good, such as a machine or no ads.
public abstract class IAPOfferActionEntitlement : IAPOfferAction
{
    // Unlocks an entitlement the store says is owned; true when done.
    public abstract bool unlock_from_update();

    protected abstract bool is_entitlement_unlocked();

    public abstract string get_entitlement_description();

    // Unlocks the entitlement if it is not unlocked here yet.
    public void restore()
    {
        if (!is_entitlement_unlocked())
        {
            unlock_from_update();
        }
    }
}
