/*
 * Runs the flow of giving a treat to a cat. GiveTreat picks a random prefab variant and branches
 * on camera type: the pan view first asks for a room, the room view shows treat menus on eligible
 * cats, and the kitty view spawns at once. SpawnTreat places the prefab near the cat through
 * AddTreatToRoom and records the treat on the cat's attributes. AddTreatToRoom also spends one
 * from the player's stock outside the scripted first-time flow. The givingTreat flag blocks
 * overlapping gives, and treatIdx carries the chosen variant between calls. Tutorial mode forces a
 * target cat and leaves the HUD alone.
 */
using TorvaRa;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

public class TreatsManager : MonoBehaviour {
    #region Inspector

    [Header("Items")]
    [SerializeField]
    private System.Collections.Generic.List<TreatItem> treats;

    [Header("Prefabs")]
    [SerializeField]
    private TreatObject[] treatObjects;

    [Header("Particles")]
    [SerializeField]
    private ParticleSystem auraParticles;

    [SerializeField]
    private ParticleSystem heartParticles;

    #endregion

    #region Private

    /// <summary>
    /// Persisted under a preference key, so the first-play dialogue appears once across sessions,
    /// not once per run.
    /// </summary>
    private Observable<bool> firstPlayDialogueShown;

    [SerializeField]
    private GameObject treatsTransitionPoints;

    #endregion

    #region State


    private bool tutorialMode;
    /// <summary>
    /// Index into the chosen TreatObject's items array. GiveTreat or GiveTreatsAll picks it,
    /// AddTreatToRoom uses it to load the prefab, and SetTreat stores it on the cat. It must be
    /// picked for the current treat before any spawn.
    /// </summary>
    private int treatIdx;
    /// <summary>
    /// One-shot flag from ConfigureForFTU; AddTreatToRoom applies it once and then clears it,
    /// whether or not it was set.
    /// </summary>
    private bool forceRotation;
    /// <summary>
    /// Used only in tutorial mode to choose the single cat offered. The value "LAST_COMMON" means
    /// the last common-rarity cat in the collection; anything else is matched as a catId.
    /// </summary>
    private string targetTreatCat;
    /// <summary>
    /// Blocks a second GiveTreat while one is in progress. It is cleared when SpawnTreat runs, when
    /// selection is cancelled, or when the treat has no prefab entry.
    /// </summary>
    private bool givingTreat;
    private bool givingAllTreats;

    #endregion

    #region Properties

    public static TreatsManager Instance {
        get;
        private set;
    }

    public System.Collections.Generic.List<TreatItem> Treats {
        get {
            return treats;
        }
    }

    public TreatObject[] TreatObjects {
        get {
            return treatObjects;
        }
    }

    public ParticleSystem AuraParticles {
        get {
            return auraParticles;
        }
    }

    public ParticleSystem HeartParticles {
        get {
            return heartParticles;
        }
    }

    public bool TutorialMode {
        get {
            return tutorialMode;
        }
        set {
            tutorialMode = value;
        }
    }

    public bool GivingAllTreats {
        get {
            return givingAllTreats;
        }
        set {
            givingAllTreats = value;
        }
    }

    #endregion

    #region Mono

    private void Awake() {
        // singleton reference
        if (Instance != null) {
            return;
        } else {
            Instance = this;
        }

        // show dialogue the first time the player plays a toy
        firstPlayDialogueShown = new ObservablePrefBool("Treats_First_Play_Furniture_Shown", false);

        ConfigureDebugOptions();
    }

    #endregion

    #region Interface

    #region Query

    /// <summary>
    /// Get a random item from the items pool
    /// </summary>
    public TreatItem GetRandomItem() {
        // Integer Random.Range excludes its upper bound, so every index from 0 to Count-1 is
        // possible. With an empty list, index 0 is out of range and the indexer throws.
        return Treats[UnityEngine.Random.Range(0, Treats.Count)];
    }

    /// <summary>
    /// Get the first item with a specific name on the pool
    /// </summary>
    public TreatItem GetTreatWithName(string name = null) {
        if (string.IsNullOrEmpty(name))
            return null;

        // A null or empty id returns null; otherwise the first treat whose TreatId matches, or
        // null.
        return treats.FirstOrDefault(x => x.TreatId == name);
    }

    /// <summary>
    /// Get a treat object with a specific id
    /// </summary>
    public TreatObject? GetTreatObjectWithKey(string key = null) {
        if (string.IsNullOrEmpty(key))
            return null;

        // Each struct is lifted to a nullable so FirstOrDefault returns null when no key matches,
        // instead of a default struct with a null key.
        return treatObjects.Select(x => (TreatObject?)x).FirstOrDefault(x => x.Value.key == key);
    }


    #endregion

    #region Special treats

    /// <summary>
    /// Do a few things that should happen the first time in game when a toy has been completed
    /// </summary>
    public void FurnitureInteractionWithTreatComplete() {
        // only run the first time
        if (!firstPlayDialogueShown) {
            // The flag is saved before the dialogue is requested, so the dialogue is shown at most
            // once.
            firstPlayDialogueShown.Value = true;
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent {
                expression = DialoguePanel.Expressions.Neutral,
                text = Translation.Get("Treats/Manager/FirstPlayOnFurnitureWithBonus/Dialogue"),
                term = "Treats/Manager/FirstPlayOnFurnitureWithBonus/Dialogue",
                modal = false
            }, null);
        }
    }

    #endregion

    #region Particle effects

    public ParticleSystem GenerateParticleEffect(ParticleSystem particleSystem, Transform parent) {
        // Instantiate with a parent keeps the prefab's local offset. The world position and
        // rotation are then overwritten with the parent's, so the effect sits exactly at the
        // parent's origin.
        var go = Instantiate(particleSystem, parent);

        if (go != null) {
            go.transform.position = parent.position;
            go.transform.rotation = parent.rotation;
        }

        return go;
    }

    #endregion

    #region Give specific treat to specific cat

    private void SelectCat(TreatItem treat) {
        if (treat == null)
            return;

        // Enters CatSelectionState. If the select-cat panel exists, that state is exited again
        // just before the panel is shown.
        HouseController.Instance.StateMachine.ChangeState(new CatSelectionState());

        // The list is computed once here. Every menu callback closes over it, so choosing one cat
        // hides the menus on all the cats that were offered.
        var availableKitties = KittiesWithoutTreats(HouseController.Instance.CurrentRoom);

        // Furniture editing stays locked until SpawnTreat runs or the panel's selection callback
        // finishes.
        ItemPlacement.Instance.LockFurnitureEditing = true;

        foreach (KittyController kitty in availableKitties) {
            // Choosing from a cat's own menu selects that cat and spawns at once. SpawnTreat
            // itself restores the HUD, unlocks furniture editing and clears givingTreat.
            kitty.ShowTreatsMenu(new TreatsMenu.SelectedDelegate((KittyController kc) => {
                foreach (KittyController k in availableKitties) {
                    k.HideTreatsMenu();
                }

                PlayerKitties.Instance.SelectedKitty = kc.Attributes;

                // throws the treat
                SpawnTreat(treat);

                // hide select cat panel
                PanelManager.Instance.GetPanel<SelectCatPanel>().Hide();
            }));
        }

        var panel = PanelManager.Instance.GetPanel<SelectCatPanel>();

        if (panel != null) {
            if (HouseController.Instance.StateMachine.IsState(typeof(CatSelectionState))) {
                HouseController.Instance.StateMachine.GetCurrentState().Exit();
            }

            // In tutorial mode cancel is disabled, so the player must pick the forced cat.
            panel.SetCancelEnabled(!tutorialMode);
            panel.SetCatSelectionDelegate(new SelectCatPanel.CatSelectionDelegate((selected) => {
                // The list is computed again here rather than reused. KittiesWithoutTreats can
                // clear completed treats as a side effect.
                foreach (KittyController kitty in KittiesWithoutTreats(HouseController.Instance.CurrentRoom)) {
                    kitty.HideTreatsMenu();
                }

                // Only a cat in the current room is accepted. A null selection, or a cat from
                // another room, clears the selected treat, restores the HUD and allows a new give.
                // Example: picking a cat in room B while room A is current resets instead of
                // spawning.
                if (selected != null && selected.Room == HouseController.Instance.CurrentRoom) {
                    PlayerKitties.Instance.SelectedKitty = selected.Attributes;
                    SpawnTreat(treat);
                } else {
                    // reset if player selected a cat from the other room
                    OnCancelled();
                    givingTreat = false;
                }

                // Reached on both branches, so furniture editing is unlocked however selection
                // ends.
                ItemPlacement.Instance.LockFurnitureEditing = false;
            }));

            panel.Show();
        }
    }

    /// <summary>
    /// Resets the previous state of the manager when a cancel occurs
    /// </summary>
    public void OnCancelled() {
        // Clears the player's pending treat and shows the HUD again. Callers clear givingTreat
        // themselves.
        PlayerTreats.Instance.SelectedTreat = null;
        SetHUDButtonsVisible(true);
    }

    /// <summary>
    /// Generates a list with current rooms's kitties filtered and returns the ones without treats
    /// </summary>
    public System.Collections.Generic.List<KittyController> KittiesWithoutTreats(RoomManager room) {
        System.Collections.Generic.List<KittyController> filteredKitties = new System.Collections.Generic.List<KittyController>();        

        // In tutorial mode the room argument is not consulted. The list holds at most the one
        // forced cat, searched for across all rooms.
        if (tutorialMode) {
            // for tutorial forced cat option
            CustomKittyAttributes attr;
            if (targetTreatCat == "LAST_COMMON") {
                attr = PlayerKitties.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
            } else {
                attr = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == targetTreatCat);
            }

            if (attr != null) {
                GameObject catObject = HouseController.Instance.FindCatInRooms(attr.catId);
                if (catObject != null)
                    filteredKitties.Add(catObject.GetComponent<KittyController>());
            }
        } else {
            // collect list of kitties that don't have treats
            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom) {
                if (kitty == null)
                    continue;

                // A cat qualifies if it has no treat id, or if its treat is complete. In the
                // second case ClearTreat runs here, so this query also changes the cat's
                // attributes. Example: a cat whose treat is finished is cleared and listed; a cat
                // mid-treat is left out.
                if (string.IsNullOrEmpty(kitty.Attributes.treatId)) {
                    filteredKitties.Add(kitty);
                }
                // remove old treat from cat once it is complete
                else if (kitty.Attributes.IsTreatComplete() && !string.IsNullOrEmpty(kitty.Attributes.treatId)) {
                    kitty.Attributes.ClearTreat();
                    filteredKitties.Add(kitty);
                }
            }
        }

        return filteredKitties;
    }

    #endregion

    #region Spawn treat

    /// <summary>
    /// Spawns the given treat for the selected cat
    /// </summary>
    private void SpawnTreat(TreatItem treat, bool forceGive = false) {
        // These resets come before any early return. A null treat or a missing prefab entry still
        // leaves the HUD visible, furniture editable and givingTreat cleared.
        SetHUDButtonsVisible(true);

        ItemPlacement.Instance.LockFurnitureEditing = false;
        givingTreat = false;

        if (treat == null)
            return;

        // get the model and set a random treat
        TreatObject? obj = GetTreatObjectWithKey(treat.TreatId);

        // Nothing spawns when the treat id has no entry in treatObjects.
        if (obj != null) {
            // jude in tutorial
            if (tutorialMode && HouseController.Instance.FindJudeInTutorialRoom() != null) {
                GameObject judeGO = HouseController.Instance.FindJudeInTutorialRoom().gameObject;

                if (judeGO != null) {
                    AddTreatToRoom(ref judeGO, treat, (TreatObject)obj);
                }
            }
            // regular cat
            else {
                GameObject catGO = HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.SelectedKitty.catId);

                if (catGO != null) {
                    // The cat is already walking to or playing a treat. With forceGive, the path
                    // used by GiveTreatsAll, the busy cat is simply skipped. Otherwise the
                    // selected treat is cleared, a kitty camera returns to the room view, and
                    // GiveTreat runs again after 0.4 s, branching on whatever camera type is
                    // current then.
                    if (InTreatAnimation(catGO.GetComponent<KittyController>())) {
                        if (forceGive) return; 

                        PlayerTreats.Instance.SelectedTreat = null;

                        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty) {
                            MasterCamera.Instance.ReturnToRoom();
                        }

                        if (isActiveAndEnabled) {
                            StartCoroutine(GiveTreatIE(treat));
                        }
                        
                        return;
                    }else{
                        AddTreatToRoom(ref catGO, treat, (TreatObject)obj);

                        // save treat id on cat json and remove item from pool
                        CustomKittyAttributes selectedCat = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == PlayerKitties.Instance.SelectedKitty.catId);
                        if(selectedCat!=null){
                            // The cat is found by catId in the collection, and treatIdx is stored
                            // with the treat so the recorded variant matches the spawned prefab.
                            // Cats are saved immediately.
                            selectedCat.SetTreat(treat, treatIdx);
                            PlayerKitties.Instance.SaveCats();
                        }
                    }
                }
            }
        }
    }

    System.Collections.IEnumerator GiveTreatIE(TreatItem treat) {
        if (treat == null)
            yield break;

        // SpawnTreat has already cleared givingTreat, so this delayed GiveTreat call is not
        // blocked by the guard.
        yield return new WaitForSeconds(.4f);
        GiveTreat(treat);
    }

    #endregion

    #region Give treat

    public void GiveTreat(TreatItem treat) {

        // Ignore if giving treat
        if (givingTreat) {
            return;
        }

        if (treat == null) {
            return;
        }

        // Set before the prefab lookup; the missing-prefab path clears it again so later gives
        // still work.
        givingTreat = true;

        // set selected treat
        PlayerTreats.Instance.SelectedTreat = treat;

        TreatObject? obj = GetTreatObjectWithKey(treat.TreatId);
        if (obj == null) {
            givingTreat = false;
            return;
        }

        // select prefab treat randomly
        treatIdx = UnityEngine.Random.Range(0, ((TreatObject)obj).items.Length);
        // The HUD is hidden only after a variant is chosen. Integer Random.Range excludes its max,
        // so three variants give treatIdx 0, 1 or 2. SpawnTreat or OnCancelled shows the HUD
        // again.
        SetHUDButtonsVisible(false);

        // The camera type decides how much choosing is left. Pan needs a room and then a cat, room
        // needs a cat, and kitty view spawns for the already selected cat.
        switch (MasterCamera.Instance.CurrentCamType) {
            case CameraNode.CameraNodeTypes.Pan:
                SelectRoom(treat);
                break;
            case CameraNode.CameraNodeTypes.Room:
                SelectCat(treat);
                break;
            case CameraNode.CameraNodeTypes.Kitty:
                SpawnTreat(treat);
                break;
        }
    }

    /// <summary>
    /// Gives this treat to each cat in the current room that has none. t is the player's stock
    /// entry and is checked before giving.
    /// </summary>
    public void GiveTreatsAll(Treat t, TreatItem treat) {

        if (treat == null || t == null) {
            return;
        }

        RoomManager room = HouseController.Instance.CurrentRoom;

        if (room == null) {
            return;
        }

        System.Collections.Generic.List<KittyController> kittiesInRoom = room.RoomKitties.KittiesInRoom;

        // set selected treat
        PlayerTreats.Instance.SelectedTreat = treat;

        TreatObject? obj = GetTreatObjectWithKey(treat.TreatId);
        if (obj == null) {
            return;
        }

        // select prefab treat randomly
        treatIdx = UnityEngine.Random.Range(0, ((TreatObject)obj).items.Length);

        // If the stock amount is not greater than the value from CheckForBuffs, the store opens on
        // the treats category instead. Example: amount 2 against 3 opens the store; amount 5
        // against 3 gives.
        if (t.amount <= room.RoomInfoPanel.CheckForBuffs()) {
            StorePanel p = PanelManager.Instance.GetPanel<StorePanel>();

            if (p != null) {
                p.ShowWithCategory(StorePanel.Categories.Treats);
            }
        } else {
            // Each qualifying cat becomes SelectedKitty in turn because SpawnTreat reads the
            // target from there. All of them get the one treatIdx picked above, and forceGive
            // makes busy cats skip rather than retry.
            foreach (KittyController kitty in kittiesInRoom) {
                if (kitty == null) {
                    continue;
                }

                if (t != null && !kitty.Attributes.HasTreat) {
                    // override active kitty to keep working with other code
                    PlayerKitties.Instance.SelectedKitty = kitty.Attributes;
                    SpawnTreat(treat, true);
                }
            }
        }
    }

    private void SelectRoom(TreatItem treat) {
        if (treat == null)
            return;

        RoomSelectorPanel panel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();

        if (panel != null) {
            // On confirm the camera enters the chosen room at end of frame and cat selection
            // starts in the same call. On cancel, the selected treat, HUD and givingTreat are
            // reset.
            panel.ConfigureForTreats();
            panel.SetConfirmDelegate(new RoomSelectorPanel.OnConfirmDelegate((room) => {
                // The coroutine is started on MasterCamera, so it belongs to that object rather
                // than to this manager.
                MasterCamera.Instance.StartCoroutine(SetCamNode(room));
                SelectCat(treat);
            }), () => {
                OnCancelled();
                givingTreat = false;
            });
        }
    }

    private System.Collections.IEnumerator SetCamNode(RoomManager room) {
        // wait 1 frame for another rendering layer to kick in
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterRoomCam(room, false);
    }

    /// <summary>
    /// Adds a treat component as well as a randomly generated prefab GO to the provided kitty
    /// </summary>
    private void AddTreatToRoom(ref GameObject kittyGO, TreatItem treat, TreatObject obj) {
        // ignore if null components were given
        if (kittyGO == null || treat == null) {
            return;
        }

        // get kitty
        KittyController kitty = kittyGO.GetComponent<KittyController>();

        if (kitty == null) {
            return;
        }

        // force rotation in FTU cases when tutorial is spawned
        if (forceRotation) {
            // The inverse of identity is identity, so this resets the cat to no rotation.
            kitty.transform.rotation = Quaternion.Inverse(Quaternion.identity);
        }

        forceRotation = false;

        var pos = kitty.transform.position;
        // in cases when a cat is getting a treat while running away from player, move it in a forward direction, else ignore
        bool traditional = !(kitty.CurrentAction == KittyController.CurrentActions.RunningPropAnim);

        // Normally the treat lands one unit ahead of the cat. During a prop run the position is
        // offset along the cat's forward axis by minus the Treat_Entry child's local z.
        if (traditional) {
            pos += kitty.transform.forward;
        } else {
			// move treat to idle position so it won't collide with any other objects
			pos -= kitty.transform.forward*treatsTransitionPoints.transform.Find("Treat_Entry").localPosition.z;
        }

        // instantiate treat and set it as a child of the cat
        var packet = Resources.Load<GameObject>("Prefabs/Treats/" + obj.items[treatIdx]);
        // Only the cat's yaw is kept, so the treat stands upright even if the cat is tilted.
        var cat_vector = kitty.transform.eulerAngles;
        cat_vector.z = cat_vector.x = 0;
        var t = Instantiate(packet, pos, Quaternion.Euler(cat_vector));
        // set ground height on instantiated treat
        pos = t.transform.position;
        // The height snaps to the ground of the current room, not to the cat's own height.
        pos.y = HouseController.Instance.CurrentRoom.GroundHeight();
        t.transform.position = pos;

        // The loaded prefab must carry a KittyTreat; TreatID links the placed object back to this
        // treat item.
        KittyTreat treatComp = t.GetComponent<KittyTreat>();

        // set treat's balue
        treatComp.TreatID = treat.TreatId;

        // Quest progress is reported on every give, with an extra trigger when the cat's id equals
        // BootsIdentifier.
        FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveCatTreat);

        if (kitty.Attributes.catId == PlayerKitties.Instance.BootsIdentifier) {
            FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveBootsTreat);
        }

        // trigger moment for giving new treat
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.GiveTreat);

        // The cat starts moving to the treat only after the quest and story-moment triggers have
        // fired.
        kitty.MoveToTreat(treatComp, true);

        // Stock is spent only in free play or after the first-time flow, so treats given during
        // the scripted sequence cost nothing. The decrement is saved at once.
        if (StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU()) {
            Treat t2 = PlayerTreats.Instance.GetTreat(treat.TreatId);

            if (t2 != null) {
                t2.amount--;
                PlayerTreats.Instance.SaveTreats();
            }
        }
    }

    /// <summary>
    /// A cat counts as busy while walking to a treat or running the treat animation; a null cat is
    /// never busy.
    /// </summary>
    public bool InTreatAnimation(KittyController kitty) {        
        return kitty != null &&
               (kitty.CurrentAction == KittyController.CurrentActions.WalkingToTreat ||
               kitty.CurrentAction == KittyController.CurrentActions.RunningTreatAnim);
    }

    #endregion

    #region Interface buttons

    private void SetHUDButtonsVisible(bool visible) {
        // hide all panels while selecting a cat
        if (!tutorialMode) {
            HUDPanel panel = PanelManager.Instance.GetPanel<HUDPanel>();

            if (panel != null) {
                panel.SetCurrencyButtonsEnabled(visible);

                if (visible) {
                    panel.ShowButtons(true);
                } else {
                    panel.HideButtons(true);
                }
            }

            // The quest UI uses the same flag for both arguments and is toggled whether or not the
            // HUD panel was found.
            PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(visible, visible);
        }
    }

    #endregion

    #endregion

    #region Tutorial control

    /// <summary>
    /// Until ReturnToNormal is called, only the target cat is offered, cancel is disabled and the
    /// HUD is not toggled. SpawnTreat may route to the tutorial target.
    /// </summary>
    public void ConfigureForFTU(string targetTreatCat, bool forceRotation = false) {
        this.targetTreatCat = targetTreatCat;
        this.forceRotation = forceRotation;

        // turn treat on for cat on tutorial mode
        tutorialMode = true;
    }

    public void ReturnToNormal() {
        tutorialMode = false;
    }

    #endregion

    #region Debug

    /// <summary>
    /// Static, so no instance state is needed. It does nothing when DebugMenu has no instance at
    /// Awake time.
    /// </summary>
    private static void ConfigureDebugOptions(string prefix = "TreatsManager_") {
        if (DebugMenu.Instance == null)
            return;

        DebugMenu.Instance.SetFunction(prefix + "ClearAllTreats", "Clear All Treats", () => {
            ClearAllTreats();
        });
    }

    /// <summary>
    /// Clears the treat on every non-null cat in the collection without calling SaveCats.
    /// </summary>
    private static void ClearAllTreats() {
        foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollection) {
            if (kitty != null) {
                kitty.ClearTreat();
            }
        }

        MKLog.Log("Clear Treats called");
    }

    #endregion
}
