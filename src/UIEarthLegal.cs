/*
 * Slides a panel in from above with a bounce, aims the camera at a zoom target and raises a touch
 * blocker while hiding the level's start node. Dismiss slides the panel back out and calls Hide on
 * completion, which drops the blocker and restores the start node.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class UIEarthLegal : UIScreen
{
	[SerializeField] private RectTransform m_holder;
	[SerializeField] private GameObject m_blocker;

	[SerializeField] private Transform m_zoomCenter;

	internal void Init()
	{
	
	}


	public override void Hide()
	{
		// Hide blocker
		m_blocker.SetActive(false);

		Game.Level.GetStartNode().gameObject.SetActive(true);

		base.Hide();
    }


	private void Awake()
	{
    }

	public override void Show()
	{
		Game.Level.GetStartNode().gameObject.SetActive(false);

		Init();

		// Only an inactive screen is reset to the off-screen start, so a re-show mid-animation
		// moves on from where the panel is.
		if (gameObject.activeSelf == false)
		{
			m_holder.anchoredPosition = new Vector2(0, 500);
		}

		base.Show();

		LeanTween.delayedCall(0.07f, Game.UI.PlayBounceSound);
		// Stops a running dismiss tween, so its completion doesn't call Hide after the screen is
		// shown again.
		LeanTween.cancel(m_holder.gameObject);
		LeanTween.moveY(m_holder, -150, 0.5f).setEase(LeanTweenType.easeOutBounce);

        Game.Camera.SetTarget(m_zoomCenter, false);

		//Show blocker, as we want to block touch events
		m_blocker.SetActive(true);
	}

	public void Dismiss()
	{
		LeanTween.moveY(m_holder, 500, 0.5f).setOnComplete(Hide).setEase(LeanTweenType.easeInQuart);
		LeanTween.delayedCall(0.05f, Game.UI.PlayWhooshOutSound);

		Game.Camera.SetTarget(Game.Level.CamTargetCharSelect, false);
		Game.UI.Title.gameObject.SetActive(true);
	}


	public void OnBackButton()
	{
		Dismiss();
	}

	void OnDisable()
	{
    }

	void Update()
	{

	}
}
