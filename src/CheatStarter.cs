/*
 * In debug builds, spawns the cheat menu prefab unless an object named CheatMenu already exists.
 */
using UnityEngine;

public class CheatStarter : MonoBehaviour 
{
	[SerializeField]
	private GameObject m_cheat_menu = null;

	//==============================
	private void Start () 
	{
		if ( GameObject.Find( "CheatMenu" ) == null &&
			 Debug.isDebugBuild )
		{
			Instantiate( m_cheat_menu );
		}
	}
}
