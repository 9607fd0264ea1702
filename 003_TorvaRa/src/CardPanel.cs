/*
 * Card display that colours its background by card type and slowly turns a light-rays image.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardPanel : MonoBehaviour
{
    [SerializeField]
    private Image background;

    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private Image overlay;

    [SerializeField]
    private TMPro.TextMeshProUGUI cardTitle;

    private KittyCard kittyCard;

    public void Configure(KittyCard kittyCard)
    {
        this.kittyCard = kittyCard;
        cardTitle.text = kittyCard.DisplayName;
        // The background colour comes from KittyCardManager according to the card's type.
        background.color = Singleton<KittyCardManager>.Instance.GetColourForCardType(kittyCard);
    }

    void Update()
    {
        if (lightRays != null)
        {
            // Clockwise at 50 degrees a second of unscaled time, so it keeps turning while the
            // game is paused.
            lightRays.transform.Rotate(new Vector3(0, 0, -50) * Time.unscaledDeltaTime);
        }
    }

    private void PlaySlam()
    {
        TorvaRa.MKAudioManager.Play("CardLandLevelUp", "Sounds");
    }

    private void PlayFloat()
    {
        TorvaRa.MKAudioManager.Play("CardFloatUp", "Sounds");
    }
}
