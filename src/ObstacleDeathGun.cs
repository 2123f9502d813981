/// <summary>
/// A flame gun obstacle; a death by it shows the flamer results layout.
/// </summary>
public class ObstacleDeathGun : ObstacleBasic
{
}
