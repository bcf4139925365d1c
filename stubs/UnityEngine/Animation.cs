// Stand-in for UnityEngine's Animation and AnimationState: named clips with lengths (added by the host with
// AddClip), played one at a time; a clip's time advances with game time and it stops at its end, where
// normalizedTime stays at 1 until it is stopped or played again.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public sealed class AnimationState
    {
        internal string m_name;
        internal float m_length;
        internal float m_time;
        internal bool m_playing;

        public float normalizedTime
        {
            get { return m_length > 0f ? m_time / m_length : (m_playing ? 0f : 1f); }
        }
    }

    public class Animation : Behaviour
    {
        private List<AnimationState> m_states = new List<AnimationState>();

        // Host: a clip of that name and length in seconds; the first one added is the default clip.
        public void AddClip(string name, float length)
        {
            AnimationState s = new AnimationState();
            s.m_name = name;
            s.m_length = length;
            m_states.Add(s);
        }

        public AnimationState this[string name]
        {
            get { return m_states.Find(s => s.m_name == name); }
        }

        public int GetClipCount()
        {
            return m_states.Count;
        }

        public bool Play()
        {
            return m_states.Count > 0 && Play(m_states[0].m_name);
        }

        // Stops the other clips; a clip already playing goes on, a finished one starts again.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState s in m_states)
            {
                if (s != state && s.m_playing)
                {
                    s.m_playing = false;
                    s.m_time = 0f;
                }
            }
            if (!state.m_playing && state.m_time >= state.m_length)
            {
                state.m_time = 0f;
            }
            state.m_playing = true;
            return true;
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.m_playing = false;
                s.m_time = 0f;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.m_playing;
        }

        internal override void engine_update()
        {
            foreach (AnimationState s in m_states)
            {
                if (s.m_playing)
                {
                    s.m_time += Time.deltaTime;
                    if (s.m_time >= s.m_length)
                    {
                        s.m_time = s.m_length;
                        s.m_playing = false;
                    }
                }
            }
        }
    }
}
