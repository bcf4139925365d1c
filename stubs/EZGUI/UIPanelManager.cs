// Stand-in for EZ GUI's UIPanelManager: switches between its panels (the UIPanelBase components on
// its direct children, in child order), one current panel at a time. At Start the panels other
// than initialPanel are hidden and the manager becomes `instance`. Nothing is animated, so the
// menu direction changes nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
    public enum MENU_DIRECTION
    {
        Forwards,
        Backwards,
        Auto,
        LEFT
    }

    public enum SHOW_MODE
    {
        BringInForward,
        DismissForward
    }

    private static UIPanelManager s_instance;
    // True while DismissImmediate dismisses: the panel is hidden without a transition.
    private bool m_immediate;

    // The panel shown at Start; none hides them all.
    public UIPanelBase initialPanel;
    protected UIPanelBase curPanel;

    // The last panel manager to start.
    public static UIPanelManager instance
    {
        get { return s_instance; }
    }

    public UIPanelBase CurrentPanel
    {
        get { return curPanel; }
    }

    private void Start()
    {
        s_instance = this;
        if (!curPanel)
        {
            curPanel = initialPanel;
        }
        hide_others();
    }

    // Hides the panels other than the current one (also when a panel holding this manager is brought in).
    internal void hide_others()
    {
        foreach (UIPanelBase panel in panels())
        {
            if (panel != curPanel)
            {
                panel.hide();
            }
        }
    }

    public void BringIn(string panel_name)
    {
        BringIn(panel_name, MENU_DIRECTION.Auto);
    }

    // Brings in the panel of that name (case-insensitive); an unknown name does nothing.
    public void BringIn(string panel_name, MENU_DIRECTION dir)
    {
        foreach (UIPanelBase panel in panels())
        {
            if (string.Equals(panel.name, panel_name, StringComparison.OrdinalIgnoreCase))
            {
                BringIn(panel, dir);
                return;
            }
        }
    }

    public void BringIn(UIPanelBase panel)
    {
        BringIn(panel, MENU_DIRECTION.Auto);
    }

    // The current panel is dismissed and the new one brought in; bringing in the current panel
    // does nothing here.
    public virtual void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
    {
        switch_to(panel);
    }

    public void Dismiss()
    {
        Dismiss(MENU_DIRECTION.Auto);
    }

    public virtual void Dismiss(MENU_DIRECTION dir)
    {
        switch_to(null);
    }

    // Dismisses the current panel through Dismiss(MENU_DIRECTION), without a transition.
    public void DismissImmediate()
    {
        m_immediate = true;
        Dismiss(MENU_DIRECTION.Auto);
        m_immediate = false;
    }

    // Brings in the panel after the current one; false at the last.
    public virtual bool MoveForward()
    {
        List<UIPanelBase> list = panels();
        int index = list.IndexOf(curPanel) + 1;
        if (index >= list.Count)
        {
            return false;
        }
        switch_to(list[index]);
        return true;
    }

    // Brings in the panel before the current one; false at the first or with none.
    public virtual bool MoveBack()
    {
        List<UIPanelBase> list = panels();
        int index = list.IndexOf(curPanel) - 1;
        if (index < 0)
        {
            return false;
        }
        switch_to(list[index]);
        return true;
    }

    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    private void switch_to(UIPanelBase panel)
    {
        if (panel == curPanel)
        {
            return;
        }
        if (curPanel && m_immediate)
        {
            curPanel.hide();
        }
        else if (curPanel)
        {
            curPanel.StartTransition(SHOW_MODE.DismissForward);
        }
        curPanel = panel;
        if (panel)
        {
            panel.StartTransition(SHOW_MODE.BringInForward);
        }
    }

    private List<UIPanelBase> panels()
    {
        List<UIPanelBase> list = new List<UIPanelBase>();
        foreach (Transform child in transform)
        {
            UIPanelBase panel = child.GetComponent<UIPanelBase>();
            if (panel)
            {
                list.Add(panel);
            }
        }
        return list;
    }
}
