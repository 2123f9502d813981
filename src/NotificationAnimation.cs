using UnityEngine;
/// <summary>
/// The notification UI is created dynamically and so the programmer uses Setters and doesn't have a chance
/// to set animations - so we have a custom script to move the UI so we can add magic!
/// </summary>
public class NotificationAnimation : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve m_curve;

    void OnEnable()
	{
        // Loops from local Y 53.7 to 75 over one second, shaped by m_curve. It restarts every time
        // the object is enabled.
        LeanTween.moveLocalY(gameObject, 75f, 1f).setFrom(53.7f).setLoopClamp().setEase(m_curve);
	}

    void OnDisable()
    {
        // Cancels the tween when the object is disabled so the loop does not stack with a new one
        // on the next enable.
        LeanTween.cancel(gameObject);
    }
}
