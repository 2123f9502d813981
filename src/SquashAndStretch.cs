/*
 * Gives a transform a damped spring wobble. Squash sets a direction and a starting amount, and
 * each FixedUpdate turns the amount into a scale that stretches y and shrinks x by the same
 * factor, then steps the spring. The object needs a parent and at least one child, both found in
 * Awake.
 */
using UnityEngine;

/// <summary>
/// Apply to a parent transform with a child transform. Call Squash passing
/// the angle and strength of the desired squash
/// </summary>
public class SquashAndStretch : MonoBehaviour {
	private Transform m_parent;
	private Transform m_child;
	
	private float m_squashVel = 0f;
	private float m_squash = 0f;
	private float m_dampening;
	private float m_wobbleSpeed;

	private Quaternion m_rotation;
    private Vector3 m_newScale;

    private float m_scaleMultiplier = 1f;
	
	public Transform Child { get { return m_child; } }
	
	// Use this for initialization
	void Awake () {
		m_parent = this.transform.parent;
		m_child = this.transform.GetChild(0);
	}
	
	void FixedUpdate () {
		// apply stretch and update squash velocity
		m_newScale = new Vector3(1 / (m_squash + 1), m_squash + 1, 1);
        m_newScale *= m_scaleMultiplier;
		this.transform.localScale = m_newScale;
		// Spring step. With Squash(angle, 0.5) and the defaults, the first step gives scale
		// (0.667, 1.5, 1), velocity -0.25 and amount (0.5 - 0.25) * 0.9 = 0.225.
		m_squashVel += -m_squash * m_wobbleSpeed;
		m_squash += m_squashVel;
		m_squash *= m_dampening;
	}
	
	public void Squash( float angle, float amount, float wobbleSpeed = 0.5f, float dampening = 0.9f) {
		m_wobbleSpeed = wobbleSpeed;
		m_dampening = dampening;
		m_rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		this.transform.rotation = m_rotation;
		// Turns the child back to the parent's rotation, so only this transform carries the squash
		// angle.
		m_child.rotation = m_parent.rotation;
		m_squash = amount;
		m_squashVel = 0;
	}
	
	public void ReduceSquash() {
		// Halves the amount and stops its motion, applying the scale at once without the
		// multiplier.
		m_squash *= 0.5f;
		m_squashVel = 0f;
		this.transform.localScale = new Vector3(1 / (m_squash + 1), m_squash + 1, 1);
	}
	
	public void Reset() {
		m_rotation = Quaternion.AngleAxis(0, Vector3.forward);
		this.transform.rotation = m_rotation;
		m_child.rotation = m_parent.rotation;
		// Leaves the scale alone; the next FixedUpdate sets it to the multiplier alone.
		m_squash = 0;
		m_squashVel = 0;
	}

    internal void SetScaleMultiplier(float value)
    {
        m_scaleMultiplier = value;
    }
}
