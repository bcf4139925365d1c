// Stand-in for EZ GUI's UIStateToggleBtn: a control with named states; a tap moves it to the next
// state unless one of its input delegates set a state during that input.
using UnityEngine;

public class UIStateToggleBtn : ControlBase
{
    public enum eButtonState
    {
        OFF,
        ON
    }

    public string[] states = { "Off", "On" };

    private int m_state;
    private bool m_state_set;

    public string StateName
    {
        get { return states[m_state]; }
    }

    public void SetToggleState(int state)
    {
        m_state = Mathf.Clamp(state, 0, states.Length - 1);
        m_state_set = true;
    }

    // The state of that name (case-insensitive); an unknown name is ignored.
    public void SetToggleState(string state_name)
    {
        for (int i = 0; i < states.Length; ++i)
        {
            if (string.Equals(states[i], state_name, System.StringComparison.OrdinalIgnoreCase))
            {
                SetToggleState(i);
                return;
            }
        }
    }

    public override void OnInput(POINTER_INFO ptr)
    {
        m_state_set = false;
        base.OnInput(ptr);
    }

    protected override void on_tap()
    {
        if (!m_state_set)
        {
            SetToggleState((m_state + 1) % states.Length);
        }
    }

    // Unity message. Nothing is drawn, so there is no state image to refresh; subclasses extend it.
    protected virtual void OnEnable()
    {
    }

    // Unity message: a destroyed toggle drops its input delegates and what they hold.
    public virtual void OnDestroy()
    {
        SetInputDelegate(null);
    }
}
