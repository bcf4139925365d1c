// Stand-in for EZ GUI's UIBtnChangePanel: on a tap, brings in the named panel (or dismisses the
// current one) on its panel manager, or on UIPanelManager.instance when it has none.
public class UIBtnChangePanel : UIButton
{
    public enum ChangeType
    {
        BringIn,
        Dismiss
    }

    public ChangeType changeType;
    public UIPanelManager panelManager;
    public string panel = "";

    protected override void on_tap()
    {
        base.on_tap();
        UIPanelManager manager = panelManager ? panelManager : UIPanelManager.instance;
        if (!manager)
        {
            return;
        }
        if (changeType == ChangeType.BringIn)
        {
            manager.BringIn(panel);
        }
        else
        {
            manager.Dismiss();
        }
    }
}
