// Part of the services' stand-ins: a device's service answers after the call that asked it has returned, so each
// answer here runs on the next frame update, from a hidden object that then goes away.
using System;
using UnityEngine;

internal class ServiceAnswer : MonoBehaviour
{
	private Action m_answer;

	public static void next_frame( string service, Action answer )
	{
		new GameObject( service ).AddComponent<ServiceAnswer>().m_answer = answer;
	}

	void Update()
	{
		Destroy( gameObject );
		m_answer();
	}
}
