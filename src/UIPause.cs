/// <summary>
/// The pause screen of a run: carry on, or give the run up.
/// </summary>
public class UIPause : UIScreen
{
    public void OnResume()
    {
        Game.Instance.SetGamePaused(false);
    }

    /// <summary>
    /// Ends the run as a fall would.
    /// </summary>
    public void OnQuit()
    {
        Game.Instance.SetGamePaused(false);
        Hide();
        if (Game.Player.NotNullOrDespawned())
        {
            Game.Player.Kill();
        }
    }
}
