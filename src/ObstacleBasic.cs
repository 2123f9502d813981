using UnityEngine;

/// <summary>
/// Obstacle Basic - a basic base class for Obstacles in Level
/// This class implements all the funcationality required to support placing obstacles in levels.
/// It uses the newer LevelEntity structure from Ghost Galaxy, to isolate it from the Game/Kong code base.
/// </summary>
public class ObstacleBasic : LevelEntity
{
	[SerializeField]
	private GameObject[] m_variations = null;
	[SerializeField]
	private string m_soundDeath = "gameKillSaw";

	public override bool Init(GameObject template, Vector3 pos, Quaternion rot)
	{
		base.Init(template, pos, rot);

		// enable a random variation of the obstacle if more than 1 is present in m_variations
		if(m_variations.NotNull() && m_variations.Length > 0)
		{
			// Random.Range with int bounds excludes the upper bound, so each variation is equally
			// likely and exactly one is left active.
			int iVariation = Random.Range(0, m_variations.Length);
			for(int i = 0; i < m_variations.Length; ++i)
			{
				m_variations[i].SetActive(i == iVariation);
			}
		}

		return true;
	}

    /// <summary>
    /// Update this instance, to move obstacle based on game speed/level movement.
    /// </summary>
	public void Update()
	{
		UpdateLevelEntity(MoveOption.NORMAL, false);
	}


	public void OnTriggerEnter2D(Collider2D collider)
	{
		if (collider.CompareTag("Player"))
		{
			// Only the death sound is played here. Any other effect of the hit is handled
			// elsewhere.
			Sound.Play(m_soundDeath);
		}
	}


    /// <summary>
    /// Revive this instance - typically for obstacles we should just despawn this when the player respawns
    /// This basic implemenation does this.
    /// </summary>
	public override void OnRevive()
    {
        // The obstacle is removed rather than reset, so nothing the player just hit is still there
        // after a revive.
        Despawn();
    }
}
