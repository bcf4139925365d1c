// An action that gives an amount of something used up in play, such as coins or grabs.
public abstract class IAPOfferActionConsumable : IAPOfferAction
{
    public abstract int get_num_consumables();
}
