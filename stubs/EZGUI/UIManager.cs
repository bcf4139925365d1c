// Stand-in for EZ GUI's UIManager: the input manager component. Its dragThreshold (pixels) is the
// smallest move EZGUIHost.send delivers as a DRAG.
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public float dragThreshold = 8f;
}
