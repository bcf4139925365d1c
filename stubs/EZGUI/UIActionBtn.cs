// Stand-in for EZ GUI's UIActionBtn: a button whose shown state the game sets by index.
public class UIActionBtn : UIButton
{
    private int m_state;

    public void SetState(int state)
    {
        m_state = state;
    }
}
