using UnityEngine;

/// <summary>
/// Nav controls methods intended to be called by its attached UI button's behavior.
/// </summary>
public class PuzzlePiecesToggleButtonBehavior : MonoBehaviour
{
    [SerializeField]
    int m_puzzle_id;

    /// <summary>
    /// Toggles all of the puzzle pieces of the puzzle.
    /// </summary>
    void TogglePuzzlePieces()
    {
        string toggle_state = string.Empty;
        UIStateToggleBtn state_toggle = gameObject.GetComponent<UIStateToggleBtn>();
        if (state_toggle)
        {
            toggle_state = state_toggle.StateName;
        }
        PuzzleManager puzzle_manager = PuzzleManager.get_instance();
        if (!puzzle_manager)
        {
            Debug.Log("No puzzle manager exists.");
            return;
        }

        // When the button has no UIStateToggleBtn the state stays empty and this reaches the else
        // branch with a null state_toggle.
        if(toggle_state == "On")
        {
            state_toggle.SetToggleState(1);
        }
        else
        {
            state_toggle.SetToggleState(0);
        }

        // Pieces are shown only when the button's state name is exactly "On".
        puzzle_manager.toggle_all_puzzle_pieces(toggle_state == "On", m_puzzle_id);
    }
}
