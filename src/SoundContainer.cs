/*
 * Plays a randomly chosen clip from m_audioClips on this object's audio source, at a random pitch;
 * an empty array makes every call do nothing.
 */
using UnityEngine;

public class SoundContainer : MonoBehaviour {

	public AudioClip[] m_audioClips;
	
	public void Play( bool bPlay, bool bLoop = false, float pitchMin = 1.0f, float pitchMax = 1.0f, bool bForce = true) {
		if ( m_audioClips.Length == 0 )
			return;

		if ( bPlay ) {
			// With bForce false, a clip that is already playing is not restarted.
			if ( bForce )
				PlaySound( bLoop, pitchMin, pitchMax );
			else {
				if ( !audio.isPlaying )
					PlaySound( bLoop, pitchMin, pitchMax );
			}
		} else {
			audio.Stop ();
		}
	}

	void PlaySound( bool bLoop = false, float pitchMin = 1.0f, float pitchMax = 1.0f ) {
		audio.Stop ();
		// The integer Random.Range excludes its maximum, so the index stays between 0 and
		// Length-1.
		audio.clip = m_audioClips[ Random.Range( 0, m_audioClips.Length) ];
		audio.pitch = Random.Range( pitchMin, pitchMax );
		audio.loop = bLoop;
		audio.Play ();
	}
}
