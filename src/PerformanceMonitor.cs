/*
 * Keeps static performance counters and reports them as metrics events. start_load_timer and
 * end_load_timer bracket a load with wall-clock times, and log_load_time sends the difference in
 * seconds, tagged with a scene-change name. update adds one frame and its delta time to running
 * totals. log_average_fps sends the frame count divided by that time and then clears both totals.
 * log_load_time reads whatever end time was last stored, so it belongs after end_load_timer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PerformanceMonitor : MonoBehaviour
{
    static double s_total_frame_time = 0;
    static ulong s_total_frame_count = 0;
    static DateTime s_start_load_time;
    static DateTime s_end_load_time;
    /// <summary>
    /// True between start_load_timer and end_load_timer. is_monitor_on reports it.
    /// </summary>
    static bool s_count_started = false;

    public static bool is_monitor_on()
    {
        return s_count_started;
    }
    
    public static void start_load_timer()
    {
        s_start_load_time = DateTime.Now;
        s_count_started = true;
    }

    //This should be triggered, when the game is ready for play in the Loading Scene
    public static void end_load_timer()
    {
        s_end_load_time = DateTime.Now;
        s_count_started = false;
    }

    //Log the load time values based in the load enum passed.
    public static void log_load_time(SceneChangeEvents scene_type)
    {
        // For example, an end time 3.5 s after the start sends 3.5 as the event value.
        TimeSpan ts_load_time = s_end_load_time - s_start_load_time;
        double load_time_in_seconds = ts_load_time.TotalSeconds;
        string load_type = null;
        switch(scene_type)
        {
            case SceneChangeEvents.MAIN_TO_ARCADE:
                load_type = "Arcade";
                break;
            case SceneChangeEvents.MAIN_TO_SPACE:
                load_type = "Space";
                break;
            case SceneChangeEvents.MACHINE_TO_MAIN:
                load_type = "MainMenu";
                break;
            case SceneChangeEvents.FIRST_TIME_LOAD:
                load_type = "FirstTimeLoad";
                break;
            // A value outside the four named events, such as a cast integer, sends no event.
            default:
                // we have a bad input
                return;  // early abort
        }
        Dictionary<string, string> properties = new Dictionary<string, string>{
                {"Type", load_type}
            };

        // hijacking the old value field
        Metrics.track_event(new MetricEventData("LoadTimes", "Performance", properties, load_time_in_seconds), MetricsLevel.Low);
    }

    public static void log_average_fps()
    {
        // For example, 600 frames over 20 s gives 30. The cast to int truncates, so 29.9 is sent
        // as 29.
        float average_fps = (float)(s_total_frame_count / s_total_frame_time);
        Metrics.track_event(new MetricEventData("AvgFPS", "Performance", null, (int)average_fps), MetricsLevel.Low);
        // Clearing both totals makes each report cover only the frames since the previous one.
        s_total_frame_count = 0;
        s_total_frame_time = 0;
    }

    public static void update()
    {
        ++s_total_frame_count;
        s_total_frame_time += Time.deltaTime;
    }

    public enum SceneChangeEvents
    {
        MAIN_TO_ARCADE,
        MAIN_TO_SPACE,
        MACHINE_TO_MAIN,
        FIRST_TIME_LOAD
    }
}
