/*
 * Base screen that shows, hides and reports visibility by switching its own GameObject's active
 * state.
 */
using UnityEngine;

public class UIScreen : MonoBehaviour
{
	#region Public

	public virtual void Show()
	{
		gameObject.SetActive(true);
	}

	public virtual void Hide()
	{
		gameObject.SetActive(false);
	}

	public virtual bool IsShowing()
	{
		return gameObject.activeSelf;
	}

	#endregion
}
