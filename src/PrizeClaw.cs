using UnityEngine;
using System.Collections;

/// <summary>
/// This class manages objects of type Prize_Claw, which are prefabs utilized in minigames
/// </summary>
public class PrizeClaw : MonoBehaviour 
{
    [SerializeField]
    private float m_drop_distance = .75f; //Amount that the prize_claw will lower.

    [SerializeField]
    private float m_drop_rate = 1;   //Speed which the claw lowers.

    [SerializeField]
    private float m_raise_rate = .75f;   //Speed which the claw rises.

    /// <summary>
    /// This value is part of every save key, so each claw in a scene needs a distinct identifier or
    /// their saved counts overwrite each other.
    /// </summary>
    [SerializeField]
    private int m_identifier;   
    [SerializeField]
    private Transform m_grab_position;  //Where the prize_claw item goes when successfully grabbed an item.

    [SerializeField]
    private Transform m_rope_attachment_point; //Where the rope (from ceiling to prize in vending machines) connects to on top of the prize claw.
    [SerializeField]
    private Animation m_animation;  //Reference to prize_claw's animation component, which controls its statement based on current condition.
    private ItemBase m_held_object; //Reference to the item the is currently held by the prize_claw.
    private bool m_dropped_item = false;    //Did the prize_claw drop an item this time?
    private int m_grab_count;   //Considered a 'try'. Increase per claw swing
    /// <summary>
    /// Both arrays hold 6 slots: indices 0 to 4 count each weight category, and index 5 (W5_total)
    /// keeps the overall count for all weights.
    /// </summary>
    private int[] m_grab_attempts = new int[(int)WeightDefs.W5_total + 1]; // How many times the claw attempted to grab that weight prize 
    private int[] m_grab_successes = new int[(int)WeightDefs.W5_total + 1]; // How many times the claw SUCCESSFULLY grabbed a weight prize
    /// <summary>
    /// Once a weight reaches 8 attempts, the next save resets both its attempts and its successes
    /// to 0. The ratio then starts over from a fresh sample.
    /// </summary>
    private const int MINIMUM_NUM_GRAB_ATTEMPTS = 8; //Needed grab attempts before the stats are reset
    private const int NUMBER_OF_SUCCESSFUL_GRABS = 3; //Needed successful grabs to start showing stats

    private bool m_keep_stats = true; //Should we keep track of grab attempts/successes for stats?
    private float m_time_to_open_after_drop = .5f; //How long before we fully open after a drop that was not into the collection shaft

    private const float AMOUNT_TO_DROP_AFTER_GRAB = .1f; //How much should the claw lower after an item has been grabbed?
    private const float PRIZE_COLLIDER_CHECK_DURATION = .1f; //How long until we check for the closest item? (waits for the detector to get all objects potentially collided)

    private ItemBase[] m_tagged_item_list = new ItemBase[3]; //Reference to the objects that are tags to the individual ItemBase components.

    //Upgrade variables
    [SerializeField]
    private int m_strength_rank = 1; //Increase the weight capacity of the claw
    [SerializeField]
    private int m_coin_increase_rank = 1; //Add a chance for a quarter to instead drop a gold quarter or XL gold quarter
    [SerializeField]
    private int m_stability_rank = 1; //Decrease the chance for an item to become dislodged from the claw on its way to the top.

	public PrizeClaw()
	{
	}

    /// <summary>
    /// Getter for the animation data
    /// </summary>
    /// <returns>The animation copmonent youare looking for</returns>
    public Animation get_animation()
    {
        return m_animation;
    }

    /// <summary>
    /// Plays a specific animation
    /// </summary>
    /// <param name="anim_name">Animation to play</param>
    public void play_animation(string anim_name)
    {
        if (m_animation)
        {
            // A clip is played only when the component has at least two clips, so a claw with a
            // single clip never animates.
            if (m_animation.GetClipCount() > 1)
            { //if there's an animation to play, and there's available clips, play the animation
                m_animation.Play(anim_name);
            }
        }
    }

    /// <summary>
    /// Drops the prize into the collection shaft
    /// </summary>
    /// <param name="collection_drop">Parameter used to decide if the drop is genuine(true), or just
    /// to make sure it appears closed after a few seconds(false).</param>
    public void play_drop_prize(bool collection_drop)
    {
        if (m_held_object)
        {
            Spawner spawner = Spawner.get_instance();
            if (spawner)
            {
                // Reparenting under the spawner keeps the item in the prize collection space after
                // the claw lets go.
                m_held_object.gameObject.transform.parent = spawner.transform; //Put the item in the spawner (now forever in the prize collection space for game logic)
            }
            
            // Physics is switched back on here because the item was made kinematic when it was
            // grabbed.
            m_held_object.gameObject.rigidbody.isKinematic = false; //Enable physics on the object, so it can drop
            // Zeroing the velocity makes the item start its fall from rest instead of carrying
            // motion from the claw's animation.
            m_held_object.gameObject.rigidbody.velocity = Vector3.zero; //Zero the velocity, no funny stuff
            m_held_object.set_can_be_redeemed(true); //Will be able to mark flags for the player in the logic

            // A grab made with valid_for_stats false sets m_keep_stats to false, so this drop adds
            // no success. The else branch turns stat keeping back on for the next grab.
            if (collection_drop && m_keep_stats)
            { //If we should keep track of the stats (not for things like lazy susan) and it's an actual successful drop
                m_grab_successes[(int)WeightDefs.W5_total]++; //Grab success increased (overall)
                WeightDefs wDef = (WeightDefs)m_held_object.get_item_weight(); //Get the weight of the item item that was grabbed

                int weight = (int)wDef; //The way I store it is as an enum, so I can read it here as an int. 

                if (MathHelper.within(weight, 0, (int)WeightDefs.W5_total)) //If within the enum's range
                { //Update the specific count for the specific weight
                    m_grab_successes[weight]++;
                }
            }
            else
            {
                m_keep_stats = true; //for the next grab
            }
            // The 0.75 second delay lets the prize collection code still read the held item before
            // the reference and the tagged slots are cleared.
            StartCoroutine(reset_held_object(.75f)); //Erase the reference to the item
            // This is set only when an item was actually held. A drop with empty claws leaves the
            // previous value in place.
            m_dropped_item = true; //So the prize_claw play sound and confetti when the drop first starts
        }
        
        // This check runs whether or not something was held, so the claw always ends up open.
        if (collection_drop)
        { //If there we just dropped an item in the collection shaft
            play_animation("open"); //Play open animation
        }
        else
        { //Just wanted to make sure that prize_claw stayed open for some time
            StartCoroutine(wait_to_open_fully()); //Wait some time before playing open_full animation
        }
    }

    //Makes sure the full drop animation is slow enough so that the user can see the item come out before it closes
    private IEnumerator wait_to_open_fully()
    {
        // The claw shows "shut" first, then "open_full" after m_time_to_open_after_drop (0.5s), so
        // the player can see the item fall before the claw opens fully.
        play_animation("shut"); //Play close animation first, the open_full will be played in a few seconds
        yield return new WaitForSeconds(m_time_to_open_after_drop); //Wait a bit
        play_animation("open_full"); //Finally, it is time to open
    }

    /// <summary>
    /// Getter for seeing if you currently hold something
    /// </summary>
    /// <returns>State of what the claw current grabbed</returns>
    public bool is_holding_something()
    {
        return m_held_object != null;
    }

    /// <summary>
    /// Setter for holding something
    /// </summary>
    /// <param name="item">Item that is being held</param>
    public void set_held_item(ItemBase item)
    {
        m_held_object = item;
    }

    /// <summary>
    /// Attach an item to the individual claw so the claw can react when it interacts with the item tag
    /// </summary>
    /// <param name="item">Item to attach to the claw</param>
    public void attach_object(ItemBase item)
    {
        // There are only three slots. When all are filled, further items are ignored until
        // reset_held_object clears the list.
        for (int i = 0; i < m_tagged_item_list.Length; i++)
        { //Go through all of the possible items to attach, if it's an empty slot, attach item
            if (m_tagged_item_list[i] == null)
            {
                PrizeClawManager claw_manager = PrizeClawManager.get_instance();
                if (claw_manager)
                {
                    // Every item that takes a slot also asks the manager to lower the claw by 0.1.
                    claw_manager.set_target_y_position(AMOUNT_TO_DROP_AFTER_GRAB); //Tell the manager to drop a little bit after selecting the item
                }
                
                m_tagged_item_list[i] = item; //Put here
                break;
            }
        }
    }

    /// <summary>
    /// Without a delay, it is possible to multiple arguments on what grab
    /// </summary>
    /// <param name="valid_for_stats">Should grab attempt be taken into account for stats?</param>
    public IEnumerator delayed_select_grab_item(bool valid_for_stats)
    {
        // The 0.1 second wait gives the detector time to tag every overlapping prize before the
        // nearest one is picked.
        yield return new WaitForSeconds(PRIZE_COLLIDER_CHECK_DURATION); //Look at potential prizes
        select_grab_item(valid_for_stats); //Select the most appropriate prize
    }

    /// <summary>
    /// Look at the potential objects grabbed, and use the one that is closest to the center of the prize_claw
    /// </summary>
    /// <param name="valid_for_stats">Should there be a modification to the status?</param>
    public void select_grab_item(bool valid_for_stats)
    {
        // Distance is measured in the XZ plane only, so the height difference between claw and
        // item is ignored.
        Vector2 our_center = new Vector2(transform.position.x, transform.position.z); //Get our grab position

        // Any tagged item's squared distance is below this value, so the first valid item becomes
        // the candidate.
        float lowest_dist_so_far = 100000000f;  //Start high so the first item checked becomes the closest so far
        ItemBase desired_item = null; //The object closest to our grab position
        int num_items_tagged = 0;

        foreach (ItemBase item in m_tagged_item_list)
        {
            if (item)
            {
                num_items_tagged++;

                Vector2 item_center = new Vector2(item.transform.position.x, item.transform.position.z); //Get item's position
                // Squared distance is enough to compare items. If two items are equally close, the
                // earlier slot wins because the comparison is strict.
                float dist_to_item = (item_center - our_center).sqrMagnitude;                            //Look at closeness

                if (dist_to_item < lowest_dist_so_far)
                {
                    lowest_dist_so_far = dist_to_item; //Use it as our new standard
                    desired_item = item; //Make it our target
                }
            }
        }

        // When no item was tagged, nothing is grabbed and no attempt is counted.
        if (desired_item)
        {
            attach_chosen_object(desired_item, valid_for_stats); //Finally, force the prize_claw to hold onto that object for the next set of logic
        }
    }

    /// <summary>
    /// Force attach an item to the individual claw so the claw can react when it interacts with the item tag
    /// </summary>
    /// <param name="item">Item to attach to the claw</param>
    public void attach_chosen_object(ItemBase item, bool valid_for_stats)
    {
        
        if (!m_held_object)
        { //If not currently holding something
            PrizeClawManager prize_claw_manager = PrizeClawManager.get_instance(); //Get the prize_claw manager to make sure that the prize_claw isn't already closing on a different prize_claw
            // If there is no manager, the grab goes ahead without registration and the item's
            // redeem flag is left unchanged.
            if (prize_claw_manager)
            {
                if (prize_claw_manager.register_held_item(item, false)) //call the manager that the prize is about to be grabbed
                { //manager approves
                    item.set_can_be_redeemed(false); //Won't mark this item for the user actions in the logic
                }
                else
                { //denied from the other prize_claw already grabbing this prize
                    // A refused grab returns before the attempt is counted, so a prize claimed by
                    // another claw does not affect this claw's stats.
                    return; //so we don't hold on
                }
            }
            // The attempt is counted as soon as the claw commits to the item, before any success
            // can be recorded at drop time.
            increase_grab_attempts(item, valid_for_stats);

            m_dropped_item = false; //We didn't grab it yet, just closing
            m_held_object = item; //Store the item as the one that we are grabbing
            // The rigidbody is made kinematic before the grab coroutines start, so physics does
            // not fight the scaling and the move to the grab position.
            item.rigidbody.isKinematic = true; //Turn off physics, which is useful for animating the item, and changing scale
            m_held_object.start_grabbed_coroutines(get_grab_position(), 1); //Start animating the object:
            //Increase scaling, move to center of prize_claw, and eventually start following it
        }
    }

    /// <summary>
    /// Call when we want to confirm a 'try' at grabbing a prize.
    /// </summary>
    public void increase_grab_attempts(ItemBase item, bool valid_for_stats)
    {
        // m_grab_count rises on every committed grab, even those excluded from stats, and it is
        // never reset here.
        m_grab_count++; //Increase the general count (for save file)
        if (valid_for_stats)
        {   //Increase the general count of attempts
            m_grab_attempts[(int)WeightDefs.W5_total]++;

            WeightDefs wDef = (WeightDefs)item.get_item_weight(); //Convert the bitset to a WeightDef enum
            int weight = (int)wDef; //Cast it as an int, so we can increase the right variable

            if (MathHelper.within(weight, 0, (int)WeightDefs.W5_total))
            { //If within bounds
                m_grab_attempts[weight]++; //Increase specific count
            }
        }
        else
        {
            // This flag stays false until the next play_drop_prize, which either skips the success
            // count or restores the flag.
            m_keep_stats = false; //This item is strictly for fun, we really don't want to keep track of grab attempts/successes
        }
    }

    /// <summary>
    /// Getter to see if we should move onto our next state.
    /// </summary>
    /// <param name="animation_string">Name of the animation we are keeping track of</param>
    /// <returns>True if done waiting, false otherwise</returns>
    public bool done_waiting_for_animation(string animation_string)
    {
        if (!m_animation)
        { //if there's no animation next to us, then there's nothing to wait for
            return true;
        }
        else
        {
            // This check matches the clip count check in play_animation: with fewer than two clips
            // nothing is played, so nothing needs waiting for.
            if (m_animation.GetClipCount() < 2)
            { //If there's no clips available to wait for
                return true;
            }
            // A normalizedTime of 1 or more means the clip has reached its end. Stopping it here
            // keeps the next check from reporting a finished state left over from this run.
            if (m_animation[animation_string].normalizedTime >= 1)
            { //If the animation has reached its end
                m_animation.Stop(animation_string); //Stop the animation
                return true; //True
            }
            return false;
        }
    }

    //Clears the reference to the item, has a delay to account for the prize collection code to get the item's data
    private IEnumerator reset_held_object(float delay)
    {
        yield return new WaitForSeconds(delay); //wait

        if (m_held_object)
        {
            m_held_object.reset_scale(); //reset the item's scale to the original size that the claw detected it at
        }

        // The reference is cleared even when the item no longer exists, and the tagged list is
        // emptied in full so the next grab starts with three free slots.
        m_held_object = null; //Erase reference

        for (int i = 0; i < m_tagged_item_list.Length; i++)
        { //Also free our tagged objects, if there's holes, other code won't work
            m_tagged_item_list[i] = null;
        }
    }

    /// <summary>
    /// Call when you want the whole system to clear the tagged objects
    /// </summary>
    public void reset_tagged_item_list()
    {
        StartCoroutine(reset_held_object(.75f)); //Start the clean up code to erase the list
    }

    //Getters for prize_claw data that we want to see that other prize_claw scripts will encounter

    #region Getters

    /// <summary>
    /// Getter that says where the claw should attach to when there are items holding on to it.
    /// </summary>
    /// <returns>Reference to a transform component with the necessary position data.</returns>
    public Transform get_grab_position()
    {
        return m_grab_position;
    }

    /// <summary>
    /// Getter for how far the claw should drop (when going for the prize, not dropping it off)
    /// </summary>
    /// <returns>Float for the amount of distance to go down the environment</returns>
    public float get_drop_distance()
    {
        return m_drop_distance;
    }

    /// <summary>
    /// Getter for how fast to approach the item
    /// </summary>
    /// <returns>Float that affects the models speed to the next position in the environment</returns>
    public float get_drop_rate()
    {
        return m_drop_rate;
    }

    /// <summary>
    /// Getter for how fast to go back up (when holding onto an item and don't need it anymore)
    /// </summary>
    /// <returns>Float that affects the models speed to the next position in the environment</returns>
    public float get_raise_rate()
    {
        return m_raise_rate;
    }

    /// <summary>
    /// Did we drop the item this time?
    /// </summary>
    public bool get_did_dropped_prize()
    {
        return m_dropped_item;
    }

    /// <summary>
    /// Getter for the position that the rope is attached to when connecting to the collection machine
    /// </summary>
    public Transform get_rope_attachment_point()
    {
        return m_rope_attachment_point;
    }

    /// <summary>
    /// Save the amount of grab attempts to the global amount for saving.
    /// </summary>
    public void save_instance_data(int scene_number)
    {
        // Example key: scene 2 with identifier 1 gives "S2::PC1::grab_cnt".
        SaveSystem.set_int("S" + scene_number + "::PC" + m_identifier + "::grab_cnt", m_grab_count); //Total instances
        send_grab_stats(scene_number); //Grab attempts / successes based on weight
    }

    /// <summary>
    /// Load the amount of attempts from the save file
    /// </summary>
    public void load_instance_data(int scene_number)
    {
        // The current count is passed as the default, so a missing key keeps the value already in
        // memory.
        m_grab_count = SaveSystem.get_int("S" + scene_number + "::PC" + m_identifier + "::grab_cnt", m_grab_count); //Total instances
        init_grab_stats(scene_number); //Grab attempts / successes based on weight
        
    }

    /// <summary>
    /// Getter for the item that is currently held
    /// </summary>
    public ItemBase get_held_item()
    {
        return m_held_object;
    }
    #endregion

    /// <summary>
    /// Reteive ALL attempts and successes per weight
    /// </summary>
    public void init_grab_stats(int scene)
    {
        for (int i = 0; i <= (int)WeightDefs.W5_total; i++)
        {
            // Example keys: scene 2, identifier 1 and weight 3 give "S2::PC1::atmpt3" and
            // "S2::PC1::success3". A missing key loads as 0.
            m_grab_attempts[i] = SaveSystem.get_int("S" + scene + "::PC" + m_identifier + "::atmpt" + i, 0); //How many times a particular studnet has gone for certain weight
            m_grab_successes[i] = SaveSystem.get_int("S" + scene + "::PC" + m_identifier + "::success" + i, 0); //How many times a particular student has been successful
        }
    }

    /// <summary>
    /// To retain a certain fairness to our stats, a certain amount of grab attempts need to be made before we count the successes
    /// </summary>
    public void send_grab_stats(int scene)
    {
        // The loop includes index 5, so the overall totals are reset and saved under the same 8
        // attempt rule as each single weight.
        for (int i = 0; i <= (int)WeightDefs.W5_total; i++)
        {
            if (m_grab_attempts[i] >= MINIMUM_NUM_GRAB_ATTEMPTS)
            { //If the attempt has a certain amount of tries
                m_grab_attempts[i] = 0; //Reset to 0 (so the next time, it's done again as a semi-random but still fair method of judging grab success)
                m_grab_successes[i] = 0;
            }

            SaveSystem.set_int("S" + scene + "::PC" + m_identifier + "::atmpt" + i, m_grab_attempts[i]); //Increase the general count of how many time a student has grabbed 
            SaveSystem.set_int("S" + scene + "::PC" + m_identifier + "::success" + i, m_grab_successes[i]);
        }
    }

    /// <summary>
    /// Getter for claw_stats: strength upgrade
    /// </summary>
    /// <returns>Integer that represents how much weight the claw can lift</returns>
    public int get_strength_rank()
    {
        return m_strength_rank;
    }

    /// <summary>
    /// Getter for claw_stats: coin_increase_rank second upgrade effect
    /// </summary>
    /// <returns>Integer that represents the coin increase upgrade rank</returns>
    public int get_coin_increase_rank()
    {
        return m_coin_increase_rank;
    }

    /// <summary>
    /// Getter for claw_stats: stability upgrade
    /// </summary>
    /// <returns>Integer that represents the stability upgrade rank</returns>
    public int get_stability_rank()
    {
        return m_stability_rank;
    }

    #region Private_enums
    //The weight categories of the prizes the claw can grab
    enum WeightDefs
    {
        W0_very_light = 0,
        W1_light = 1,
        W2_medium = 2,
        W3_heavy = 3,
        W4_very_heavy = 4,
        /// <summary>
        /// The arrays are sized from this value, so a new weight must be added before W5_total, and
        /// W5_total must stay the last and highest entry.
        /// </summary>
        W5_total = 5 //Used to keep track of the total number of grab instances
    };
    #endregion
}
