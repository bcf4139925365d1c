using System;
using UnityEngine;

// Counts the player's sessions and passes on the application's pause, resume and quit. The Boot scene holds it
// and it stays across scene loads.
public class SessionManager : MonoBehaviour
{
    private const string NUM_SESSIONS_KEY = "SessionManager::num_sessions_played";

    // The argument tells whether the next resume starts a new session.
    public static event Action<bool> OnApplicationPauseEvent;
    // The argument tells whether this resume started a new session.
    public static event Action<bool> OnApplicationResumeEvent;
    public static event Action OnApplicationQuitEvent;

    // While set, coming back to the game counts as a new session; an ad on screen clears it.
    public static bool start_new_session_on_resume = true;

    public static int num_sessions_played
    {
        get { return SaveSystem.get_int(NUM_SESSIONS_KEY, 0); }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        start_new_session();
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            if (OnApplicationPauseEvent != null)
            {
                OnApplicationPauseEvent(start_new_session_on_resume);
            }
            return;
        }
        bool new_session = start_new_session_on_resume;
        if (new_session)
        {
            start_new_session();
        }
        if (OnApplicationResumeEvent != null)
        {
            OnApplicationResumeEvent(new_session);
        }
    }

    private void OnApplicationQuit()
    {
        if (OnApplicationQuitEvent != null)
        {
            OnApplicationQuitEvent();
        }
    }

    private void start_new_session()
    {
        SaveSystem.set_int(NUM_SESSIONS_KEY, num_sessions_played + 1);
    }
}
