using System;

// The name an offer's data gives the action this class carries out, e.g. "Coins" in "Coins 500".
[AttributeUsage(AttributeTargets.Class)]
public class IAPOfferActionNameAttribute : Attribute
{
    private readonly string m_name;

    public IAPOfferActionNameAttribute(string name)
    {
        m_name = name;
    }

    public string Name
    {
        get { return m_name; }
    }
}
