/*
 * Schedules Android local notifications when the app is paused, and credits coin rewards when a
 * fired notification is followed by a session within an hour. create_instance builds one
 * persistent instance. Its init records the player's usual log-on hour, redeems and cancels
 * earlier notifications, and loads the on/off flag and the per-machine regen minutes. On pause,
 * OnApplicationPause schedules a full-regen alert per machine, or else a next-day alert, plus a
 * three-day alert, each carrying its reward in userInfo. On resume, process_local_notifications
 * reads those fields back. Static flags let other code turn scheduling off or skip one pause.
 */
using UnityEngine;
using System;
using System.Collections;

public class Notification : MonoBehaviour
{
    private const string GAME_NAME                          = "Prize Claw";
    private const string PREF_NOTIFICATIONS_COUNT           = "notifications_count";
    private const string PREF_NOTIFICATION_PARAMS           = "notification_params_";
    private const string PARAM_EVENT_NAME                   = "event_name";
    private const string PARAM_PARAMETER_NAME               = "parameter_name";
    private const string PARAM_SENT_VALUE                   = "sent_value";
    private const string PARAM_SUCCESS_VALUE                = "success_value";
    private const string PARAM_REWARD_TYPE                  = "reward_type";
    private const string PARAM_REWARD_GIVEN                 = "reward_given";
    private const string PARAM_FIRE_DATE                    = "fire_date";    
    private const string WEEKDAY_LOG_ON_STRING              = "weekday_logon_time";
    private const string SATURDAY_LOG_ON_STRING             = "saturday_logon_time";
    private const string SUNDAY_LOG_ON_STRING               = "sunday_logon_time";
    private const int LOG_ON_MINIMUM_HOUR                   = 7;
    private const int LOG_ON_DEFAULT_HOUR                   = 10;
    private const int LOG_ON_DEFAULT_MINUTES                = 30;
    /// <summary>
    /// Minutes to regenerate one consumable, indexed by scene 0 (Arcade) and scene 1 (Space).
    /// set_regen_rate fills it, and set_max_regen_notification multiplies it by the missing count.
    /// </summary>
    private static int[] s_consumable_regen_rate            = new int[ 2 ];
    /// <summary>
    /// Mirrors the PlayerPrefs key Notifications::on. It is read in init and flipped by
    /// toggle_notifications; while it is false, a pause schedules nothing.
    /// </summary>
    private static bool s_notifications_on                  = false;
    /// <summary>
    /// When true, the next pause schedules nothing. It is cleared on every resume and on quit, so
    /// it covers a single trip out of the app.
    /// </summary>
    private static bool s_ignore_pause                      = false;
    private static Notification s_instance                  = null;
    
    /// <summary>
    /// Inspector templates for each alert kind. One entry is picked at random per scheduled alert,
    /// and an empty array means that kind is never scheduled.
    /// </summary>
    [SerializeField]    private NotificationEventInfo[] m_max_regen_event_info;
    [SerializeField]    private NotificationEventInfo[] m_next_day_event_info;
    [SerializeField]    private NotificationEventInfo[] m_third_day_event_info;
    
    /// <summary>
    /// Set once a pause has scheduled alerts and cleared on resume, so repeated pause calls,
    /// including the one from OnApplicationQuit, don't schedule a second batch.
    /// </summary>
    private bool m_is_already_saved;

    /// <summary>
    /// Per-alert settings from the Inspector. The alert_body of max-regen entries may contain {0}
    /// for the max count and {1} for the machine name.
    /// </summary>
    [Serializable] private class NotificationEventInfo
    {
        public NotificationReward   notification_reward  = NotificationReward.None;
        public int                  reward_amount        = 0;
        public string               alert_body           = string.Empty;
        public string               sent_parameter       = string.Empty;
        public string               success_parameter    = string.Empty;        
    }
    
    private enum NotificationReward
    {
        None,
        Coins
    }

    /// <summary>
    /// One alert ready to schedule: the template's text and reward, plus the event and parameter
    /// names and the fire time.
    /// </summary>
    private class NotificationInfo
    {
        public NotificationReward   reward_given            = NotificationReward.None;
        public int                  reward_amount           = 0;
        public DateTime             notification_time;
        public string               alert_body              = string.Empty;
        public string               event_name              = string.Empty;
        public string               parameter_name          = string.Empty;
        public string               sent_value              = string.Empty;
        public string               success_value           = string.Empty;
        
        public NotificationInfo( string new_event_name, string new_parameter_name, NotificationEventInfo notification_event_info, DateTime alert_time )
        {
            event_name          = new_event_name;
            parameter_name      = new_parameter_name;
            alert_body          = notification_event_info.alert_body;
            sent_value          = notification_event_info.sent_parameter;
            success_value       = notification_event_info.success_parameter;
            reward_given        = notification_event_info.notification_reward;
            reward_amount       = notification_event_info.reward_amount;
            notification_time   = alert_time;
        }
        
        public override string ToString()
        {            
            return string.Format ("[NotificationInfo]: alert_body: {0}, event_name: {1}, parameter_name: {2},sent_value: {3}, success_value: {4}, reward_given: {5}, reward_amount: {6}, notification_time: {7}", alert_body, event_name, parameter_name, sent_value, success_value, reward_given, reward_amount, notification_time );
        }
    }

    /// <summary>
    /// Create an instance of instantiate given a prefab.
    /// </summary>
    public static void create_instance( Notification prefab )
    {
        // Later calls do nothing once an instance exists, and a null prefab creates nothing, so
        // init runs at most once through this path.
        if (s_instance == null && prefab != null)
        {
            s_instance = (Notification) Instantiate (prefab);
            s_instance.init ();
        }
    }
    
    /// <summary>
    /// Initialize the notification regarding a game's offline values.
    /// </summary>
    void init()
    {
        DontDestroyOnLoad (this);

        process_log_on_time ();
        // Rewards from notifications fired while away are redeemed here before being cleared. The
        // second clear also cancels anything still pending.
        process_local_notifications ();
        clear_local_notifications ();

        //Load whether notifications are on or off.
        s_notifications_on      = ( PlayerPrefs.GetInt ("Notifications::on", 1) != 0 );

        // GameBase converts the stored rate to seconds, and dividing by 60 and flooring gives
        // whole minutes; for example, 150 seconds becomes 2. A scene with no saved rate uses the
        // game default.
        for (int i = 0; i < 2; i++)
        {
            //Load game values..
            set_regen_rate ( Mathf.FloorToInt ( GameBase.calculate_consumable_rate_in_seconds ( PlayerPrefs.GetFloat ( "scene" + i + "::consumable_offline_regen_rate", GameBase.get_default_offline_time_per_consumable () ), GameBase.get_offline_time_unit () ) / 60f ), i );
        }
    }
    
    /// <summary>
    /// Adjust when the morning/night log on times are.
    /// Avoid notification spam by being awake later in the day and not getting notifications
    /// saying it's time for us to be online.
    /// </summary>
    void process_log_on_time()
    {
        // Saturday and Sunday each keep their own hour, while Monday to Friday share one key.
        string time_of_day  = get_day_of_the_week_string (DateTime.Now.DayOfWeek);
        int log_on_time     = PlayerPrefs.GetInt ( time_of_day, LOG_ON_DEFAULT_HOUR );
                
        // When the current hour falls between 7 and the stored hour, the stored hour becomes the
        // current one. Example: weekday hour 10 and a session at 8:15 set the key to 8, so later
        // weekday alerts fire at 8:30 instead of 10:30.
        if ( MathHelper.within ( DateTime.Now.Hour, LOG_ON_MINIMUM_HOUR, log_on_time ) )
        {
            PlayerPrefs.SetInt ( time_of_day, DateTime.Now.Hour );
        }
    }
    
    /// <summary>
    /// Process any local notifications that have fired since our last session.
    /// </summary>
    void process_local_notifications()
    {
        // Cancelling right after fetching also removes every alert scheduled at the last pause, so
        // each resume starts with none pending.
        LocalNotificationAndroid[] local_notifications = LocalNotificationsAndroid.GetAllRecievedLocalNotifications();
        
        clear_local_notifications ();
        
        for( int i = 0; i < local_notifications.Length; i++ )
        {
            TimeSpan time_since_notification = DateTime.Now - local_notifications[ i ].fireDate;
            
            // Only notifications whose fire time has passed and that carry userInfo are
            // considered. Their values are the strings that schedule_notification stored.
            if ( time_since_notification.TotalMinutes > 0 && local_notifications[ i ].userInfo != null )
            {
                string parameter_name   = (string) local_notifications[ i ].userInfo[ PARAM_PARAMETER_NAME ];
                string success_value    = (string) local_notifications[ i ].userInfo[ PARAM_SUCCESS_VALUE ];
                string reward_type      = (string) local_notifications[ i ].userInfo[ PARAM_REWARD_TYPE ];
                
                // Reward window is at most 60 minutes after firing. Example: fired at 14:00 and
                // resumed at 14:45 gives 45 minutes, so it is credited; resumed at 15:10 gives 70,
                // so it is skipped.
                if ( time_since_notification.TotalMinutes <= 60f &&
                     !string.IsNullOrEmpty( parameter_name ) && !string.IsNullOrEmpty( success_value ) )
                {
                    int reward_amount;
                    // reward_given holds the amount as text, and a value that doesn't parse skips
                    // this notification.
                    if ( !int.TryParse ( (string) local_notifications[ i ].userInfo[ PARAM_REWARD_GIVEN ], out reward_amount ) )
                    {
                        //No reward.
                        continue;
                    }
                    
                    // reward_type was written with NotificationReward.ToString, so only entries
                    // scheduled with the Coins reward pay out.
                    if ( reward_type == NotificationReward.Coins.ToString() )
                    {
                        int bonus_currency = SaveSystem.get_int( "Player::bonus_currency", -1 );
                        
                        // A bonus_currency of -1 means no saved value, and then nothing is added.
                        // Amounts of zero or less are skipped too.
                        if ( bonus_currency >= 0 && reward_amount > 0 )
                        {
                            SaveSystem.set_int ( "Player::bonus_currency", bonus_currency + reward_amount );
                            
                            CentralMetricsHandler.Instance.on_currency_earned_listener( reward_amount, "LocalNotification" );
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Clears all local notifications.
    /// </summary>
    void clear_local_notifications()
    {
        LocalNotificationsAndroid.CancelAllLocalNotifications();
        LocalNotificationsAndroid.ClearLocalNotifications();
    }

    /// <summary>
    /// Sets the regen rate at which the notifications system will reference to make chron notifications.
    /// </summary>
    public static void set_regen_rate( int rate, int scene )
    {
        // Scene indexes other than 0 and 1 are ignored, matching the two-slot array.
        if ( scene >= 0 && scene < 2 )
        {
            s_consumable_regen_rate[ scene ] = rate;
        }
    }
    
    public static bool are_notifications_on()
    {
        return s_notifications_on;
    }
    
    public static void toggle_notifications()
    {
        s_notifications_on = !s_notifications_on;
        
        // Persisted at once, so init reads the new state on the next launch.
        PlayerPrefs.SetInt ("Notifications::on", s_notifications_on ? 1 : 0);
    }

    /// <summary>
    /// Tells the system whether to ignore when the system goes out of focus.
    /// This will need to be hit when rating, sharing and facebooking..
    /// </summary>
    public static void set_ignore_pause(bool ignore)
    {
        s_ignore_pause = ignore;
    }
    
    /// <summary>
    /// Raises the application pause event.
    /// Cancel notifications upon unpause.
    /// Make a notification batch upon pause.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        // On resume, both flags are reset so the next pause can schedule again, then any
        // notification that fired while away is redeemed.
        if ( !paused )
        {
            s_ignore_pause = false;
            m_is_already_saved = false;
            process_local_notifications ();
        }
        else if ( s_notifications_on && paused && !m_is_already_saved && !s_ignore_pause )
        {
            m_is_already_saved = true;

            // A next-day alert is scheduled only when no machine got a full-regen alert, while the
            // three-day alert is added either way, so one pause schedules at most three alerts.
            if ( !set_max_regen_notification () )
            {
                set_next_day_event ();
            }
               
            set_third_day_event ();
        }
    }

    /// <summary>
    /// Processes and sets the max regen notification.  This includes the arcade and space machine..
    /// </summary>
    /// <returns><c>true</c>, if max regen notification was set, <c>false</c> otherwise.</returns>
    bool set_max_regen_notification()
    {
        bool set_max_regen_notification = false;
        
        // The Space machine (index 1) is checked only when machine_two_unlocked is non-zero.
        bool use_space_machine          = ( SaveSystem.get_int ("machine_two_unlocked", 0) == 0 ) ? false : true;
        
        for ( int i = 0; i <  ( use_space_machine ? 2 : 1 ); i++ )
        {
            int max_consumables         = SaveSystem.get_int ("scene" + i + "::max_consumables", 20 );
            // With no saved count, the machine is treated as full, so it gets no alert.
            int current_consumables     = SaveSystem.get_int ("scene" + i + "::m_current_consumable_count", max_consumables);
            int to_max_consumables      = max_consumables - current_consumables;
            
            if ( to_max_consumables <= 0 )
            {
                //We're at our max, no notification needed.
                continue;
            }

            // Minutes until full. Example: max 20, current 14 and rate 5 give 6 × 5 = 30, so the
            // alert fires at now + 30.1 minutes. A rate of 0 gives 0 and is skipped.
            int time_to_max_regen       = to_max_consumables * s_consumable_regen_rate[ i ];
            
            if ( time_to_max_regen <= 0 )
            {
                continue;
            }
            
            string machine_name         = string.Empty;

            switch( i )
            {
                case 0:
                    machine_name        = "Arcade";
                break;
                case 1:
                    machine_name        = "Space";
                break;
            }

            // The method returns true only if some machine actually scheduled an alert, which
            // needs a non-empty template array.
            if ( m_max_regen_event_info.Length > 0 )
            {
                int random_index                 = UnityEngine.Random.Range (0, m_max_regen_event_info.Length);

                // The extra 0.1 minute, about 6 seconds, puts the fire time just after the
                // computed full moment.
                NotificationInfo max_notification_info = new NotificationInfo ("MaxRegenEvent", "MaxRegenParameter", m_max_regen_event_info[ random_index ], DateTime.Now.AddMinutes ( time_to_max_regen + .1 ) );

                // {0} becomes the max count and {1} the machine name, for example 20 and Arcade.
                max_notification_info.alert_body         = max_notification_info.alert_body.Replace("{0}", max_consumables.ToString() ).Replace("{1}", machine_name );

                schedule_notification (max_notification_info);
                
                set_max_regen_notification                  = true;
            }
        }
        
        return set_max_regen_notification;
    }
    
    /// <summary>
    /// Sets the next day event.
    /// </summary>
    void set_next_day_event()
    {
        if ( m_next_day_event_info.Length > 0)
        {
            int random_index = UnityEngine.Random.Range (0, m_next_day_event_info.Length);
    
            // Fires tomorrow at minute 30 of the stored log-on hour for tomorrow's day type.
            NotificationInfo notification_info = new NotificationInfo ("NextDayEvent", "NextDayParameter", m_next_day_event_info[ random_index ], get_time_of_day_event ( DateTime.Now.AddDays ( 1 ) ) );

            schedule_notification (notification_info);
        }
    }
    
    /// <summary>
    /// Sets the third day's event.
    /// </summary>
    void set_third_day_event ()
    {
        if ( m_third_day_event_info.Length > 0)
        {
            int random_index = UnityEngine.Random.Range (0, m_third_day_event_info.Length);
            
            // Fires three days out at that day type's log-on hour. Example: a pause on Friday
            // evening gives Monday at the weekday hour, 10:30 by default.
            NotificationInfo notification_info = new NotificationInfo ("After3DayEvent", "After3DayParameter", m_third_day_event_info[ random_index ], get_time_of_day_event ( DateTime.Now.AddDays ( 3 ) ) );
            
            schedule_notification (notification_info);
        }        
    }
    
    /// <summary>
    /// Schedules a local notification.
    /// </summary>
    /// <param name="notification_info">Notification info.</param>
    void schedule_notification( NotificationInfo notification_info )
    {
        // These keys and string values are what process_local_notifications reads back.
        // reward_type is the enum name and reward_given is the amount as text.
        Hashtable parameters = new Hashtable();
        
        parameters.Add (PARAM_EVENT_NAME, notification_info.event_name);
        parameters.Add (PARAM_PARAMETER_NAME, notification_info.parameter_name);
        parameters.Add (PARAM_SENT_VALUE, notification_info.sent_value );
        parameters.Add (PARAM_SUCCESS_VALUE,  notification_info.success_value );
        parameters.Add (PARAM_REWARD_TYPE,  notification_info.reward_given.ToString() );
        parameters.Add (PARAM_REWARD_GIVEN,  notification_info.reward_amount.ToString() );
        
        LocalNotificationAndroid NewNotification = new LocalNotificationAndroid
        {
                alertTitle  = GAME_NAME,
                tickerText  = notification_info.alert_body,
                fireDate    = notification_info.notification_time,
                alertBody   = notification_info.alert_body,
                userInfo    = parameters
        };
        
        LocalNotificationsAndroid.ScheduleLocalNotification( NewNotification );
    }
    
    /// <summary>
    /// Gets the time of day event.
    /// </summary>
    /// <returns>The time of day event.</returns>
    DateTime get_time_of_day_event( DateTime date_time )
    {       
        string time_of_day  = get_day_of_the_week_string (date_time.DayOfWeek);
        
        int log_on_time     = PlayerPrefs.GetInt ( time_of_day, LOG_ON_DEFAULT_HOUR );
        
        // Keeps only the date of date_time and sets the time to the stored hour, minute 30 and
        // second 0. Example: a Saturday with no saved key gives Saturday 10:30:00.
        return new DateTime( date_time.Year, date_time.Month, date_time.Day, log_on_time, LOG_ON_DEFAULT_MINUTES, 0 );
    }
    
    /// <summary>
    /// Gets the day of the week string.
    /// </summary>
    /// <returns>The day of the week string.</returns>
    /// <param name="day_of_the_week">Day of the week.</param>
    string get_day_of_the_week_string(DayOfWeek day_of_the_week )
    {        
        if ( day_of_the_week == DayOfWeek.Sunday )
        {
            return SUNDAY_LOG_ON_STRING;
        }
        else if ( day_of_the_week == DayOfWeek.Saturday )
        {
            return SATURDAY_LOG_ON_STRING;
        }
        
        return WEEKDAY_LOG_ON_STRING;
    }
    
    /// <summary>
    /// Hit upon application quit.  If we quit during an ignoring notification period,
    /// it invalidtes the notification flow.  Reset.
    /// </summary>
    void OnApplicationQuit()
    {
        // Clearing the ignore flag first lets quitting schedule alerts even if some flow had set
        // it. The saved flag still blocks a second batch if a pause already ran.
        s_ignore_pause = false;
        
        OnApplicationPause(true);
    }
}
