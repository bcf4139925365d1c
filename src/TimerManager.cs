/*
 * Keeps timer end times in memory in UTC. For saved timers it also writes each end's ticks under
 * its own key, plus a newline-joined list of saved names, so that init can rebuild them. Because
 * init clears memory and reloads only what the save data holds, timers that were not saved are
 * lost on init.
 */
using System;
using System.Collections.Generic;

namespace CoreTech
{
    // Named timers that end at a date. A saved timer is kept in the save data and comes back on init.
    public static class TimerManager
    {
        private const string SAVED_NAMES_KEY = "TimerManager::saved_timers";
        private const string END_KEY_PREFIX = "TimerManager::end::";
        private const char NAME_SEPARATOR = '\n';

        private static Dictionary<string, DateTime> s_end_times = new Dictionary<string, DateTime>();
        private static List<string> s_saved_names = new List<string>();

        public static void init()
        {
            s_end_times.Clear();
            s_saved_names.Clear();
            string saved_names = SaveSystem.get_string(SAVED_NAMES_KEY, string.Empty);
            foreach (string name in saved_names.Split(new char[] { NAME_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                long ticks;
                // A name whose ticks are missing or unreadable is skipped, and it is left out of
                // the name list the next time that list is written.
                if (long.TryParse(SaveSystem.get_string(END_KEY_PREFIX + name, string.Empty), out ticks))
                {
                    s_end_times[name] = new DateTime(ticks, DateTimeKind.Utc);
                    s_saved_names.Add(name);
                }
            }
        }

        public static void add_date_timer(string name, DateTime end_time, bool save_timer)
        {
            // ToUniversalTime treats a DateTime of unspecified kind as local time.
            s_end_times[name] = end_time.ToUniversalTime();
            if (save_timer)
            {
                SaveSystem.set_string(END_KEY_PREFIX + name, s_end_times[name].Ticks.ToString());
                // Adding a saved name again rewrites only its end time, since the name list
                // already holds it.
                if (!s_saved_names.Contains(name))
                {
                    s_saved_names.Add(name);
                    SaveSystem.set_string(SAVED_NAMES_KEY, string.Join(NAME_SEPARATOR.ToString(), s_saved_names));
                }
                SaveSystem.save_game_state();
            }
        }

        // Zero for a timer that has ended or was never added.
        public static TimeSpan get_time_remaining(string name)
        {
            DateTime end_time;
            if (!s_end_times.TryGetValue(name, out end_time) || end_time <= DateTime.UtcNow)
            {
                return TimeSpan.Zero;
            }
            return end_time - DateTime.UtcNow;
        }

        public static void clear_timer(string name)
        {
            s_end_times.Remove(name);
            // Save data is touched only for saved timers, and the removal isn't flushed here.
            if (s_saved_names.Remove(name))
            {
                SaveSystem.delete_key(END_KEY_PREFIX + name);
                SaveSystem.set_string(SAVED_NAMES_KEY, string.Join(NAME_SEPARATOR.ToString(), s_saved_names));
            }
        }
    }
}
