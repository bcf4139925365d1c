using UnityEngine;

// One touch on the screen in this frame.
public class TouchResult
{
    public Touch m_touch;

    public TouchResult(Touch touch)
    {
        m_touch = touch;
    }
}
