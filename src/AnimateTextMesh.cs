/*
 * Animates a loading label on the TextMesh of the same GameObject. Every m_tick_rate seconds it
 * appends one more suffix, up to m_amount_of_appends_before_clear, and then starts again from the
 * bare start string.
 */
using UnityEngine;

public class AnimateTextMesh : MonoBehaviour
{
	[SerializeField] private string m_start_string = "Loading";
	[SerializeField] private int m_amount_of_appends_before_clear = 3;
	[SerializeField] private float m_tick_rate = 1.0f;
	[SerializeField] private string m_string_to_append_per_tick = ".";

	private TextMesh m_text_mesh_reference = null;
	private int m_append_count = 0;
	
	private void Start()
	{
		m_text_mesh_reference = GetComponent<TextMesh>();
		
		if(m_text_mesh_reference != null)
		{
			m_text_mesh_reference.text = m_start_string;
			// Called by method name, so renaming update_text_mesh stops the animation without any
			// error. The first tick comes after one full tick interval.
			InvokeRepeating("update_text_mesh", m_tick_rate, m_tick_rate);
		}
	}
	
	private void update_text_mesh()
	{
		if(gameObject && m_text_mesh_reference)
		{
			// The counter goes through 1..N and then 0. With the defaults the text reads
			// "Loading.", "Loading..", "Loading..." and then "Loading".
			if(++m_append_count > m_amount_of_appends_before_clear)
			{
				m_append_count = 0;
			}
			
			string new_string = m_start_string;
			
			for(int i = 0; i < m_append_count; ++i)
			{
				new_string += m_string_to_append_per_tick;
			}
			
			m_text_mesh_reference.text = new_string;
		}
	}
}
