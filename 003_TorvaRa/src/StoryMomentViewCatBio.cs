using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentViewCatBio")]
public class StoryMomentViewCatBio : StoryMoment
{
    public enum ProfilePanelForceActions
    {
        AddToHome,
        AddToCollection,
    }

    // SERIALIZED PROPERTIES
    [SerializeField] private DialoguePanel.Expressions[] expressions;
    [SerializeField] private DialogueComponent[] dialogue;
    [SerializeField] private string roomId;
    [SerializeField] private ProfilePanelForceActions profilePanelAction;
    [SerializeField] private bool forceRandomName;
    /// <summary>
    /// Realtime seconds waited after the name panel hides; zero or less skips the wait.
    /// </summary>
    [SerializeField] private float completeDelayTime = 0.5f;

    /// <summary>
    /// Empty means room selection is not limited to a single room.
    /// </summary>
    [SerializeField] private string forceRoomSelectionRoom = string.Empty;

    // BACKING FIELDS
    private RoomManager targetRoom;
    private KittyController targetCat;
    private bool triggered;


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

        HUDPanel panel = PanelManager.Instance.GetPanel<HUDPanel>();
        // All HUD buttons stay locked until the delayed completion unlocks them.
        panel.LockButtons(panel.AllButtons());

        ProfilePanel profilePanel = (ProfilePanel)PanelManager.Instance.GetPanel(typeof(ProfilePanel));
        profilePanel.LockClose();
        // The profile panel calls back when opened; the dialogue is scheduled from there, not from
        // here.
        profilePanel.SetOpenDelegate(ShowPopupAfterDelay);

        if (!string.IsNullOrEmpty(forceRoomSelectionRoom))
        {
            // Looks up the room by roomId directly, as targetRoom is only set in the else branch below.
            HouseController.Instance.CurrentRoom = HouseController.Instance.GetRoom(roomId);
            RoomSelectionManager.Instance.ForceSingleRoomID = forceRoomSelectionRoom;
        }

        // After a restart the visiting panel is rebuilt in FTU form instead of looking up the room
        // and cat.
        if (firstMomentAfterRestart)
        {
            VisitingPanel visitingPanel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
            visitingPanel.PrepareForFTU();
            visitingPanel.Show();
        }
        else
        {
            targetRoom = HouseController.Instance.GetRoom(roomId);
            // The last cat in the room is taken as the target; an empty room makes this index -1
            // and throws.
            targetCat = targetRoom.RoomKitties.KittiesInRoom[targetRoom.RoomKitties.KittiesInRoom.Count - 1];
        }
    }


    public void ShowPopupAfterDelay()
    {
        StoryMomentManager.Instance.StartCoroutine(ShowPopupAfterTime());
    }


    private IEnumerator ShowPopupAfterTime()
    {
        // Slow down the first dialogue in this game, because it immediately proceeds the previous dialogue.
        if(dialogue != null && dialogue.Length > 0)
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }
        else
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }

        // Ensure there is dialogue to show here. If there's dialogue, use it, otherwise move straight to dialogue shown.
        if (dialogue != null && dialogue.Length > 0)
        {
            DialoguePanel panel = (DialoguePanel)PanelManager.Instance.GetPanel(typeof(DialoguePanel));
            panel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, DialogueShown);
        }
        else
        {
            DialogueShown();
        }
    }


    private void DialogueShown()
    {
        ProfilePanel profilePanel = (ProfilePanel)PanelManager.Instance.GetPanel(typeof(ProfilePanel));
        // IMPORTANT: BECAUSE A TARGET CAT MUST BE PROVIDED AS A KITTY INSTANCE AND NOT HAVE DEPENDENCIES, WE NEED TO ENSURE
        // THE CAT IS ADDED ELSEWHERE. THIS CAN BE FIXED BY MAKING A NON-INSTANCE CAT TARGET AND USING THE TUTORIALKITTY PREFAB.
        if (profilePanelAction == ProfilePanelForceActions.AddToCollection)
        {
            profilePanel.ForceAddToCollection();
        }
        if(profilePanelAction == ProfilePanelForceActions.AddToHome)
        {
            profilePanel.ForceAddToHouse();
        }

        if (forceRandomName)
        {
            NamePanel namePanel = (NamePanel)PanelManager.Instance.GetPanel(typeof(NamePanel));
            namePanel.ForceRandom();
        }
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        MKLog.Log("TriggerMoment called for cat bio view.", "magenta");
        // Completion is not reported here; it waits until the name panel is hidden.
        triggered = true;
        
        // Call on panel hidden to stall until the panel is closed and the player proceeds.
        PanelManager.Instance.onPanelHidden += OnPanelHidden;
    }


    private IEnumerator DelayCompleteIE()
    {
        MKLog.Log("Starting delay", "magenta");
        if (completeDelayTime > 0)
        {
            yield return new WaitForSecondsRealtime(completeDelayTime);
        }

        HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
        hud.UnlockButtons(hud.AllButtons());
        MKLog.Log("Delay complete, triggering complete.", "magenta");
        TriggerComplete();
    }


    private void OnPanelHidden(Panel panel)
    {
        // Only the name panel hiding counts; the handler unsubscribes so the delay starts once.
        if (panel is NamePanel)
        {
            MKLog.Log("Name panel hidden, starting delay.", "magenta");
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
            // Buttons are relocked for the delay window and unlocked again just before completion.
            hud.LockButtons(hud.AllButtons());
            StoryMomentManager.Instance.StartCoroutine(DelayCompleteIE());
        }
    }


    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        // Both the visiting and profile panels are returned to their normal behaviour when the
        // step ends.
        VisitingPanel panel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
        panel.ReturnToNormal();
        ProfilePanel profilePanel = (ProfilePanel)PanelManager.Instance.GetPanel(typeof(ProfilePanel));
        profilePanel.ReturnToNormal();
    }
}
