/*
 * A story moment that guides the player to unlock a room. Preparation waits until no item edit
 * mode is active. It then locks the renovate panel, moves the camera to the target room and puts a
 * non-hero kitty's name into the dialogue. Triggering waits two seconds and checks readiness. If
 * ready, it plays the main dialogue and then unlocks the close button with a pulse and a hand. If
 * not, it plays the waiting dialogue, shortens one exploring kitty's return and polls until it can
 * reopen the renovate panel.
 */
using TorvaRa;
using TorvaRa.Quests;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentUnlockRoomThree")]
public class StoryMomentTryUnlockRoom : StoryMoment
{
    [SerializeField] private DialogueComponent[] dialogueComponent;
    /// <summary>
    /// Copy of dialogueComponent made in WaitForSafeStart. Both the keyword replacement and the
    /// dialogue shown on trigger use this array.
    /// </summary>
    private DialogueComponent[] dialogueComponentsEditable;
    [SerializeField] private string targetRoom;
    [SerializeField] private string exploringKittyRoom;
    [SerializeField] private DialogueComponent[] waitRequiredDialogue;
    [SerializeField] private bool forceFreeExploring;

    /// <summary>
    /// Looked up by name on first use, then cached by GetFirstExploringCat and
    /// ReadyToProceedToExploration.
    /// </summary>
    private LocationItem waverlyPark;
    private LocationItem downtown;

    public override bool IsUIMoment()
    {
        return false;
    }


    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
        {
            return;
        }
        base.PrepareMoment(false);
        StoryMomentManager.Instance.StartCoroutine(WaitForSafeStart());
    }


    private IEnumerator WaitForSafeStart()
    {
        // Polled once per frame, so the panel locks and camera moves below never start while an
        // item edit is in progress.
        while (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
        {
            yield return null;
        }

        dialogueComponentsEditable = dialogueComponent.ToArray();
        RenovatePanel renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();
        renovatePanel.LockClose(true);
        renovatePanel.LockHardwarePurchase(true);

        RoomManager exploringKittyRoomManager = HouseController.Instance.GetRoom(exploringKittyRoom);
        RoomManager targetRoomManager = HouseController.Instance.GetRoom(targetRoom);
        MasterCamera.Instance.ReturnToPan(false);
        MasterCamera.Instance.SetPassiveCamPosition(targetRoomManager.RoomCameraNode.cameraPosition.position, false);
        targetRoomManager.RenovateInfo.PulseMainImage(true);

        KittyController targetCat = null;
        // Find a kitty in the exploring kitty room that isn't the hero kitty.
        foreach (KittyController kitty in exploringKittyRoomManager.RoomKitties.KittiesInRoom)
        {
            if (!kitty.IsHeroCat)
            {
                targetCat = kitty;
                break;
            }
        }

        if (targetCat != null)
        {
            // Only the first dialogue entry gets the replacement.
            dialogueComponentsEditable[0].AddKeywords(new Translation.KeyWordReplacement
                { key = "[CatName]", value = targetCat.Attributes.Name });
        }
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        // Waits two real-time seconds. The dialogue it shows reads dialogueComponentsEditable,
        // which WaitForSafeStart fills only after edit mode ends.
        StoryMomentManager.Instance.StartCoroutine(ShowDialogue(2));
    }


    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }


    private IEnumerator ShowDialogue(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        
        if(ReadyToProceedToExploration())
        {
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,
                dialogueComponentsEditable, DialogueComplete);
            if (forceFreeExploring)
            {
                // Set only on the ready path and only when forceFreeExploring is on; nothing here
                // clears it.
                PanelManager.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;
            }
        }
        else
        {
            // Not ready: when the waiting dialogue closes, the renovate panel is hidden, one
            // exploring kitty's return is moved up, and WaitForReadyness takes over. This path
            // does not call TriggerComplete.
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,
                waitRequiredDialogue, 
                delegate 
                {
                    PanelManager.Instance.GetPanel<RenovatePanel>().Hide();
                    // Set a slightly earlier expected return time to ensure the kitty has returned by the time the player can advance.
                    CustomKittyAttributes kitty = GetFirstExploringCat();
                    if (kitty != null)
                    {
                        kitty.explorationReturn = System.DateTime.Now.AddSeconds(5);
                    }

                    StoryMomentManager.Instance.StartCoroutine(WaitForReadyness());
                }
                ); 
        }
    }


    // For when we wait until later to proceed.
    private IEnumerator WaitForReadyness()
    {
        // Checked every half second of scaled time. The renovate panel reopens only once readiness
        // holds, no edit mode or room selection is active, and no panel is open.
        while (!ReadyToProceedToExploration() || 
            ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None || 
            RoomSelectionManager.Instance.IsSelectingRoom || 
            PanelManager.Instance.GetActivePanel() != null)
        {
            yield return new WaitForSeconds(0.5f);
        }
        MKLog.Log("Wait complete, showing.");
        RenovatePanel renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();
        renovatePanel.Configure(HouseController.Instance.GetRoom(targetRoom));
        renovatePanel.Show();
    }


    private void DialogueComplete()
    {
        // DelayCloseHand runs on CoroutineHelper and does its panel work a frame later, after
        // TriggerComplete has already run.
        CoroutineHelper.Instance.StartCoroutine(DelayCloseHand());
        TriggerComplete();
    }


    // Delay done because we don't want the close to pulse, take a picture, and then pulse again.
    private IEnumerator DelayCloseHand()
    {
        yield return null;
        RenovatePanel renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();

        renovatePanel.LockClose(false);
        renovatePanel.PulseClose();
        renovatePanel.ShowCloseHand();
    }
    
    
    /// <summary>
    /// Returns the first kitty exploring Waverly Park. If none are there, it returns the first
    /// kitty exploring Downtown, or null when both lists are empty.
    /// </summary>
    private CustomKittyAttributes GetFirstExploringCat()
    {
        waverlyPark = waverlyPark ?? LocationManager.Instance.GetLocationWithName("Waverly Park");
        List<CustomKittyAttributes> exploring = ExplorationManager.Instance.GetExploringCatsForLocation(waverlyPark);
        if(exploring.Count == 0)
        {
            downtown = downtown ?? LocationManager.Instance.GetLocationWithName("Downtown");
            exploring = ExplorationManager.Instance.GetExploringCatsForLocation(downtown);
        }
        if(exploring.Count > 0)
        {
            return exploring[0];
        }

        return null;
    }


    /// <summary>
    /// Ready when either location has two or fewer exploring kitties and at least one common or
    /// rare kitty is at home. Example: park 3, downtown 2 and one common kitty at home gives true;
    /// park 3 and downtown 3 give false whatever the home count.
    /// </summary>
    private bool ReadyToProceedToExploration()
    {
        waverlyPark = waverlyPark ?? LocationManager.Instance.GetLocationWithName("Waverly Park");
        downtown = downtown ?? LocationManager.Instance.GetLocationWithName("Downtown");
        int waverlyParkCount = ExplorationManager.Instance.GetExploringCatsForLocation(waverlyPark).Count;
        int downtownCatCount = ExplorationManager.Instance.GetExploringCatsForLocation(downtown).Count;

        return ((waverlyParkCount <= 2 || downtownCatCount <= 2)) && 
            (BetterSingleton<PlayerKitties>.Instance.GetHomeCount(KittyController.Rarity.Common) + BetterSingleton<PlayerKitties>.Instance.GetHomeCount(KittyController.Rarity.Rare)) > 0;
    }
}
