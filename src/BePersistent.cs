/*
 * Keeps its GameObject alive when a new scene loads, from Awake onward.
 */
using UnityEngine;

public class BePersistent : MonoBehaviour
{
	void Awake()
	{
		Object.DontDestroyOnLoad(gameObject);
	}
}
