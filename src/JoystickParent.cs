/*
 * Prefab root that hands JoystickManager the joystick it wraps.
 */
using UnityEngine;

public class JoystickParent : MonoBehaviour 
{
	[SerializeField] 
	private Joystick m_child_joystick;
	
	public Joystick get_joystick()
	{
		return this.m_child_joystick;
	}
}
