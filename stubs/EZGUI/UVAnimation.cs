// Stand-in for EZ GUI's UVAnimation: one sprite animation, a number of frames shown at a frame
// rate, once or looping.
using System;

[Serializable]
public class UVAnimation
{
    public int frameCount = 1;
    public float framerate = 15f;
    public bool loop;

    public int GetFrameCount()
    {
        return frameCount;
    }
}
