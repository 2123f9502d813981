/*
 * Loops pop-in animations across a set of objects while enabled. AnimateMonkeyIn scales one object
 * up with an elastic ease and spawns a particle at it. Its completion callback, AnimateMonkeyOut,
 * waits the hold time, scales the object back to zero and then picks the next object.
 * m_currentMonkey carries the chosen index from the in-tween to the out-tween, and disabling
 * zeroes every scale and cancels the tweens.
 */
using UnityEngine;

public class OffersIAPMonkeyAnimator : MonoBehaviour
{

	public GameObject[] m_barrelOfMonkeys;
	public float m_scaleAppearTime;
	public float m_scaleDissapearTime;
	public float m_startingDelay;
	public float m_holdTime;

	Vector3 m_scaleOrigin = new Vector3(0f, 0f, 0f);
	Vector3 m_scaleTarget = new Vector3(1.1f, 1.1f, 1.1f);
	int m_currentMonkey = 0;
	int m_previousRandomNumber = -1;

	private void OnEnable()
	{
		if (m_barrelOfMonkeys.NotNullOrEmpty())
		{
			AnimateRandomMonkey();
		}
	}

	private void OnDisable()
	{
		foreach (var monkey in m_barrelOfMonkeys)
		{
			monkey.transform.localScale = m_scaleOrigin;
			LeanTween.cancel(monkey);
		}
	}

	void Start()
	{

	}

	void Update()
	{

	}

	void AnimateRandomMonkey()
	{
		// On a repeat, the index shifts by 1 to Length−2 and wraps. Example: with Length 5,
		// previous 2, a roll of 2 and a shift of 3, the result is 5 % 5 = 0.
		int randomNumber = Random.Range(0, m_barrelOfMonkeys.Length);
		if (randomNumber == m_previousRandomNumber)
		{
			randomNumber += Random.Range(1, m_barrelOfMonkeys.Length - 1);
			randomNumber %= m_barrelOfMonkeys.Length;
		}
		AnimateMonkeyIn(randomNumber);
		m_previousRandomNumber = randomNumber;
	}

	void AnimateMonkeyIn(int monkeyNumber)
	{
		m_currentMonkey = monkeyNumber;
		LeanTween.scale(m_barrelOfMonkeys[monkeyNumber], m_scaleTarget, m_scaleAppearTime).setEaseOutElastic().setOnComplete(AnimateMonkeyOut).setDelay(m_startingDelay);
		// The particle is moved under the object's parent, and its first child's z rotation is
		// zeroed.
		var particle = Game.Entities.SpawnParticle("coinMonkey", m_barrelOfMonkeys[monkeyNumber].transform.position, m_barrelOfMonkeys[monkeyNumber].transform.rotation).Particle;
		particle.transform.GetChild(0).transform.SetAbsoluteRotZ(0.0f);
		particle.transform.parent = m_barrelOfMonkeys[monkeyNumber].transform.parent;
	}

	void AnimateMonkeyOut()
	{
		LeanTween.scale(m_barrelOfMonkeys[m_currentMonkey], m_scaleOrigin, m_scaleDissapearTime).setEaseOutSine().setOnComplete(AnimateRandomMonkey).setDelay(m_holdTime);
	}
}
