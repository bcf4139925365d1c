/*
 * Holds one transform edit for AndroidResizeManager: a vector applied as local position or local
 * scale after m_start_later_seconds seconds, or at once when that value is not positive.
 */
using UnityEngine;

public class Change : MonoBehaviour {

	public enum ChangeType
	{
		LocalPosition,
		LocalScale,
	}

	[SerializeField] private ChangeType m_change_type;
	[SerializeField] private Vector3 m_change_values;
	[SerializeField] private float m_start_later_seconds;

	public ChangeType get_change_type()
	{
		return m_change_type;
	}

	public Vector3 get_change_values()
	{
		return m_change_values;
	}

	public float get_start_later()
	{
		return m_start_later_seconds;
	}
}
