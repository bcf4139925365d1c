/*
 * Shows the puzzle screen's per-puzzle completion counts and turns a rightward drag on its buttons
 * into a return to the main panel. Awake registers the one instance. init must then be called with
 * the puzzle manager: it hooks on_input to the swipe-catch button and to every child UIButton.
 * Each call to update refreshes the count text meshes from that manager.
 */
using UnityEngine;

public class PuzzleScreen : MonoBehaviour
{
    /// <summary>
    /// Horizontal drag distance that a single drag event's inputDelta.x must exceed before the main
    /// panel is brought in.
    /// </summary>
    private const float DRAG_THRESHOLD = 50.0f;

    [SerializeField]
    private UIButton m_swipe_catch_btn;

    [SerializeField]
    private TextMesh[] m_times_puzzle_completed_text_meshes;

    /// <summary>
    /// Singleton accessor.
    /// </summary>
    private static PuzzleScreen s_instance = null;
    public static PuzzleScreen instance
    {
        get
        {
            return s_instance;
        }
    }

    private PuzzleManager m_puzzle_mgr;

    /// <summary>
    /// Verifies the uniqueness of the singleton.
    /// </summary>
    void Awake()
    {
        if (!s_instance)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one PuzzleManager in the scene!");
            // A second instance destroys its whole GameObject, so only the first one registered
            // stays in the scene.
            Destroy(gameObject);
        }
    }

    public void init(PuzzleManager puzzle_manager)
    {
        if (m_swipe_catch_btn)
        {
            m_swipe_catch_btn.AddInputDelegate(on_input);
        }
        else
        {
            Debug.LogError("m_swipe_catch_btn not hooked up in PuzzleScreen!");
        }

        // Every child button forwards its input too, so a drag that starts on any button still
        // counts as a swipe.
        UIButton[] btns = GetComponentsInChildren<UIButton>();
        if(btns != null && btns.Length > 0)
        {
            for (int i = 0; i < btns.Length; i++)
                btns[i].AddInputDelegate(on_input);
        }

        m_puzzle_mgr = puzzle_manager;
    }

    public void on_input(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            // Only positive x counts: a drag to the right of more than 50 in one event brings in
            // MainPanel, while leftward or smaller drags do nothing.
            if (ptr.inputDelta.x > DRAG_THRESHOLD)
            {
                GameUIManager gui = GameUIManager.get_instance();
                if (gui)
                    gui.BringIn("MainPanel", UIPanelManager.MENU_DIRECTION.Forwards);
            }
        }
    }

    public void update()
    {
        if (!gameObject.active)
            return;

        if (m_puzzle_mgr && m_times_puzzle_completed_text_meshes.Length > 0)
        {
            for (int i = 0; i < m_times_puzzle_completed_text_meshes.Length; i++)
            {
                if (m_times_puzzle_completed_text_meshes[i])
                {
                    // Text mesh i shows the count for the puzzle at position i in the manager's
                    // array; a count of 0 clears the text and hides the mesh along with its
                    // children.
                    int times = m_puzzle_mgr.get_times_puzzle_completed_by_position_in_array(i);

                    m_times_puzzle_completed_text_meshes[i].text = times > 0 ? times.ToString() : string.Empty;

                    m_times_puzzle_completed_text_meshes[i].gameObject.SetActiveRecursively(times > 0);
                }
            }
        }
        else
        {
            if (!m_puzzle_mgr)
                Debug.LogError("m_puzzle_manager is null!");
            if (m_times_puzzle_completed_text_meshes.Length < 1)
                Debug.LogError("m_times_puzzle_completed_text_meshes[] is empty!");
        }
    }
}
