/*
 * Shows splash loading progress by stretching a bar's width, fades a fader image to full alpha on
 * request, and shrinks content on screens wider than 1024 pixels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISplashScreen : MonoBehaviour
{
	[SerializeField] private Image m_bar;
	[SerializeField] private Image m_fader;
	[SerializeField] private Transform m_scaler;

	/// <summary>
	/// Width 2048 gives scale 0.5, while widths up to 1024 keep scale 1.
	/// </summary>
	private void Awake()
	{
		// Scale to correct values for retina devices.
		m_scaler.localScale = Vector3.one * (1.0f / (Mathf.Max(1024f, Screen.width) / 1024f));
	}

	internal void SetProgress(float prog)
	{
		m_bar.rectTransform.localScale = new Vector3(prog, 1f, 1f);
	}

	internal float ToWhite()
	{
		LeanTween.alpha(m_fader.rectTransform, 1f, 0.3f);
		return 0.3f;
	}
}
