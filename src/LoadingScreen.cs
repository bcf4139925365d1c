using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    // String to be loaded when this object is instantiated
    [SerializeField] private string m_initial_scene_to_load;
    [SerializeField] private string m_default_scene_to_load;
    
    // Reference to the sprite box the hint text will show up in 
    [SerializeField] private PackedSprite m_hint_text_box;
    [SerializeField] private TextMesh m_hint_text_mesh;
    
    // Array of potential strings for loading hints
    [SerializeField] private string[] m_hint_strings;

    [SerializeField] private bool m_turn_off_loading = false;

    [SerializeField] private TextMesh m_dotdotdot;
	[SerializeField] private string[] dot_text;

    [SerializeField] private Notification m_notification_prefab;


    [SerializeField] private NetworkStateManager m_network_state_manager;

    // lines are wrapped at this amount
    private const int MAX_LINE_LENGTH = 25;

    float time_count = 0.0f;
    const float TIME_BETWEEN_TICKS = 0.50f;

    int animation_index = 0;
		
    // Instantiates the loading screen - happens when device is locked and loading is required
    private void Start()
    {
        // do this as soon as possible
        TimeHelper.register_logon_time();

        // All autorotation is turned off so the loading screen keeps its current orientation.
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToLandscapeLeft = false;

        m_hint_text_mesh.renderer.material.color = Color.black;

        // Pick a random hint to show
        if (m_hint_strings.Length > 0)
        {
            m_hint_text_mesh.text = UnityHelper.format_string(m_hint_strings[Random.Range(0, m_hint_strings.Length)], MAX_LINE_LENGTH);
        }
        else
        {
            m_hint_text_mesh.text = string.Empty;
        }

        // Check to see if we have store 'SceneToLoad' and if we do then load it
        string scene_to_load = PlayerPrefs.GetString("LoadingScreen::SceneToLoad", string.Empty);
        // The stored scene name is cleared once read, so it is only used for one load.
        PlayerPrefs.SetString("LoadingScreen::SceneToLoad", string.Empty);

        if (scene_to_load == string.Empty)
        {
        	int num_of_runs = PlayerPrefs.GetInt("GameBase::number_of_runs", 0);
        	// A run count of zero means a first launch, which loads the initial scene; later
        	// launches load the default scene.
        	if( num_of_runs == 0)
            scene_to_load = m_initial_scene_to_load;
        	else
        	{
        		scene_to_load = m_default_scene_to_load;
        	}
        }

        Notification.create_instance(m_notification_prefab);
        if (!PerformanceMonitor.is_monitor_on())
        {
            PerformanceMonitor.start_load_timer();
        }

        // Load the new scene after all is done
        if (!m_turn_off_loading)
        {
            Application.LoadLevelAsync(scene_to_load);
        }
        else
        {
            Debug.LogError("LOADING TURNED OFF!");
        }
    }
	
	void Update()
    {
		time_count += Time.deltaTime;
		
		// The dots move one frame every TIME_BETWEEN_TICKS seconds and wrap back to the first
		// entry; dot_text must not be empty.
		if( time_count > TIME_BETWEEN_TICKS )
        {
			time_count = 0.0f;
            m_dotdotdot.text = dot_text[ animation_index ];
			
			if( animation_index + 1 >= dot_text.Length )
				animation_index = 0;
			else ++animation_index;
        }
	}
}
