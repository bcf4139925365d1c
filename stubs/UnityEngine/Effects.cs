// Stand-in for UnityEngine's ParticleEmitter, ParticleSystem, AudioSource, AudioClip and GUITexture:
// they keep their state; nothing is drawn or heard. An AudioSource plays until Stop or its clip's end.
using System;

namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        public bool enabled = true;
        public bool emit = true;
        public float minEmission = 50f;
        public float maxEmission = 50f;
        public float maxEnergy = 5f;
    }

    public class ParticleSystem : Component
    {
        // Playing emits particles; paused freezes them; Clear removes the live ones.
        [NonSerialized] private bool m_playing;
        [NonSerialized] private bool m_paused;
        [NonSerialized] private bool m_has_particles;

        public void Play()
        {
            m_playing = true;
            m_paused = false;
            m_has_particles = true;
        }

        public void Pause()
        {
            m_paused = true;
        }

        public void Clear()
        {
            m_has_particles = false;
        }
    }

    public class AudioClip : Object
    {
        private float m_length;

        // Host: a clip of that length in seconds.
        public AudioClip(string name, float length)
        {
            this.name = name;
            m_length = length;
        }

        public float length
        {
            get { return m_length; }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [NonSerialized] private float m_played;
        [NonSerialized] private bool m_playing;
        [NonSerialized] private AudioClip m_last_one_shot;

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void Play()
        {
            m_played = 0f;
            m_playing = clip != null;
        }

        public void Stop()
        {
            m_playing = false;
        }

        // A one-shot plays over the source's own clip and does not change isPlaying.
        public void PlayOneShot(AudioClip clip)
        {
            m_last_one_shot = clip;
        }

        internal override void engine_update()
        {
            if (m_playing)
            {
                m_played += EngineHost.frame_time;
                m_playing = clip != null && m_played < clip.length;
            }
        }
    }

    // Positioned as in Unity: its screen rectangle is transform.position (viewport units) and localScale
    // (fractions of the screen) plus pixelInset (pixels).
    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Rect pixelInset;

        public bool HitTest(Vector3 screenPosition)
        {
            Vector3 p = transform.position;
            Vector3 s = transform.localScale;
            Rect r = new Rect(p.x * Screen.width - s.x * Screen.width * 0.5f + pixelInset.x,
                p.y * Screen.height - s.y * Screen.height * 0.5f + pixelInset.y,
                s.x * Screen.width + pixelInset.width, s.y * Screen.height + pixelInset.height);
            return r.contains(screenPosition);
        }
    }
}
