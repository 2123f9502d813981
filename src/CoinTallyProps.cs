/*
 * Serializable settings for a coin tally: a RangeNormaliser for timing, two sound names and an
 * ending delay.
 */
using System;
using UnityEngine;

[Serializable]
public class CoinTallyProps
{
	[SerializeField]
	public RangeNormaliser m_coinTallyTiming;

	[SerializeField]
	public string m_soundComplete;
	[SerializeField]
	public string m_soundTick;

	[SerializeField]
	public float m_endingDelay = 5.0f;
}
