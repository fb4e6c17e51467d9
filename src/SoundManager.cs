/*
 * Routes play and stop requests for Sounds values to the SoundContainers in ConstantObj m_sounds,
 * with separate mutes for background music and for effects. The object survives scene loads, and
 * Awake copies the starting mute states from GameController. Muting background music stops all
 * background containers, and unmuting resumes the remembered track.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

	static SoundManager sm = null;
	/// <summary>
	/// Finds an existing component in the scene, or creates a SoundManager GameObject with one.
	/// </summary>
	static public SoundManager GetInstance() {
		if ( sm == null ) {
			sm = FindObjectOfType(typeof(SoundManager)) as SoundManager;
			if ( sm == null )
				sm = new GameObject ("SoundManager").AddComponent<SoundManager> ();
		}
		return sm;
	}

	bool bBGMMute = false;
	bool bFXMute = false;
	Sounds nBGSound = Sounds.Sounds_None;

	void Awake () {
		DontDestroyOnLoad (gameObject);
		BgmMute(GameController.GetInstance().IsBgmMute());
		EffectMute(GameController.GetInstance().IsEffectMute());
	}

	public void PlaySound (bool bPlay, Sounds sound, bool bLoop = false, float pitchMin = 1.0f, float pitchMax = 1.0f, bool bForce = true) {
		// The Sounds value is used as an index, so sound must be a real entry and not Sounds_None.
		SoundContainer sc = ConstantObj.GetInstance().m_sounds [(int)sound];
		// Missing or destroyed containers test false and are skipped.
		if ( sc ) {
			// Values 0 to Sounds_BG_Ending are background music. The last one played is remembered
			// even while muted, so unmuting can resume it; stopping it forgets it.
			if ( sound <= Sounds.Sounds_BG_Ending ) {
				if ( bPlay )
					nBGSound = sound;
				else if ( nBGSound == sound )
					nBGSound = Sounds.Sounds_None;
				
				if ( !bBGMMute )
					sc.Play( bPlay, bLoop, pitchMin, pitchMax, bForce );
			} else {
				if ( !bFXMute )
					sc.Play( bPlay, bLoop, pitchMin, pitchMax, bForce );
			}
		}
	}

	/// <summary>
	/// Only sets the flag; effects that are already playing continue.
	/// </summary>
	public void EffectMute (bool mute) {
		bFXMute = mute;
	}

	public void BgmMute (bool mute) {
		bBGMMute = mute;
		
		if ( mute ) {
			for ( int i = 0 ; i <= (int)Sounds.Sounds_BG_Ending ; ++i ) {
				SoundContainer sc = ConstantObj.GetInstance().m_sounds[i];
				if ( sc )
					sc.Play( false );
			}
		} else {
			if ( nBGSound != Sounds.Sounds_None ) {
				SoundContainer sc = ConstantObj.GetInstance().m_sounds[(int)nBGSound];
				if ( sc )
					sc.Play( true, true );
			}
		}
	}
}
