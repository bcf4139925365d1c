/*
 * Pairs an audio clip with the game event that plays it, and SoundManager.init indexes these items
 * by event. SOUND_NONE (-1) marks an unassigned item and SOUNDS_SIZE is a count rather than a
 * sound, so init stores neither. All other values run up from 0 and index the array directly.
 */
using UnityEngine;

public class SoundItem : MonoBehaviour {
	public enum SoundEnum {
		SOUND_NONE = -1,
		SOUND_ARCADE_BACKGROUND,		
		SOUND_SPACE_BACKGROUND,
		SOUND_MAGNET_POWER,
		SOUND_BOMB_POWER,
		SOUND_IRON_GRIP_POWER,
		SOUND_FLING_POWER,
        SOUND_LASER_POWER,
		SOUND_GRAVITY_POWER,
		SOUND_MULTI_CLAW_POWER,
		SOUND_SUPERNOVA_POWER,
		SOUND_SPECIAL_ITEM_FALL,
		SOUND_PRIZE_FALL,
		SOUND_PUZZLE_FALL,
		SOUND_COIN_FALL,
		SOUND_SPECIAL_ITEM_COLLECTED,
		SOUND_PRIZE_COLLECTED,
		SOUND_PUZZLE_COLLECTED,
		SOUND_COIN_COLLECTED,
		SOUND_MOVE_CRANE,
		SOUND_CLAW_DROP,
		SOUND_PURCHASE_SOUND,
		SOUND_LEVEL_UP,
		SOUND_MISSION_COMPLETE,
		SOUND_OK,
		SOUND_CANCEL,
		SOUND_POWER_USED,
		SOUND_TRADE_IN_COLLECTION,		
		SOUND_OUT_OF_GRABS,
        SOUND_GRAB_REGENERATED,
        SOUND_NO_ENERGY,
        SOUND_COLLECTION_SET_COMPLETE,
		/// <summary>
		/// Must stay last, because its value sizes SoundManager's array; new sounds go above it.
		/// </summary>
		SOUNDS_SIZE
	};
	
	[SerializeField]
	private AudioClip m_sound_file = null;
	
	[SerializeField]
	private SoundEnum m_sound_play_event = SoundEnum.SOUND_NONE;

	public SoundEnum get_play_event() {
		return m_sound_play_event;
	}
	
	public AudioClip get_sound_file() {
		return m_sound_file;
	}
}
