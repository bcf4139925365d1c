// Stand-in for EZ GUI's UIScrollList: a list of items (IUIListObject) laid out one after another
// along its orientation, from the start of its viewable area, itemSpacing apart. sceneItems are
// added before the first use. ScrollPosition (0..1) says how far the content is scrolled; a DRAG
// scrolls it by the drag delta (in the list's units) while touchScroll is on.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : ControlBase
{
    public enum ORIENTATION
    {
        HORIZONTAL,
        VERTICAL
    }

    public ORIENTATION orientation = ORIENTATION.VERTICAL;
    public Vector2 viewableArea;
    public float itemSpacing;
    public bool touchScroll = true;
    public GameObject[] sceneItems = new GameObject[0];

    private List<IUIListObject> m_items;
    private float m_scroll_position;
    private float m_content_extents;
    private IUIListObject m_selected_item;

    public int Count
    {
        get { return items().Count; }
    }

    // The length of the content along the orientation.
    public float ContentExtents
    {
        get
        {
            items();
            return m_content_extents;
        }
    }

    public float ScrollPosition
    {
        get { return m_scroll_position; }
        set { m_scroll_position = Mathf.Clamp01(value); }
    }

    public IUIListObject SelectedItem
    {
        get { return m_selected_item; }
        set { m_selected_item = value; }
    }

    public void ScrollListTo(float position)
    {
        ScrollPosition = position;
    }

    // Adds the object at the end, as a child of the list; its list item is on it or its first
    // descendant that has one.
    public void AddItem(GameObject obj)
    {
        items();
        add(obj);
        RepositionItems();
    }

    public void RemoveItem(IUIListObject item, bool destroy)
    {
        if (items().Remove(item))
        {
            if (destroy)
            {
                Destroy(item.gameObject);
            }
            if (m_selected_item == item)
            {
                m_selected_item = null;
            }
            RepositionItems();
        }
    }

    // The item at that index, or null.
    public IUIListObject GetItem(int index)
    {
        List<IUIListObject> list = items();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public void RepositionItems()
    {
        bool vertical = orientation == ORIENTATION.VERTICAL;
        float start = vertical ? viewableArea.y / 2f : -viewableArea.x / 2f;
        float edge = start;
        foreach (IUIListObject item in items())
        {
            // The item's leading edge goes at the running edge; vertical lists run downwards.
            if (vertical)
            {
                float y = edge - item.TopLeftEdge.y;
                item.transform.localPosition = new Vector3(0f, y, 0f);
                edge = y + item.BottomRightEdge.y - itemSpacing;
            }
            else
            {
                float x = edge - item.TopLeftEdge.x;
                item.transform.localPosition = new Vector3(x, 0f, 0f);
                edge = x + item.BottomRightEdge.x + itemSpacing;
            }
        }
        m_content_extents = m_items.Count == 0 ? 0f : Mathf.Abs(edge - start) - itemSpacing;
    }

    public override void OnInput(POINTER_INFO ptr)
    {
        base.OnInput(ptr);
        float play = ContentExtents - (orientation == ORIENTATION.VERTICAL ? viewableArea.y : viewableArea.x);
        if (controlIsEnabled && touchScroll && ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG && play > 0f)
        {
            // Dragging up (vertical) or left (horizontal) brings later items into view.
            float delta = orientation == ORIENTATION.VERTICAL ? ptr.inputDelta.y : -ptr.inputDelta.x;
            ScrollPosition += delta / play;
        }
    }

    private List<IUIListObject> items()
    {
        if (m_items == null)
        {
            m_items = new List<IUIListObject>();
            foreach (GameObject obj in sceneItems)
            {
                add(obj);
            }
            RepositionItems();
        }
        return m_items;
    }

    private void add(GameObject obj)
    {
        foreach (ControlBase control in obj.GetComponentsInChildren<ControlBase>(true))
        {
            if (control is IUIListObject)
            {
                obj.transform.parent = transform;
                m_items.Add((IUIListObject)control);
                return;
            }
        }
        Debug.LogError("UIScrollList: " + obj.name + " holds no list item.");
    }
}
