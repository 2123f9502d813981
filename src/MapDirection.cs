/// <summary>
/// Directions of a swipe, fed one at a time to the easter-egg codes.
/// </summary>
public class MapDirection
{
    public enum Id
    {
        NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
}
