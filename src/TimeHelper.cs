using System;

// Moments in local time, split in two ints so PlayerPrefs can hold them.
public static class TimeHelper
{
    private const string LOGON_TIME_KEY = "TimeHelper::logon_time";

    // A DateTime's ticks: the high 32 bits and the low 32 bits.
    public struct TimeStruct
    {
        public int top_half;
        public int bottom_half;
    }

    public static TimeStruct get_current_time_struct()
    {
        return to_time_struct(DateTime.Now);
    }

    public static TimeStruct get_midnight_tomorrow()
    {
        return to_time_struct(DateTime.Today.AddDays(1));
    }

    // Seconds from the given moment to now: positive once it has passed.
    public static int get_time_difference_in_seconds(TimeStruct time_struct)
    {
        long ticks = ((long)time_struct.top_half << 32) | (uint)time_struct.bottom_half;
        return (int)(DateTime.Now - new DateTime(ticks)).TotalSeconds;
    }

    public static void register_logon_time()
    {
        TimeUtility.save_date_with_key(LOGON_TIME_KEY, DateTime.Now);
    }

    private static TimeStruct to_time_struct(DateTime date)
    {
        TimeStruct time_struct;
        time_struct.top_half = (int)(date.Ticks >> 32);
        time_struct.bottom_half = (int)date.Ticks;
        return time_struct;
    }
}
