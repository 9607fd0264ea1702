/// <summary>
/// Asks the Facebook manager, if present, to log in, then always hides this panel.
/// </summary>
public class FacebookConnectPanel : Panel
{
    public void LoginPressed()
    {
        if (BetterSingleton<FacebookManager>.Instance != null)
        {
            BetterSingleton<FacebookManager>.Instance.LogInToFacebook();
        }

        Hide();
    }

}
