/*
 * Tracks which machine frame is shown: the scene's default frame or a clone of one unlockable
 * frame prefab parented under this manager. toggle_machine_frame destroys an outgoing clone or
 * hides the default, then instantiates the requested prefab while keeping its own local placement.
 * It records the chosen index, with -1 standing for the default. The index is saved per scene and
 * reapplied on load through the same toggle, and init must run first to make the default current.
 */
using UnityEngine;
using System;

public class MachineFrameManager : MonoBehaviour 
{
	private static MachineFrameManager s_instance = null;

	[SerializeField]
	private MachineFrame	m_default_machine_frame;
	[SerializeField]
	private MachineFrame[] 	m_unlockable_machine_frames;
	private MachineFrame 	m_current_machine_frame;

	/// <summary>
	/// -1 marks the default frame; any other value is the index of the cloned prefab.
	/// </summary>
	private int 			m_current_machine_frame_index = -1;
	
	private void Awake()
	{
		if( !s_instance )
		{
			s_instance = this;	
		}
		else
		{
			Debug.LogError( "More than one MachineFrameManager in scene!" );
		}
	}
	
	public static MachineFrameManager get_instance()
	{
		return s_instance;
	}

	public void init()
	{	
		this.m_current_machine_frame = this.m_default_machine_frame;
		if( !this.m_current_machine_frame )
		{
			Debug.LogError( "No Machine Frame hooked up to manager!" );
			return;
		}
	
		this.m_current_machine_frame.init();
	}

	public void toggle_machine_frame( int index )
	{
	    // An empty unlockable array blocks every switch, including back to the default.
	    if ((this.m_unlockable_machine_frames != null)
	     && (this.m_unlockable_machine_frames.Length == 0))
	    {
	        return;
	    }

        if (this.m_current_machine_frame_index == index)
        {
            return;
        }

		if( MathHelper.within( index, 0, this.m_unlockable_machine_frames.Length ) )
		{
			if( this.m_unlockable_machine_frames[index] )
			{
                if( this.m_current_machine_frame_index == index )
                {
                    UnityEngine.Object.Destroy(this.m_current_machine_frame.gameObject );
                    this.m_current_machine_frame = this.m_default_machine_frame;
                    this.m_current_machine_frame.gameObject.SetActiveRecursively( true );
                    this.m_current_machine_frame_index = -1;
                }
                else 
                {
                    // A clone is destroyed, while the default is only hidden so it can be
                    // reactivated.
                    if( this.m_current_machine_frame_index != -1 )
                    {
                        UnityEngine.Object.Destroy( this.m_current_machine_frame.gameObject );
                    }
                    else 
                    {
                        this.m_current_machine_frame.gameObject.SetActiveRecursively( false );
					}
				
					MachineFrame new_machine_frame = (MachineFrame)UnityEngine.Object.Instantiate( m_unlockable_machine_frames[index] );
					// The local transform is read before reparenting and written back after, so
					// the frame keeps its authored placement relative to this manager rather than
					// the world pose that the parent assignment preserves.
					Quaternion localRot = new_machine_frame.transform.localRotation;
					Vector3 localPos = new_machine_frame.transform.localPosition;
					Vector3 localScale = new_machine_frame.transform.localScale;
	
					new_machine_frame.transform.parent 			= this.gameObject.transform;
					new_machine_frame.transform.localRotation 	= localRot;
					new_machine_frame.transform.localPosition 	= localPos;
					new_machine_frame.transform.localScale    	= localScale;
				
					this.m_current_machine_frame 			 	= new_machine_frame;
					this.m_current_machine_frame_index 		 	= index;
				}
			}
		}
	    else
	    {
            // Back to the default: only a clone is destroyed, and the default is reactivated.
            if( this.m_current_machine_frame && this.m_current_machine_frame != this.m_default_machine_frame )
            {
                UnityEngine.Object.Destroy( this.m_current_machine_frame.gameObject );
            }
            
			this.m_current_machine_frame 		 = this.m_default_machine_frame;
			this.m_current_machine_frame.gameObject.SetActiveRecursively(true);
			this.m_current_machine_frame_index = -1;
	    }
	    
        this.m_current_machine_frame.init();
	}

    public int get_current_machine_frame_idx()
    {
        return this.m_current_machine_frame_index;
    }

    public void save_instance_data( int scene )
    {
		SaveSystem.set_int( "MachineFrameManager::scene_" + scene + "::current_frame", m_current_machine_frame_index );
	}
		
	public void load_instance_data( int scene )
    {
		// Falls back to the current index when nothing is saved, so the toggle returns early;
		// scene 1 reads MachineFrameManager::scene_1::current_frame.
		int cur_frame = SaveSystem.get_int("MachineFrameManager::scene_" + scene + "::current_frame", this.m_current_machine_frame_index);
		this.toggle_machine_frame( cur_frame );
	}
};
