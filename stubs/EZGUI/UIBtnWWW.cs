// Stand-in for EZ GUI's UIBtnWWW: a button that opens its URL when tapped.
using UnityEngine;

public class UIBtnWWW : UIButton
{
    public string URL = "";

    protected override void on_tap()
    {
        base.on_tap();
        Application.OpenURL(URL);
    }
}
