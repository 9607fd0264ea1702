/// <summary>
/// Explains what treats do; shown over the treats and store panels.
/// </summary>
public class TreatsInfoPanel : Panel
{
    public void OnClosePressed()
    {
        Hide();
    }
}
