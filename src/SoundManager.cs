/*
 * Plays one-shot and looping effects through separate sources and controls the music source, with
 * independent on/off flags for sound and music. init fills an array indexed by SoundItem.SoundEnum
 * from child SoundItems, and it must run before play_sound uses the array. The flags persist as a
 * bitmask in PlayerPrefs through save_instance_data and load_instance_data. pause_sounds and
 * unpause_sounds stash and restore the same bitmask in m_sound_status.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
	private static SoundManager s_instance = null;
	
	private const string SoundManagerSaveKey = "SoundManager::sound_and_music_enabled";
	
	public void Awake() {
		// The first instance stays registered; a later one only logs, and get_instance keeps
		// returning the first.
		if (!s_instance) {
			s_instance = this;
		}
		else {
			Debug.LogError("More than one SoundManager in scene");
		}
	}
	
	public static SoundManager get_instance() {
		return s_instance;
	}
	
	[SerializeField]
	private AudioSource m_audio_source = null;
	
	[SerializeField]
	private AudioSource m_looping_audio_source = null;
	
	[SerializeField]
	private AudioSource m_music_source = null;
	
	private SoundItem [] m_sound_array;
	
	private bool m_sound_enabled = true;
	private bool m_music_enabled = true;
	
	private int m_sound_status = (int)SoundStatusEnum.SOUND_ON | (int)SoundStatusEnum.MUSIC_ON;
	
	/// <summary>
	/// The bits are SOUND_ON = 1 and MUSIC_ON = 4, so both on is 5.
	/// </summary>
	private enum SoundStatusEnum {
		SOUND_ON = 1 << 0,
		MUSIC_ON = 1 << 2,
		SOUND_AND_MUSIC_ON = (SOUND_ON | MUSIC_ON)
	}
	
	public void init() {
		m_sound_array = new SoundItem[(int)SoundItem.SoundEnum.SOUNDS_SIZE];
		SoundItem [] sounds = gameObject.GetComponentsInChildren<SoundItem>();
		foreach( SoundItem item in sounds ) {
			if( item.get_play_event() != SoundItem.SoundEnum.SOUND_NONE && 
				item.get_play_event() != SoundItem.SoundEnum.SOUNDS_SIZE )
				m_sound_array[ (int)item.get_play_event() ] = item;
		}
	}
	
	public void play_sound( SoundItem.SoundEnum play_event, bool looping ){
		if( !m_sound_enabled ) {
			return;
		}
		
		if( ((m_sound_array.Length == 0 || play_event == SoundItem.SoundEnum.SOUND_NONE) || play_event == SoundItem.SoundEnum.SOUNDS_SIZE) ) {
			return;
		}
		
		SoundItem item = m_sound_array[(int)play_event];
		
		if( !looping ) {
			if( m_audio_source && item && item.get_sound_file() ) {
				m_audio_source.PlayOneShot(item.get_sound_file());
			}
		}
		else {
			if( m_looping_audio_source && item && item.get_sound_file() ) {
				// Only one looping sound plays at a time; a new loop replaces the current one.
				if( m_looping_audio_source.isPlaying ) {
					m_looping_audio_source.Stop();
				}
				
				m_looping_audio_source.clip = item.get_sound_file();
				m_looping_audio_source.Play();
			}
		}
	}
	
	public void stop_sound( SoundItem.SoundEnum play_event ) {
		if( !m_sound_enabled || m_sound_array == null || m_looping_audio_source == null || !m_looping_audio_source.isPlaying ) {
			return;
		}
		
		int event_index = (int)play_event;
		if( MathHelper.within( event_index, 0, m_sound_array.Length )) {
			SoundItem item = m_sound_array[ event_index ];
			// Stops the loop only when it is playing this event's clip, so stopping a different
			// event leaves it running.
			if( item != null && m_looping_audio_source.clip == item.get_sound_file()) {
				m_looping_audio_source.Stop();
			}
		}
		
	}
	
	public void toggle_sound() {
		m_sound_enabled = !m_sound_enabled;
		// Turning sound off also cuts the current loop, and turning it back on doesn't restart it.
		if ( !m_sound_enabled && m_looping_audio_source && m_looping_audio_source.isPlaying ) {
			m_looping_audio_source.Stop();
		}
	}
	
	public bool is_sound_on() {
		return m_sound_enabled;
	}
	
	public void toggle_music() {
		m_music_enabled = !m_music_enabled;
		if ( m_music_source ) {
			if ( m_music_enabled ) {
				m_music_source.Play();
			} else {
				m_music_source.Stop();
			}
		}
	}
	
	public bool is_music_on() {
		return m_music_enabled;
	}
	
	public void save_instance_data()
	{
		// Music on with sound off saves 4, and sound on with music off saves 1.
		int value = ( (m_music_enabled)?(int)SoundStatusEnum.MUSIC_ON : 0 ) |
				( (m_sound_enabled)?(int)SoundStatusEnum.SOUND_ON : 0 );
		PlayerPrefs.SetInt( SoundManagerSaveKey, value );
	}
	
	public void load_instance_data()
	{
		// With no saved value, both default to on (5).
		int value = PlayerPrefs.GetInt( SoundManagerSaveKey, (int)SoundStatusEnum.SOUND_AND_MUSIC_ON );
		m_sound_enabled = (( value & (int)SoundStatusEnum.SOUND_ON ) != 0 );
		m_music_enabled = (( value & (int)SoundStatusEnum.MUSIC_ON ) != 0 );
		
		if( m_music_enabled && m_music_source )
			m_music_source.Play();
	}

	private void save_status() {
		m_sound_status = ( (m_music_enabled)?(int)SoundStatusEnum.MUSIC_ON : 0 ) |
			( (m_sound_enabled)?(int)SoundStatusEnum.SOUND_ON : 0 );
	}
	
	private void load_status() {
		m_sound_enabled = (( m_sound_status & (int)SoundStatusEnum.SOUND_ON ) != 0 );
		m_music_enabled = (( m_sound_status & (int)SoundStatusEnum.MUSIC_ON ) != 0 );
	}
	
	public void pause_sounds() {
		// The flags are saved before they are cleared so that unpause_sounds restores the earlier
		// choice. Calling this twice before unpausing saves the cleared flags, and then both stay
		// off. Only the flags change here; sources that are already playing are left as they are.
		save_status();
		m_sound_enabled = false;
		m_music_enabled = false;
	}
	
	public void unpause_sounds() {
		load_status();
	}
}
