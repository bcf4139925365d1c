/*
 * Asks the player to acquire one prize picked at random from those the Spawner currently holds. On
 * start or resume, the pick moves forward with wrap-around until it finds a prize no heavier than
 * m_max_weight. An optional particle effect is attached to that prize, and the mission listens to
 * the static item-acquired event. Acquiring that exact item completes the mission at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrizeInBinMission : MissionBase
{
    [SerializeField]
    [HideInInspector]
    private ParticleSystem m_item_particle_system_prefab;

    [HideInInspector]
    [SerializeField]
    private ItemBase.ItemWeight m_max_weight = ItemBase.ItemWeight.VERY_HEAVY;

    private ItemBase m_chosen_item;

    protected override bool start_or_resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        base.start_or_resume_mission(end_mission_callback, update_mission_callback);

        Spawner spawner = Spawner.get_instance();
        if (spawner)
        {
            List<ItemBase> prize_list = spawner.get_objects_by_type(ItemBase.ItemType.ITEM_PRIZE);
            // The integer Range excludes its upper bound. With an empty list it returns 0, but
            // that result is not used.
            int chosen_index = UnityEngine.Random.Range(0, prize_list.Count);
            if (prize_list.Count > 0)
            {
                m_chosen_item = prize_list[chosen_index];
                // The loop takes at most Count steps. For example, with 4 prizes and a start at
                // index 3 it checks indexes 0, 1, 2 and then 3 again. If every prize is too heavy,
                // the last one checked is kept.
                for (int i = 0; (int)m_chosen_item.get_item_weight() > (int)m_max_weight && i < prize_list.Count; ++i)
                {
                    if (++chosen_index >= prize_list.Count)
                    {
                        chosen_index = 0;
                    }
                    m_chosen_item = prize_list[chosen_index];
                }

                if (m_item_particle_system_prefab)
                {
                    ParticleSystem clone = (ParticleSystem)Instantiate(m_item_particle_system_prefab);
                    clone.transform.parent = m_chosen_item.transform;
                    // Parenting the clone with a zero local position makes the effect follow the
                    // prize.
                    clone.transform.localPosition = Vector3.zero;
                }
                ItemBase.on_item_acquired_event += new Action<ItemBase>(on_item_acquired_listener);
                return m_chosen_item != null;
            }
            else
            {
                Debug.LogError("Prize in Bin Mission Failute: No prizes in instantiated items");
            }
        }

        return false;
    }

    private void on_item_acquired_listener(ItemBase item)
    {
        if (m_chosen_item == item)
        {
            // A single pickup jumps progress straight to completion before the update and end
            // steps.
            m_current_amount = m_completion_amount;
            update_mission_callback();
            remove_mission_callbacks();
            end_mission();
        }
    }

    public override void remove_mission_callbacks()
    {
        ItemBase.on_item_acquired_event -= new Action<ItemBase>(on_item_acquired_listener);
    }

    public override void skip_mission()
    {
        remove_mission_callbacks();
    }
}
