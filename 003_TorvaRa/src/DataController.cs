/*
 * Groups the game's persistent timers and flags as observable pref fields and loads the name and
 * bio assets once. The constructor sets the static Instance before loading, so each new
 * DataController replaces the previous one for all callers. The two offer checks combine a shown
 * flag with a target date and read DateTime.MinValue as no timer set.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's saved timers and flags for offers, daily rewards, lucky spins and ad watches.
/// HouseController creates it; the last one created is Instance.
/// </summary>
public class DataController
{
    [Serializable]
    public class KittyCatsSaveData
    {
    }

    public static DataController Instance { get; private set; }

    /// <summary>
    /// Each pref is built from a key string and a default. The date prefs default to
    /// DateTime.MinValue, which the offer checks below treat as not set.
    /// </summary>
    public ObservablePrefDateTime LuckySpinLastCheckDate = new ObservablePrefDateTime("DataController_LuckySpinLastCheckDate", DateTime.MinValue);
    public ObservablePrefDateTime DailyRewardLastCheckDate = new ObservablePrefDateTime("DataController_DailyRewardLastCheckDate", DateTime.MinValue);
    public ObservablePrefInt DailyRewardCurrentDay = new ObservablePrefInt("DataController_DailyRewardCurrentDay", 0);

    public ObservablePrefDateTime SpecialOfferPanelLastCheckDate = new ObservablePrefDateTime("DataController_SpecialOfferPanelLastCheckDate", DateTime.MinValue);
    public ObservablePrefDateTime SpecialEventOfferPanelLastCheckDate = new ObservablePrefDateTime("DataController_SpecialEventOfferPanelLastCheckDate", DateTime.MinValue);

    public ObservablePrefDateTime SpecialCatTippleOfferTargetDate = new ObservablePrefDateTime("DataController_SpecialCatTippleOfferTargetDate", DateTime.MinValue);
    public ObservablePrefBool HasShownSpecialCatTippleOffer = new ObservablePrefBool("DataController_HasShownSpecialCatTippleOffer", false);
    public ObservablePrefDateTime SpecialCatKolaOfferTargetDate = new ObservablePrefDateTime("DataController_SpecialCatKolaOfferTargetDate", DateTime.MinValue);
    public ObservablePrefBool HasShownSpecialCatKolaOffer = new ObservablePrefBool("DataController_HasShownSpecialCatKolaOffer", false);
    public ObservablePrefInt LastLevelSpecialCatKolaOfferSeen = new ObservablePrefInt("DataController_LastLevelSpecialCatKolaOfferSeen", 0);

    public ObservablePrefDateTime lastWatchTreatsPanelAdDate = new ObservablePrefDateTime("DataController_lastWatchTreatsPanelAdDate", DateTime.MinValue);
    public ObservablePrefDateTime lastWatchSlidingDrawerAdDate = new ObservablePrefDateTime("DataController_lastWatchSlidingDrawerAdDate", DateTime.MinValue);
    public ObservablePrefDateTime lastWatchAdMapDate = new ObservablePrefDateTime("DataController_lastWatchAdMapDate", DateTime.MinValue);
    public ObservablePrefDateTime lastWatchAdHudDate = new ObservablePrefDateTime("DataController_lastWatchAdHudDate", DateTime.MinValue);
    public ObservablePrefDateTime lastWatchAdShopDate = new ObservablePrefDateTime("DataController_lastWatchAdShopDate", DateTime.MinValue);

    /// <summary>
    /// One bool per location, with false passed as the default value.
    /// </summary>
    public ObservablePrefDictionary<ObservablePrefBool, bool> locationsVisited = new ObservablePrefDictionary<ObservablePrefBool, bool>("DataController_LocationVisited_", false);

    /// <summary>
    /// The cat unlock panel opened by a daily reward, while it is open.
    /// </summary>
    public UnlockSpecialPanel DailyRewardsCatUnlockSpecialPanel { get; set; }

    public NamesManager NamesManager { get; private set; }
    public CatBioManager CatBioManager { get; private set; }

    public DataController()
    {
        Instance = this;
        // Resources.Load returns null when the asset is missing, so both properties can be null.
        NamesManager = Resources.Load<NamesManager>("NamesManager");
        CatBioManager = Resources.Load<CatBioManager>("CatBioManager");
    }

    /// <summary>
    /// The Tipple offer shows until it has been marked shown or its timer has run out.
    /// </summary>
    public bool CanShowTippleOffer()
    {
        // With no target date, the offer can show until it is marked shown. With a target of
        // tomorrow it shows until then, and after that date it stops even if it was never shown.
        return !HasShownSpecialCatTippleOffer.Value && (SpecialCatTippleOfferTargetDate.Value == DateTime.MinValue || SpecialCatTippleOfferTargetDate.Value > DateTime.Now);
    }

    public bool CanShowKolaOffer()
    {
        // Kola follows the same rule, and LastLevelSpecialCatKolaOfferSeen plays no part here.
        return !HasShownSpecialCatKolaOffer.Value && (SpecialCatKolaOfferTargetDate.Value == DateTime.MinValue || SpecialCatKolaOfferTargetDate.Value > DateTime.Now);
    }
}
