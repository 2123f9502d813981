/// <summary>
/// A saw obstacle; a death by it shows the saw results layout.
/// </summary>
public class ObstacleSaw : LevelEntity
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
