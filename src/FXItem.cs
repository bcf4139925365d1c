/*
 * Component with no members; it carries no data or behaviour.
 */
using UnityEngine;

public class FXItem : MonoBehaviour
{
	#region Static Data

	#endregion

	#region Serialized Data

	#endregion

	#region Instance Data
	#endregion

	#region Inherited Methods
	#endregion
}
