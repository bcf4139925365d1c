// Stand-in for EZ GUI's SpriteRoot: the base of sprites and controls. Nothing is drawn; a sprite
// keeps its size (local units, centred on its position).
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
    public float width = 1f;
    public float height = 1f;

    public Vector2 TopLeftEdge
    {
        get { return new Vector2(-width / 2f, height / 2f); }
    }

    public Vector2 BottomRightEdge
    {
        get { return new Vector2(width / 2f, -height / 2f); }
    }
}
