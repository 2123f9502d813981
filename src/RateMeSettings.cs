using System;

/// <summary>
/// The rate-us prompt: how many sessions apart it may show, and the term keys of its dialog and of
/// the follow-up shown after a "no".
/// </summary>
[Serializable]
public class RateMeSettings
{
    public int requestInterval = 5;
    public string title = "GAME/RATE_GAME_TITLE";
    public string message = "GAME/RATE_GAME_MSG";
    public string buttonOk = "GAME/RATE_GAME_OK";
    public string buttonNo = "GAME/RATE_GAME_NO";
    public string buttonLater = "GAME/RATE_GAME_LATER";
    public string negativeTitle = "GAME/RATE_GAME_NEGATIVE_TITLE";
    public string message_nagative = "GAME/RATE_GAME_NEGATIVE_MSG";
}
