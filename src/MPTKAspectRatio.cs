// Screen shapes, long side to short side; RATIO_DEVICE_DEFAULT is any other shape.
public enum MPTKAspectRatio
{
    RATIO_DEVICE_DEFAULT,
    RATIO_4_3,
    RATIO_3_2,
    RATIO_16_10,
    RATIO_5_3,
    RATIO_16_9
}
