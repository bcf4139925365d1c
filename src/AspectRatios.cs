using UnityEngine;

// The shape of the device's screen.
public static class AspectRatios
{
    // A screen is of a shape when its long side to short side is this close to it.
    private const float TOLERANCE = 0.05f;

    private static readonly MPTKAspectRatio[] s_ratios = { MPTKAspectRatio.RATIO_4_3, MPTKAspectRatio.RATIO_3_2, MPTKAspectRatio.RATIO_16_10, MPTKAspectRatio.RATIO_5_3, MPTKAspectRatio.RATIO_16_9 };
    private static readonly float[] s_ratio_values = { 4f / 3f, 3f / 2f, 16f / 10f, 5f / 3f, 16f / 9f };

    // The nearest shape within the tolerance, else RATIO_DEVICE_DEFAULT.
    public static MPTKAspectRatio GetAspectRatio()
    {
        float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
        MPTKAspectRatio nearest = MPTKAspectRatio.RATIO_DEVICE_DEFAULT;
        float nearest_difference = TOLERANCE;
        for (int i = 0; i < s_ratios.Length; ++i)
        {
            float difference = Mathf.Abs(ratio - s_ratio_values[i]);
            if (difference <= nearest_difference)
            {
                nearest = s_ratios[i];
                nearest_difference = difference;
            }
        }
        return nearest;
    }
}
