// Stand-in for EZ GUI's UIListButton: a button that is an item of a UIScrollList (its size comes
// from width/height).
public class UIListButton : UIButton, IUIListObject
{
}
