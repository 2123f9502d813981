/// <summary>
/// Odd settings that fit no other table.
/// </summary>
public class MiscDefines
{
    /// <summary>
    /// This game's id on the studio's news server (issued by that server; kept as a placeholder).
    /// </summary>
    const string SERVER_GAME_ID = "YOUR_SERVER_GAME_ID";

    public static string GetServerGameId()
    {
        return SERVER_GAME_ID;
    }
}
