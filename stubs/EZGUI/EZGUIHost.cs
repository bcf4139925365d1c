// Host-facing entry of the EZ GUI stand-in (no EZ GUI counterpart): the start program delivers
// pointer events here, as EZ GUI's input manager does after its raycast.
using UnityEngine;

public static class EZGUIHost
{
    // Delivers the event to the control on the first active scene object of that name that has an
    // enabled one. False if there is none (or a DRAG is shorter than UIManager's dragThreshold).
    public static bool send(string object_name, POINTER_INFO.INPUT_EVENT evt, Vector3 input_delta, Vector3 hit_point)
    {
        foreach (GameObject obj in EngineHost.scene_objects())
        {
            ControlBase control = obj.GetComponent<ControlBase>();
            if (obj.name != object_name || !obj.active || !control || !control.controlIsEnabled)
            {
                continue;
            }
            UIManager manager = (UIManager)Object.FindObjectOfType(typeof(UIManager));
            if (evt == POINTER_INFO.INPUT_EVENT.DRAG && manager && input_delta.magnitude < manager.dragThreshold)
            {
                return false;
            }
            POINTER_INFO ptr = new POINTER_INFO();
            ptr.evt = evt;
            ptr.targetObj = control;
            ptr.active = evt == POINTER_INFO.INPUT_EVENT.PRESS || evt == POINTER_INFO.INPUT_EVENT.DRAG;
            ptr.inputDelta = input_delta;
            ptr.hitInfo.point = hit_point;
            ptr.hitInfo.collider = obj.collider;
            control.OnInput(ptr);
            return true;
        }
        return false;
    }
}
