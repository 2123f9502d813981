/// <summary>
/// The pause screen of a run: carry on.
/// </summary>
public class UIPause : UIScreen
{
    public void OnResume()
    {
        Game.Instance.SetGamePaused(false);
    }
}
