/*
 * Shows how many cats a room holds against its capacity, with an expand button when the room is
 * full and may still grow. Expanding opens AdditionalCatsPanel. Its callback closes several unlock
 * panels and moves the kitty selected in RoomSelectorPanel into this room: it charges coins,
 * saves, raises onCatAddedToCollection and advances FTU and story triggers. Configure must run
 * first, since the other members read room.
 */
using TMPro;
using UnityEngine;

public class RoomCountPopup : MonoBehaviour
{
    public delegate void AddedToCollectionDelegate(CustomKittyAttributes kitty);
    /// <summary>
    /// Static, so subscribers hear about cats added through any popup instance; raised after the
    /// cat is saved.
    /// </summary>
    public static event AddedToCollectionDelegate onCatAddedToCollection;

    [SerializeField]
    private TextMeshProUGUI catCount;
    [SerializeField]
    private KittyButton expandButton;

    private RoomManager room;

    /// <summary>
    /// Capacity is the base count plus additional cats: with 3 base, 1 additional and 4 kitties,
    /// the room is full.
    /// </summary>
    public bool IsFull { get { return room.GetTotalKittiesFromRoom() >= room.RoomKitties.TotalNumberOfCats + room.RoomKitties.AdditionalNumberOfCats; } }

    private string CountFormat { get { return "{0} / {1}"; } }

    private bool CanExpand { get { return room.AdditionalNumberOfCats < PlayerDataManager.Instance.House.AdditionalCatsAllowedPerRoom; } }

    public void Configure(RoomManager room)
    {
        this.room = room;

        catCount.text = string.Format(CountFormat, room.GetTotalKittiesFromRoom(), room.RoomKitties.TotalNumberOfCats + room.AdditionalNumberOfCats);
        expandButton.gameObject.SetActive(IsFull && CanExpand);
    }

    public void OnExpand()
    {
        if (room == null)
        {
            return;
        }

        // Checked again because the allowance may have been used up since Configure ran.
        if (room.AdditionalNumberOfCats >= PlayerDataManager.Instance.House.AdditionalCatsAllowedPerRoom)
        {
            return;
        }

        AdditionalCatsPanel panel = Singleton<PanelManager>.Instance.GetPanel<AdditionalCatsPanel>();

        // The callback closes the profile, lucky spin and cat unlock panels before placing the
        // kitty selected in RoomSelectorPanel.
        panel.ShowForRoom(room, delegate ()
               {
                   Singleton<PanelManager>.Instance.HidePanel(typeof(ProfilePanel));
                   if (Singleton<PanelManager>.Instance.GetPanel<LuckySpinPanel>().UnlockSpecialPanel != null)
                   {
                       Singleton<PanelManager>.Instance.GetPanel<LuckySpinPanel>().UnlockSpecialPanel.Hide();
                   }

                   if (ExplorationManager.Instance.CatUnlockSpecialPanel != null)
                   {
                       ExplorationManager.Instance.CatUnlockSpecialPanel.Hide();
                   }

                   if (DataController.Instance.DailyRewardsCatUnlockSpecialPanel != null)
                   {
                       DataController.Instance.DailyRewardsCatUnlockSpecialPanel.Hide();
                   }

                   Singleton<PanelManager>.Instance.HidePanel(typeof(LuckySpinPanel));

                   AddCatToHouse(Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>().SelectedKitty);
               });
    }
    /// <summary>
    /// Waits until the end of the frame before pointing the camera at the new kitty's
    /// KittyController.
    /// </summary>
    private System.Collections.IEnumerator SetCamNode(GameObject kitty)
    {
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>(), false, false);
    }
    private void AddCatToHouse(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            Debug.LogErrorFormat("[RoomCountPopup] AddCatToHouse(): kitty == null");
            return;
        }

        // Coins are spent first. The kitty is then marked owned, placed and not visiting and
        // saved, so listeners see the saved state.
        BetterSingleton<PlayerCurrency>.Instance.SpendCoins(Utils.Currency.AddCatToHouseCost(), PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty);

        kitty.owned = true;
        kitty.placed = true;
        kitty.isVisiting = false;

        BetterSingleton<PlayerKitties>.Instance.SaveCats(false);

        if (onCatAddedToCollection != null)
        {
            TorvaRa.MKLog.Log("AddToCollection delegate", "yellow");
            onCatAddedToCollection(kitty);
        }

        KittySpawner.Instance.LiftVisitingKittyUILocks(kitty, true);

        BetterSingleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToHouse, false);

        GameObject loadedKitty = HouseController.Instance.LoadKitty(kitty, room, false, true);
        // Started on MasterCamera, so the camera move does not depend on this popup staying
        // active.
        MasterCamera.Instance.StartCoroutine(SetCamNode(loadedKitty));
        loadedKitty.GetComponent<KittyController>().ForceNonSleepingIdle();

        MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

        // Only common cats open the name panel.
        if (kitty.rarity == KittyController.Rarity.Common)
        {
            NamePanel namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();

            if (namePanel != null)
            {
                namePanel.Configure(kitty);
            }
        }
    }
}
