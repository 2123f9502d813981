/*
 * Keeps in-game bonus widgets in step with the inventory, with the array indexed by the GameBonus
 * value. InitStart seeds every element with its inventory count, and OnConsumed forwards a new
 * count, ignoring bonuses outside the array.
 */
using HeavyDutyInspector;
using UnityEngine;

public class UIInGameBonus : MonoBehaviour
{
	[Comment("Order here is same as enum GameBonus", CommentType.None, 0)]
	[SerializeField]
	private UIInGameBonusElement[] m_bonusElements;

	public void Init()
	{
	}

	public void InitStart()
	{
		for (int i = 0; i < m_bonusElements.Length; i++)
		{
			int bonusCount = Game.Inventory.GetBonusCount((GameBonus)i);
			m_bonusElements[i].InitSession(bonusCount);
		}
	}

	public void OnConsumed(GameBonus bonus, int resultCount)
	{
		if ((int)bonus >= 0 && (int)bonus < m_bonusElements.Length)
		{
			m_bonusElements[(int)bonus].OnConsume(resultCount);
		}
	}
}
