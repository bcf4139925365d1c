/*
 * Base for mission conditions: init records the owning mission, and subclasses decide
 * is_prerequisite_met.
 */
using UnityEngine;

public abstract class MissionPrerequisite : MonoBehaviour
{
    protected MissionBase mission;
    public abstract bool is_prerequisite_met();
    public virtual void init(MissionBase mission_ref)
    {
        this.mission = mission_ref;
    }
}
