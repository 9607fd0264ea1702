/*
 * Lists every unlocked, non-island map location as a cell, prices rushing all exploring cats home
 * in gems, and then collects and claims the rewards those cats bring back. Rewards come either
 * from ShowWithRewards, which merges them into allRewards before Show, or from OnRushAllCats,
 * which completes each cat's exploration through OrganiseRewards. RefreshLocations is the shared
 * refresh step: it reads the reward kitties from ExplorationManager, rebuilds the cells and
 * recomputes the gem cost. Claiming applies every stored reward, clears both reward lists and the
 * manager's kitty list, and hides the panel, whose OnHide tears the cells down again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using System;
using static MapManager;

public sealed class ReturningExplorationCatsPanel : Panel
{
    public enum ExplorationState
    {
        CollectRewards,
        Exploration
    }

    [SerializeField] private KittyButton closeButton;
    [Header("Content")]
    [SerializeField] private ReturningCatsCell returningCatsCellPrefab;
    [SerializeField] private Transform scrollContent;
    
    [Header("Rush all")]
    [SerializeField] private KittyButton rewardsButton;
    [SerializeField] private KittyButton collectButton;
    [SerializeField] private TextMeshProUGUI rewardsCost;
    [SerializeField] private Transform gemIcon;
    [SerializeField] private TextMeshProUGUI gemCost;
    [SerializeField] private ExplorationRewardsContainer rewardsContainer;
    [SerializeField] private TreatRewardsContainer treatsContainer;
    [SerializeField, Header("Configuration")] private bool categoriseRewards;
    private List<List<BaseReward>> allCategorisedRewards;
    private List<BaseReward> allRewards;
    
    public bool CategoriseRewards { get { return categoriseRewards; } }
    public List<CustomKittyAttributes> ExploringCats { get; set; }
    /// <summary>
    /// Builds a fresh list on each read holding only the non-null ExploringCats whose exploration
    /// has finished, so changing the result leaves ExploringCats untouched; a null ExploringCats
    /// gives an empty list.
    /// </summary>
    private List<CustomKittyAttributes> KittiesWithRewards
    {
        get
        {            
            if (ExploringCats == null)
            {
                return new List<CustomKittyAttributes>();
            }
            
            List<CustomKittyAttributes> kittyListCopy = new List<CustomKittyAttributes>();

            foreach(CustomKittyAttributes kitty in ExploringCats)
            {
                if (kitty == null)
                {
                    continue;
                }
                if (kitty.HasFinishedExploring())
                {
                    kittyListCopy.Add(kitty);
                }
            }

            return kittyListCopy;
        }
    }
    public List<List<BaseReward>> AllCategorisedRewards { get { return allCategorisedRewards; } }
    public List<BaseReward> AllRewards { get { return allRewards; } }
    public ExplorationState PanelState { get; private set; }

    /// <summary>
    /// Appends to rewards already pending, so two calls before a claim are both claimed; with
    /// nothing pending the given list itself is kept, and ClearRewards later empties that same
    /// instance. A non-null allRewards makes OnShow's RefreshLocations run the rush path at zero
    /// gem cost.
    /// </summary>
    public void ShowWithRewards(List<BaseReward> rewards)
    {
        if (this.allRewards != null && this.allRewards.Count > 0)
        {
            this.allRewards = this.allRewards.Concat(rewards).ToList();
        }
        else
        {
            this.allRewards = rewards;
        }

        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        PanelState = ExplorationState.Exploration;
        RefreshLocations(allRewards);
    }

    protected override void OnHide()
    {
        ClearItems();
        PanelState = ExplorationState.Exploration;
        if (rewardsContainer != null)
        {
            rewardsContainer.ClearRewards();
        }

        MapLocation mapLocation;
        foreach (LocationItem locationItem in LocationManager.Instance.Locations)
        {
            mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(locationItem);
            if (mapLocation != null)
            {
                mapLocation.SetLocationKitties();
            }
        }

        base.OnHide();
    }

    /// <summary>
    /// A non-null rewards list triggers OnRushAllCats(true), which ends by calling
    /// RefreshLocations() with no argument, so the recursion stops after one level. The button
    /// states set here are provisional: FillItems ends with UpdateGemCost, which overwrites
    /// rewardsButton from the gem cost.
    /// </summary>
    public void RefreshLocations(List<BaseReward> rewards = null)
    {
        if (rewards != null)
        {
            OnRushAllCats(true);
        }

        ExploringCats = ExplorationManager.Instance.RewardKitties;

        rewardsButton.Interactable = ExploringCats.Count > 0;
        collectButton.Interactable = HasRewards();

        FillItems();
    }

    private void ClearItems()
    {
        // Unity's Destroy takes effect at the end of the frame, so the children can be walked
        // while being destroyed, though they remain children until then.
        foreach (Transform item in scrollContent)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }
    }

    /// <summary>
    /// Keeps locations whose unlock level is known and no higher than the player's level, then
    /// drops island locations and orders by unlock level. For example, a level-4 player with
    /// locations unlocking at 5, 2 and 3 gets the level-2 and level-3 locations, in that order.
    /// </summary>
    private List<LocationItem> FilterLocationsList()
    {
        List<LocationItem> filteredList = new List<LocationItem>();
        int playerLevel = (int)PlayerLevel.Instance.Level;
        int? levelUnlock;
        
        foreach (LocationItem locationItem in LocationManager.Instance.Locations)
        {
            // A null unlock level excludes the location, which is what lets the sort comparer read
            // .Value without a check.
            levelUnlock = LocationManager.Instance.GetUnlockedLevel(locationItem);

            if (levelUnlock.HasValue && playerLevel >= levelUnlock.Value)
            {
                filteredList.Add(locationItem);
            }
        }

        filteredList = SortMapLocations(filteredList);

        return filteredList;
    }
    
    private void FillItems()
    {
        ClearItems();

        List<LocationItem> locationsList = FilterLocationsList();
        ReturningCatsCell instance;
        MapLocation mapLocation;
        foreach (LocationItem locationItem in locationsList)
        {
            mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(locationItem);
            if (mapLocation == null)
            {
                continue;
            }

            mapLocation.ConfigureLocation();
            instance = Instantiate(returningCatsCellPrefab, scrollContent);
            if (instance == null)
            {
                continue;
            }
            instance.ConfigureWithLocation(mapLocation);
        }

        UpdateGemCost();
    }

    private void UpdateGemCost()
    {
        int gemCost = GemCostForRushingAllCats(true);

        this.gemCost.text = $"{gemCost}";
        rewardsCost.text = $"<sprite name=\"Gem\"> {gemCost.ToString("n0")}";

        // With no kitties away the cost is 0 and rushing is disabled; each kitty present adds at
        // least 1.
        rewardsButton.Interactable = gemCost > 0;
    }

    /// <summary>
    /// A null list returns the manager's full location list unfiltered and unsorted. Otherwise
    /// island locations are removed into a new list, which is sorted ascending by unlock level;
    /// List.Sort is not stable, so locations sharing a level may come in any order.
    /// </summary>
    private List<LocationItem> SortMapLocations(List<LocationItem> locationsToSort, bool ignoreIslandLocations = true)
    {
        if (locationsToSort == null)
        {
            return LocationManager.Instance.Locations;
        }

        if (ignoreIslandLocations)
        {
            locationsToSort = locationsToSort.Except(LocationManager.Instance.IslandLocations).ToList();
        }

        locationsToSort.Sort((x, y) => 
        {
            int lockedLevelX = LocationManager.Instance.GetUnlockedLevel(x).Value;
            int lockedLevelY = LocationManager.Instance.GetUnlockedLevel(y).Value;

            return lockedLevelX.CompareTo(lockedLevelY);
        });
        return locationsToSort;
    }

    /// <summary>
    /// Sums a price for every kitty at every non-island map location from the hours left until its
    /// return. A kitty with 30 minutes left passes 1800 / 3600 = 0.5 to CalculateGemCost; a price
    /// of 0 is charged as 1, so three kitties cost at least 3.
    /// </summary>
    private int GemCostForRushingAllCats(bool omitIslandLocations = true)
    {
        int gemCost = 0;
        
        List<LocationItem> locations = LocationManager.Instance.Locations;
        if (omitIslandLocations)
        {
            locations = LocationManager.Instance.Locations.Except(LocationManager.Instance.IslandLocations).ToList();
        }

        if (locations == null)
        {
            return gemCost;
        }

        MapLocation mapLocation;
        TimeSpan timeSpan;
        int kittyCost;
        foreach (LocationItem locationItem in locations)
        {
            mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(locationItem);
            if (mapLocation == null || mapLocation.KittiesAtLocation == null)
            {
                continue;
            }

            foreach (CustomKittyAttributes kitty in mapLocation.KittiesAtLocation)
            {
                if (kitty == null)
                {
                    continue;
                }
                
                timeSpan = (DateTime)kitty.explorationReturn - DateTime.Now;
                kittyCost = Utils.Currency.CalculateGemCost((float)timeSpan.TotalSeconds / 3600);
                if (kittyCost == 0)
                {
                    kittyCost = 1;
                }
                gemCost += kittyCost;
            }
        }

        return gemCost;
    }
    
    public override void OnBackPressed()
    {
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }

    /// <summary>
    /// PanelState switches to CollectRewards before affordability is checked, so it stays there
    /// even when the player cannot pay. cancelGemCost makes the rush free.
    /// </summary>
    public void OnRushAllCats(bool cancelGemCost = false)
    {
        PanelState = ExplorationState.CollectRewards;
        int gemCost = GemCostForRushingAllCats(true);
        if (cancelGemCost)
        {
            gemCost = 0;            
        }

        if (PlayerCurrency.Instance.CanSpendGems(gemCost))
        {
            PlayerCurrency.Instance.SpendGems(gemCost, string.Empty, "hurryExploringKitty");

            // Rewards are gathered only when none are pending; pending rewards from
            // ShowWithRewards are displayed as they are, and allCategorisedRewards keeps whatever
            // it already held.
            if (allRewards == null)
            {
                this.allCategorisedRewards = OrganiseRewards();
            }

            if (rewardsContainer != null)
            {
                if (categoriseRewards)
                {
                    rewardsContainer.ShowWithCategorisedRewards(allCategorisedRewards);
                }
                else
                {
                    rewardsContainer.ShowWithRewards(allRewards);
                }
            }

            // Closing, including by back press, stays locked until OnCollectRewards, so the player
            // must claim before leaving.
            closeButton.Interactable = false;
            rewardsButton.Interactable = ExploringCats != null && ExploringCats.Count > 0;
            collectButton.Interactable = HasRewards();

            RefreshLocations();
        }
        else
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, gemCost);
        }
    }

    /// <summary>
    /// Counts ExploreRewardCell components under the container's scroll content, inactive ones
    /// included, so the answer follows what the container displays rather than the reward lists.
    /// </summary>
    private bool HasRewards()
    {
        if (rewardsContainer == null || rewardsContainer.ScrollContent == null)
        {
            return false;
        }

        ExploreRewardCell[] rewardsContainers = rewardsContainer.ScrollContent.GetComponentsInChildren<ExploreRewardCell>(true);
        if (rewardsContainers != null)
        {
            return rewardsContainers.Length > 0;
        }

        return false;
    }

    /// <summary>
    /// Does nothing until reward cells exist; otherwise it unlocks closing and claims from the
    /// store chosen by categoriseRewards, which also clears the rewards and hides the panel.
    /// </summary>
    public void OnCollectRewards()
    {
        if (!HasRewards())
        {
         return;   
        }

        closeButton.Interactable = true;
        if (categoriseRewards)
        {
            ClaimCategorisedRewards(allCategorisedRewards);
        }
        else
        {
            ClaimRewards(allRewards);
        }
    }

    /// <summary>
    /// Each reward is applied with particles starting at this panel's position before the lists are
    /// cleared and the panel hidden.
    /// </summary>
    public void ClaimRewards(List<BaseReward> rewards)
    {        
        if (rewards != null)
        {
            foreach (BaseReward reward in rewards)
            {
                reward.ApplyWithParticles(transform.position);
            }
        }

        ClearRewards();
        Hide();
    }

    /// <summary>
    /// Same flow as ClaimRewards, walking each category list in turn; every inner list must be
    /// non-null.
    /// </summary>
    public void ClaimCategorisedRewards(List<List<BaseReward>> rewards)
    {        
        if (rewards != null)
        {
            foreach (List<BaseReward> itemsToClaim in rewards)
            {
                foreach (BaseReward item in itemsToClaim)
                {
                    item.ApplyWithParticles(transform.position);
                }
            }
        }

        ClearRewards();
        Hide();
    }

    /// <summary>
    /// Closes any zoomed location's panel, then empties and drops both reward lists so the next
    /// rush gathers afresh, and clears the manager's reward kitties.
    /// </summary>
    private void ClearRewards()
    {
        if (MapManager.Instance.ZoomedLocation != null)
        {
            MapManager.Instance.ZoomedLocation.ClosePanel();
        }

        if (this.allCategorisedRewards != null)
        {
            this.allCategorisedRewards.Clear();
            this.allCategorisedRewards = null;
        }

        if (this.allRewards != null)
        {
            this.allRewards.Clear();
            this.allRewards = null;
        }

        ExplorationManager.Instance.RewardKitties.Clear();
    }

    /// <summary>
    /// Forced rewards, when the manager allows them, replace per-cat rewards entirely. Otherwise
    /// each non-null exploring cat's exploration is completed and its rewards are gathered into
    /// allRewards, and the categorised form is returned. The loop runs from the end so indices stay
    /// valid if completing a cat shrinks the list; a null ExploringCats returns null and leaves
    /// allRewards unchanged.
    /// </summary>
    private List<List<BaseReward>> OrganiseRewards()
    {        
        if (ExplorationManager.Instance.CanShowForcedRewards())
        {
            this.allRewards = ExplorationManager.Instance.ForcedExplorationRewards;
            return ExplorationManager.Instance.OrganiseRewardsIntoCategories(this.allRewards);
        }

        if (ExploringCats == null)
        {
            return null;
        }

        List<BaseReward> finalList = new List<BaseReward>();
        CustomKittyAttributes kitty;
        for (int i = ExploringCats.Count - 1; i >= 0; i--)
        {
            kitty = ExploringCats[i];
            if (kitty == null)
            {
                continue;
            }
            List<BaseReward> rewards = ExplorationManager.Instance.CompleteCatExplorationAndCollectRewards(kitty);
            finalList.AddRange(rewards);
        }

        this.allRewards = finalList;
        return ExplorationManager.Instance.OrganiseRewardsIntoCategories(finalList);
    }

    private void ShowTreatRewardsContainer(bool show = true)
    {
        if (treatsContainer == null)
        {
            return;
        }
        treatsContainer.gameObject.SetActive(show);
    }

    /// <summary>
    /// Tutorial hook that locks or unlocks closing and rushing; ReturnPanelToNormal turns both back
    /// on.
    /// </summary>
    public void ConfigurePanelForFTU(bool canClosePanel = false, bool unlockRushAll = true)
    {
        closeButton.Interactable = canClosePanel;
        rewardsButton.Interactable = unlockRushAll;
    }

    public void ReturnPanelToNormal()
    {
        closeButton.Interactable = true;
        rewardsButton.Interactable = true;
    }
}
