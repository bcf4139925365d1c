// Stand-in for EZ GUI's UIProgressBar: a bar filled to Value, kept within 0..1.
using UnityEngine;

public class UIProgressBar : ControlBase
{
    private float m_value;

    public float Value
    {
        get { return m_value; }
        set { m_value = Mathf.Clamp01(value); }
    }
}
