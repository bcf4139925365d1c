using UnityEngine;
using System;

public static class MathHelper
{
    //Conversion
    private const float SECONDS_PER_MINUTE = 60.0f;
    private const float SECONDS_PER_HOUR = 60.0f * SECONDS_PER_MINUTE;

    //Compare the value between the min and max variables.
    public static bool within(this int index, int min_var, int max_var)
    {
        // Half-open range: min is included and max excluded, so within(5, 0, 5) is false.
        return index >= min_var && index < max_var;
    }

    //Compare the value between the min and max variables.
    public static bool within(float index, float min_var, float max_var)
    {
        return index >= min_var && index < max_var;
    }

    //Compare the value between the min and max variables.
    public static bool within_inclusive(int index, int min_var, int max_var)
    {
        return index >= min_var && index <= max_var;
    }

    //Compute the zero to one percent.
    public static float compute_percent(float current_value, float current_max)
    {
        // Zero or a negative max yields 0. The result isn't clamped, so 15 of 10 gives 1.5.
        if(current_max > 0.0f)
        {
            return current_value / current_max;
        }
        return 0.0f;
    }

    public static float hours_to_seconds(float hours)
    {
        // For example, 1.5 hours is 5400 seconds.
        return hours * SECONDS_PER_HOUR;
    }

    public static float minutes_to_seconds(float minutes)
    {
        return minutes * SECONDS_PER_MINUTE;
    }

    //Computer ordinal values from the inputs
    public static string make_ordinal(int val)
    {
        int offset = val % 100;
        // The last two digits decide: 1 to 20 use themselves, so 11 to 13 (and 111) get "th".
        // Above 20 the last digit decides, so 22 gives "22nd".
        if(offset > 20)
        {
            offset = val % 10;
        }
        switch(offset)
        {
            case 1: return val + "st";
            case 2: return val + "nd";
            case 3: return val + "rd";
            default: return val + "th";
        }
    }

    //Checks to see if the two rects are colliding.
    //Takes the center of the rect position into account.
    public static bool aabb_intersection(Rect A, Rect B)
    {
        float[] A_half = { A.width * 0.5f, A.height * 0.5f };
        float[] B_half = { B.width * 0.5f, B.height * 0.5f };
        // Treats x,y as the rect's corner and compares centres; edges that only touch don't count.
        // For example, (0,0,2,2) and (1,1,2,2) have centres 1 apart per axis, under 2, so they
        // overlap.
        return Math.Abs(A.x - B.x + A_half[0] - B_half[0]) < (A_half[0] + B_half[0]) && Math.Abs(A.y - B.y + A_half[1] - B_half[1]) < (A_half[1] + B_half[1]);
    }

    //equalize -0-180 to 0-360 and beyond
    public static float convert_360_degrees_to_180_degrees(float in_angle)
    {
        // C# % keeps the dividend's sign, so 360 is added back before the second %. For example,
        // 270 gives -90, 540 gives -180 and -270 gives 90.
        float angle = (in_angle % 360 + 360) % 360;
        return angle < 180 ? angle : angle - 360.0f;
    }

    //Tests whether the distance is less than the radius.
    public static bool is_point_in_circle(float x1, float y1, float x2, float y2, float r)
    {
        float delta_x = x1 - x2;
        float delta_y = y1 - y2;
        // Compares squared values to avoid a square root. A point exactly on the edge counts as
        // outside.
        return (delta_x * delta_x) + (delta_y * delta_y) < (r * r);
    }

    /// Set or clear a bit flag inside of 32 bit unsigned current value
    public static uint bitwise_value_set(uint value, int index, bool on_off)
    {
        if(on_off)
        {
            // index & 31 wraps to a valid bit, so 33 sets bit 1.
            value |= (uint)(1 << (index & 31));
        }
        else
        {
            value &= ~(uint)(1 << (index & 31));
        }
        return value;
    }

    // read flag on or off from current_value
    public static bool bitwise_value_get(uint value, int index)
    {
        return (value & (1 << index)) != 0;
    }
    
    //Detect a NAN Vector3.
    public static bool is_nan(UnityEngine.Vector3 vect)
    {
        return float.IsNaN(vect.x) || float.IsNaN(vect.y) || float.IsNaN(vect.z);
    }

    //Detects a NAN quaternion.
    public static bool is_nan(UnityEngine.Quaternion quat)
    {
        return float.IsNaN(quat.w) || float.IsNaN(quat.x) || float.IsNaN(quat.y) || float.IsNaN(quat.z);
    }
}
