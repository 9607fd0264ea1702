/*
 * Adds a TextMeshPro label to KittyButton; SetText and GetText need buttonText assigned in the
 * Inspector.
 */
using UnityEngine;

using TMPro;

// Button with text associated to it.
public class KittyTextButton : KittyButton
{
#pragma warning disable 649
    [SerializeField]
    private TextMeshProUGUI buttonText;
#pragma warning restore 649

    public void SetText(string text)
    {
        buttonText.text = text;
    }

    public string GetText()
    {
        return buttonText.text;
    }
}
