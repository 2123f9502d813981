/// <summary>
/// A squashing obstacle; a death by it shows the squasher results layout.
/// </summary>
public class ObstacleSquasher : LevelEntity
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
