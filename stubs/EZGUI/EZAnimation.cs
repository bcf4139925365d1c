// Stand-in for EZ GUI's EZAnimation: its easing functions.
public static class EZAnimation
{
    // Quadratic ease-in: start at time 0, start + delta at time duration.
    public static float quadraticIn(float time, float start, float delta, float duration)
    {
        time /= duration;
        return delta * time * time + start;
    }
}
