/*
 * Shows the player's candy total and the coins it converts to, with particle bursts, and credits
 * those coins as soft currency. Configure stores the current special event, which picks the style
 * of the candy burst. UpdateCandyAmount and UpdateCoinAmount are called separately, and the candy
 * burst plays only once an event has been configured. The light rays spin every frame while the
 * object is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CandyConversion : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI candyValue;
    [SerializeField] TextMeshProUGUI coinValue;
    [SerializeField] Image lightRays;
    SpecialEvent specialEvent;

    /// <summary>
    /// Halving by a right shift gives whole-pixel coordinates. On a 1080x1920 screen this is (540,
    /// 960), while CandyBarScreenSpace is the top-centre point (540, 1920).
    /// </summary>
    Vector3 CentreScreenSpace => new Vector3(Screen.width >> 1, Screen.height >> 1);
    Vector3 CandyBarScreenSpace => new Vector3(Screen.width >> 1, Screen.height);

    public void Configure(SpecialEvent specialEvent)
    {
        this.specialEvent = specialEvent;
    }

    void Update()
    {
        if (lightRays != null)
        {
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

    public void UpdateCandyAmount()
    {
        candyValue.text = Singleton<CandyManager>.Instance.CandyAmount.Value.ToString("n0");
        if (specialEvent != null)
        {
            switch (specialEvent.EventCategory)
            {
                case SpecialEventManager.EventCategory.Christmas:
                    Singleton<ParticleStorms>.Instance.SpawnChristmasCandyStorm(CandyBarScreenSpace, transform);
                    break;
                case SpecialEventManager.EventCategory.Easter:
                    Singleton<ParticleStorms>.Instance.SpawnEasterEggStorm(CandyBarScreenSpace, transform);
                    break;
                default:
                    Singleton<ParticleStorms>.Instance.SpawnCandyStorm(CandyBarScreenSpace, transform);
                    break;
            }
        }
    }

    public void UpdateCoinAmount()
    {
        // The current candy total is converted once, and that same coins value is both displayed
        // and credited, so the label matches what was added.
        var coins = Singleton<CandyManager>.Instance.ConvertCandyToCoins((int)Singleton<CandyManager>.Instance.CandyAmount);
        coinValue.text = coins.ToString("n0");
        Singleton<ParticleStorms>.Instance.SpawnCoinStorm(CentreScreenSpace);
        BetterSingleton<PlayerCurrency>.Instance.AddCoins(coins, PlayerCurrency.CurrencyTypes.Soft, "CandyConversion");

    }
}
