/// <summary>
/// A chained biting obstacle; a death by it shows the chain-chomp results layout.
/// </summary>
public class ChainChomp : ObstacleBasic
{
}
