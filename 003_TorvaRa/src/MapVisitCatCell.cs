using TorvaRa;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows on the map the cat that is about to be sent exploring.
/// </summary>
public class MapVisitCatCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage cat;

    [SerializeField]
    private TextMeshProUGUI nameText;

    public void SetCat(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (cat != null)
        {
            cat.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
        }

        if (nameText != null)
        {
            nameText.text = kitty.Name;
        }
    }
}
