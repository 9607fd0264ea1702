/*
 * Records the player's consent choice, true on Accept and false on Decline, then invokes
 * hideDelegate if set; the panel does not hide itself.
 */
using TorvaRa;
using UnityEngine;

public class GDPRPanel : MonoBehaviour
{
    public delegate void HideDelegate();

    public HideDelegate hideDelegate = null;

    public void Accept()
    {
        BetterSingleton<GDPR>.Instance.SaveGDPR(true);

        if (hideDelegate != null)
        {
            hideDelegate();
        }
    }
    public void Decline()
    {
        BetterSingleton<GDPR>.Instance.SaveGDPR(false);
        if (hideDelegate != null)
        {
            hideDelegate();
        }
    }


}
