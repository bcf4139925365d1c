// What buying an offer gives: made from the action's value in the offer data.
public abstract class IAPOfferAction
{
    // False when the value can't be read.
    public abstract bool initialize(string val);

    public abstract void unlock_from_purchase();
}
