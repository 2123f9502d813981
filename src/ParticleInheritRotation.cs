/*
 * Drives a particle system from the nearest CharacterBase above it. Each frame after it is
 * parented, it finds the character and, depending on settings, fades or stops emission while the
 * character is attached. It also aligns the start rotation to the character's rotation or velocity
 * and scales the emission rate by speed. m_timer is the 0–1 fade alpha, reset on enable and
 * whenever a character is found.
 */
using UnityEngine;

public class ParticleInheritRotation : MonoBehaviour
{
	private enum Visibility
	{
		ALWAYS_ON,
		FADE_ON_ATTACH,
		STOP_ON_ATTACH
	}

	[SerializeField] private bool m_inheritRotation = true;
	[SerializeField] private ParticleSystem m_particle = null;
	[SerializeField] private bool m_trailStyle = false;
	[SerializeField] private bool m_fadeTrailWithVelocity = false;
	[SerializeField] private float m_fadeInTime = 0.1f;
	[SerializeField] private float m_fadeOutTime = 0.25f;
	[SerializeField] private Visibility m_visibility = Visibility.ALWAYS_ON;

	private float m_timer = 0f;
	private float m_originalEmissionRate = 0;

	private CharacterBase m_character;

	private void Awake()
	{
		// Caches the authored rate, so velocity scaling always multiplies the original value
		// rather than last frame's result.
		m_originalEmissionRate = m_particle.emissionRate;
	}

	private void OnEnable()
	{
		m_timer = 0f;
	}

	private void OnDisable()
	{
		// Clearing the character makes Update search the hierarchy again once re-enabled.
		m_character = null;
	}

	private void Update()
	{
		if (m_character == null && transform.parent != null)
		{
			m_character = GetComponentInParent<CharacterBase>();
			m_timer = 0f;
		}

		if (m_particle.NotNull() && m_character != null)
		{
			if (m_visibility == Visibility.FADE_ON_ATTACH)
			{
				if (m_character.IsAttached)
				{
					// Each frame moves the alpha by deltaTime divided by the fade time, so a
					// 0.1-second fade-in at 60 fps takes about six frames.
					m_timer -= Time.deltaTime / m_fadeOutTime;
				}
				else
				{
					m_timer += Time.deltaTime / m_fadeInTime;
				}

				m_timer = m_timer.Clamp(0f, 1f);

				m_particle.startColor = new Color(1f, 1f, 1f, m_timer);
			}
			if (m_visibility == Visibility.STOP_ON_ATTACH)
			{
				if (m_character.IsAttached)
				{
					m_particle.enableEmission = false;
				}
				else
				{
					m_particle.enableEmission = true;
				}
			}
			if (m_trailStyle)
			{
				m_particle.startRotation = -m_character.GetRigidbodyVelocity().ToDegrees().ToRadians();

				if (m_inheritRotation)
				{
					m_particle.startRotation = -m_character.GetRigidbodyVelocity().ToDegrees().ToRadians();
				}
			}
			else if (m_inheritRotation)
			{
				m_particle.transform.rotation = m_character.transform.rotation;
				// Start rotation is in radians and uses the negated z angle of this transform.
				m_particle.startRotation = -transform.rotation.eulerAngles.z.ToRadians();
			}

			if (m_fadeTrailWithVelocity)
			{
				// Squared speed is divided by 1000 and clamped to 0.2–1. Speed 10 gives 0.1,
				// clamped to 0.2; full rate needs a speed of about 31.6.
				m_particle.emissionRate = m_originalEmissionRate * Mathf.Clamp(m_character.Velocity.sqrMagnitude / 1000f, 0.2f, 1f);
			}
		}
	}
}
