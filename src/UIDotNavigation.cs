/*
 * Shows a row of page-indicator dots. SetNumPages must run first: it allocates one state per dot,
 * all starting as AVAILABLE, shows the first numDots dots and tints them unselected. SetPageState
 * then records a dot's state and picks its sprite, scale and visibility, and SetSelectedPage tints
 * each dot selected or unselected using the colour pair for its state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDotNavigation : MonoBehaviour
{
	[SerializeField] private Sprite m_dotComplete;
	[SerializeField] private Sprite m_dotInComplete;
	[SerializeField] private Image[] m_dots;
	
	[SerializeField] private Color	m_colorSelected = Color.white;
	[SerializeField] private Color	m_colorUnselected = Color.white;
	
	[SerializeField] private Color	m_colorSelectedRare = Color.white;
	[SerializeField] private Color	m_colorUnselectedRare = Color.white;

	[SerializeField] private Color	m_colorSelectedSpecial = Color.white;
	[SerializeField] private Color	m_colorUnselectedSpecial = Color.white;

	/// <summary>
	/// Holds one entry per dot, not per page; it is null until SetNumPages runs, and SetPageState
	/// indexes it directly.
	/// </summary>
	private DotStateType[] m_states;

	public enum DotStateType
	{
		AVAILABLE,
		AVAILABLE_COMPLETED,
		UNAVAILABLE,
		RARE,
		HIDDEN,
		CUSTOM,
		PREMIUM
	}

	// Functions
	public void SetNumPages(int numDots)
	{
		m_states = new DotStateType[m_dots.Length];

        for (int i = 0; i < m_dots.Length; i++)
		{
			m_dots[i].gameObject.SetActive(i < numDots);
			m_dots[i].color = m_colorUnselected;
        }
	}
	
	public void SetSelectedPage(int page)
	{
		for (int i = 0; i < m_dots.Length; i++)
		{
			if (m_states != null)
			{
				// Unavailable and hidden dots don't count as pages, so each one pushes the target
				// index along. With states AVAILABLE, HIDDEN, AVAILABLE and page 1, dot 0 is
				// unselected, dot 1 raises page to 2 and is skipped, and dot 2 becomes selected.
				if (m_states[i] == DotStateType.UNAVAILABLE ||
					m_states[i] == DotStateType.HIDDEN)
				{
					page++;
					continue;
				}
			}

			if (page != i)
			{
				// Deselect
				if (m_states[i] == DotStateType.RARE)
				{
					m_dots[i].color = m_colorUnselectedRare;
				}
				else if (m_states[i] == DotStateType.CUSTOM || m_states[i] == DotStateType.PREMIUM)
				{
					m_dots[i].color = m_colorUnselectedSpecial;
				}
				else
				{
					m_dots[i].color = m_colorUnselected;
				}
			}
			else
			{
				// Select
				if (m_states[i] == DotStateType.RARE)
				{
					m_dots[i].color = m_colorSelectedRare;
				}
				else if (m_states[i] == DotStateType.CUSTOM || m_states[i] == DotStateType.PREMIUM)
				{
					m_dots[i].color = m_colorSelectedSpecial;
				}
				else
				{
					m_dots[i].color = m_colorSelected;
				}
			}
		}
	}

	public void SetPageState(int page, DotStateType state)
	{
		// A page past the last dot is logged as an error rather than stored.
		if (page < m_states.Length)
		{
			m_states[page] = state;
	
			if (state != DotStateType.HIDDEN)
			{
				m_dots[page].gameObject.SetActive(true);
                
                if (state == DotStateType.UNAVAILABLE)
				{
					// Unavailable dots shrink to 40% scale; every other visible state resets to
					// full scale, since a dot may change state.
					m_dots[page].rectTransform.localScale = new Vector3(0.4f, 0.4f, 1f);
					m_dots[page].sprite = m_dotComplete;
				}
				else if (state == DotStateType.RARE)
				{
					m_dots[page].rectTransform.localScale = new Vector3(1f, 1f, 1f);
					m_dots[page].sprite = m_dotComplete;
				}
				else if (state == DotStateType.CUSTOM)
				{
					m_dots[page].rectTransform.localScale = new Vector3(1f, 1f, 1f);
					// The custom dot shows the complete sprite only once no custom characters
					// remain locked.
					m_dots[page].sprite = Game.CustomCharacters.GetNumLockedCustoms() == 0 ? m_dotComplete : m_dotInComplete;
				}
				else if (state == DotStateType.PREMIUM)
				{
					m_dots[page].rectTransform.localScale = new Vector3(1f, 1f, 1f);
					m_dots[page].sprite = Game.Inventory.IsCharacterUnlocked("magicOrb", true) == false ? m_dotInComplete : m_dotComplete;
				}
				else
				{
					m_dots[page].rectTransform.localScale = new Vector3(1f, 1f, 1f);
					m_dots[page].sprite = (state == DotStateType.AVAILABLE_COMPLETED) ? m_dotComplete : m_dotInComplete;
                }
            }
			else
			{
				m_dots[page].gameObject.SetActive(false);
			}
		}
		else
		{
			Debug.LogError("UIDotNavigation Run out of dots", m_dots.Length > 0 ? m_dots[0] : null);
		}
	}
}
