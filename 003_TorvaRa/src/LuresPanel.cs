/*
 * Lets the player choose lures before sending one to three cats to explore a location, and shows
 * the resulting cost and reward-chance meter. Configure, for a regular location, or
 * ConfigureIslandLures, for an island, fills the podium, location text and lure cells, hooks each
 * cell's amount-changed callback and then shows the panel. Every amount change recomputes the
 * chance, stores the lure combo or lure on ExplorationManager and refreshes the explore label.
 * OnExplore spends the coin cost, hands the cats to ExplorationManager, saves the lure amounts for
 * the location and hides. ForceAddLure, ForceAddLureAllowExplore, ForceVisit and ReturnToNormal
 * lock or unlock buttons and move a tutorial hand for guided flows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LuresPanel : Panel
{
    public delegate void LurePanelExploreDelegate();

    public delegate void LurePanelShownDelegate();

    public enum Fish
    {
        Mackarel,
        Salmon,
        Tuna,
        RainbowTrout
    }

    public enum PanelSource
    {
        ExplorationPanel,
        MapPanel
    }

    [SerializeField]
    private TextMeshProUGUI         locationBack    = null;
    [SerializeField]
    private TextMeshProUGUI         location        = null;
    [SerializeField]
    private TextMeshProUGUI         description     = null;
    [SerializeField]
    private Image                   meterPointer    = null;
    [SerializeField]
    private LuresCell               salmonLure      = null;
    [SerializeField]
    private LuresCell               tunaLure        = null;
    [SerializeField]
    private LuresCell               mackerelLure    = null;
    [SerializeField]
    private LuresCell               islandLure      = null;
    [SerializeField]
    private KittyButton             mapButton       = null;
    [SerializeField]
    private KittyButton             closeButton     = null;
    [SerializeField]
    private KittyButton             visitButton     = null;
    [SerializeField]
    private TextMeshProUGUI         explore         = null;

    /// <summary>
    /// A serialized root object plus its cat cells for one podium layout; the panel keeps one group
    /// each for one, two and three cats.
    /// </summary>
    [Serializable]
    private struct PodiumGroup
    {
        [SerializeField]
        private GameObject          root    ;
        [SerializeField]
        private LuresCatCell[]      cells   ;

        public void         SetVisible(bool visible)
        {
            if (this.root != null)
            {
                this.root.SetActive(visible);
            }
        }

        public void         SetCats(CustomKittyAttributes[] kitties)
        {
            if (kitties == null || kitties.Length == 0)
            {
                return;
            }

            if (this.cells == null || this.cells.Length == 0)
            {
                return;
            }

            // Fills only as many cells as both arrays cover; for example, three cells and two cats
            // set cells 0 and 1 and leave cell 2 untouched.
            for (int i = 0; i < this.cells.Length && i < kitties.Length; ++i)
            {
                if (this.cells[i] != null)
                {
                    this.cells[i].SetCat(kitties[i]);
                }
            }
        }

        public void         ClearPodium()
        {
            foreach (LuresCatCell current in this.cells)
            {
                current.ClearCats();
            }
        }
    }

    [SerializeField]
    PodiumGroup singleCatPodium = new PodiumGroup();

    [SerializeField]
    PodiumGroup doubleCatPodium = new PodiumGroup();

    [SerializeField]
    PodiumGroup trippleCatPodium = new PodiumGroup();

    [SerializeField]
    Transform                       chests          = null;

    /// <summary>
    /// When true, ExplorationCost and ExplorationCoinCost drop the base fee and charge only for
    /// lures; OnExplore sets it back to false after each attempt, whether paid or not.
    /// </summary>
    public bool                     forceFreeExploringCost  { get; set; }

    /// <summary>
    /// The cats being sent; also read by the SpecialRewardChance setter and by OnHide, which
    /// restores the first one as the explorer.
    /// </summary>
    CustomKittyAttributes[]         kitties                 = null;
    LocationItem                    locationItem            = null;
    TutorialHand                    tutorialHand            = null;
    /// <summary>
    /// Invoked once on the next OnShow, then cleared.
    /// </summary>
    LurePanelShownDelegate          showDelegate            = null;
    public LurePanelExploreDelegate lurePanelExploreDelegate    = null;
    /// <summary>
    /// True from ForceAddLure until the first fish lure change, which unlocks exploring through
    /// LureAdded.
    /// </summary>
    bool                            forcingUseLures         = false;
    bool                            preserveExploringKitty  = false;
    /// <summary>
    /// Costs and counts as last reported by each lure cell's callback; Configure does not reset
    /// them.
    /// </summary>
    int                             salmonCost              = 0;
    int                             tunaCost                = 0;
    int                             mackerelCost            = 0;
    int                             islandCost              = 0;
    int                             salmonCount             = 0;
    int                             tunaCount               = 0;
    int                             mackerelCount           = 0;
    int                             islandCount             = 0;
    float                           specialRewardChance     = 0.0f;
    PanelSource                     panelSource;

    /// <summary>
    /// The setter copies the chance onto every kitty's LuresChanceModifier and turns the meter, so
    /// kitties must be assigned before any assignment to this property.
    /// </summary>
    public float                    SpecialRewardChance
    {
        get
        {
            return this.specialRewardChance;
        }

        private set
        {
            this.specialRewardChance = value;
            foreach (var kitty in kitties)
            {
                kitty.LuresChanceModifier = this.specialRewardChance;
            }
            UpdateChanceText(this.specialRewardChance);
        }
    }

    public float                    ForceExplorationDuration    { get; set; }
    MapPanel                        mapPanel                    = null;

    /// <summary>
    /// Looks the map panel up through PanelManager on first use and caches it for later calls.
    /// </summary>
    private MapPanel                MapPanelRef
    {
        get
        {
            if (this.mapPanel == null)
            {
                this.mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            }
            return this.mapPanel;
        }
    }

    /// <summary>
    /// Runs the one-shot show delegate passed to a force method, then triggers the exploration
    /// story moment.
    /// </summary>
    protected override void         OnShow()
    {
        base.OnShow();
        if (this.showDelegate != null)
        {
            this.showDelegate();
            this.showDelegate = null;
        }

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI3_Exploration, true);
    }

    protected override void         OnHide()
    {
        // Restore state after sending cat exploring, if flag has been set.
        if (this.preserveExploringKitty)
        {
            // The flag comes from SetPreserveExploringKitty; OnExplore clears it before hiding, so
            // a successful send skips this restore.
            MapManager.Instance.CurrentExplorerKitty = this.kitties[0];
            this.preserveExploringKitty = false;
        }
        // The tutorial hand and podium cats are cleared before the base hide runs.
        KillHand();
        ClearPodiums();
        base.OnHide();

        // In free play, or after the first-time flow is complete, reopens the map and zooms it
        // back onto this panel's location.
        if (StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
        {
            MapPanelRef.gameObject.SetActive(true);
            MapLocation mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(this.locationItem);
            MapPanelRef.ForceZoomedView(mapLocation.LocationItem);
        }
    }

    public void                     SetLurePanelExploreDelegate(LurePanelExploreDelegate lurePanelExploreDelegate = null)
    {
        this.lurePanelExploreDelegate = lurePanelExploreDelegate;
    }

    /// <summary>
    /// Shows only the podium that matches the cat count. With more than three cats, all three
    /// groups are hidden and no cells are filled. A null or empty array leaves visibility as it
    /// was.
    /// </summary>
    private void                    PodiumVisibility(CustomKittyAttributes[] kitties)
    {
        if (kitties == null || kitties.Length == 0)
        {
            return;
        }

        this.singleCatPodium.SetVisible(kitties.Length == 1);
        this.doubleCatPodium.SetVisible(kitties.Length == 2);
        this.trippleCatPodium.SetVisible(kitties.Length == 3);
        switch (kitties.Length)
        {
            case 1:
                this.singleCatPodium.SetCats(kitties);
                break;
            case 2:
                this.doubleCatPodium.SetCats(kitties);
                break;
            case 3:
                this.trippleCatPodium.SetCats(kitties);
                break;
        }
    }

    private void                    ClearPodiums()
    {
        this.singleCatPodium.ClearPodium();
        this.doubleCatPodium.ClearPodium();
        this.trippleCatPodium.ClearPodium();
    }

    public void                     Configure(CustomKittyAttributes[] kitties, LocationItem locationItem, PanelSource panelSource = PanelSource.MapPanel)
    {
        this.panelSource            = panelSource;
        // Works from the parameter, so it can run before the field is assigned.
        PodiumVisibility(kitties);
        // Assigned before CalculateChanceModifier because the SpecialRewardChance setter writes
        // into each kitty.
        this.kitties                = kitties;
        this.locationItem           = locationItem;
        // Computes with the count fields left from earlier use; the callbacks below recompute
        // whenever a cell reports a new amount.
        CalculateChanceModifier();
        string locationName         = locationItem.NameText;
        this.locationBack.text      = locationName;
        this.location.text          = locationName;
        description.text            = Translation.Get("Panels/LuresPanel/Description");
        islandLure.gameObject.SetActive(false);
        chests.gameObject.SetActive(false);

        // Setup cells
        this.salmonLure.Configure(Fish.Salmon, this.kitties.Length);
        // Each fish callback stores the cell's amount and cost, recomputes the chance and label,
        // then passes through LureAdded for the tutorial step.
        this.salmonLure.SetAmountChangedDelegate((int amount, int cost) =>
        {
            this.salmonCount    = amount;
            this.salmonCost     = cost;
            CalculateChanceModifier();
            LureAdded();
        });
        this.tunaLure.Configure(Fish.Tuna, this.kitties.Length);
        this.tunaLure.SetAmountChangedDelegate((int amount, int cost) =>
        {
            this.tunaCount      = amount;
            this.tunaCost       = cost;
            CalculateChanceModifier();
            LureAdded();
        });
        this.mackerelLure.Configure(Fish.Mackarel, this.kitties.Length);
        this.mackerelLure.SetAmountChangedDelegate((int amount, int cost) =>
        {
            this.mackerelCount  = amount;
            this.mackerelCost   = cost;
            CalculateChanceModifier();
            LureAdded();
        });

        // Amounts that a previous OnExplore saved for this location id are put back into the
        // cells.
        Lures lure = BetterSingleton<PlayerLures>.Instance.GetLure(this.locationItem.Id);
        if (lure != null)
        {
            this.salmonLure.SetAmount(lure.salmon);
            this.tunaLure.SetAmount(lure.tuna);
            this.mackerelLure.SetAmount(lure.mackerel);
        }

        // Show/hide locked lures.
        this.unlockedLures = BetterSingleton<PlayerLevel>.Instance.GetUnlockedLures();
        // Matched by exact strings, so a cell is shown only when the unlocked list contains that
        // spelling.
        this.salmonLure.gameObject.SetActive    (this.unlockedLures.Contains("Salmon"));
        this.tunaLure.gameObject.SetActive      (this.unlockedLures.Contains("Tuna"));
        this.mackerelLure.gameObject.SetActive  (this.unlockedLures.Contains("Mackerel"));

        // Explore cost is calculated every time LuresPanel is displayed so that
        // free exploring is featured if it has been enabled.
        explore.text = ExplorationCost();
        
        Show();
    }

    /// <summary>
    /// Island variant: hides the three fish cells and shows the chests plus a single rainbow trout
    /// cell, whose amount sets the chance directly instead of going through the location.
    /// </summary>
    public void                     ConfigureIslandLures(CustomKittyAttributes[] kitties, IslandLocationItem locationItem, PanelSource panelSource = PanelSource.MapPanel)
    {
        this.panelSource            = panelSource;
        PodiumVisibility(kitties);
        this.kitties                = kitties;
        this.locationItem           = locationItem;
        string locationName         = locationItem.NameText;
        this.locationBack.text      = locationName;
        this.location.text          = locationName;
        description.text            = Translation.Get("Panels/LuresPanel/ChestsDescription");
        chests.gameObject.SetActive(true);
        salmonLure.gameObject.SetActive(false);
        tunaLure.gameObject.SetActive(false);
        mackerelLure.gameObject.SetActive(false);

        // Setup cells
        this.islandLure.Configure(Fish.RainbowTrout, 1);
        // This callback does not call LureAdded, so an island lure change does not advance the
        // ForceAddLure step.
        this.islandLure.SetAmountChangedDelegate((int amount, int cost) =>
        {
            this.islandCount    = amount;
            this.islandCost     = cost;
            CalculateIslandChanceModifier(amount);
        });
        this.islandLure.gameObject.SetActive(true);
        // Uses the island count left from earlier until the cell reports a new amount.
        this.CalculateIslandChanceModifier(this.islandCount);

        // Explore cost is calculated every time LuresPanel is displayed so that
        // free exploring is featured if it has been enabled.
        explore.text = ExplorationCost();

        Show();
    }

    public void OnClearChance()
    {
        this.salmonLure.ClearDetails();
        this.tunaLure.ClearDetails();
        this.mackerelLure.ClearDetails();
        // Zero turns the meter pointer to 90 degrees through UpdateChanceText.
        this.SpecialRewardChance = 0.0f;
    }

    public void BackToMap()
    {
        Hide();
    }

    /// <summary>
    /// The base fee for the player's level, multiplied by the number of cats; for example, 100 per
    /// cat with two cats gives 200. Returns 0 when no cats are set.
    /// </summary>
    private int GetBaseCost()
    {
        if (this.kitties == null)
        {
            return 0;
        }

        return PlayerDataManager.Instance.Lures.GetBaseCoinCostForLevel(BetterSingleton<PlayerLevel>.Instance.Level.Value) * this.kitties.Length;
    }

    /// <summary>
    /// Calculates and formats the exploration cost i.e. base fee plus lures.
    /// Factors in whether exploring is free using the flag <see cref="forceFreeExploringCost">forceFreeExploringCost</see>.
    /// </summary>
    /// <returns>The formatted cost as a string.</returns>
    private string ExplorationCost()
    {
        // Example: with the base fee enabled, a 200 base and 50 in lures gives 250. With
        // forceFreeExploringCost set, the same choice costs 50, and with no lures it costs 0,
        // which is shown as Free.
        int explorationCost = 0;

        if (this.forceFreeExploringCost)
        {
            // Lures are not free i.e. exploring is being forced to use lures.
            if (LureCost() > 0)
            {
                explorationCost = LureCost();
            }
        }
        else
        {
            if (PlayerDataManager.Instance.Lures.EnableBaseExplorationCost)
            {
                explorationCost += GetBaseCost();
            }
            explorationCost += LureCost();
        }

        return ExplorationCostFormat(explorationCost);
    }

    /// <summary>
    /// Calculates the exploration cost i.e. base fee plus lures.
    /// Factors in whether exploring is free using the flag <see cref="forceFreeExploringCost">forceFreeExploringCost</see>.
    /// </summary>
    /// <returns>The exploration cost.</returns>
    private int ExplorationCoinCost()
    {
        // Same sum as ExplorationCost, returned as a number for SpendCoins and for the
        // cannot-afford message.
        int explorationCost = 0;

        if (this.forceFreeExploringCost)
        {
            // Lures are not free i.e. exploring is being forced to use lures.
            if (LureCost() > 0)
            {
                explorationCost = LureCost();
            }
        }
        else
        {
            if (PlayerDataManager.Instance.Lures.EnableBaseExplorationCost)
            {
                explorationCost += GetBaseCost();
            }
            explorationCost += LureCost();
        }

        return explorationCost;
    }

    private string ExplorationCostFormat(int cost)
    {
        // A positive cost shows a coin sprite tag and the grouped number, for example 1,250; zero
        // or less shows the translated Free label.
        return string.Format("{0}\n{1}", Translation.Get("Panels/Common/Term/Explore"), cost > 0 ? "<sprite name=\"Coin\">" + cost.ToString("n0") : Translation.Get("Panels/Common/Status/Free"));
    }

    private int LureCost()
    {
        // Island locations charge only the trout lure cost, and the fish costs are ignored.
        if (this.locationItem as IslandLocationItem != null)
        {
            return this.islandCost;
        }

        return salmonCost + tunaCost + mackerelCost;
    }

    private void ReportAnalytics(int lureCost)
    {
        // Reports only the lure spending with the explore event, not the base fee.
        Dictionary<string, object> parameters   = new Dictionary<string, object>() {
            { "amount_spent_on_lures",        lureCost }
        };
        MKAnalytics.ReportKittyEvent("sent_cat_to_explore", parameters);
    }

    public void                     OnExplore()
    {
        // Clears any preserved explorer first so the Hide below does not restore it in OnHide.
        MapManager.Instance.CurrentExplorerKitty = null;
        this.preserveExploringKitty = false;
        this.MapPanelRef.ClearVisitCell();
        int lureCost = LureCost();
        if (this.locationItem as IslandLocationItem != null)
        {
            lureCost = this.islandCost;
        }

        // The deducted amount is the full exploration cost, while the analytics parameter carries
        // only the lure part.
        if (BetterSingleton<PlayerCurrency>.Instance.SpendCoins(this.ExplorationCoinCost(), PlayerCurrency.SpendTypes.Lures))
        {
            ReportAnalytics(lureCost);

            foreach (var kitty in this.kitties)
            {
                if (kitty == null)
                {
                    continue;
                }
                ExplorationManager.Instance.AddExploringCat(kitty, this.locationItem, this.ForceExplorationDuration);

                // Remove cats from HouseController so that they are not spawned when player visits the house.
                BetterSingleton<PlayerLures>.Instance.UpdateLure(this.locationItem.Id, this.salmonCount, this.tunaCount, this.mackerelCount,this.islandCount, (int)(this.specialRewardChance * 100 / 8));
                GameObject catInRoom = HouseController.Instance.FindCatInRooms(kitty.catId);
                if (catInRoom != null)
                {
                    KittyController kitCon = catInRoom.GetComponent<KittyController>();
                    if (kitCon != null)
                    {
                        HouseController.Instance.RemoveCat(kitCon, false);
                    }
                }
            }

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittySentExploring, false);

            Hide();
        }
        else
        {
            // The amount shown is recomputed with the same rules as the attempted charge.
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, this.ExplorationCoinCost());
        }
        
        // Reset on both branches, so a free-cost grant lasts for one explore attempt.
        this.forceFreeExploringCost = false;

        // The delegate fires whether or not the coins were spent, and it is cleared at the end of
        // the method.
        if (this.lurePanelExploreDelegate != null)
        {
            this.lurePanelExploreDelegate();
        }

        // Only when opened from the map, refreshes the zoomed location view after the send
        // attempt.
        if (this.panelSource == PanelSource.MapPanel && MapManager.Instance.ZoomedLocation != null && MapManager.Instance.ZoomedLocation.CurrentLocation != null)
        {
            MapManager.Instance.ZoomedLocation.CurrentLocation.ConfigureLocation();
        }

        this.lurePanelExploreDelegate = null;
    }

    private void                    UpdateChanceText(float percentage)
    {
        // Maps 0..1 onto a half turn: 0 gives 90 degrees, 0.25 gives 45, 0.5 gives 0 and 1 gives
        // -90.
        float angle = (-90 + (percentage * 180)) * -1;
        if (this.meterPointer != null)
        {
            this.meterPointer.rectTransform.eulerAngles = new Vector3(
                0, 0, angle
            );
        }

        // Writes the backing field directly, so the property setter that called this is not
        // re-entered.
        this.specialRewardChance = percentage;
    }

    private void                    CalculateChanceModifier()
    {
        LocationItem.LureCombo lureCombo        = new LocationItem.LureCombo(this.salmonCount, this.tunaCount, this.mackerelCount);
        // The location turns the three fish counts into the chance, which the setter then pushes
        // to the cats and the meter.
        this.SpecialRewardChance = this.locationItem.CalculateChance(lureCombo, false);
        // The combo is stored on ExplorationManager alongside the computed chance.
        ExplorationManager.Instance.LureCombo = lureCombo;

        if (explore != null)
        {
            explore.text = ExplorationCost();
        }
    }

    private void CalculateIslandChanceModifier(int amount)
    {
        LuresManager.Lure lure = Singleton<LuresManager>.Instance.GetChancesForLure(amount);
        // The chance is the fraction of the lure limit; for example, 3 lures against a limit of 6
        // gives 0.5.
        this.SpecialRewardChance = (float)amount / (float)PlayerDataManager.Instance.Lures.MaxLimit;
        ExplorationManager.Instance.Lure = lure;
        if (explore != null)
        {
            explore.text = ExplorationCost();
        }
    }

    private void                    LureAdded()
    {
        // While ForceAddLure is active, the first fish lure change unlocks the visit button and
        // moves the hand to it.
        if (this.forcingUseLures)
        {
            ForceAddLureAllowExplore();
        }

        KillHand();
    }

    public void                     SetPreserveExploringKitty(bool preserve)
    {
        this.preserveExploringKitty = preserve;
    }

    /// <summary>
    /// Tutorial step that locks the visit, map and close buttons and points a looping tap hand at
    /// the tuna plus button until a fish lure amount changes.
    /// </summary>
    public void                     ForceAddLure(LurePanelShownDelegate showDelegate = null)
    {
        this.showDelegate           = showDelegate;
        this.forcingUseLures        = true;
        this.visitButton.Pulsing    = false;
        this.visitButton.Interactable   = false;
        this.mapButton.Interactable     = false;
        this.closeButton.Interactable   = false;
        this.salmonLure.SetActiveState  (true);
        this.tunaLure.SetActiveState    (true);
        this.mackerelLure.SetActiveState(true);
        
        // Removes any existing hand first, so only one hand plays at a time.
        KillHand();
        this.tutorialHand           = PawManager.Instance.PlayTapHandOnUI((RectTransform)this.tunaLure.PlusButton.transform, 0.3f, 1.0f);
        this.tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Unlocks exploring and points the hand at the visit button; returnToMap decides whether map
    /// and close may be used, and lockActiveState disables the island lure cell.
    /// </summary>
    public void                     ForceAddLureAllowExplore(LurePanelShownDelegate showDelegate = null, bool returnToMap = true, bool lockActiveState = false)
    {
        this.showDelegate           = showDelegate;
        this.mapButton.Interactable = returnToMap;
        this.closeButton.Interactable = returnToMap;
        // Cleared so that later lure changes do not run this step again.
        this.forcingUseLures        = false;
        this.visitButton.Pulsing    = true;
        this.visitButton.Interactable = true;
        if (lockActiveState)
        {
            this.islandLure.SetActiveState(false);
        }

        KillHand();
        this.tutorialHand           = PawManager.Instance.PlayTapHandOnUI((RectTransform)this.visitButton.transform, 0.3f, 1.0f);
        this.tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Forces a send without lure changes: only the visit button pulses, map and close are locked
    /// and all four lure cells are disabled.
    /// </summary>
    public void                     ForceVisit()
    {
        this.visitButton.Pulsing    = true;
        this.mapButton.Interactable     = false;
        this.closeButton.Interactable   = false;

        KillHand();
        this.tutorialHand           = PawManager.Instance.PlayTapHandOnUI((RectTransform)this.visitButton.transform, 0.3f, 1.0f);
        this.tutorialHand.LoopDelay = 1.5f;

        this.salmonLure.SetActiveState      (false);
        this.tunaLure.SetActiveState        (false);
        this.mackerelLure.SetActiveState    (false);
        this.islandLure.SetActiveState      (false);
    }

    /// <summary>
    /// Undoes the forced states and sets ForceExplorationDuration back to 0 for the next normal
    /// send.
    /// </summary>
    public void                     ReturnToNormal()
    {
        this.visitButton.Pulsing    = false;
        this.mapButton.Interactable     = true;
        this.closeButton.Interactable   = true;

        this.salmonLure.SetActiveState      (true);
        this.tunaLure.SetActiveState        (true);
        this.mackerelLure.SetActiveState    (true);
        this.islandLure.SetActiveState      (true);
        this.ForceExplorationDuration = 0.0f;
    }

    private void                    KillHand()
    {
        if (this.tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(this.tutorialHand, true);
            this.tutorialHand   = null;
        }
    }

    /// <summary>
    /// Lure names unlocked at the player's level, refreshed in each Configure call.
    /// </summary>
    List<string> unlockedLures;
    public override void            OnBackPressed()
    {
        // A locked close button also blocks the back action, which keeps guided steps on screen.
        if (this.closeButton != null && this.closeButton.Interactable)
        {
            Hide();
        }
    }
}
