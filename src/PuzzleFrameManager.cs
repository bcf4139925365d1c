using UnityEngine;

/// <summary>
/// Singleton manager that handles the current puzzle frame.
/// </summary>
public class PuzzleFrameManager : MonoBehaviour {
    /// <summary>
    /// Holds the objects that make up any puzzle frame.
    /// </summary>
    [SerializeField]
    private GameObject[] m_puzzle_frames;

    /// <summary>
    /// The array of parents to which the individual puzzle frame objects
    /// will be attached to.
    /// </summary>
    [SerializeField]
    private Transform[] m_puzzle_frame_parents;

    /// <summary>
    /// Holds the clipped puzzle frames.
    /// </summary>
    private GameObject[] m_current_puzzle_frames;

    /// <summary>
    /// Holds the index of the currently applied puzzle frame.
    /// </summary>
    private int m_current_puzzle_frame_index = -1;

// -- ACCESSORS

    /// <summary>
    /// Accessor to the singleton.
    /// </summary>
    private static PuzzleFrameManager s_instance = null;
    public static PuzzleFrameManager get_instance()
    {
        return s_instance;
    }

// -- INITIALIZER

    /// <summary>
    /// Initializes the singleton.
    /// </summary>
    void Awake()
    {
        if (!s_instance)
        {
            s_instance = this;
            return;
        }

        Debug.LogError("More than one PuzzleFrameManager in scene!");
    }

// -- MANIPULATORS

    /// <summary>
    /// Sets which frame will be applied to the puzzle after each completion.
    /// Setting the frame that is already applied removes it.
    /// </summary>
    /// <param name="frame_id">The index of frame texture arrays to be used. -1
    /// represents no frame at all.</param>
    public void set_frame(int frame_id)
    {
        // Only indices from 0 up to the frame count are acted on; -1 or any other out-of-range id
        // changes nothing, so the current frame stays applied.
        if (frame_id.within(0, m_puzzle_frames.Length))
        {
            // Picking the frame that is already applied toggles it off and leaves the index at -1.
            if (m_current_puzzle_frame_index == frame_id)
            {
                delete_current_puzzle_frames();
                m_current_puzzle_frame_index = -1;
            }
            else
            {
                // The old copies are destroyed before new ones are made so each parent holds at
                // most one frame copy.
                delete_current_puzzle_frames();
                m_current_puzzle_frame_index = frame_id;
                make_puzzle_frame_current(m_puzzle_frames[frame_id]);
            }
        }
    }

    /// <summary>
    /// Removes the current puzzle frame from the puzzle pieces.
    /// </summary>
    private void delete_current_puzzle_frames()
    {
        // Requires load_instance_data to have run first, since that is where this array is
        // allocated.
        for (int i = 0; i < m_current_puzzle_frames.Length; ++i)
        {
            if (m_current_puzzle_frames[i])
            {
                Destroy(m_current_puzzle_frames[i]);
            }
        }
    }

    /// <summary>
    /// Attaches a copy of the puzzle frame to each of the frame parents.
    /// </summary>
    private void make_puzzle_frame_current(GameObject puzzle_frame)
    {
        for (int i = 0; i < m_current_puzzle_frames.Length; ++i)
        {
            m_current_puzzle_frames[i] = (GameObject)Instantiate(puzzle_frame);

            // The prefab's local transform is captured before reparenting, because assigning
            // parent keeps the world pose and would change these values.
            Vector3 local_position = m_current_puzzle_frames[i].transform.localPosition;
            Quaternion local_rotation = m_current_puzzle_frames[i].transform.localRotation;
            Vector3 local_scale = m_current_puzzle_frames[i].transform.localScale;

            // Assumes m_puzzle_frame_parents has at least as many entries as
            // m_current_puzzle_frames, which load_instance_data guarantees by sizing it from the
            // parents.
            m_current_puzzle_frames[i].transform.parent =
                m_puzzle_frame_parents[i];

            m_current_puzzle_frames[i].transform.localPosition = local_position;
            m_current_puzzle_frames[i].transform.localRotation = local_rotation;
            m_current_puzzle_frames[i].transform.localScale = local_scale;
        }
    }

    /// <summary>
    /// Returns the index of the current frame.
    /// </summary>
    public int get_current_puzzle_frame_idx()
    {
        return m_current_puzzle_frame_index;
    }

    /// <summary>
    /// Saves data for the current scene.
    /// </summary>
    public void save_instance_data(int scene)
    {
        // The key includes the scene number, so each scene keeps its own frame choice.
        SaveSystem.set_int(
            "PuzzleFrameManager::scene_" + scene + "::current_frame",
            m_current_puzzle_frame_index);
    }

    public void load_instance_data(int scene)
    {
        // Allocates one slot per parent on the first load only, so a later load still reaches
        // the copies made before and set_frame destroys them.
        if (m_current_puzzle_frames == null)
        {
            m_current_puzzle_frames =
                new GameObject[m_puzzle_frame_parents.Length];
        }

        // With no saved value the current index is the default, which is -1 on first load, so no
        // frame is applied. A saved frame that is already applied is kept, since set_frame would
        // toggle it off.
        int frame_idx = SaveSystem.get_int (
            "PuzzleFrameManager::scene_" + scene + "::current_frame",
            m_current_puzzle_frame_index);
        if (frame_idx != m_current_puzzle_frame_index)
        {
            set_frame (frame_idx);
        }
    }
}
