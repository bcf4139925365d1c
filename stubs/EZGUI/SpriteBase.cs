// Stand-in for EZ GUI's SpriteBase and PackedSprite: a sprite with animations that advance with
// time (Update) and end after their frames unless they loop. The first animation is current until
// another is played.
using UnityEngine;

public class SpriteBase : SpriteRoot
{
    public UVAnimation[] animations = new UVAnimation[0];

    private int m_anim_index;
    private int m_frame;
    private float m_frame_time;
    private bool m_animating;

    // Pauses or resumes the current animation.
    public bool Animating
    {
        get { return m_animating; }
        set { m_animating = value && GetCurAnim() != null; }
    }

    public UVAnimation GetCurAnim()
    {
        if (animations == null || m_anim_index < 0 || m_anim_index >= animations.Length)
        {
            return null;
        }
        return animations[m_anim_index];
    }

    public void PlayAnim(int index)
    {
        m_anim_index = index;
        m_frame = 0;
        m_frame_time = 0f;
        m_animating = GetCurAnim() != null;
    }

    // Stops and rewinds the current animation.
    public void StopAnim()
    {
        m_animating = false;
        m_frame = 0;
        m_frame_time = 0f;
    }

    public bool IsAnimating()
    {
        return m_animating;
    }

    public void SetCurFrame(int frame)
    {
        UVAnimation anim = GetCurAnim();
        if (anim != null)
        {
            m_frame = Mathf.Clamp(frame, 0, anim.GetFrameCount() - 1);
            m_frame_time = 0f;
        }
    }

    private void Update()
    {
        UVAnimation anim = GetCurAnim();
        if (!m_animating || anim == null)
        {
            return;
        }
        m_frame_time += Time.deltaTime;
        // Each frame shows for 1/framerate seconds; after the last one the animation loops or ends.
        float step = 1f / anim.framerate;
        while (m_animating && m_frame_time >= step)
        {
            m_frame_time -= step;
            if (m_frame + 1 < anim.GetFrameCount())
            {
                ++m_frame;
            }
            else if (anim.loop)
            {
                m_frame = 0;
            }
            else
            {
                m_animating = false;
            }
        }
    }
}

public class PackedSprite : SpriteBase
{
}
