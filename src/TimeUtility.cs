using System;

// Dates kept in the save data.
public static class TimeUtility
{
    // The date is kept as the text of its binary form, which holds its ticks and kind.
    public static void save_date_with_key(string key, DateTime date)
    {
        SaveSystem.set_string(key, date.ToBinary().ToString());
    }
}
