// Stand-in for UnityEngine's YieldInstruction, Coroutine, WaitForSeconds, WaitForFixedUpdate and
// WaitForEndOfFrame. EngineCore resumes a coroutine according to what it last yielded.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Child }

        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_method;
        internal bool m_done;
        internal Wait m_wait;
        // When the wait began: frame number and phase tick; and the game time a WaitForSeconds ends.
        internal int m_frame;
        internal int m_tick;
        internal float m_until;
        // Coroutines waiting for this one to finish.
        internal List<Coroutine> m_waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
