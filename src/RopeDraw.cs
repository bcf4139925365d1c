/*
 * Draws a rope as a LineRenderer polyline through a chain of physics bodies. init walks from the
 * first joint through each CharacterJoint's connected body, storing the transforms, and sizes the
 * line to match. reset_attachment_point picks the end transform, and update copies the positions
 * into the line each frame, so both must be called before update.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (LineRenderer))]
public class RopeDraw : MonoBehaviour
{
	[SerializeField]private Transform	m_first_joint;
	
	private Transform[]					m_rope_node_transforms;
	private Transform					m_rope_attach_point;
	private LineRenderer				m_line_renderer;
	
	public void init()
	{
		m_line_renderer = GetComponent<LineRenderer>();
		
		if(m_first_joint)
		{
			LinkedList<Transform> trans = new LinkedList<Transform>();
			trans.AddLast(m_first_joint.transform);
			
			CharacterJoint cj = m_first_joint.GetComponent<CharacterJoint>();
			// Stops when a body has no CharacterJoint or a joint has no connected body; joints A
			// to B to C give three nodes.
			while(cj)
			{
				Rigidbody rb = cj.connectedBody;
				if(rb)
				{
					trans.AddLast(rb.transform);
					cj = rb.GetComponent<CharacterJoint>();
				}
				else
				{
					break;
				}
			}
			
			m_rope_node_transforms = new Transform[trans.Count];
			trans.CopyTo(m_rope_node_transforms, 0);
			
			m_line_renderer.SetVertexCount(m_rope_node_transforms.Length);
		}
	}
	
	public void reset_attachment_point(Transform rope_attach_point)
	{
		if(rope_attach_point)
		{
			m_rope_attach_point = rope_attach_point;
		}
		else
		{
			Debug.LogError("No custom rope attachment point is set for this claw!");
			// Without a custom point, the claw's parent transform is used as the rope end.
			m_rope_attach_point = PrizeClawManager.get_instance().get_claw_parent_transform();
		}
	}
	
	public void update()
	{
		if(m_rope_node_transforms != null)
		{
			for(int i = 0; i < m_rope_node_transforms.Length - 1; ++i)
			{
				m_line_renderer.SetPosition(i, m_rope_node_transforms[i].position);
			}
			// The last vertex takes the attachment point instead of the last node, so nodes A, B,
			// C draw A, B, attach point.
			m_line_renderer.SetPosition(m_rope_node_transforms.Length - 1, m_rope_attach_point.position);
		}
	}
	
	/// <summary>
	/// Does nothing before init, because the LineRenderer reference is still unset.
	/// </summary>
	public void set_rope_enabled(bool enabled)
	{
		if(m_line_renderer)
		{
			m_line_renderer.enabled = enabled;
		}
	}
}
