/*
 * Turns a table through the template's list of movements by alternating a wait phase with a
 * tweened turn phase in Update. BeginMovement fixes the start angle and the direction-adjusted end
 * angle, and starts the particles. Each frame the tween is applied to the turner container until
 * moveTime passes; ResetTurn then stops the particles and picks the next movement under cycle or
 * swing rules. A looping sound follows the turning speed, quieter with vertical distance from the
 * camera. SelectComponents builds the shape pieces, edges, shadows and colliders once from the
 * table type.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(Rigidbody2D))]
public class TurnTable : EntityTemplated<TurnTableTemplate>
{
	#region Fields and Properties

	#region Header Data

	[Header("Object Components")]
	#region SerializeField

	[SerializeField] private GameObject m_centreObj;
	[SerializeField] private Transform m_turnerContainer;

	#endregion

	[Header("Table Type Objects")]
	#region SerializeField

	[SerializeField] private GameObject[] m_quarters;
	[SerializeField] private GameObject[] m_edges;
	[SerializeField] private SpriteMask m_tunnelMask;
	[SerializeField] private Collider2D[] m_collisionByType;

	#endregion

	[Header("Shadows")]
	#region SerializeField

	[SerializeField] private GameObject m_quarterShadow;
	[SerializeField] private GameObject m_halfShadow;
	[SerializeField] private GameObject m_tunnelShadow;

	#endregion



	#region SerializeField

	[SerializeField] private ParticleSystem[] m_particles;

	#endregion

	#endregion

	#region Private

	const float TUNNEL_WIDTH_HALF = 2.0f;
	const float EDGE_OFFSET_WITH_CENTER = 0.5f;
	LevelDecorationCircle m_bgTurner;
	ArrayPosition m_rotArrayPos;

	bool m_mirrored;
	/// <summary>
	/// True while stepping backwards through the movements in SWING mode; it also swaps the start
	/// and end angles and reverses the turn direction.
	/// </summary>
	bool m_inSwing;
	bool m_inMotion;

	/// <summary>
	/// Counts down the pause after a turn; it is loaded from that movement's waitTime.
	/// </summary>
	float m_waitTimer;
	float m_tweenTimer;

	float m_startRot;
	float m_endRot;
	float m_lastRot;

	PlaySoundResult m_sound;

	#endregion

	#endregion

	#region Monobehaviour

	/// <summary>
	/// The template needs at least one movement, because movement 0 is read directly. Turning
	/// starts at once, with the container snapped to the start angle first.
	/// </summary>
	public override bool InitTemplate()
	{		
		m_rotArrayPos.current = 0;
		m_inSwing = false;
		m_tweenTimer = 0;
			
		m_waitTimer = Template.m_movements[0].waitTime;

		SelectComponents();
		BeginMovement();
		m_turnerContainer.SetAbsoluteRotZ(m_startRot);
		m_sound = Sound.PlayAndRemember(SoundDefines.TURNTABLE_LOOP);

		return true;
	}

	public override void SetMirrored(bool mirror)
	{
		base.SetMirrored(mirror);
		if (mirror == true)
		{
			m_mirrored = true;
		}
	}

	void Update()
	{
		// Wait phase: the sound is silenced, and the timer set by the last BeginMovement counts
		// down before the next turn starts.
		if (!m_inMotion)
		{
			if(m_sound != null)
			{
				m_sound.ActingVariation.AdjustVolume(0.0f);
			}

			if (m_waitTimer > 0.0f)
			{
				m_waitTimer -= Time.deltaTime;
			}
			else
			{
				BeginMovement();
			}
		}
		else
		{
			//Visuals
			float currentTweenAngle = EvaluateCurrentTween();
			// Rough turning speed in degrees per second, measured against the container's world Z
			// before the new angle is applied.
			float diffF = (currentTweenAngle - m_turnerContainer.rotation.eulerAngles.z) / Time.deltaTime;

			m_turnerContainer.SetLocalRotZ(currentTweenAngle);



			m_tweenTimer += Time.deltaTime;
			if (m_tweenTimer >= Template.m_movements[m_rotArrayPos.current].moveTime)
			{
				ResetTurn();
			}

			if(m_sound != null)
			{
				// Speed is divided by 200, made positive and capped at 0.8, then divided by the
				// vertical camera distance minus one, floored at 1. For example, 100°/s gives 0.5,
				// and at 5 units away the volume is 0.5 / 4 = 0.125.
				diffF /= 200.0f;

				diffF = diffF.Abs();
				diffF = diffF.ClampToCeiling(0.8f);
				
				float distFromCamera = (transform.position.y - Game.Camera.Position.y).Abs() - 1.0f;
				distFromCamera = distFromCamera.ClampToFloor(1.0f);

				diffF /= distFromCamera;

				m_sound.ActingVariation.AdjustVolume(diffF);
			}

		}

		UpdateLevelEntity(LevelEntity.MoveOption.NORMAL, false, 0.0f);
	}

	void FixedUpdate()
	{
	}

	#endregion

	#region Movement Preparation
	/// <summary>
	/// For SWING, reaching either end only flips m_inSwing, so the end entries repeat. With three
	/// movements the order is 0, 1, 2 forward, then 2, 1, 0 reversed, then 0 forward again. CYCLE
	/// wraps from the last index back to 0.
	/// </summary>
	void DetermineNextPos()
	{
		//If swing movement, change the array position in pseudo ping pong motion
		//0-1-2-3-4 then 4-3-2-1-0 etc
		if (Template.m_moveType == TurnTableTemplate.MovementType.SWING)
		{
			if (!m_inSwing)
			{
				if (m_rotArrayPos.current != (Template.m_movements.Length - 1))
				{
					m_rotArrayPos.GoToNext();
				}
				else
				{
					m_inSwing = true;
				}
			}
			else
			{
				if (m_rotArrayPos.current != 0)
				{
					m_rotArrayPos.GoToPrevious();
				}
				else
				{
					m_inSwing = false;
				}
			}
		}
		//else if cycle movement, change the array position only when the current one has an upper or lower boundary
		//0-1-2-3-4-0 etc
		else if (Template.m_moveType == TurnTableTemplate.MovementType.CYCLE)
		{
			if (m_rotArrayPos.current != (Template.m_movements.Length - 1))
			{
				m_rotArrayPos.GoToNext();
			}
			else
			{
				m_rotArrayPos.GoToZero();
			}
		}
	}

	void DetermineIntialAngles()
	{
		// While swinging back, start and end are swapped so that the movement plays in reverse.
		if (!m_inSwing)
		{
			m_startRot = Template.m_movements[m_rotArrayPos.current].startAngle;
			m_endRot = Template.m_movements[m_rotArrayPos.current].endAngle;
		}
		else
		{
			m_startRot = Template.m_movements[m_rotArrayPos.current].endAngle;
			m_endRot = Template.m_movements[m_rotArrayPos.current].startAngle;
		}
	}

	/// <summary>
	/// Turns the end angle into a tween target that makes the rotation go in the requested
	/// direction; direct uses the wrapped end angle as it is. For example, clockwise from 90 to 270
	/// gives diff 180, so the target is -90 and the angle decreases. Played in swing reverse (start
	/// 270, end 90), diff is -180 and the target is 450, so the same arc is retraced upward.
	/// </summary>
	float DetermineNextAngle()
	{
		//also important to note that once reversed then the direction is also reversed
		float newEnd = 0.0f;
		float absStartRot = AbsoluteAngle(m_startRot);//Start angle used here as it can change if swing movement is used
		float absEndRot = AbsoluteAngle(m_endRot);
		float diff = absEndRot - absStartRot;

		switch (Template.m_movements[m_rotArrayPos.current].direction)
		{
			case TurnerMovement.Direction.direct:
			{
				newEnd = absEndRot;
				break;
			}

			case TurnerMovement.Direction.clockwise:
			{
				if (!m_inSwing)
				{
					//if need a direct angle to go point-to-point by rotating clockwise
					if (diff < 0)
					{
						newEnd = absEndRot;
					}
					//otherwise work off a base diff of -360 (full clockwise rotation)
					else
					{
						newEnd = absEndRot - 360.0f;
					}
				}
				else
				{
					if (diff < 0)
					{
						newEnd = (absEndRot + 360.0f);
					}
					else
					{
						newEnd = (absEndRot);
					}
				}
				break;
			}

			case TurnerMovement.Direction.antiClockwise:
			{
				if (!m_inSwing)
				{
					//if need a direct angle to go point-to-point by rotating anti-clockwise
					if (diff < 0)
					{
						newEnd = absEndRot + 360.0f;
					}
					//otherwise work off a base diff of +360 (full anticlockwise rotation)
					else
					{
						newEnd = absEndRot;
					}
				}
				else
				{
					if (diff < 0)
					{
						newEnd = (absEndRot);
					}
					else
					{
						newEnd = (absEndRot - 360.0f);
					}
				}
				break;
			}
		}

		return newEnd;
	}

	float AbsoluteAngle(float angle)
	{
		return angle.Wrap(0.0f, 360.0f);
	}

	#endregion

	#region Movement
	/// <summary>
	/// Runs after DetermineNextPos, so the angles and waitTime come from the newly chosen movement.
	/// m_endRot briefly holds the raw end angle before it is replaced by the adjusted target.
	/// </summary>
	void BeginMovement()
	{
		m_inMotion = true;

		DetermineIntialAngles();
		m_endRot = DetermineNextAngle();

		m_waitTimer = Template.m_movements[m_rotArrayPos.current].waitTime;

		for(int i = 0; i < m_particles.Length; i++)
		{
			m_particles[i].Play();
		}
	}

	void ResetTurn()
	{
		m_inMotion = false;
		m_tweenTimer = 0;
		DetermineNextPos();
		for(int i = 0; i < m_particles.Length; i++)
		{
			m_particles[i].Stop();
		}
	}

	float EvaluateCurrentTween()
	{
		return LeanTween.EvaluateTween(Template.m_movements[m_rotArrayPos.current].tweenType, m_startRot, m_endRot, m_tweenTimer / Template.m_movements[m_rotArrayPos.current].moveTime);
	}

	//Also sets up perspective style elements
	void SelectComponents()
	{
		// Quarters shown by type: all of them for TUNNEL, the first for QUARTER, and the first two
		// for SEMI.
		for (int i = 0; i < m_quarters.Length; i++)
		{
			GameObject currentQuarter = m_quarters[i];

			bool condition = false;

			if (Template.m_tableType == TurnTableTemplate.TableType.TUNNEL)
			{
				condition = true;
			}
			else if (Template.m_tableType == TurnTableTemplate.TableType.QUARTER && i == 0)
			{
				condition = true;
			}
			else if (Template.m_tableType == TurnTableTemplate.TableType.SEMI && i < 2)
			{
				condition = true;
			}

			currentQuarter.SetActive(condition);
		}

		m_centreObj.SetActive(Template.m_tableType != TurnTableTemplate.TableType.TUNNEL);

		m_tunnelMask.gameObject.SetActive(Template.m_tableType == TurnTableTemplate.TableType.TUNNEL);

		//Always at least 2 edges
		m_edges[0].SetActive(true);
		m_edges[1].SetActive(true);
		m_edges[2].SetActive(false);
		m_edges[3].SetActive(false);

		m_quarterShadow.SetActive(false);
		m_halfShadow.SetActive(false);
		m_tunnelShadow.SetActive(false);

		// Only the collider whose index equals the TableType value is enabled. The array must
		// therefore follow the enum order TUNNEL, QUARTER, SEMI.
		for(int i = 0; i < m_collisionByType.Length; i++)
		{
			m_collisionByType[i].tag = "TurnTable";
			m_collisionByType[i].gameObject.SetActive(i == (int)Template.m_tableType);
		}

		switch (Template.m_tableType)
		{
		// The tunnel uses four edges: a pair at +TUNNEL_WIDTH_HALF and a pair at
		// -TUNNEL_WIDTH_HALF on Y, each pair facing 0 and 180 degrees. It also adds a spawned
		// circular track as a child, which OnDespawn removes.
		case TurnTableTemplate.TableType.TUNNEL:
			{
				m_edges[0].transform.SetLocalRotZ(0.0f);
				m_edges[1].transform.SetLocalRotZ(180.0f);
				m_edges[0].transform.localPosition = new Vector3(0.0f, TUNNEL_WIDTH_HALF);
				m_edges[1].transform.localPosition = new Vector3(0.0f, TUNNEL_WIDTH_HALF);

				m_tunnelShadow.SetActive(true);

				//Setup extra two edge
				m_edges[2].SetActive(true);
				m_edges[3].SetActive(true);

				m_edges[2].transform.SetLocalRotZ(180.0f);
				m_edges[3].transform.SetLocalRotZ(0.0f);
				m_edges[2].transform.localPosition = new Vector3(0.0f, -TUNNEL_WIDTH_HALF);
				m_edges[3].transform.localPosition = new Vector3(0.0f, -TUNNEL_WIDTH_HALF);

				m_bgTurner = Game.Entities.Spawn("trackCircular", null, transform.position) as LevelDecorationCircle;
				m_bgTurner.transform.SetParent(transform);
				
				break;
			}
		case TurnTableTemplate.TableType.QUARTER:
			{
				m_edges[0].transform.localPosition = new Vector3(EDGE_OFFSET_WITH_CENTER, 0.0f);
				m_edges[1].transform.localPosition = new Vector3(0.0f, EDGE_OFFSET_WITH_CENTER);

				m_edges[0].transform.SetLocalRotZ(0.0f);
				m_edges[1].transform.SetLocalRotZ(90.0f);

				m_quarterShadow.SetActive(true);

				break;
			}
		case TurnTableTemplate.TableType.SEMI:
			{
				m_edges[0].transform.localPosition = new Vector3(EDGE_OFFSET_WITH_CENTER, 0.0f);
				m_edges[1].transform.localPosition = new Vector3(-EDGE_OFFSET_WITH_CENTER, 0.0f);

				m_edges[0].transform.SetLocalRotZ(0.0f);
				m_edges[1].transform.SetLocalRotZ(180.0f);

				m_halfShadow.SetActive(true);
				break;
			}
		}
	}
	#endregion

	#region Despawn

	/// <summary>
	/// Despawns the track decoration, cancels tweens on the container and stops the looping sound.
	/// Nulling m_sound keeps Update from touching its volume.
	/// </summary>
	public override void OnDespawn()
	{
		if (m_bgTurner.NotNull())
		{
			m_bgTurner.Despawn();
			m_bgTurner = null;
		}

		if (m_turnerContainer.NotNull())
		{
			LeanTween.cancel(m_turnerContainer.gameObject);
		}

		if (m_sound != null)
		{
			m_sound.ActingVariation.Stop();
			m_sound = null;
		}
	}

	#endregion

	#region Revive

	/// <summary>
	/// Reviving removes the table instead of restoring it.
	/// </summary>
	public override void OnRevive()
	{
		Despawn();
	}

	#endregion
}
