/*
 * Creates, counts, pools and saves the items dropped into the play area: coins, prizes, puzzle
 * pieces and special items. init picks prefab arrays and caps by device performance tier and
 * builds the coin and gem pools. The spawn methods check the per-type caps, pick a prefab, place
 * it at a jittered point near the spawn location and hand it to create_object. create_object
 * raises the counters and appends the item to a linked list of live items. Removal goes through
 * destroy_object or the return-to-pool methods, which lower the same counters. The live list is
 * written to a per-scene binary file and read back on load, and an authored starting layout is
 * used on a first run. init must run before any spawn call.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class Spawner : MonoBehaviour 
{
	[SerializeField]
	private Transform					m_spawn_location					= null;

	[SerializeField]
	private float						m_deviation							= 0.25f;

	/// <summary>
	/// Prize prefabs for normal and high tiers. init copies either this set or the low set into
	/// m_prizes.
	/// </summary>
	[SerializeField]
	private ItemBase[]					m_prizes_normal						= null;

	/// <summary>
	/// Coin prefabs for normal and high tiers. init uses indices 0 to 3 as templates for the pools
	/// chosen for coin identifiers 5, 10, 25 and 50, so the array needs at least four entries in
	/// that order.
	/// </summary>
	[SerializeField]
	private ItemBase[]					m_coins_normal						= null;

	[SerializeField]
	private ItemBase[]					m_puzzle_pieces_normal				= null;

	[SerializeField]
	private ItemBase[]					m_prizes_low						= null;

	[SerializeField]
	private ItemBase[]					m_coins_low							= null;

	[SerializeField]
	private ItemBase[]					m_puzzle_pieces_low					= null;

	[SerializeField]
	private ItemBase[]					m_special_items						= null;

	[SerializeField]
	private ItemBase[]					m_special_items_low					= null;

	/// <summary>
	/// Total item caps per device tier. init takes one of these and subtracts the puzzle-piece cap
	/// from it.
	/// </summary>
	[SerializeField]
	private int							m_max_num_of_spawns_low				= 20;

	[SerializeField]
	private int							m_max_num_of_spawns_medium			= 50;

	[SerializeField]
	private int							m_max_num_of_spawns_high			= 55;

	/// <summary>
	/// Authored starting layouts. load_initial_layout uses the low one on low-performance devices
	/// and the high one otherwise. save_layout_to_object can refill either from a save file.
	/// </summary>
	[SerializeField]
	private ItemDefinition[]			m_initial_scene_layout_low			= null;

	[SerializeField]
	private ItemDefinition[]			m_initial_scene_layout_high			= null;
	
	/// <summary>
	/// Puzzle-piece cap. It is also taken out of the total cap, because get_number_of_spawns leaves
	/// puzzle pieces out of its count.
	/// </summary>
	[SerializeField]
	private int							m_max_num_of_puzzle_pieces			= 2;

	/// <summary>
	/// Prize cap. On low-performance devices init divides it by m_low_spec_max_divider.
	/// </summary>
	[SerializeField]
	private int							m_max_num_of_prizes					= 5;

	[SerializeField]
	private int							m_max_num_of_special_items			= 5;

	/// <summary>
	/// On low-performance devices the prize and special-item caps are divided by this and rounded
	/// up, so 5 / 2 = 2.5 becomes 3. A value of zero or less leaves both caps unchanged.
	/// </summary>
	[SerializeField]
	private float						m_low_spec_max_divider				= 2;

	/// <summary>
	/// Pool sizes, each passed as both size arguments of GameObjectPool.init.
	/// </summary>
	private const uint					NUM_POOLED_GEMS_OF_EACH_TYPE		= 2;
	private const uint					NUM_POOLED_5_COINS					= 12;
	private const uint					NUM_POOLED_10_COINS					= 6;
	private const uint					NUM_POOLED_25_COINS					= 4;
	private const uint					NUM_POOLED_50_COINS					= 2;

	/// <summary>
	/// Loaded positions below this height, or containing NaN, are replaced with a jittered spawn
	/// point.
	/// </summary>
	private const int					PRIZE_ERROR_HEIGHT					= -500;

	/// <summary>
	/// Used when reading a save: coin entries stored with identifier 1 are loaded as identifier 5.
	/// </summary>
	private const ItemBase.ItemType		DEPRECATED_ITEM_TYPE				= ItemBase.ItemType.ITEM_COIN;
	private const int					DEPRECATED_ITEM_ID					= 1;
	private const int					REPLACEMENT_ITEM_ID					= 5;
	/// <summary>
	/// Written first in every save. Readers also accept version 4, whose entries carry no rotation.
	/// </summary>
	private const int					FILE_VERSION_NUMBER					= 5;

	//-------------------------------------------------------
	private readonly Quaternion			INITIAL_PRIZE_ROTATION				= Quaternion.Euler(-90, 180, 0);
	
	/// <summary>
	/// One pool per entry of m_specials. A special item's identifier is its index here.
	/// </summary>
	private GameObjectPool[]			m_gem_pools							= null;
	private GameObjectPool				m_5_coin_object_pool				= null;
	private GameObjectPool				m_10_coin_object_pool				= null;
	private GameObjectPool				m_25_coin_object_pool				= null;
	private GameObjectPool				m_50_coin_object_pool				= null;

	/// <summary>
	/// Active prefab sets, chosen by init from the normal or low arrays. All lookups and pools read
	/// from these.
	/// </summary>
	private ItemBase[]					m_prizes							= null;
	private ItemBase[]					m_coins								= null;
	private ItemBase[]					m_puzzle_pieces						= null;
	private ItemBase[]					m_specials							= null;

	/// <summary>
	/// Counts every live item, puzzle pieces included. get_number_of_spawns subtracts puzzle pieces
	/// again before comparing against the cap.
	/// </summary>
	private int							m_current_spawns					= 0;
	/// <summary>
	/// After init, this holds the tier cap minus the puzzle-piece cap.
	/// </summary>
	private int							m_max_num_of_spawns					= 1;
	private int							m_current_prizes					= 0;
	private int							m_current_puzzles					= 0;
	private int							m_current_coins						= 0;
	private int							m_current_special_items				= 0;
	/// <summary>
	/// Derived in init as the remaining cap minus prizes. For example, high tier 55 minus 2 puzzle
	/// pieces is 53, and 53 minus 5 prizes gives 48 coins.
	/// </summary>
	private int							m_max_num_of_coins					= 0;

	/// <summary>
	/// Delay between successive item repositionings in the reset coroutine.
	/// </summary>
	[SerializeField]
	private float						m_time_between_object_resets		= 0.5f;
	/// <summary>
	/// Set while the reset coroutine runs, so reset_instantiated_objects does not start a second
	/// one.
	/// </summary>
	private bool						m_reset_instantiated_objects_running= false;

	/// <summary>
	/// Every live item in creation order. Each item is given its own node in create_object, so
	/// removal unlinks that node without searching the list.
	/// </summary>
	private LinkedList<ItemBase>		m_instantiated_objects				= new LinkedList<ItemBase>();

	//-------------------------------------------------------
	// class related work
	private static Spawner				s_instance							= null;

	//-------------------------------------------------------
	public void Awake()
	{
		// The first Spawner to wake becomes the instance. Later ones only log an error and do not
		// replace it.
		if (s_instance == null)
			s_instance = this;
		else
			Debug.LogError("More than one Spawner in scene!");
	}

	//-------------------------------------------------------
	public static Spawner get_instance()
	{
		// Stays null until some Spawner's Awake has run.
		return s_instance;
	}

	//-------------------------------------------------------
	public void init()
	{
		// The device tier is read once here, so a later change of tier does not reselect arrays or
		// caps.
		ScalabilityManager.DeviceCategories device_spec = ScalabilityManager.current_device_category_static;
		if (device_spec == ScalabilityManager.DeviceCategories.LowPerformance)
		{
			m_max_num_of_spawns = m_max_num_of_spawns_low;
			m_puzzle_pieces		= m_puzzle_pieces_low;
			m_prizes			= m_prizes_low;
			m_coins				= m_coins_low;
			m_specials			= m_special_items_low;
			// Guards the division below against a zero divider.
			if (m_low_spec_max_divider > 0)
			{
				// Float division rounded up. For example, with 5 prizes and a divider of 2 the cap
				// becomes 3.
				m_max_num_of_prizes = Mathf.CeilToInt(m_max_num_of_prizes / m_low_spec_max_divider);
				m_max_num_of_special_items = Mathf.CeilToInt(m_max_num_of_special_items / m_low_spec_max_divider);
			}
		}
		else
		{
			m_puzzle_pieces		= m_puzzle_pieces_normal;
			m_prizes			= m_prizes_normal;
			m_coins				= m_coins_normal;
			m_specials			= m_special_items;

			if (device_spec == ScalabilityManager.DeviceCategories.MediumPerformance)
				m_max_num_of_spawns = m_max_num_of_spawns_medium;
			else if (device_spec == ScalabilityManager.DeviceCategories.HighPerformance)
				m_max_num_of_spawns = m_max_num_of_spawns_high;
		}

		// Puzzle pieces are excluded from the count that this cap is compared against. For
		// example, medium tier 50 becomes 48 for all other items.
		m_max_num_of_spawns -= m_max_num_of_puzzle_pieces;
		// Special items are not taken out of this coin cap.
		m_max_num_of_coins = m_max_num_of_spawns - m_max_num_of_prizes;

		// pooled objects
		m_5_coin_object_pool = gameObject.AddComponent<GameObjectPool>();
		// Each pool is a separate component added to this GameObject.
		m_10_coin_object_pool = gameObject.AddComponent<GameObjectPool>();
		m_25_coin_object_pool = gameObject.AddComponent<GameObjectPool>();
		m_50_coin_object_pool = gameObject.AddComponent<GameObjectPool>();

		// Coin pools are built from the first four active coin prefabs, in the order 5, 10, 25,
		// 50.
		m_5_coin_object_pool.init(NUM_POOLED_5_COINS, NUM_POOLED_5_COINS, (m_coins[0]).gameObject);
		m_10_coin_object_pool.init(NUM_POOLED_10_COINS, NUM_POOLED_10_COINS, (m_coins[1]).gameObject);
		m_25_coin_object_pool.init(NUM_POOLED_25_COINS, NUM_POOLED_25_COINS, (m_coins[2]).gameObject);
		m_50_coin_object_pool.init(NUM_POOLED_50_COINS, NUM_POOLED_50_COINS, (m_coins[3]).gameObject);

		// One gem pool per active special prefab. Index i holds copies of m_specials[i].
		m_gem_pools = new GameObjectPool[m_specials.Length];
		for (int i = 0; i < m_specials.Length; ++i)
		{
			m_gem_pools[i] = gameObject.AddComponent<GameObjectPool>();
			m_gem_pools[i].init(NUM_POOLED_GEMS_OF_EACH_TYPE, NUM_POOLED_GEMS_OF_EACH_TYPE, (m_specials[i]).gameObject);
		}
	}

	//-------------------------------------------------------
	public int get_number_of_spawns()
	{
		// Puzzle pieces never use up the shared cap. For example, 10 live items of which 2 are
		// puzzle pieces returns 8.
		return m_current_spawns - m_current_puzzles;
	}

	//-------------------------------------------------------
	public int get_max_number_of_spawns()
	{
		// Only meaningful after init has applied the tier and puzzle subtraction.
		return m_max_num_of_spawns;
	}

	//-------------------------------------------------------
	public int get_max_number_of_spawns(ScalabilityManager.DeviceCategories spec)
	{
		// Returns the authored cap without the puzzle-piece subtraction, and 0 for any category
		// other than the three named ones.
		if (spec == ScalabilityManager.DeviceCategories.LowPerformance)
			return m_max_num_of_spawns_low;
		if (spec == ScalabilityManager.DeviceCategories.MediumPerformance)
			return m_max_num_of_spawns_medium;
		if (spec == ScalabilityManager.DeviceCategories.HighPerformance)
			return m_max_num_of_spawns_high;
		return 0;
	}

	//-------------------------------------------------------
	public GameObject spawn_random_item_of_type(ItemBase.ItemType type)
	{
		// Same as the two-argument form with caps enforced.
		return spawn_random_item_of_type(type, true);
	}

	//-------------------------------------------------------
	public GameObject spawn_from_prefab(ItemBase item)
	{
		// Recreates an item from a given prefab with caps ignored. A null prefab returns null.
		if (item == null)
			return null;

		switch (item.get_item_type())
		{
			case ItemBase.ItemType.ITEM_COIN:
				// The coin path hands off to GameClawz.create_coin, and the given item's
				// identifier is not passed on.
				return (GameBase.get_instance() as GameClawz).create_coin(Player.get_instance(), false);

			case ItemBase.ItemType.ITEM_PRIZE:
				// A prize's item identifier doubles as its rarity type.
				return spawn_prize(item.get_collection_identifier(), (CollectionSetManager.RarityTypes)item.get_item_identifier(), false);

			case ItemBase.ItemType.ITEM_PUZZLE:
				return PuzzleManager.get_instance().spawn_specific_puzzle_piece(item.get_item_identifier(), item.get_collection_identifier());

			case ItemBase.ItemType.ITEM_SPECIAL_ITEM:
				return spawn_special_item(item.get_item_identifier(), false);
		}

		return null;
	}

	//-------------------------------------------------------
	public GameObject spawn_random_item_of_type(ItemBase.ItemType type, bool use_limit)
	{
		// Each case hands off to the manager that owns that item kind. ITEM_NONE and unknown types
		// return null.
		switch (type)
		{
			case ItemBase.ItemType.ITEM_NONE:
				return null;
	
			case ItemBase.ItemType.ITEM_COIN:
				return (GameBase.get_instance() as GameClawz).create_coin(Player.get_instance(), use_limit);

			case ItemBase.ItemType.ITEM_PRIZE:
				return CollectionSetManager.get_instance().create_random_prize(use_limit, false);

			case ItemBase.ItemType.ITEM_PUZZLE:
				return PuzzleManager.get_instance().spawn_puzzle_piece(use_limit);

			case ItemBase.ItemType.ITEM_SPECIAL_ITEM:
				// -1 falls outside the valid index range, so spawn_special_item picks a random
				// special item.
				return spawn_special_item(-1, use_limit);
		}

		return null;
	}

	//-------------------------------------------------------
	public void reset_object_position(ItemBase item)
	{
		// Drops an existing item again from a jittered point near the spawn location. It restores
		// gravity, clears kinematic mode and zeroes velocity, and leaves counters and the live
		// list untouched.
		Vector3 position	= Vector3.zero;
		position.x			= m_spawn_location.position.x + UnityEngine.Random.Range(-m_deviation, m_deviation);
		position.y			= m_spawn_location.position.y;
		position.z			= m_spawn_location.position.z + UnityEngine.Random.Range(-m_deviation, m_deviation);
		
		item.gameObject.rigidbody.useGravity			= true;
		item.gameObject.rigidbody.isKinematic			= false;
		item.gameObject.rigidbody.velocity				= Vector3.zero;
		item.gameObject.transform.position				= position;
		item.turn_off_collision_with_claw();
	}

	//-------------------------------------------------------
	public GameObject spawn_prize(Prize prize_script, bool uses_limit)
	{
		return spawn_prize(prize_script.get_collection_id(), prize_script.get_rarity_type(), uses_limit);
	}

	//-------------------------------------------------------
	public GameObject spawn_prize(int collection_id, CollectionSetManager.RarityTypes rarity_type, bool uses_limit)
	{
		// With limits on, both the shared non-puzzle cap and the prize cap must have room.
		// Otherwise null is returned before any sound or object is created.
		if (uses_limit)
		{
			if (get_number_of_spawns() >= m_max_num_of_spawns || !can_spawn_prize())
				return null;
		}

		SoundManager sm = SoundManager.get_instance();

		Vector3 spawn_position = Vector3.zero;

		// The first prefab matching both collection and rarity is used. With no match the method
		// returns null and plays no sound.
		foreach (ItemBase item in m_prizes)
		{
			if (item.is_correct_item(ItemBase.ItemType.ITEM_PRIZE, collection_id, (int)rarity_type))
			{
				spawn_position.x	= m_spawn_location.position.x + UnityEngine.Random.Range(-m_deviation, m_deviation);
				spawn_position.y	= m_spawn_location.position.y;
				spawn_position.z	= m_spawn_location.position.z + UnityEngine.Random.Range(-m_deviation, m_deviation);

				if (sm != null)
					sm.play_sound(SoundItem.SoundEnum.SOUND_PRIZE_FALL, false);

				// Prizes use the fixed initial rotation instead of the random, camera-facing one.
				return create_object(item, spawn_position, INITIAL_PRIZE_ROTATION);
			}
		}
		return null;
	}

	//-------------------------------------------------------
	public GameObject spawn_special_item(int item_id, bool uses_limit)
	{
		if (uses_limit)
		{
			// Same gating as prizes, using the special-item cap.
			if (get_number_of_spawns() >= m_max_num_of_spawns || !can_spawn_special_item())
				return null;
		}
		
		SoundManager sm = SoundManager.get_instance();
		
		if (m_specials.Length <= 0)
			Debug.LogError("m_specials.Length = " + m_specials.Length);

		// Any identifier outside the range, such as the -1 from the random path, is replaced by a
		// random index.
		if (!MathHelper.within(item_id, 0, m_specials.Length))
			item_id = (UnityEngine.Random.Range(0, m_specials.Length << 2)) >> 2;
		
		ItemBase item = m_specials[item_id];
		
		Vector3 spawn_position = Vector3.zero;
		
		// The prefab at this index must report the same identifier. Otherwise the method logs an
		// error and returns null.
		if (item != null && item.is_correct_item(ItemBase.ItemType.ITEM_SPECIAL_ITEM, item_id))
		{
			spawn_position.x	= m_spawn_location.position.x + UnityEngine.Random.Range(-m_deviation, m_deviation);
			spawn_position.y	= m_spawn_location.position.y;
			spawn_position.z	= m_spawn_location.position.z + UnityEngine.Random.Range(-m_deviation, m_deviation);
			
			if (sm != null)
				sm.play_sound(SoundItem.SoundEnum.SOUND_SPECIAL_ITEM_FALL, false);
			
			// The two-argument create_object gives a random rotation turned to face the camera.
			return create_object(item, spawn_position);
		}
		
		Debug.LogError("Trying to spawn a special item, but item is not special!");
		return null;
	}

	//-------------------------------------------------------
	public GameObject spawn_coin(int identifier, bool uses_limit)
	{
		if (uses_limit)
		{
			// Same gating as prizes, using the coin cap.
			if (get_number_of_spawns() >= m_max_num_of_spawns || !can_spawn_coin())
				return null;
		}

		SoundManager sm = SoundManager.get_instance();

		Vector3 spawn_position = Vector3.zero;
	
		// Coins are matched by identifier only. Because coins are poolable, create_object takes
		// the instance from the matching coin pool.
		foreach (ItemBase item in m_coins)
		{
			if (item.is_correct_item(ItemBase.ItemType.ITEM_COIN, identifier))
			{
				spawn_position.x	= m_spawn_location.position.x + UnityEngine.Random.Range(-m_deviation, m_deviation);
				spawn_position.y	= m_spawn_location.position.y;
				spawn_position.z	= m_spawn_location.position.z + UnityEngine.Random.Range(-m_deviation, m_deviation);

				if (sm != null)
					sm.play_sound(SoundItem.SoundEnum.SOUND_COIN_FALL, false);

				return create_object(item, spawn_position);
			}
		}

		return null;
	}

	//-------------------------------------------------------
	public GameObject spawn_puzzle_piece(PuzzlePiece puzzle_piece, bool uses_limit)
	{
		// Only the puzzle-piece cap is checked, since puzzle pieces are outside the shared cap.
		if (uses_limit && !can_spawn_puzzle_piece())
			return null;

		Vector3 spawn_position = Vector3.zero;
		
		ItemBase item_base = puzzle_piece.get_item_base();
	
		foreach (ItemBase item in m_puzzle_pieces)
		{
			// The prefab is matched against the piece's own ItemBase. Unlike the other spawn
			// methods, no fall sound is played.
			if (item.is_correct_item(item_base))
			{
				spawn_position.x	= m_spawn_location.position.x + UnityEngine.Random.Range(-m_deviation, m_deviation);
				spawn_position.y	= m_spawn_location.position.y;
				spawn_position.z	= m_spawn_location.position.z + UnityEngine.Random.Range(-m_deviation, m_deviation);

				return create_object(item, spawn_position, INITIAL_PRIZE_ROTATION);
			}
		}
		
		return null;
	}

	//-------------------------------------------------------
	// Private Methods
	//-------------------------------------------------------
	private GameObject create_object(ItemBase item, Vector3 location, Quaternion rotation)
	{
		// first create the gameobject
		GameObject game_object	= null;

		// Coins and special items come from pools, while prizes and puzzle pieces are instantiated
		// fresh.
		if (is_poolable_type(item))
			game_object = get_pooled_object(item);
		else
			game_object = (GameObject)GameObject.Instantiate(item.gameObject);

		ItemBase created_item	= null;

		// then verify it and get its component
		if (game_object != null)
			created_item = game_object.GetComponent<ItemBase>();
		else
			Debug.LogError("Could not instantiate object of type: " + item.get_item_type());

		// then we should have an item or we have an error
		if (created_item == null)
		{
			Debug.LogError("Created object has no ItemBase component!");
			return null;
		}

		// Created items are parented under this Spawner.
		created_item.transform.parent				= gameObject.transform;
		created_item.transform.position				= location;
		created_item.transform.rotation				= rotation;


		// Raised for every type. destroy_object and the return-to-pool methods lower it again, so
		// each creation should be paired with one of them.
		m_current_spawns ++;

		FXManager fx_manager = FXManager.get_instance();
		// Passed to the item's init. It is 2 for most items and 5 for puzzle pieces.
		float fall_speed_multiplier = 2;

		switch (item.get_item_type())
		{
			case ItemBase.ItemType.ITEM_COIN:
				m_current_coins ++;
				break;

			case ItemBase.ItemType.ITEM_PRIZE:
				m_current_prizes ++;
				break;

			case ItemBase.ItemType.ITEM_PUZZLE:
				if (fx_manager != null)
					fx_manager.activate_fx(FXManager.FXTypes.FX_PUZZLE, created_item.transform);
				m_current_puzzles ++;
				fall_speed_multiplier = 5;
				break;

			case ItemBase.ItemType.ITEM_SPECIAL_ITEM:
				if (fx_manager != null)
					fx_manager.activate_fx(FXManager.FXTypes.FX_SPECIAL_ITEM, created_item.transform);
				m_current_special_items ++;
				break;
		}

		// The node is handed to the item, so later removals can unlink it through
		// get_node_reference.
		LinkedListNode<ItemBase> node = m_instantiated_objects.AddLast(created_item);
		created_item.init(node, fall_speed_multiplier);
		return game_object;
	}

	//-------------------------------------------------------
	private GameObject create_object(ItemBase item, Vector3 location)
	{
		// Starts from a random rotation. If the item's up vector points away from the camera (dot
		// product with the camera's forward above 0), it is flipped 180 degrees about x. For
		// example, up aligned with forward gives a dot of 1 and is flipped.
		GameObject object_start = create_object(item, location, UnityEngine.Random.rotation);

		if (Vector3.Dot(object_start.transform.up, Camera.main.transform.forward) > 0)
			object_start.transform.rotation *= Quaternion.Euler(180, 0, 0);

		return object_start;
	}

	//-------------------------------------------------------
	private bool is_poolable_type(ItemBase item)
	{
		// Only coins and special items are pooled.
		return (item.get_item_type() == ItemBase.ItemType.ITEM_COIN || 
				item.get_item_type() == ItemBase.ItemType.ITEM_SPECIAL_ITEM);
	}

	//-------------------------------------------------------
	private GameObject get_pooled_object(ItemBase item)
	{
		if (item.get_item_type() == ItemBase.ItemType.ITEM_COIN)
		{
			GameObjectPool pool = null;
			// Coin identifiers are the coin values 5, 10, 25 and 50. Any other value logs an error
			// and returns null, and create_object then reports the failure.
			switch (item.get_item_identifier())
			{
				case 5:		pool = m_5_coin_object_pool;	break;
				case 10:	pool = m_10_coin_object_pool;	break;
				case 25:	pool = m_25_coin_object_pool;	break;
				case 50:	pool = m_50_coin_object_pool;	break;

				default:
					Debug.LogError("Invalid coin identifier: " + item.get_item_identifier());
					break;
			}

			if (pool != null)
				return pool.get_object();
			else
				Debug.LogError("Coin pool does not exist for coins of value: " + item.get_item_identifier());
			return null;
		}

		if (item.get_item_type() == ItemBase.ItemType.ITEM_SPECIAL_ITEM)
		{
			int identifier = item.get_item_identifier();
			// The identifier indexes m_gem_pools, so it must be below the number of specials.
			if (identifier < m_specials.Length)
			{
				if (m_gem_pools[identifier] != null)
					return m_gem_pools[identifier].get_object();
				else
					Debug.LogError("Gem pool does not exist for gems of type: " + item.get_item_identifier());
				return null;
			}
			else
				Debug.LogError("Invalid gem identifier: " + identifier);
			return null;
		}

		Debug.LogError("Tried to get a pooled object for a non-poolable type: " + item.get_item_type());
		return null;
	}

	//-------------------------------------------------------
	// Putting these methods here allows us to centralize the object count and makes it cleaner to do so
	// because we need to increment these counters when we instantiate an object and decrement them when the object
	// is removed from the game scene in it's script
	public bool can_spawn_coin()
	{
		// Strict comparison: with a cap of 48, a coin may still spawn while 47 are live.
		return m_current_coins < m_max_num_of_coins;
	}

	//-------------------------------------------------------
	public bool can_spawn_puzzle_piece()
	{
		return m_current_puzzles < m_max_num_of_puzzle_pieces;
	}
	
	//-------------------------------------------------------
	public bool can_spawn_prize()
	{
		return m_current_prizes < m_max_num_of_prizes;
	}

	//-------------------------------------------------------
	public bool can_spawn_special_item()
	{
		return m_current_special_items < m_max_num_of_special_items;
	}

	//-------------------------------------------------------
	public void remove_object_from_list(ItemBase item)
	{
		// Only unlinks the item and leaves counters alone. A later destroy or pool return should
		// then pass remove_from_list as false.
		m_instantiated_objects.Remove(item.get_node_reference());
	}

	//-------------------------------------------------------
	public void destroy_object(ItemBase item, bool remove_from_list)
	{
		// Pass false when the item has already been unlinked, for example through
		// remove_object_from_list.
		if (remove_from_list)
			m_instantiated_objects.Remove(item.get_node_reference());

		switch (item.get_item_type())
		{
			case ItemBase.ItemType.ITEM_COIN:
				m_current_coins --;
				break;

			case ItemBase.ItemType.ITEM_PRIZE:
				m_current_prizes --;
				break;

			case ItemBase.ItemType.ITEM_PUZZLE:
				m_current_puzzles --;
				// Removing a puzzle piece saves the scene at once. When remove_from_list is true,
				// the piece is already gone from the list and so from the file.
				GameBase game = GameBase.get_instance();
				if (game != null)
					save_instance_data(game.get_scene_number());
				break;

			case ItemBase.ItemType.ITEM_SPECIAL_ITEM:
				m_current_special_items --;
				break;
		}
		
		// The shared counter drops for every type, mirroring create_object.
		m_current_spawns --;
		Destroy(item.gameObject);
	}

	//-------------------------------------------------------
	public void return_coin_to_pool(ItemBase coin_item, bool remove_from_list)
	{
		// Mirrors destroy_object's bookkeeping, but the coin object is kept for reuse instead of
		// being destroyed.
		if (coin_item.get_item_type() == ItemBase.ItemType.ITEM_COIN)
		{
			if (remove_from_list)
				m_instantiated_objects.Remove(coin_item.get_node_reference());

			m_current_coins --;
			m_current_spawns --;

			GameObjectPool pool = null;
			switch (coin_item.get_item_identifier())
			{
				// Only 5-value coins are marked as collected at the top before returning to their
				// pool.
				case 5:		coin_item.set_collected_at_top(true);	pool = m_5_coin_object_pool;	break;
				case 10:												pool = m_10_coin_object_pool;	break;
				case 25:												pool = m_25_coin_object_pool;	break;
				case 50:												pool = m_50_coin_object_pool;	break;
					
				default:
					Debug.LogError("Invalid coin identifier: " + coin_item.get_item_identifier());
					break;
			}
			
			if (pool != null)
			{
				// Redeemability, scale and collision are reset before pooling, so the next
				// get_object returns a coin in its initial state.
				coin_item.set_can_be_redeemed(true);
				coin_item.reset_scale_and_collision_immediate();
				pool.return_object(coin_item.gameObject);
			}
			else
			{
				Debug.LogError("Coin pool was null!");
				destroy_object(coin_item, false);
			}
		}
		else
		{
			Debug.LogError("Attempted to return a non-coin object to the coin pool: " + coin_item.get_item_type());
			destroy_object(coin_item, remove_from_list);
		}
	}

	//-------------------------------------------------------
	public void return_gem_to_pool(ItemBase gem_item, bool remove_from_list)
	{
		// Same bookkeeping as coins, using the gem pool at the item's identifier.
		if (gem_item.get_item_type() == ItemBase.ItemType.ITEM_SPECIAL_ITEM)
		{
			if (remove_from_list)
				m_instantiated_objects.Remove(gem_item.get_node_reference());
			m_current_special_items --;
			m_current_spawns --;

			int identifier = gem_item.get_item_identifier();
			// An identifier beyond the pools destroys the object instead of pooling it.
			if (identifier < m_specials.Length)
			{
				if (m_gem_pools[identifier] != null)
				{
					gem_item.set_can_be_redeemed(true);
					gem_item.reset_scale_and_collision_immediate();
					m_gem_pools[identifier].return_object(gem_item.gameObject);
				}
				else
				{
					Debug.LogError("Gem pool was null!");
				}
			}
			else
			{
				Debug.LogError("Invalid gem identifier: " + identifier);
				destroy_object(gem_item, false);
			}
		}
		else
		{
			Debug.LogError("Attempted to return a non-gem object to the gem pool: " + gem_item.get_item_type());
			destroy_object(gem_item, remove_from_list);
		}
	}
	
	//-------------------------------------------------------
	public void save_instance_data(int scene_number)
	{
		// One file per scene under the documents path. For example, scene 1 writes save1.dat.
		write_to_file(UnityHelper.get_documents_path() + "/save" + scene_number + ".dat");
	}

	//-------------------------------------------------------
	public void write_to_file(string file_path)
	{
		// The items are written to a temporary file that replaces the old save only once it is
		// complete; if writing fails, the old save stays.
		BinaryWriter writer = null;
		try
		{
			writer = new BinaryWriter(File.Create(file_path + ".tmp"));
			
			// Layout: int version, int item count, then per item an int type, an int collection id
			// for prizes and puzzle pieces only, an int item id, three floats of world position,
			// and four floats of local rotation in w, x, y, z order.
			writer.Write(FILE_VERSION_NUMBER);
			
			int num_of_items = m_instantiated_objects.Count;
			
			writer.Write(num_of_items);
			foreach (ItemBase item in m_instantiated_objects)
			{
				if (item != null)
				{
					writer.Write((int)item.get_item_type());
					if (item.get_item_type() == ItemBase.ItemType.ITEM_PRIZE || item.get_item_type() == ItemBase.ItemType.ITEM_PUZZLE)
						writer.Write(item.get_collection_identifier());
					writer.Write(item.get_item_identifier());
					writer.Write(item.transform.position.x);
					writer.Write(item.transform.position.y);
					writer.Write(item.transform.position.z);
					writer.Write(item.transform.localRotation.w);
					writer.Write(item.transform.localRotation.x);
					writer.Write(item.transform.localRotation.y);
					writer.Write(item.transform.localRotation.z);
				}
			}
			// The writer is closed first to release the temporary file. File.Move fails if the
			// target exists, so the old save is deleted just before the move.
			writer.Close();
			if (File.Exists(file_path))
				File.Delete(file_path);
			File.Move(file_path + ".tmp", file_path);
		}
		catch (Exception e)
		{
			if (writer != null)
				writer.Close();
			Debug.LogError("Failed to save game data: " + e);
		}
	}

	//-------------------------------------------------------
	public List<ItemBase> get_objects_by_type(ItemBase.ItemType type)
	{
		// Returns a new list in live-list order, so callers can change the live list while holding
		// it.
		List<ItemBase> list = new List<ItemBase>();

		foreach (ItemBase item in m_instantiated_objects)
		{
			if (item.get_item_type() == type)
				list.Add(item);
		}

		return list;
	}

	//-------------------------------------------------------
	public LinkedList<ItemBase> get_instantiated_objects()
	{
		// Returns the live list itself, not a copy. destroy_all later replaces the field, so a
		// reference held across that call goes stale.
		return m_instantiated_objects;
	}
	
	//-------------------------------------------------------
	public void load_instance_data(int scene_number, int number_of_runs)
	{
		string file_path = UnityHelper.get_documents_path() + "/save" + scene_number + ".dat";

		// A first run, or a missing save, loads the authored layout. Otherwise the saved items are
		// recreated.
		if (number_of_runs == 0 || !File.Exists(file_path))
			load_initial_layout();
		else
			read_from_file(file_path);
	}

	//-------------------------------------------------------
	public int read_from_file(string file_path)
	{
		// These locals persist across loop iterations. collection_id keeps the last prize or
		// puzzle value, which find_item_base ignores for coins and specials.
		Vector3 location				= Vector3.zero;
		Quaternion rotation				= Quaternion.identity;
		ItemBase.ItemType type			= ItemBase.ItemType.ITEM_NONE;
		int collection_id				= -1;
		int item_id						= 0;

		int num_of_items				= 0;

		bool legacy_prize				= false;
		
		// A missing file loads nothing and returns 0.
		if (!File.Exists(file_path))
			return 0;
		
		BinaryReader reader = null;
		try
		{
			reader = new BinaryReader(File.Open(file_path, FileMode.Open));
			
			int version_number = reader.ReadInt32();
			
			// Version 4 is read without rotations. Any other unknown version loads nothing and
			// returns 0.
			if (version_number != FILE_VERSION_NUMBER)
			{
				if (version_number == 4)
					legacy_prize = true;
				else
				{
					reader.Close();
					return 0;
				}
			}

			// The header count is returned even when some entries fail to match a prefab.
			num_of_items				= reader.ReadInt32();

			for (int i = 0; i < num_of_items; ++i)
			{
				type				= (ItemBase.ItemType)reader.ReadInt32();
				if (type == ItemBase.ItemType.ITEM_PRIZE || type == ItemBase.ItemType.ITEM_PUZZLE)
					collection_id			= reader.ReadInt32();
				item_id					= reader.ReadInt32();

				// -------------------------------------------------------------
				if (type == ItemBase.ItemType.ITEM_COIN && item_id == DEPRECATED_ITEM_ID)
				{
					item_id = REPLACEMENT_ITEM_ID;
				}
				// -------------------------------------------------------------
				
				location.x				= reader.ReadSingle();
				location.y				= reader.ReadSingle();
				location.z				= reader.ReadSingle();

				if (!legacy_prize)
				{
					rotation.w			= reader.ReadSingle();
					rotation.x			= reader.ReadSingle();
					rotation.y			= reader.ReadSingle();
					rotation.z			= reader.ReadSingle();
				}

				// A NaN position or one below -500 is treated as lost and replaced with a jittered
				// spawn point.
				if (MathHelper.is_nan(location) || location.y < PRIZE_ERROR_HEIGHT)
				{
					location.x				= m_spawn_location.position.x + UnityEngine.Random.Range(-m_deviation, m_deviation);
					location.y				= m_spawn_location.position.y;
					location.z				= m_spawn_location.position.z + UnityEngine.Random.Range(-m_deviation, m_deviation);
				}

				// A NaN rotation is replaced with a random one.
				if (MathHelper.is_nan(rotation))
				{
					rotation = UnityEngine.Random.rotation;
				}

				// -------------------------------------------------------------
				ItemBase item = find_item_base(type, collection_id, item_id);
				// Loaded items skip the cap checks but still raise the counters in create_object.
				if (item != null)
				{
					// Version 4 entries have no stored rotation, so they get the random,
					// camera-facing one.
					if (legacy_prize)
						create_object(item, location);
					else
						create_object(item, location, rotation);
				}
				else
				{
					Debug.LogError("Unrecognized object in file data!");
				}
				// -------------------------------------------------------------
			}

			reader.Close();
		}
		catch (Exception exception)
		{
			// Items created before an exception stay in the scene, and the header count, if
			// already read, is still returned.
			if (reader != null)
				reader.Close();
			Debug.LogError("Except while loading file: " + exception);
		}

		return num_of_items;
	}

	//-------------------------------------------------------
	private void load_initial_layout()
	{
		// Every category other than low performance uses the high layout.
		ItemDefinition[] layout = m_initial_scene_layout_high;
		if (ScalabilityManager.current_device_category_static == ScalabilityManager.DeviceCategories.LowPerformance)
			layout = m_initial_scene_layout_low;

		for (int i = 0; i < layout.Length; ++i)
		{
			ItemBase.ItemType type			= layout[i].m_type;
			int collection_id				= layout[i].m_collection_identifier;
			int item_id						= layout[i].m_item_identifier;
			Vector3 location				= layout[i].m_position;
			Quaternion rotation				= layout[i].m_rotation;
			ItemBase item = find_item_base(type, collection_id, item_id);
			// Entries whose prefab is not in the active arrays are skipped without a message.
			if (item != null)
			{
				create_object(item, location, rotation);
			}
		}
	}

	//-------------------------------------------------------
	public void save_layout_to_object(string file_path, ScalabilityManager.DeviceCategories device_spec)
	{
		// Reads a save-format file into one of the authored layout arrays rather than into the
		// scene.
		Vector3 location				= Vector3.zero;
		Quaternion rotation				= Quaternion.identity;
		ItemBase.ItemType type			= ItemBase.ItemType.ITEM_NONE;
		int collection_id				= -1;
		int item_id						= 0;

		if (!File.Exists(file_path))
		{
			Debug.LogError("File does not exist at " + file_path);
			return;
		}

		BinaryReader reader				= null;
		try
		{
			reader						= new BinaryReader(File.Open(file_path, FileMode.Open));
			
			// The version is read and discarded. Every entry is assumed to carry a rotation, and
			// no coin identifier remap is applied.
			reader.ReadInt32();
			int num_of_items			= reader.ReadInt32();
			
			ItemDefinition[] array;

			if (device_spec == ScalabilityManager.DeviceCategories.LowPerformance)
			{
				// The array is replaced before parsing, so a failure partway leaves the remaining
				// slots null.
				m_initial_scene_layout_low = new ItemDefinition[num_of_items];
				array = m_initial_scene_layout_low;
			}
			else
			{
				m_initial_scene_layout_high = new ItemDefinition[num_of_items];
				array = m_initial_scene_layout_high;
			}

			for (int i = 0; i < num_of_items; ++i)
			{
				type				= (ItemBase.ItemType)reader.ReadInt32();
				if (type == ItemBase.ItemType.ITEM_PRIZE || type == ItemBase.ItemType.ITEM_PUZZLE)
					collection_id			= reader.ReadInt32();
				item_id					= reader.ReadInt32();
				
				location.x				= reader.ReadSingle();
				location.y				= reader.ReadSingle();
				location.z				= reader.ReadSingle();

				rotation.w				= reader.ReadSingle();
				rotation.x				= reader.ReadSingle();
				rotation.y				= reader.ReadSingle();
				rotation.z				= reader.ReadSingle();

				array[i]		= new ItemDefinition(type, collection_id, item_id, location, rotation);
			}
			
			reader.Close();
		}
		catch (Exception exception)
		{
			if (reader != null)
				reader.Close();
			Debug.LogError("Except while loading file: " + exception);
		}
	}

	//-------------------------------------------------------
	private ItemBase find_item_base(ItemBase.ItemType type, int collection_id, int item_id)
	{
		// Linear search of the active arrays, returning the first match or null. Coins and
		// specials match on item id only, prizes and puzzle pieces on collection and item id.
		// ITEM_NONE returns null.
		ItemBase item = null;
		switch (type)
		{
		case ItemBase.ItemType.ITEM_COIN:
			foreach (ItemBase i in m_coins)
			{
				if (i.is_correct_item(type, item_id))
				{
					item = i;
					break;
				}
			}
			break;
			
		case ItemBase.ItemType.ITEM_PRIZE:
			foreach (ItemBase i in m_prizes)
			{
				if (i.is_correct_item(type, collection_id, item_id))
				{
					item = i;
					break;
				}
			}
			break;
			
		case ItemBase.ItemType.ITEM_PUZZLE:
			foreach (ItemBase i in m_puzzle_pieces)
			{
				if (i.is_correct_item(type, collection_id, item_id))
				{
					item = i;
					break;
				}
			}
			break;
			
		case ItemBase.ItemType.ITEM_SPECIAL_ITEM:
			foreach (ItemBase i in m_specials)
			{
				if (i.is_correct_item(type, item_id))
				{
					item = i;
					break;
				}
			}
			break;
		}

		return item;
	}

	//-------------------------------------------------------
	public void check_and_delete_files()
	{
		// Deletes the save files for scenes 0 and 1 only.
		for (int i = 0; i < 2; ++i)
		{
			string file_path = UnityHelper.get_documents_path() + "/save" + i + ".dat";
			if (File.Exists(file_path))
				File.Delete(file_path);
		}
	}

	//-------------------------------------------------------
	public bool is_puzzle_piece_in_scene(int scene_number)
	{
		// Scans a save file without creating objects and stops at the first puzzle entry.
		ItemBase.ItemType type					= ItemBase.ItemType.ITEM_NONE;
		
		string file_path = UnityHelper.get_documents_path() + "/save" + scene_number + ".dat";
		
		if (!File.Exists(file_path))
			return false;
		
		try
		{
			int num_of_items = 0;
			
			bool legacy_prize				= false;

			BinaryReader reader = new BinaryReader(File.Open(file_path, FileMode.Open));
			
			int version_number = reader.ReadInt32();
			
			// Version handling matches read_from_file.
			if (version_number != FILE_VERSION_NUMBER)
			{
				if (version_number == 4)
					legacy_prize = true;
				else
				{
					reader.Close();
					return false;
				}
			}
			
			num_of_items = reader.ReadInt32();
			for (int i = 0; i < num_of_items; ++i)
			{
				type = (ItemBase.ItemType)reader.ReadInt32();
				if (type == ItemBase.ItemType.ITEM_PUZZLE)
				{
					reader.Close();
					return true;
				}
				// Only prizes need their collection id skipped, because a puzzle entry has already
				// returned above.
				if (type == ItemBase.ItemType.ITEM_PRIZE)
					reader.ReadInt32();
				reader.ReadInt32();

				reader.ReadSingle();
				reader.ReadSingle();
				reader.ReadSingle();

				if (!legacy_prize)
				{
					reader.ReadSingle();
					reader.ReadSingle();
					reader.ReadSingle();
					reader.ReadSingle();
				}
			}
			reader.Close();
		}
		catch (Exception exception)
		{
			Debug.LogError("Except while loading file: " + exception);
		}
		
		return false;
	}

	//-------------------------------------------------------
	public ItemBase[] get_coin_array()
	{
		// Returns the active array itself, not a copy.
		return m_coins;
	}

	//-------------------------------------------------------
	public void cause_explosion_to_spawned_objects(float explosionForce, Vector3 explosionPosition, float explosionRadius)
	{
		// Defaults to no upward modifier and ForceMode.Force.
		cause_explosion_to_spawned_objects(explosionForce, explosionPosition, explosionRadius, 0, ForceMode.Force);
	}

	//-------------------------------------------------------
	public void cause_explosion_to_spawned_objects(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
	{
		cause_explosion_to_spawned_objects(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
	}

	//-------------------------------------------------------
	public void cause_explosion_to_spawned_objects(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
	{
		foreach (ItemBase item in m_instantiated_objects)
		{
			// Items that are null or have no rigidbody are skipped.
			if (item != null && item.rigidbody != null)
			{
				// apply explosion force
				item.rigidbody.AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, mode);
				// stop ignoring collision with the claw
				item.turn_off_collision_with_claw();
			}
		}
	}

	//-------------------------------------------------------
	public void set_all_objects_interactive(bool interactive)
	{
		foreach (ItemBase item in m_instantiated_objects)
		{
			// Setting interactive to false freezes every item: kinematic, no gravity, not
			// redeemable. True restores all three.
			item.rigidbody.isKinematic		= !interactive;
			item.rigidbody.useGravity		= interactive;
			item.set_can_be_redeemed(interactive);
		}
	}

	//-------------------------------------------------------
	public void set_all_objects_redeemable(bool redeemable)
	{
		foreach (ItemBase item in m_instantiated_objects)
			item.set_can_be_redeemed(redeemable);
	}

	//-------------------------------------------------------
	public bool get_reset_instantiated_objects_running()
	{
		return m_reset_instantiated_objects_running;
	}

	//-------------------------------------------------------
	public void reset_instantiated_objects()
	{
		// A call made while a reset is running is ignored.
		if (!m_reset_instantiated_objects_running)
			StartCoroutine(reset_instantiated_objects_coroutine());
	}

	//-------------------------------------------------------
	private IEnumerator reset_instantiated_objects_coroutine()
	{
		m_reset_instantiated_objects_running = true;
		
		if (m_instantiated_objects.Count > 0)
		{
			// A copy is enumerated, because the coroutine keeps enumerating across frames while
			// items are collected, destroyed or spawned; an item that has left the list is skipped.
			foreach (ItemBase item in new List<ItemBase>(m_instantiated_objects))
			{
				if (!m_instantiated_objects.Contains(item))
					continue;
				reset_object_position(item);
				// The wait also follows the last item, so the running flag clears one interval
				// after the final reposition.
				yield return new WaitForSeconds(m_time_between_object_resets);
			}
		}
		
		m_reset_instantiated_objects_running = false;
	}

	//-------------------------------------------------------
	// this is probably not going to be pretty. Since it's only called from scene transition, we may be able to get away
	// with non-ideal code, but we're just going to empty the list, repopulate it, and destroy the objects not added to
	// the list still.
	public void destroy_all(bool destroy_coins, bool destroy_special_gems, bool destroy_prizes, bool destroy_puzzle_pieces)
	{
		// Counters are zeroed and rebuilt from the kept items, so they match the new list exactly.
		LinkedList<ItemBase> list_of_objects_to_keep = new LinkedList<ItemBase>();

		m_current_spawns							= 0;
		m_current_prizes							= 0;
		m_current_puzzles							= 0;
		m_current_coins								= 0;
		m_current_special_items						= 0;
		foreach (ItemBase item in m_instantiated_objects)
		{
			ItemBase.ItemType type = item.get_item_type();
			if ((type == ItemBase.ItemType.ITEM_COIN && !destroy_coins) ||
				(type == ItemBase.ItemType.ITEM_SPECIAL_ITEM && !destroy_special_gems) ||
				(type == ItemBase.ItemType.ITEM_PRIZE && !destroy_prizes) ||
				(type == ItemBase.ItemType.ITEM_PUZZLE && !destroy_puzzle_pieces) )
			{
				// Each kept item is handed its node in the new list, so later removals unlink from
				// the list that replaces the old one.
				item.set_reference(list_of_objects_to_keep.AddLast(item));
				
				m_current_spawns ++;
				// Any kept item that is not a prize, puzzle piece or coin is counted as a special
				// item.
				if (type == ItemBase.ItemType.ITEM_PRIZE)
					m_current_prizes ++;
				else if (type == ItemBase.ItemType.ITEM_PUZZLE)
					m_current_puzzles ++;
				else if (type == ItemBase.ItemType.ITEM_COIN)
					m_current_coins ++;
				else
					m_current_special_items ++;
			}
			else
			{
				// Removed items are destroyed outright, pooled coins and gems included.
				Destroy(item.gameObject);
			}
		}

		// Replaces the list object, so references obtained earlier from get_instantiated_objects
		// no longer see changes.
		m_instantiated_objects = list_of_objects_to_keep;
	}

	//-------------------------------------------------------
	public ItemBase[] get_special_items()
	{
		// Returns the active special prefab array, whose indices match gem pool indices.
		return m_specials;
	}

	//----------------------------------------------
	// Inner classes
	//----------------------------------------------

	//----------------------------------------------
	[Serializable]
	private class ItemDefinition
	{
		/// <summary>
		/// Holds one authored layout entry with the same fields as a save-file entry. It is
		/// serialized so the layouts can be set in the inspector.
		/// </summary>
		public ItemBase.ItemType	m_type;
		public int					m_collection_identifier;
		public int					m_item_identifier;
		public Vector3				m_position			= Vector3.zero;
		public Quaternion			m_rotation			= Quaternion.identity;

		/// <summary>
		/// Used by save_layout_to_object to build layout entries from a save file.
		/// </summary>
		public ItemDefinition(ItemBase.ItemType type, int collection_id, int item_id, Vector3 position, Quaternion rotation)
		{
			m_type					= type;
			m_collection_identifier	= collection_id;
			m_item_identifier		= item_id;
			m_position				= position;
			m_rotation				= rotation;
		}
	}
}
