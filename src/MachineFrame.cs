/*
 * Frame component carrying a display name set in the inspector.
 */
using UnityEngine;

public class MachineFrame : MonoBehaviour 
{
	[SerializeField] 
	private string 							m_machine_frame_name = string.Empty;
	

	public void init()
	{
	}
	
	public string get_machine_name()
	{
		return this.m_machine_frame_name;
	}
}
