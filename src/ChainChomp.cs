/// <summary>
/// A chained biting obstacle; a death by it shows the chain-chomp results layout.
/// </summary>
public class ChainChomp : LevelEntity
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
