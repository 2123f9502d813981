/// <summary>
/// A saw obstacle; a death by it shows the saw results layout.
/// </summary>
public class ObstacleSaw : ObstacleBasic
{
}
