/// <summary>
/// A flame gun obstacle; a death by it shows the flamer results layout.
/// </summary>
public class ObstacleDeathGun : LevelEntity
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
