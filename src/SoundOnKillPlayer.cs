/*
 * Plays the configured sound when a collider tagged "Player" enters this trigger or hits this
 * object; an empty sound name plays nothing.
 */
using UnityEngine;

public class SoundOnKillPlayer : MonoBehaviour {
	[SerializeField] private string m_soundDeath;

	public void OnTriggerEnter2D( Collider2D collider) {
		if ( collider.CompareTag( "Player" ) )
        {
            Sound.Play(m_soundDeath);
        }
	}

	public void OnCollisionEnter2D(Collision2D coll)
    {
		if ( coll.collider.CompareTag( "Player" ) )
        {
            Sound.Play(m_soundDeath);
        }
	}
}
