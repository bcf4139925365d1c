// Stand-in for EZ GUI's UIPanelBase and UIPanel: a panel shown and hidden with its children (the panel
// managers inside it still showing only their current panels), or, where the scene leaves deactivateAllOnDismiss
// off, with its children keeping their own state. A bring-in transition shows it and ends
// at its next Update; a dismiss transition hides it and ends at once. Delegates added with
// AddTempTransitionDelegate fire once, when the next transition ends.
using UnityEngine;

public class UIPanelBase : ControlBase
{
    public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

    // Set by the scene.
    public bool deactivateAllOnDismiss = true;

    private TransitionCompleteDelegate m_temp_delegates;
    // The running transition, or null.
    private EZTransition m_transition;

    public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
    {
        m_temp_delegates += del;
    }

    public void StartTransition(UIPanelManager.SHOW_MODE mode)
    {
        m_transition = new EZTransition();
        if (mode == UIPanelManager.SHOW_MODE.BringInForward && !deactivateAllOnDismiss)
        {
            gameObject.active = true;
        }
        else if (mode == UIPanelManager.SHOW_MODE.BringInForward)
        {
            gameObject.SetActiveRecursively(true);
            // The panel managers inside it still show only their current panels.
            foreach (UIPanelManager manager in GetComponentsInChildren<UIPanelManager>())
            {
                manager.hide_others();
            }
        }
        else
        {
            hide();
            end_transition();
        }
    }

    internal void hide()
    {
        if (deactivateAllOnDismiss)
        {
            gameObject.SetActiveRecursively(false);
        }
        else
        {
            gameObject.active = false;
        }
    }

    private void Update()
    {
        if (m_transition != null)
        {
            end_transition();
        }
    }

    private void end_transition()
    {
        EZTransition transition = m_transition;
        TransitionCompleteDelegate temp_delegates = m_temp_delegates;
        m_transition = null;
        m_temp_delegates = null;
        if (temp_delegates != null)
        {
            temp_delegates(this, transition);
        }
    }
}

public class UIPanel : UIPanelBase
{
}
