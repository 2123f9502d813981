/// <summary>
/// A fireball flying through the level; a death by it shows the fireball results layout.
/// </summary>
public class LevelProjectile : ObstacleBasic
{
}
