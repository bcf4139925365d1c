/*
 * Drives a horizontally scrolling help list. init wires drag handling onto the list items and a
 * child button, and records the first and last list indices that carry a HelpScreenItem. It gives
 * each of those items a normalized scroll position, selects the first one and jumps the list to
 * m_target_index. next_help_item and prev_help_item change the target index, and move_help_item
 * sets a target position and a signed step. The list is locked while the caller's update calls
 * step it; on arrival the target item is enlarged and its text shown. A fast leftward drag brings
 * in the main panel.
 */
using UnityEngine;
using System.Collections;

public class HelpScreen : MonoBehaviour {
	
	private enum Arrows : int {
		Prev,
		Next,
	}
	
	/// <summary>
	/// Compared against the horizontal drag delta in viewport units, scaled by Time.deltaTime. At a
	/// deltaTime of 0.02, a single drag event must move more than 0.06 of the viewport width to the
	/// left.
	/// </summary>
	private const float DRAG_SPEED_THRESHOLD_FOR_SWITCHING = -3;
	
	[SerializeField]
	private TextMesh m_text_mesh;
	
	[SerializeField]
	private Camera m_gui_camera;
	
	[SerializeField]
	private GameObject[] m_movement_arrows;
	
	[SerializeField]
	private GameObject[] m_movement_words;
	
	private UIScrollList m_scroll_list;
	
	/// <summary>
	/// Normalized scroll distance moved per update call. At 0.005, a full sweep from 0 to 1 takes
	/// 200 calls.
	/// </summary>
	private float m_scroll_speed = 0.005f;
	
	/// <summary>
	/// Signed per-call step: +m_scroll_speed, -m_scroll_speed or 0, as chosen by set_momentum.
	/// </summary>
	private float m_momentum;
	
	/// <summary>
	/// Normalized 0..1 scroll position of the item being moved to, copied from its HelpScreenItem.
	/// </summary>
	private float m_target_position;
	
	private const float TIME_TO_GROW = 0.75f;
	
	private const float TIME_TO_GROW_INVERSE = 1f/TIME_TO_GROW;
	
	/// <summary>
	/// While use_timer is set, select_item ignores calls until this reaches m_select_timer_max;
	/// every selection resets it to 0.
	/// </summary>
	private float m_select_timer;
	
	private float m_select_timer_max = 0.5f;
	
	/// <summary>
	/// List index of the item being shown. It starts at 1, and next_help_item and prev_help_item
	/// keep it within 1..Count-2.
	/// </summary>
	private int m_target_index = 1;
	
	/// <summary>
	/// Lowest and highest list indices found with a HelpScreenItem; check_arrow_hide compares the
	/// target index against them.
	/// </summary>
	private int m_first_item_idx;
	
	private int m_last_item_idx;
	
	private int m_growing_items;
	
	private GameUIManager m_game_ui_manager;
	
	/// <summary>
	/// True while an animated move is running. It blocks next/prev input and makes update advance
	/// the list.
	/// </summary>
	private bool m_take_control_away;
	
	public void init() {
		m_scroll_list = gameObject.GetComponentInChildren<UIScrollList>();
		m_game_ui_manager = GameUIManager.get_instance();
		if(m_scroll_list) {
			if(m_scroll_list.GetItem(0) == null) {
				Debug.LogError("Scroll list does not have items!");
				return;
			}
			// Divisor that normalizes item x positions: the content extents plus item 0's local x.
			// With extents 2.0 and item 0 at x -0.5 it is 1.5, so item 3 at x 0.6 gets (0.6 +
			// 0.009*3)/1.5 = 0.418.
			float total_content_extents = m_scroll_list.ContentExtents + m_scroll_list.GetItem(0).transform.localPosition.x;
			bool found_first = false;
			// Visits indices 0..Count-2. Every visited item gets the drag handler, but only
			// indices of 1 or more that carry a HelpScreenItem become help pages.
			for(int i = 0; i < m_scroll_list.Count-1; i++) {
				IUIListObject item = m_scroll_list.GetItem(i);
				item.AddInputDelegate(on_any_input);
				if(i > 0) {
					HelpScreenItem help_item = item.gameObject.GetComponent<HelpScreenItem>();
					if(help_item) {
						help_item.init();
						if(!found_first) {
							found_first = true;
							// The first help page is enlarged and its text shown immediately,
							// bypassing the selection timer.
							select_item(item, false);
							m_text_mesh.text = help_item.get_help_text();
							m_first_item_idx = i;
						}
						m_last_item_idx = i;
						help_item.scroll_position = (item.transform.localPosition.x + 0.009f*i)/total_content_extents;
					}
				}
			}
			// Jumps the list straight to the starting target without animation, so the item at
			// m_target_index must carry a HelpScreenItem.
			HelpScreenItem target_item = m_scroll_list.GetItem(m_target_index).gameObject.GetComponent<HelpScreenItem>();
			m_scroll_list.ScrollPosition = target_item.scroll_position;
		}
		// Only the first UIButton found under this object gets the drag handler.
		UIButton prev_help_button = gameObject.GetComponentInChildren<UIButton>();
		if(prev_help_button) {
			prev_help_button.AddInputDelegate(on_any_input);
		}
	}
		
	public void next_help_item() {
		if(m_target_index < m_scroll_list.Count-2 && !m_take_control_away) {
			move_help_item(++m_target_index);
		}
	}
	
	public void prev_help_item() {
		if(m_target_index > 1 && !m_take_control_away) {
			move_help_item(--m_target_index);
		}
	}
	
	public void move_help_item(int a_index) {
		// The target position must be stored before set_momentum runs, because the step's sign
		// comes from comparing it with the current scroll position.
		HelpScreenItem target_item = m_scroll_list.GetItem(a_index).gameObject.GetComponent<HelpScreenItem>();
		m_target_position = target_item.scroll_position;
		m_take_control_away = true;
		set_momentum();
		check_arrow_hide();
	}
	
	/// <summary>
	/// Both arrays are indexed by Arrows, so each non-null array needs at least two entries. Arrows
	/// hide at the first and last help pages.
	/// </summary>
	public void check_arrow_hide() {
		if(m_movement_arrows != null) {
			m_movement_arrows[(int)Arrows.Next].active = m_target_index < m_last_item_idx;
			m_movement_arrows[(int)Arrows.Prev].active = m_target_index > m_first_item_idx;
		}
		if(m_movement_words != null) {
			m_movement_words[(int)Arrows.Next].active = m_target_index < m_last_item_idx;
			m_movement_words[(int)Arrows.Prev].active = m_target_index > m_first_item_idx;
		}
	}
	
	
	public void update() {
		// Moves by a fixed step each call; snapping happens once the gap is no larger than one
		// step, so it never overshoots by more than a step. A move to the position already shown
		// has no momentum and snaps at once.
		if(m_take_control_away) {
			m_scroll_list.ScrollPosition += m_momentum;
			if(position_check(m_momentum)) {
				snap_selection();
				// Overwrites the position with the exact target to drop whatever remains of the
				// last fixed step.
				m_scroll_list.ScrollPosition = m_target_position;
				m_momentum = 0;
				m_take_control_away = false;
			}
		}
	}
	
	public bool position_check(float minimum_snap_range) {
		// True when the remaining distance to the target is no larger than the absolute step, e.g.
		// a gap of 0.004 with a step of 0.005.
		return Mathf.Abs(m_scroll_list.ScrollPosition-m_target_position) <= Mathf.Abs(minimum_snap_range);
	}
	
	public void set_momentum() {
		if(m_target_position > m_scroll_list.ScrollPosition) {
			m_momentum = m_scroll_speed;
		} else if(m_target_position < m_scroll_list.ScrollPosition) {
			m_momentum = -m_scroll_speed;
		} else {
			m_momentum = 0;
		}
	}
	
	public void snap_selection() {
		select_item(m_scroll_list.GetItem(m_target_index), false);
	}
	
	private void on_any_input(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG && m_gui_camera) {
			// Subtracting the viewport point of zero removes the projection's offset, leaving only
			// the scaled horizontal drag distance.
			if((m_gui_camera.ScreenToViewportPoint(ptr.inputDelta) - m_gui_camera.ScreenToViewportPoint(Vector3.zero)).x < DRAG_SPEED_THRESHOLD_FOR_SWITCHING * Time.deltaTime && m_game_ui_manager) {
				m_game_ui_manager.BringIn("MainPanel",UIPanelManager.MENU_DIRECTION.LEFT);
			}
		}
	}
	
	/// <summary>
	/// Resets the previous selection to unit scale before enlarging the new item to 1.25, so only
	/// one item stays enlarged.
	/// </summary>
	private void select_item(IUIListObject item, bool use_timer) {
		if(use_timer && m_select_timer < m_select_timer_max) {
			return;
		}
		if(m_scroll_list != null && item != null && m_text_mesh != null) {
			if(m_scroll_list.SelectedItem != null) {
				m_scroll_list.SelectedItem.transform.localScale = Vector3.one;
			}
			m_select_timer = 0;
			m_scroll_list.SelectedItem = item;
			item.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
			HelpScreenItem help_item = item.gameObject.GetComponent<HelpScreenItem>();
			if(help_item) {
				m_text_mesh.text = help_item.get_help_text();
			} else {
				Debug.LogWarning("HelpScreen: help_screen_item is null!");
			}
		}
		
	}
	
	/// <summary>
	/// Coroutine that scales an item from 1 to 1.5 over TIME_TO_GROW seconds, advancing per fixed
	/// update. If another grow starts meanwhile, this one restores unit scale and stops.
	/// </summary>
	private IEnumerator grow_item(GameObject item) {
		++m_growing_items;
		Vector3 goal = new Vector3(1.5f, 1.5f, 1.5f);
		float t = 0;
		while(t < 1f) {
			item.transform.localScale = Vector3.Lerp(Vector3.one, goal, t);
			yield return new WaitForFixedUpdate();
			if(m_growing_items > 1) {
				item.transform.localScale = Vector3.one;
				break;
			}
			t += Time.deltaTime*TIME_TO_GROW_INVERSE;
		}
		--m_growing_items;
	}
}
