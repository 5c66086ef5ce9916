/*
 * Plays one-shot sound effects at the manager's position, each in its own coroutine so an optional
 * delay never blocks the caller. muteSfx is read only when the coroutine starts, before the delay,
 * so muting drops a sound instead of queuing it.
 */
using UnityEngine;
using System.Collections;
using Solmerio;

public sealed class AudioManager : MonoSingleton<AudioManager> {
	
	public AudioClip gameStartCoinsDropSound;
	public AudioClip coinClickSound;
	public AudioClip bonusCoinSound;
	public AudioClip buttonClickSound;
	public AudioClip matchedChainSound;
	public AudioClip coinSelectSound;
	public AudioClip coinDeselectSound;
	public AudioClip noMatchSound;
	public AudioClip nextRoundSound;
	public AudioClip achievementSound;
	
	// For controlling SFX.
	public bool muteSfx;
	
	public void PlaySound( AudioClip sfx ) {
		PlaySound( sfx, 0 );
	}
	
	public void PlaySound( AudioClip sfx, float delay ) {
		StartCoroutine( SfxCoroutine( sfx, delay ) );
	}
	
	/// <summary>
	/// A delay of 0 still waits one WaitForSeconds step before playing.
	/// </summary>
	private IEnumerator SfxCoroutine( AudioClip sfx, float delay ) {
		// Cancel out if SFX is muted.
		if( muteSfx ) yield break;
		
		// Delay a little.
		yield return new WaitForSeconds( delay );
		
		AudioSource.PlayClipAtPoint( sfx, this.transform.position );
	}
}
