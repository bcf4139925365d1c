// Stand-in for EZ GUI's POINTER_INFO and EZInputDelegate: one pointer event as a control and its
// input delegates receive it.
using UnityEngine;

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        PRESS,
        RELEASE,
        TAP,
        RELEASE_OFF,
        DRAG
    }

    public INPUT_EVENT evt;
    // The control the event was delivered to.
    public IUIObject targetObj;
    // True while the pointer is down (PRESS, DRAG).
    public bool active;
    // Pointer movement since the last event.
    public Vector3 inputDelta;
    public RaycastHit hitInfo;
}
