/*
 * One fixed 154x34 IMGUI button that runs its stored action when clicked. on_gui draws it at the
 * given position and may be called on each GUI pass.
 */
using UnityEngine;
using System;

public class CheatItem
{
	// Creation.
	public CheatItem( string title,
						Action cheat_action )
	{
		m_title = title;
		m_cheat_action = cheat_action;
		
		Width = 154.0f;
		Height = 34.0f;
	}
	
	private string m_title = string.Empty;
	private Action m_cheat_action = null;
	
	// Positional info
	public float Width { get; private set; }
	public float Height { get; private set; }
	private Rect m_button_rect = new Rect();
	
	// Do the IMGUI stuff here.
	public void on_gui( Vector2 pos )
	{
		m_button_rect.Set( pos.x, pos.y, Width, Height );
		if ( GUI.Button( m_button_rect, m_title ))
		{
			// A null action gives a button that draws but does nothing.
			if ( null != m_cheat_action )
			{
				m_cheat_action();
			}
		}
	}
}
