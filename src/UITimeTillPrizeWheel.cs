using System;

/// <summary>
/// The title's lucky sling countdown. It reads zero once the lucky sling is due.
/// </summary>
public class UITimeTillPrizeWheel : UITimerText
{
    protected override TimeSpan GetTimeRemaining()
    {
        if (TimerType == TIMER_TYPE.PRIZE_WHEEL && Game.Offers.IsPrizeWheelTime())
        {
            return TimeSpan.Zero;
        }
        return base.GetTimeRemaining();
    }
}
