/*
 * Shows a timed special offer banner for one of two named kitties, Tipple or Kola. ShowOffer
 * decides whether to show the banner. On the first showing it stores an offer end time in
 * DataController, measured in configured hours. Update then counts down to that time every frame
 * and calls OfferExpired once the end time has passed. OfferExpired sets the kitty's persistent
 * "offer shown" flag, which makes every later ShowOffer call for that kitty return false.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using TorvaRa;

public class SpecialDealBanner : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI timeLeft;

    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private ManagedImage catImage;

    private KittyItem kitty;
    /// <summary>
    /// Matching is done on the kitty's name, so any other kitty is neither Tipple nor Kola. For
    /// such a kitty no timer is started or counted down.
    /// </summary>
    private bool IsTipple { get { return kitty != null && kitty.name == "Tipple"; } }
    private bool IsKola { get { return kitty != null && kitty.name == "Kola"; } }

    public bool LockForFtu { get; set; }

    /// <summary>
    /// Returns false and hides the banner when the kitty is null, already owned, or its offer has
    /// already run. Because the field is assigned first, a null argument also clears the kitty the
    /// banner showed before.
    /// </summary>
    public bool ShowOffer(KittyItem kitty)
    {
        this.kitty = kitty;

        if (kitty == null || PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
        {
            gameObject.SetActive(false);
            return false;
        }

        if (IsTipple && DataController.Instance.HasShownSpecialCatTippleOffer)
        {
            gameObject.SetActive(false);
            return false;
        }

        if (IsKola && DataController.Instance.HasShownSpecialCatKolaOffer)
        {
            gameObject.SetActive(false);
            return false;
        }

        // MinValue marks that no timer has started yet. The end time is set only on the first
        // showing, so hiding and showing the banner again does not extend the offer.
        if (IsTipple && DataController.Instance.SpecialCatTippleOfferTargetDate.Value == DateTime.MinValue)
        {
            DataController.Instance.SpecialCatTippleOfferTargetDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.IAP.SpecialTippleOfferDuration);
        }

        if (IsKola && DataController.Instance.SpecialCatKolaOfferTargetDate.Value == DateTime.MinValue)
        {
            DataController.Instance.SpecialCatKolaOfferTargetDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.IAP.SpecialKolaOfferDuration);
        }

        gameObject.SetActive(true);

        StartCoroutine(ShowCatSprite());

        return true;
    }

    IEnumerator ShowCatSprite()
    {
        // Skips reloading when the image already shows this kitty's sprite, recognised by the
        // catId followed by "-thumb". Otherwise the sprite is set after the end of the current
        // frame.
        if (catImage.sprite != null && string.Format("{0}{1}", kitty.Attributes.catId, "-thumb") == catImage.sprite.name)
        {
            yield break;
        }

        yield return new WaitForEndOfFrame();

        catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
        catImage.preserveAspect = true;
    }

    /// <summary>
    /// Receives the time remaining until the end time. When it goes negative, the offer expires
    /// instead of showing text.
    /// </summary>
    void ElapsedTimeCheck(TimeSpan elapsedTime)
    {
        if (elapsedTime.TotalHours >= 0)
        {
            timeLeft.text = Utils.Date.TimeFormat(elapsedTime);
        }
        else
        {
            OfferExpired();
        }
    }

    void Update()
    {
        if (lightRays != null)
        {
            // Turns the light rays at 50 degrees per second, clockwise around the z axis. It uses
            // unscaled time, so the rays keep turning when the game's time scale is zero.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }

        if (IsTipple && DataController.Instance.SpecialCatTippleOfferTargetDate.Value > DateTime.MinValue)
        {
            ElapsedTimeCheck(DataController.Instance.SpecialCatTippleOfferTargetDate.Value - DateTime.Now);
        }

        if (IsKola && DataController.Instance.SpecialCatKolaOfferTargetDate.Value > DateTime.MinValue)
        {
            ElapsedTimeCheck(DataController.Instance.SpecialCatKolaOfferTargetDate.Value - DateTime.Now);
        }
    }

    /// <summary>
    /// When a kitty is passed in, the shown flag is set only if that kitty matches the one on this
    /// banner. Passing null always sets the flag. The special cat panel is hidden and the banner is
    /// deactivated in either case, which also stops the countdown in Update.
    /// </summary>
    public void OfferExpired(KittyItem kitty = null)
    {
        PanelManager.Instance.GetPanel<SpecialCatPanel>().Hide();

        if (IsTipple)
        {
            if (kitty == null || kitty == KittyManager.Instance.Tipple)
            {
                DataController.Instance.HasShownSpecialCatTippleOffer.Value = true;
            }
        }

        if (IsKola)
        {
            if (kitty == null || kitty == KittyManager.Instance.Kola)
            {
                DataController.Instance.HasShownSpecialCatKolaOffer.Value = true;
            }
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing when no kitty has been set, or while LockForFtu holds the banner locked during
    /// a tutorial.
    /// </summary>
    public void OnSelect()
    {
        if (kitty == null)
        {
            return;
        }

        if (LockForFtu)
        {
            return;
        }

        PanelManager.Instance.GetPanel<SpecialCatPanel>().ShowWithKitty(kitty);
    }
}
