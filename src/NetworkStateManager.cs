using System;
using UnityEngine;

// Whether the device can reach the internet, and an event when that changes. The Loading scene holds it on an
// object of its own: the first one keeps that object across scene loads and later copies remove themselves.
public class NetworkStateManager : MonoBehaviour
{
    // The argument is the new state: true when connected.
    public static event Action<bool> OnConnectedEvent;

    private static NetworkStateManager s_instance = null;

    public static bool isConnected
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    private bool m_was_connected;

    private void Awake()
    {
        if (s_instance != null)
        {
            Destroy(this);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_was_connected = isConnected;
    }

    private void Update()
    {
        bool connected = isConnected;
        if (connected != m_was_connected)
        {
            m_was_connected = connected;
            if (OnConnectedEvent != null)
            {
                OnConnectedEvent(connected);
            }
        }
    }
}
