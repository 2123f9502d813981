/*
 * Template data for a turn table: cycle or swing ordering, the table shape, and the ordered
 * rotational movements.
 */
using UnityEngine;

public class TurnTableTemplate : EntityTemplateBase
{
	public enum MovementType
	{
		CYCLE,
		SWING
	}

	public enum TableType
	{
		TUNNEL,
		QUARTER,
		SEMI
	}

	[Header("Movement Pattern")]
	public MovementType m_moveType;
	[Header("Turn Table Type")]
	public TableType m_tableType;
	[Header("Rotational Movements")]
	public TurnerMovement[] m_movements;
}
