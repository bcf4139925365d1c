// One A/B-tested setting: its name in the A/B service and the value the game uses. The A/B service sends no
// values here, so the value is the default.
public class ABVariable<T>
{
    private readonly string m_name;
    private readonly T m_value;

    public ABVariable(string name, T default_value)
    {
        m_name = name;
        m_value = default_value;
    }

    public T Value
    {
        get { return m_value; }
    }
}
