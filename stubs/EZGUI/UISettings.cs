// Stand-in for the UISettings component the shop disables on a copied icon: an empty component
// (only the inherited enabled flag).
using UnityEngine;

public class UISettings : MonoBehaviour
{
}
