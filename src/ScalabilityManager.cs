/*
 * Sorts the device into one of three performance categories by its screen's pixel count. The
 * category is worked out once, when the lazily created instance is first asked for, and doesn't
 * change afterwards even if the screen does.
 */
using UnityEngine;

// How much the device can do, judged by the pixels on its screen.
public class ScalabilityManager
{
    public enum DeviceCategories
    {
        LowPerformance,
        MediumPerformance,
        HighPerformance
    }

    // Screens under 800x480 pixels are low-end devices, those up to 1280x800 middle ones.
    private const int MEDIUM_PERFORMANCE_MIN_PIXELS = 800 * 480;
    private const int MEDIUM_PERFORMANCE_MAX_PIXELS = 1280 * 800;

    private static ScalabilityManager s_instance = null;

    private DeviceCategories m_current_device_category;

    private ScalabilityManager()
    {
        // Width times height is the same either way round, so rotation doesn't change the
        // category.
        int pixels = Screen.width * Screen.height;
        // For example, 800x480 (384,000 pixels) and 1280x800 (1,024,000) are both medium, and
        // 1920x1080 is high.
        if (pixels < MEDIUM_PERFORMANCE_MIN_PIXELS)
        {
            m_current_device_category = DeviceCategories.LowPerformance;
        }
        else if (pixels <= MEDIUM_PERFORMANCE_MAX_PIXELS)
        {
            m_current_device_category = DeviceCategories.MediumPerformance;
        }
        else
        {
            m_current_device_category = DeviceCategories.HighPerformance;
        }
    }

    public static ScalabilityManager instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new ScalabilityManager();
            }
            return s_instance;
        }
    }

    public DeviceCategories current_device_category
    {
        get { return m_current_device_category; }
    }

    public static DeviceCategories current_device_category_static
    {
        get { return instance.current_device_category; }
    }
}
