/// <summary>
/// A fireball flying through the level; a death by it shows the fireball results layout.
/// </summary>
public class LevelProjectile : LevelEntity
{
    private void Update()
    {
        UpdateLevelEntity(MoveOption.NORMAL, false);
    }

    public override void OnRevive()
    {
        // Obstacles are cleared away when the player revives.
        Despawn();
    }
}
