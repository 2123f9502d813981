using System;

/// <summary>
/// One turn of a turntable: wait, then turn from startAngle to endAngle (degrees) over moveTime
/// seconds with the given easing.
/// </summary>
[Serializable]
public class TurnerMovement
{
    public enum Direction
    {
        direct,
        clockwise,
        antiClockwise
    }

    public float waitTime = 1f;
    public float moveTime = 1f;
    public float startAngle;
    public float endAngle;
    public Direction direction;
    public LeanTweenType tweenType = LeanTweenType.linear;
}
