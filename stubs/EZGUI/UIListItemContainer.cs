// Stand-in for EZ GUI's UIListItemContainer: an object holding other controls that is one item of
// a UIScrollList (its size comes from width/height).
public class UIListItemContainer : ControlBase, IUIListObject
{
}
