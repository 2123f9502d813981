/// <summary>
/// A squashing obstacle; a death by it shows the squasher results layout.
/// </summary>
public class ObstacleSquasher : ObstacleBasic
{
}
