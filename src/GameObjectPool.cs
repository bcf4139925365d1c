using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Pooled objects are inactive, and objects handed out are active.
/// </summary>
public class GameObjectPool : MonoBehaviour
{
	private Stack<GameObject> m_pool;	//Stack of game objects that initially start as null
	private GameObject m_prefab;		//Common GameObject that is shared throughout the pool
	private uint m_initial_count;                   //Sets in the initially spawned ammount of GameObjects in the pool
    private readonly object m_pool_lock = new object();

	//When initializing the game objects, the initial count must be equal
	//to the initial capcity so that we can create the pool quickly.
	public void init(uint initial_count, uint initial_capacity, GameObject prefab)
	{
		// Capacity only presizes the stack. The pool still grows past it as more objects are
		// returned.
		m_pool = new Stack<GameObject>( (int)initial_capacity );
		m_initial_count = initial_count;

		// With a null prefab the pool stays empty and m_prefab is left unset.
		if(prefab != null)
        {
			m_prefab = prefab;
			for(uint i = 0; i < initial_count; ++i)
            {
                GameObject new_object = Instantiate(prefab) as GameObject;
				if(new_object)
                {
					new_object.SetActiveRecursively(false);
                    m_pool.Push(new_object);
                }
                else
                {
                    Debug.LogError("Could not instatiate GameObject: " + prefab.name +" for a GameObjectPool!");
                }
			}
		}
        else
        {
            Debug.LogError("Prefab parameter was null!");
        }
	}
	
    //If the incorrect prefab was used and we need to restart the pool, we can re-populate it with the correct prefab
	public void repopulate(GameObject prefab)
	{
		if(prefab != null)
		{
			m_prefab = prefab;
			repopulate();
		}
		else
		{
			Debug.LogError("Prefab parameter was null!");
		}
	}

    /// <summary>
    /// Only pooled objects are destroyed. Instances currently handed out survive and can still be
    /// returned, growing the pool past m_initial_count.
    /// </summary>
    public void repopulate()
    {
        if(m_prefab != null)
        {
            destroy_all_objects();
            for(uint i = 0; i < m_initial_count; ++i)
            {
                GameObject new_object = Instantiate(m_prefab) as GameObject;
                if(new_object)
                {
                    new_object.SetActiveRecursively(false);
                    m_pool.Push(new_object);
                }
                else
                {
                    Debug.LogError("Could not instatiate GameObject: " + m_prefab.name +" for a GameObjectPool!");
                }
            }
        }
        else
        {
            Debug.LogError("GameObjectPool prefab is null!");
        }
    }

    public GameObject get_prefab()
	{
		return m_prefab;
	}
	
	//Checks the game objects name with the prefab's name (also checks with the (Clone) too).
	public bool is_object_prefab_instance(GameObject game_object) 
	{
		// Instantiate appends "(Clone)" to copies, so a renamed copy or a clone of a clone won't
		// match.
		if(game_object.name == m_prefab.name || game_object.name == m_prefab.name+"(Clone)")
        {
			return true;
		}
		return false;
	}
	
	public GameObject get_object( )
	{
        lock(m_pool_lock)
        {
    		GameObject new_object = null;
    		//No elements in pool
    		if(m_pool.Count == 0)
            {
    			// An empty pool creates a fresh instance instead of failing. It keeps the prefab's
    			// active state and joins the pool only once returned.
    			new_object = Instantiate(m_prefab) as GameObject;
    			return new_object;
    		}
    		
    		new_object = m_pool.Pop();
    		new_object.SetActiveRecursively(true);
            return new_object;
        }
	}
	
	public void return_object(GameObject game_object) 
	{
		if(game_object == null)
        {
			Debug.LogWarning("Cannot return null object to pool!");
			return;
		}

        lock(m_pool_lock)
        {
            // Contains is a linear scan. The check stops the same object being pooled twice and
            // then handed out to two callers.
            if(!m_pool.Contains(game_object))
            {
                game_object.SetActiveRecursively(false);
                m_pool.Push(game_object);
            }
            else
            {
                Debug.LogWarning("Pool already contains item: " + game_object.ToString());
            }
        }
    }

    public int get_count()
    {
        lock(m_pool_lock)
        {
            return m_pool.Count;
        }
    }

	//We must pop off all the elements in the stack, and then destroy their contents
	//Setting the size to zero does not clean the stack memory which it can reuse. 
	//Thus popping and destroying objects is important to avoid memory leaks/fragmentation
	public void destroy_all_objects()
    {
        lock(m_pool_lock)
        {
    		// Empties the whole stack. An entry that compares null, such as a Unity object destroyed
    		// elsewhere, is popped and Destroy ignores it.
    		while(m_pool.Count > 0)
            {
    			Destroy(m_pool.Pop());
    		}
        }
	}
}
