/*
 * Drives one collectible puzzle piece through uncollected, collecting and collected states. init
 * must run first: it creates an empty sibling "-Marker" object that records the piece's resting
 * local pose, adds a mirrored, turned-around clone as a child, then moves the piece to its
 * puzzle's spawn point with a spun rotation and hides it. collect starts a timed flight, and each
 * update call moves the piece from the spawn point toward the marker. When the time is up,
 * set_collected snaps the piece into place, and the camera shakes and a progress message shows.
 * set_transform_to_final and reset_puzzle_piece_transform swap the local pose with the marker's
 * and back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzlePiece : MonoBehaviour
{
	public enum PuzzlePieceState
	{
		UNCOLLECTED,
		COLLECTING,
		COLLECTED
	};

	/// <summary>
	/// Length of the collect flight in seconds; the inverse turns elapsed time into a lerp factor,
	/// e.g. 2.5 s elapsed gives t = 0.5.
	/// </summary>
	private const float			ANIMATION_DURATION = 5;
	private const float			ANIMATION_DURATION_INVERSE = 1 / ANIMATION_DURATION;

	/// <summary>
	/// 1440 degrees about Y is four whole turns, so the start pose looks the same as the resting
	/// pose but the rotation lerp spins the piece four times.
	/// </summary>
	private static readonly Vector3
								COLLECTION_ANIMATION_BEGIN_LOCAL_ROT_OFFSET = new Vector3(0, 720 * 2, 0);

	/// <summary>
	/// Starting Euler angles: the resting angles plus the spin offset, set in init.
	/// </summary>
	private Vector3				m_animation_start_local_rotation = Vector3.zero;
	/// <summary>
	/// Resting Euler angles, read in init before the rotation is overwritten at spawn.
	/// </summary>
	private Vector3				m_cached_local_rotation = Vector3.zero;

	/// <summary>
	/// Saved by set_transform_to_final so reset_puzzle_piece_transform can undo it; they stay zero
	/// until that first call.
	/// </summary>
	private Vector3 m_before_placed_on_board_pos = Vector3.zero;
	private Vector3 m_before_placed_on_board_scale = Vector3.zero;
	private Quaternion m_before_placed_on_board_rot = Quaternion.identity;
	
	private PuzzlePieceState	m_state;
	private int					m_puzzle_index = -1;
	private float				m_collected_timestamp;
	
	private GameClawz			m_game;
	private Transform			m_transform_copy;

	[SerializeField]	private ItemBase			m_item_base;
	[SerializeField]	private Renderer			m_renderer;

    /// <summary>
    /// Finds the marker init created, by name among the siblings, so init must have run. Each call
    /// overwrites the saved pose, so two calls without a reset lose the first pose.
    /// </summary>
    public void set_transform_to_final()
    {
        // find marker
        GameObject marker = base.transform.parent.Find(base.gameObject.name + "-Marker").gameObject;

        if(!marker)
        {
            Debug.LogError("Could not find object: " + base.gameObject.name + "-Marker");
            return;
        }

        // store off previous transform data to
        m_before_placed_on_board_pos = base.gameObject.transform.localPosition;
        m_before_placed_on_board_scale = base.gameObject.transform.localScale;
        m_before_placed_on_board_rot = base.gameObject.transform.localRotation;

        // modify the transform of the pieces
        base.gameObject.transform.localPosition = marker.transform.localPosition;
        base.gameObject.transform.localScale = marker.transform.localScale;
        base.gameObject.transform.localRotation = marker.transform.localRotation;
    }

    public void reset_puzzle_piece_transform()
    {
        base.gameObject.transform.localPosition = m_before_placed_on_board_pos;
        base.gameObject.transform.localRotation = m_before_placed_on_board_rot;
        base.gameObject.transform.localScale = m_before_placed_on_board_scale;
    }

	/// <summary>
	/// index is only checked against the item base's identifier; a mismatch logs an error but does
	/// not stop setup.
	/// </summary>
	public void init(int index, GameClawz game)
	{
        // create marker copy
        GameObject new_copy = new GameObject(gameObject.name + "-Marker");
        // The marker keeps the pose the piece had before it is moved to the spawn point below, and
        // it serves as the flight target and final position.
        m_transform_copy = new_copy.transform;

        // transform copy is child of the original game objects parent
        m_transform_copy.parent = transform.parent;

        m_transform_copy.localPosition = transform.localPosition;
        m_transform_copy.localRotation = transform.localRotation;
        m_transform_copy.localScale = transform.localScale;

        // Make the prefab for the front of the puzzle piece
        GameObject prefab_front = Instantiate(gameObject) as GameObject;

        // destroy the puzzle piece script that is added because of the instantiation above
        Destroy(prefab_front.GetComponent<PuzzlePiece>());

        prefab_front.transform.parent = transform;
        // A negative X scale mirrors the clone, and the quaternion (0, 1, 0, 0) below is a 180
        // degree turn about Y.
        prefab_front.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);

        // turn the prefab around and zero out the position relative to the parent object
        prefab_front.transform.localRotation = new Quaternion(0.0f, 1.0f, 0.0f, 0.0f);
        prefab_front.transform.localPosition = Vector3.zero;

		// Must be read before the spawn rotation is written at the end of init.
		m_cached_local_rotation = transform.localRotation.eulerAngles; 
		m_animation_start_local_rotation = m_cached_local_rotation + COLLECTION_ANIMATION_BEGIN_LOCAL_ROT_OFFSET;
		
		if(!m_item_base)
		{
			Debug.LogError("Puzzle piece " + gameObject.name + " has no item base connected to it!");
		}
		if(index != m_item_base.get_item_identifier())
		{
			Debug.LogError("Puzzle piece " + gameObject.name + " has mismatched index (" + index + " - " + m_item_base.get_item_identifier() + ")!");
		}
		if(game != null)
		{
			m_game = game;
		}
		else
		{
			Debug.LogError("Puzzle piece " + gameObject.name + " was passed null GameClawz object in init!");
		}
		// The collection identifier selects the spawn point and the piece counts kept by
		// PuzzleManager.
		m_puzzle_index = m_item_base.get_collection_identifier();

		transform.position = PuzzleManager.get_instance().get_puzzle_spawn_point(m_puzzle_index).position;
		transform.localRotation = Quaternion.Euler(m_animation_start_local_rotation);

		DepthManager.setup_render_queue(gameObject, DepthManager.DepthValues.DEPTH_UI2);

		// Hides the piece until collect; if no renderer was assigned, it falls back to this
		// object's renderer and keeps it for later.
		if(m_renderer)
		{
			m_renderer.enabled = false;
		}
		else if(renderer)
		{
			m_renderer = renderer;
			renderer.enabled = false;
		}
	}
	
	public ItemBase get_item_base() { return m_item_base; }
	
	/// <summary>
	/// Returns the state so the caller can see when the flight is over. pieces_collecting is
	/// compared with 1 to hold back the progress message while several pieces arrive together.
	/// </summary>
	public PuzzlePieceState update(int pieces_collecting)
	{
		if(m_state == PuzzlePieceState.COLLECTING)
		{
			// set the t value of the lerp
			float t = (Time.time - m_collected_timestamp) * ANIMATION_DURATION_INVERSE;
			if(t <= 1)
            {
				transform.position = Vector3.Lerp(PuzzleManager.get_instance().get_puzzle_spawn_point(m_puzzle_index).position, m_transform_copy.position, t);
				// With 1 - t the angle starts at the resting rotation and ends at the resting
				// rotation plus four turns, which looks identical, so the piece spins into its
				// resting pose.
				transform.localRotation = Quaternion.Euler(Vector3.Lerp(m_animation_start_local_rotation, m_cached_local_rotation, 1 - t));
			}
			else
			{
				// Runs once per collect, because the state becomes COLLECTED and later updates
				// skip this block.
				set_collected(true);
				
				// shake the camera in the game when the puzzle piece is initially collected
				if(m_game)
				{
					m_game.shake_camera(1, PuzzleManager.get_instance().get_shake_magnitude());
				}
				
				// show the messaging for collected pieces
				PuzzleManager pm = PuzzleManager.get_instance();

				if(pm)
				{
					// The first piece ever collected gets the prizes-screen intro with "1/total"
					// instead of the normal message, and the flag stops it from repeating.
					if(!pm.has_collected_first_piece())
					{
						GameUIManager gui = GameUIManager.get_instance();
						if(gui)
						{
							PrizesScreen ps = gui.get_prizes_screen();
							if(ps)
							{
                                // StartCoroutine needs an active GameObject, so the object is
                                // activated before the coroutine starts.
                                base.gameObject.active = true;
                                base.StartCoroutine(ps.show_first_collection_and_show_tool_tips("1/" + pm.get_total_num_pieces(m_puzzle_index)));
							}
						}
						
						pm.set_has_collected_first_piece(true);
					}
					else
					{
						int num_collected = pm.get_num_pieces_collected(m_puzzle_index);
						int max_num = pm.get_total_num_pieces(m_puzzle_index);
						// Below the total, a count such as "3/9" is shown; at or above the total,
						// the completion message is shown whatever panel is open.
						if(num_collected < max_num)
						{
							GameUIManager gm = GameUIManager.get_instance();

							// don't display a message if we are in the middle of collecting more than one piece
							// or we are not in the puzzle panel I.E. the new piece is showing up in a game
							if(gm && gm.CurrentPanel.name.ToLower().Contains("puzzle") && pieces_collecting <= 1)
							{
								MessageManager.display_message_static(MessageManager.MessageTypes.MSG_PUZZLE_PIECE_COLLECTED, num_collected + "/" + max_num);
							}
						}
						else
						{
							MessageManager.display_message_static(MessageManager.MessageTypes.MSG_PUZZLE_SCREEN_COMPLETE);
						}
					}
				}
			}
		}
		return m_state;
	}
		
	/// <summary>
	/// Stamps the start time that update measures t from, shows the piece, and brings up the puzzle
	/// panel so the flight is visible.
	/// </summary>
	public void collect()
	{
		m_collected_timestamp = Time.time;
		m_state = PuzzlePieceState.COLLECTING;
		
		// Show the piece.
		if(m_renderer)
		{
			m_renderer.enabled = true;
		}
		
		// Managed by the managers in the boxing clawz UI - shows the puzzle screen
		GameUIManager gui = GameUIManager.get_instance();
		if(gui)
		{
			gui.BringIn("PuzzlePanel");
		}
	}
	
	/// <summary>
	/// true snaps the piece straight to the marker pose without animating; false only hides it and
	/// marks it uncollected, leaving its position unchanged.
	/// </summary>
	public void set_collected(bool collected)
	{
		if(collected)
		{
			transform.position = m_transform_copy.position;
			transform.localRotation = Quaternion.Euler(m_cached_local_rotation);
			m_state = PuzzlePieceState.COLLECTED;
			
			if(m_renderer)
			{
				m_renderer.enabled = true;
			}
		}
		else
		{
			GetComponent<Renderer>().enabled = false;
			m_state = PuzzlePieceState.UNCOLLECTED;
		}
	}

	public static IComparer<PuzzlePiece> get_index_comparer()
	{
		return new IndexComparer();
	}
	
	public class IndexComparer : IComparer<PuzzlePiece>
	{
		/// <summary>
		/// Sorts by item identifier, ascending: a = 3 and b = 5 returns -2, so a comes first.
		/// </summary>
		public int Compare(PuzzlePiece a, PuzzlePiece b)
		{
			return a.m_item_base.get_item_identifier() - b.m_item_base.get_item_identifier();
		}
	}
}
