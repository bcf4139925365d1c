// Stand-in for EZ GUI's control base (what its controls, panels and lists share): the input
// delegates, the enabled flag and the method called by name on a tap.
using System;
using System.Reflection;
using UnityEngine;

public abstract class ControlBase : SpriteRoot, IUIObject
{
    // A disabled control takes no input.
    public bool controlIsEnabled = true;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    private EZInputDelegate m_input_delegate;

    public void SetInputDelegate(EZInputDelegate del)
    {
        m_input_delegate = del;
    }

    public void AddInputDelegate(EZInputDelegate del)
    {
        m_input_delegate += del;
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        m_input_delegate -= del;
    }

    // The input delegates run first; on a tap the control's own action follows, then
    // methodToInvoke is called on scriptWithMethodToInvoke.
    public virtual void OnInput(POINTER_INFO ptr)
    {
        if (!controlIsEnabled)
        {
            return;
        }
        if (m_input_delegate != null)
        {
            m_input_delegate(ref ptr);
        }
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            on_tap();
            invoke_method();
        }
    }

    // The control's own action on a tap.
    protected virtual void on_tap()
    {
    }

    // As Unity's Invoke: the parameterless method of that name, of any access, on the script's
    // class or a base class.
    private void invoke_method()
    {
        if (!scriptWithMethodToInvoke || string.IsNullOrEmpty(methodToInvoke))
        {
            return;
        }
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = scriptWithMethodToInvoke.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo method = t.GetMethod(methodToInvoke, flags, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(scriptWithMethodToInvoke, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
        Debug.LogError("Trying to Invoke method: " + scriptWithMethodToInvoke.GetType().Name + "." + methodToInvoke + " couldn't be called.");
    }
}
