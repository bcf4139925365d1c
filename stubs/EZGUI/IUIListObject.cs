// Stand-in for EZ GUI's IUIObject (anything that takes pointer input) and IUIListObject (an item
// of a UIScrollList).
using UnityEngine;

public interface IUIObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    void AddInputDelegate(EZInputDelegate del);
}

public interface IUIListObject : IUIObject
{
    // Edges in the item's local units, around its position.
    Vector2 TopLeftEdge { get; }
    Vector2 BottomRightEdge { get; }
}
