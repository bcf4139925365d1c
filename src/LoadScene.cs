/*
 * Runs at boot. Awake initialises the save, metrics, timer and purchase systems, and sets up A/B
 * test and analytics for when the advertiser ID arrives. The target scene then loads when the A/B
 * variable downloads finish or when the timeout expires, whichever comes first.
 */
using UnityEngine;
using System.Collections;
using CoreTech;
using System.Collections.Generic;


public class LoadScene : MonoBehaviour {
    
    [SerializeField] private string m_scene_to_load = "Loading";
    /// <summary>
    /// Seconds to wait before loading the scene without the downloads.
    /// </summary>
    private int m_leanplum_download_timeout = 15; //In seconds
    private bool m_var_downloads_finished = false;
    private const bool ENABLE_METRICS_TEST_MODE = false;

    void Awake() {

        if (Debug.isDebugBuild)
        {
            DebugManager.LogLevel = LogLevel.Log;
        }
        
        SaveSystem.initialize();
        Singleton<CentralMetricsHandler>.Instance.init();
        TimerManager.init();
        IAPManager.Instance.initialize();

        // A stored run count of 0, or no stored count, marks a first run. The delegate below
        // captures this value.
        bool first_run = PlayerPrefs.GetInt("GameBase::number_of_runs", 0) == 0 ;
        ABTestManager.OnDownloadsFinished += on_downloads_finished_listener;
        DeviceUtilities.OnAdvertiserIDObtained += delegate(string advertiser_id) {
            Singleton<ABTestManager>.Instance.initialize(advertiser_id, null);
            Metrics.initialize(advertiser_id, first_run, ENABLE_METRICS_TEST_MODE);
            AppsFlyer.initialize(advertiser_id);
        };
        
        StartCoroutine(leanplum_timeout_coroutine());
    }

    private IEnumerator leanplum_timeout_coroutine()
    {
        // Whichever path loads the scene first unsubscribes the listener and sets or checks the
        // flag, so load_level runs once.
        yield return new WaitForSeconds(m_leanplum_download_timeout);
        //Make sure the variables were actually downloaded and the timeout is not triggered after the game load
        if (m_var_downloads_finished) { yield break; }
        //Ensure no multiple registrations and load the level
        ABTestManager.OnDownloadsFinished -= on_downloads_finished_listener;
        load_level();
    }

	// leanplum variables downloaded so start the game
    void on_downloads_finished_listener() {
        m_var_downloads_finished = true;
        ABTestManager.OnDownloadsFinished -= on_downloads_finished_listener;
        load_level();
    }

    void load_level()
    {
        // Copies A/B values into the ad and metrics systems before the load starts. On the timeout
        // path they are read before the download has finished.
        AdSystem.AdSystemBusyTimeout = ABVariables.AD_SYSTEM_BUSY_TIMEOUT.Value;
        Singleton<Metrics>.Instance.MetricsLevel = ABVariables.MetricsLevel;

        //Start the load timer here.
        PerformanceMonitor.start_load_timer();
        Application.LoadLevelAsync(m_scene_to_load);
    }
}
