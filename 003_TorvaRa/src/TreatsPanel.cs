/*
 * Lists the player's treats, one cell per catalogue treat, and guides the player from picking a
 * treat to placing it in front of a cat. Tapping an owned treat calls GiveTreat, which branches on
 * the camera type. Pan view first asks for a room, room view asks for a cat, and kitty view spawns
 * at once. SpawnTreat then places the prefab through AddTreatToRoom and stores the treat on the
 * cat. ConfigureForFTU turns on tutorial mode, which limits input to the first cell and aims at
 * one cat, and Hide turns it off again through ReturnToNormal. Update drives the rewarded-ad
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class TreatsPanel : Panel
{
    [Header("Scroll-view")]
    [SerializeField] private TreatsCell cellPrefab;
    [SerializeField] private Transform content;
    [SerializeField] private KittyButton closeButton;
    [SerializeField] private KittyButton buyButton;

    [SerializeField] private GameObject treatsTransitionPoints;

    [SerializeField] private WatchVideoCamera watchAdButton;
    [SerializeField] private Image speechBubble;

    /// <summary>
    /// FillItems rebuilds this list on each show and ClearItems empties it on hide; the selection
    /// delegates and OfferTreats walk it to update every cell.
    /// </summary>
    private List<TreatsCell> cells;
    private TutorialHand tutorialHand;

    private bool tutorialMode = false;
    /// <summary>
    /// Index into the treat object's items array. GiveTreat picks it, AddTreatToRoom reads it for
    /// the prefab name, and SpawnTreat stores it with the cat, so GiveTreat must run first.
    /// </summary>
    private int treatIdx = 0;
    private bool forceRotation;
    /// <summary>
    /// Either a catId or the literal "LAST_COMMON", which KittiesWithoutTreats reads in tutorial
    /// mode.
    /// </summary>
    private string targetTreatCat;

    protected override void OnShow()
    {
        base.OnShow();

        if (cellPrefab != null)
        {
            FillItems();
        }

        // ConfigureForFTU also disables this button, but ReturnToNormal enables it
        // unconditionally, so this line restores the tutorial rule on the next show.
        buyButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
        watchAdButton.SetPlayDelegate(() =>
        {
            // Stamping the watch date with the current time restarts the cooldown that Update
            // checks.
            OfferTreats(PlayerDataManager.Instance.Ads.TreatRewardAmount);
            DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.Now;
        });
    }

    protected override void OnHide()
    {
        ClearItems();

        PawManager.Instance.CleanupUIHands();

        base.OnHide();
    }

    /// <summary>
    /// Adds the amount to one random catalogue treat, but only if the player already has a record
    /// for it. With no record, nothing is added and no storm plays, yet the cells still refresh.
    /// With the default amount of 0 the count is unchanged, but the save and the storm still
    /// happen.
    /// </summary>
    private void OfferTreats(int amount = 0)
    {
        string treatId = TreatsManager.Instance.GetRandomItem().TreatId;
        Treat t = PlayerTreats.Instance.GetTreat(treatId);

        if (t != null)
        {
            t.amount += amount;
            PlayerTreats.Instance.SaveTreats();
            ParticleStorms.Instance.SpawnTreatsStorm(watchAdButton.GetScreenSpace(), ParticleStorms.SmallCount, TreatsManager.Instance.GetTreatWithName(t.name));
        }

        //Update treats cells
        foreach (TreatsCell c in cells)
        {
            c.UpdateTreatAmount();
        }
    }

    void Update()
    {
        // Both the story condition and an expired cooldown are required before the ad button may
        // offer a reward.
        bool showAd = StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() && Utils.Date.HasCooldownExpired(DataController.Instance.lastWatchTreatsPanelAdDate, PlayerDataManager.Instance.Ads.TreatPanelAdWatchCooldown);
        watchAdButton.CanShowAds = showAd;

        if (showAd)
        {
            // Once the cooldown has run out, the stored date stays at DateTime.MinValue until the
            // ad reward writes DateTime.Now again.
            DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.MinValue;
        }
        speechBubble.gameObject.SetActive(watchAdButton.CanShowAds);

        watchAdButton.Pulsing = watchAdButton.CanShowAds;
    }

    private void ClearItems()
    {
        if (content != null)
        {
            // Destroy is deferred to the end of the frame, so removing children while enumerating
            // content does not disturb the loop.
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
            cells.Clear();
        }
    }

    private void FillItems()
    {
        if (cells == null)
        {
            cells = new List<TreatsCell>();
        }

        TreatsCell cell;
        for (int i = 0; i < TreatsManager.Instance.Treats.Count; i++)
        {
            // One cell is created per entry in TreatsManager.Treats, in catalogue order, so index
            // 0 is the first catalogue treat.
            cell = Instantiate(cellPrefab, content);
            if (cell == null)
                continue;

            cell.Configure(TreatsManager.Instance.Treats[i]);

            // Highlights only the tapped cell. If the player owns at least one of that treat, it
            // is given and the panel hides; with zero or no record, the shop panel opens instead.
            cell.SetSelectionDelegate((treatCell, treat) =>
            {
                foreach (TreatsCell c in cells)
                {
                    c.SetActiveBackground(false);
                }

                treatCell.SetActiveBackground(true);

                Treat t = PlayerTreats.Instance.GetTreat(treat.TreatId);
                if (t != null)
                {
                    if (t.amount > 0)
                    {
                        GiveTreat(treat);
                        // GiveTreat runs before Hide, so its synchronous steps still see
                        // tutorialMode: hiding the HUD, building the cat list in SelectCat, and an
                        // immediate spawn. Hide then calls ReturnToNormal, so callbacks that fire
                        // later see tutorialMode cleared.
                        Hide();
                    }
                    else
                    {
                        PanelManager.Instance.ShowPanel(typeof(ShopTreatsPanel), false);
                    }
                }
                else
                {
                    PanelManager.Instance.ShowPanel(typeof(ShopTreatsPanel), false);
                }
            });

            // In tutorial mode the first cell gets the tap hand, and every other cell is made
            // non-interactable.
            if (tutorialMode)
            {
                if (i == 0)
                {
                    tutorialHand = PawManager.Instance.PlayTapHandOnUI(cell.transform as RectTransform, 0.3f);
                    tutorialHand.LoopDelay = 1.5f;
                }
                else
                {
                    cell.GetComponent<KittyButton>().Interactable = false;
                }
            }

            cells.Add(cell);
        }

        if (tutorialMode && cells.Count > 0)
            cells[0].GetComponent<KittyButton>().Pulsing = true;
    }

    private void GiveTreat(TreatItem treat)
    {
        PlayerTreats.Instance.SelectedTreat = treat;

        TreatObject? treatObj = TreatsManager.Instance.GetTreatObjectWithKey(treat.TreatId);
        // UnityEngine.Random.Range with ints excludes the upper bound, so with 4 items this yields
        // 0, 1, 2 or 3; a treat list with a single item always picks index 0.
        treatIdx = UnityEngine.Random.Range(0, treatObj.Value.items.Length);

        // The HUD stays hidden while a target is chosen; SpawnTreat and OnCancelled show it again.
        SetHUDButtonsVisible(false);

        switch (MasterCamera.Instance.CurrentCamType)
        {
            case CameraNode.CameraNodeTypes.Pan:
                SelectRoom(treat);
                break;
            case CameraNode.CameraNodeTypes.Room:
                SelectCat(treat);
                break;
            case CameraNode.CameraNodeTypes.Kitty:
                SpawnTreat(treat);
                break;
            default:
                break;
        }
    }

    private void SelectRoom(TreatItem treat)
    {
        RoomSelectorPanel roomSelector = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
        if (roomSelector != null)
        {
            roomSelector.ConfigureForTreats();
            roomSelector.SetConfirmDelegate((room) =>
            {
                // The coroutine runs on MasterCamera, so the room switch still happens after this
                // panel hides and deactivates.
                MasterCamera.Instance.StartCoroutine(SetCamNode(room));

                // SelectCat runs at once and reads HouseController's current room, so the chosen
                // room is made current before the deferred camera switch.
                HouseController.Instance.CurrentRoom = room;
                SelectCat(treat);
            },
            () =>
            {
                OnCancelled();
            });
        }
    }

    private IEnumerator SetCamNode(RoomManager room)
    {
        // Entering the room camera waits until the end of the frame instead of happening during
        // the confirm callback.
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterRoomCam(room, false);
    }

    /// <summary>
    /// In tutorial mode the room argument is ignored. The result holds at most one cat: the last
    /// Common cat, or the cat whose id matches targetTreatCat, searched across all rooms. Otherwise
    /// it returns the room's kitties with no treat id, plus those whose treat is complete. Those
    /// complete treats are cleared here, so calling this method changes cat attributes.
    /// </summary>
    public List<KittyController> KittiesWithoutTreats(RoomManager room)
    {
        List<KittyController> kittiesWithoutTreats = new List<KittyController>();

        if (tutorialMode)
        {
            CustomKittyAttributes catToUse;
            if (targetTreatCat == "LAST_COMMON")
            {
                catToUse = PlayerKitties.Instance.CatCollection.LastOrDefault((x) => x.rarity == KittyController.Rarity.Common);
            }
            else
            {
                catToUse = PlayerKitties.Instance.CatCollection.FirstOrDefault((x) => x.catId == targetTreatCat);
            }
            if (catToUse != null)
            {
                GameObject catObject = HouseController.Instance.FindCatInRooms(catToUse.catId);
                if (catObject != null)
                    kittiesWithoutTreats.Add(catObject.GetComponent<KittyController>());
            }
        }
        else
        {
            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
            {
                if (string.IsNullOrEmpty(kitty.Attributes.treatId))
                {
                    kittiesWithoutTreats.Add(kitty);
                }
                else if (kitty.Attributes.IsTreatComplete() && !string.IsNullOrEmpty(kitty.Attributes.treatId))
                {
                    kitty.Attributes.ClearTreat();
                    kittiesWithoutTreats.Add(kitty);
                }
            }
        }

        return kittiesWithoutTreats;
    }

    private void SelectCat(TreatItem treat)
    {
        List<KittyController> availableKitties = KittiesWithoutTreats(HouseController.Instance.CurrentRoom);
        // Furniture editing stays locked during cat selection; the SelectCatPanel delegate or
        // SpawnTreat unlocks it.
        ItemPlacement.Instance.LockFurnitureEditing = true;
        foreach (KittyController kitty in availableKitties)
        {
            // Tapping any shown menu hides every menu, makes that cat the SelectedKitty, and
            // spawns the treat for it.
            kitty.ShowTreatsMenu((kc) =>
            {
                foreach (KittyController other in availableKitties)
                {
                    other.HideTreatsMenu();
                }

                PlayerKitties.Instance.SelectedKitty = kc.Attributes;

                SpawnTreat(treat);
                PanelManager.Instance.GetPanel<SelectCatPanel>().Hide();
            });
        }

        SelectCatPanel selectCatPanel = PanelManager.Instance.GetPanel<SelectCatPanel>();
        if (selectCatPanel != null)
        {
            // Disabling cancel in tutorial mode forces the player to pick the target cat.
            selectCatPanel.SetCancelEnabled(!tutorialMode);
            selectCatPanel.SetCatSelectionDelegate((selected) =>
            {
                // The list is fetched again here, so cats whose completed treats were cleared at
                // the start are now treated as having no treat.
                foreach (KittyController kitty in KittiesWithoutTreats(HouseController.Instance.CurrentRoom))
                {
                    kitty.HideTreatsMenu();
                }

                // The treat spawns only for a cat in the current room; a null selection or a cat
                // in another room takes the cancel path.
                if (selected != null && selected.Room == HouseController.Instance.CurrentRoom)
                {
                    SpawnTreat(treat);
                }
                else
                {
                    OnCancelled();
                }
                ItemPlacement.Instance.LockFurnitureEditing = false;
            });
            selectCatPanel.Show();
        }
    }

    /// <summary>
    /// Undoes the state GiveTreat set up: the selected treat is cleared and the HUD is shown again.
    /// </summary>
    public void OnCancelled()
    {
        PlayerTreats.Instance.SelectedTreat = null;
        SetHUDButtonsVisible(true);
    }

    private void AddTreatToRoom(ref GameObject kittyGO, TreatItem treat, TreatObject obj)
    {
        KittyController kitty = kittyGO.GetComponent<KittyController>();

        // forceRotation is a one-shot flag from ConfigureForFTU. The inverse of identity is
        // identity, so the kitty's rotation is reset to identity.
        if (forceRotation)
        {
            kitty.transform.rotation = Quaternion.Inverse(Quaternion.identity);
            forceRotation = false;
        }
        //Spawn treat
        Vector3 pos = kitty.transform.position;

        // Normally the treat sits one unit ahead of the kitty. During a prop animation it moves
        // against the kitty's forward by the z of the Treat_Entry point's local position. For
        // example, z = 0.5 places it half a unit behind.
        bool animationIsRunningPropAnim = kitty.CurrentAction == KittyController.CurrentActions.RunningPropAnim;
        if (!animationIsRunningPropAnim)
        {
            pos += kitty.transform.forward;
        }
        else
        {
            pos -= (kitty.transform.forward * treatsTransitionPoints.transform.Find("Treat_Entry").localPosition.z);
        }

        GameObject go = Resources.Load<GameObject>("Prefabs/Treats/" + obj.items[treatIdx]);

        Vector3 rot = kitty.transform.eulerAngles;
        // Only the yaw is kept, so the treat stands upright and faces the same way as the kitty.
        rot.z = rot.x = 0f;

        GameObject treatGO = Instantiate(go, pos, Quaternion.Euler(rot));
        pos = treatGO.transform.position;

        // The spawn height is replaced with the current room's ground height, so the treat rests
        // on the floor whatever the kitty's y is.
        pos.y = HouseController.Instance.CurrentRoom.GroundHeight();
        treatGO.transform.position = pos;

        KittyTreat kittyTreat = treatGO.GetComponent<KittyTreat>();
        kittyTreat.TreatID = treat.TreatId;

        FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveCatTreat);
        if (kitty.Attributes.catId == PlayerKitties.Instance.BootsIdentifier)
        {
            FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveBootsTreat);
        }

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.GiveTreat);
        kitty.MoveToTreat(kittyTreat, true);


        // Until every tutorial group is complete, giving a treat does not reduce the stored count.
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            Treat t = PlayerTreats.Instance.GetTreat(treat.TreatId);

            if (t != null)
            {
                t.amount--;
                PlayerTreats.Instance.SaveTreats();
            }
        }
    }

    bool InTreatAnimation(KittyController kitty)
    {
        return kitty.CurrentAction == KittyController.CurrentActions.WalkingToTreat || kitty.CurrentAction == KittyController.CurrentActions.RunningTreatAnim;
    }

    /// <summary>
    /// Reruns all of GiveTreat after the frame ends. It picks a new treatIdx and branches on
    /// whatever camera type is current then.
    /// </summary>
    IEnumerator GiveTreatIE(TreatItem treat)
    {
        yield return new WaitForEndOfFrame();
        GiveTreat(treat);
    }

    private void SpawnTreat(TreatItem treat)
    {
        // HUD and furniture lock are reset before any early return, so every path through here
        // leaves them restored.
        SetHUDButtonsVisible(true);
        ItemPlacement.Instance.LockFurnitureEditing = false;

        if (treat == null)
            return;
        
        TreatObject? tObj = TreatsManager.Instance.GetTreatObjectWithKey(treat.TreatId);

        if (tObj != null)
        {
            GameObject catGO = HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.SelectedKitty.catId);

            // In tutorial mode, when FindJudeInTutorialRoom finds an object, the treat goes to
            // that object instead of the selected cat, and nothing is saved to the cat collection.
            if(tutorialMode && HouseController.Instance.FindJudeInTutorialRoom() != null)
            {
                GameObject judeGO = HouseController.Instance.FindJudeInTutorialRoom().gameObject;
                if(judeGO != null)
                {
                    TreatObject obj = tObj.Value;
                    AddTreatToRoom(ref judeGO, treat, obj);
                }

                return;
            }
            else if (catGO != null)
            {
                if (InTreatAnimation(catGO.GetComponent<KittyController>()))
                {
                    //Cat is busy with a treat: retry next frame
                    PlayerTreats.Instance.SelectedTreat = null;
                    if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
                        MasterCamera.Instance.ReturnToRoom(false);

                    // StartCoroutine needs an active GameObject, so the retry is scheduled only
                    // while this panel is active.
                    if (isActiveAndEnabled)
                    {
                        StartCoroutine(GiveTreatIE(treat));
                    }
                    return;
                }
                else
                {
                    TreatObject obj = tObj.Value;
                    AddTreatToRoom(ref catGO, treat, obj);

                    //Save treat_idx
                    CustomKittyAttributes kitty = PlayerKitties.Instance.CatCollection.FirstOrDefault((x) => x.catId == PlayerKitties.Instance.SelectedKitty.catId);
                    if (kitty != null)
                    {
                        kitty.SetTreat(treat, treatIdx);
                        PlayerKitties.Instance.SaveCats(false);
                    }
                }
            }
        }
    }

    public void OnInfo()
    {
        PanelManager.Instance.ShowPanel(typeof(TreatsInfoPanel), false);
    }

    public void OnBuy()
    {
        PanelManager.Instance.ShowPanel(typeof(ShopTreatsPanel), false);
    }

    /// <summary>
    /// Call this before the panel is shown, because OnShow's FillItems reads tutorialMode to set up
    /// the tap hand and disable the other cells.
    /// </summary>
    public void ConfigureForFTU(string targetTreatCat, bool forceRotation = false)
    {
        this.targetTreatCat = targetTreatCat;
        this.forceRotation = forceRotation;

        closeButton.Interactable = false;
        buyButton.Interactable = false;

        tutorialMode = true;
    }

    public void ReturnToNormal()
    {
        closeButton.Interactable = true;
        buyButton.Interactable = true;

        tutorialMode = false;
        if(cells.Count > 0)
            cells[0].GetComponent<KittyButton>().Pulsing = false;
    }

    public override void Hide()
    {
        base.Hide();

        ReturnToNormal();

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    private void SetHUDButtonsVisible(bool visible)
    {
        // The HUD and quest UI are left untouched in tutorial mode.
        if (!tutorialMode)
        {
            HUDPanel hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
            hudPanel.SetCurrencyButtonsEnabled(visible);
            if (visible)
                hudPanel.ShowButtons();
            else
                hudPanel.HideButtons();

            PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(visible, visible);
        }
    }

    public override void OnBackPressed()
    {
        // Back closes the panel only when the close button is interactable, which ConfigureForFTU
        // turns off for the tutorial.
        if (closeButton.Interactable)
            Hide();
    }
}
