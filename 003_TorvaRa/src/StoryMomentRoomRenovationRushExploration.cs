/*
 * Guides the player to speed up an exploration already running at a reward location, and forces
 * the rewards that exploration returns. If no cat is exploring there, PrepareMoment gives the
 * forced hardware directly and completes at once. Otherwise it forces the next rewards, can lock
 * the map and hardware purchase, and shows dialogue after a short realtime delay. DialogueShown
 * then picks a forced rush, a soft rush whose tap hand follows the map panel being shown or
 * hidden, or a plain map. Hiding the exploration panel completes the moment and triggers the
 * rewards moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KittyKeeper.IAP;

[CreateAssetMenu (fileName = "StoryMomentRoomRenovationRushExploration.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationRushExploration")]
public class StoryMomentRoomRenovationRushExploration : StoryMoment
{
	[SerializeField] string targetRoomNumber;

	[SerializeField, Header ("Dialogue")] DialoguePanel.DialogueCharacters dialogueCharacter;
	[SerializeField] DialogueComponent[] dialogueComponent;

	[SerializeField, Header ("Location")] LocationItem rewardLocation;

	[SerializeField, Header ("Properties")] bool forceShowMapPanelOnStart;
	[SerializeField] bool forceRush = true;
	[SerializeField] bool softHandHold = true;
	[SerializeField] bool lockHardwarePurchase;

	[SerializeField, Header("Forced rewards")] List<BaseReward> forcedRewards;
	[SerializeField] HardwareReward forcedHardwareReward;

	[SerializeField] string forceRoomSelectionRoom = string.Empty;

	TutorialHand tutorialHandSoft;
	MapPanel mapPanel;
	MapZoomedView zoomedLocation;

	/// <summary>
	/// The map panel is looked up on first access and cached; while the cache is null, each access
	/// repeats the lookup.
	/// </summary>
	MapPanel MapPanelRef
	{
		get
		{
			if (mapPanel == null)
				mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
			return mapPanel;
		}
	}

	MapZoomedView ZoomedLocation
	{
		get
		{
			if (zoomedLocation == null)
				zoomedLocation = MapManager.Instance.ZoomedLocation;
			return zoomedLocation;
		}
	}

	/// <summary>
	/// Waits in realtime, so a paused timescale does not stall it; PrepareMoment passes 0.1 seconds
	/// instead of the 2-second default.
	/// </summary>
	IEnumerator RunIE (float delay = 2)
	{
		yield return new WaitForSecondsRealtime (delay);

		PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue (dialogueCharacter, dialogueComponent, DialogueShown);
	}
	void DialogueShown()
	{
		if (forceRush)
		{
			MapPanelRef.ForceRush ();
            ZoomedLocation.SetVisitButtonLocked(true);
		}		
		else if (softHandHold)
		{
            MapPanelRef.SoftRush(rewardLocation);
            // If the map panel is not active, the hidden handler is called directly so the soft
            // hand points at the HUD map button straight away.
            if (!MapPanelRef.gameObject.activeInHierarchy)
                OnPanelHidden(MapPanelRef);

            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
			PanelManager.Instance.onPanelHidden += OnPanelHidden;
            PanelManager.Instance.onPanelShown -= OnPanelShown;
            PanelManager.Instance.onPanelShown += OnPanelShown;
		}
		else
			MapPanelRef.ReturnToNormal ();
	}

	void OnPanelShown(Panel panel)
	{
		if (panel is MapPanel)
		{
            SetSoftHand(null);
            (panel as MapPanel).SoftRush(rewardLocation);
			// This delegate lets ZoomViewDelegate restore the soft rush when the zoomed view
			// closes.
			ZoomedLocation.SetZoomedViewDelegate (ZoomViewDelegate);
		}
	}

	void OnPanelHidden (Panel panel)
	{
		if (panel is MapPanel)
            SetSoftHand(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Map));

		if (panel is ExplorationPanel)
		{
			TriggerComplete ();
			MapPanelRef.ReturnToNormal ();
			MapPanelRef.Hide();
		}
	}

	void ZoomViewDelegate (bool shown)
	{
		// Closing the zoomed view clears the delegate and replays OnPanelShown, which applies the
		// soft rush to the map again.
		if (shown == false)
		{
			ZoomedLocation.SetZoomedViewDelegate (null);
			OnPanelShown (MapPanelRef);
		}
	}

	void SetSoftHand (RectTransform target, float delay = 2.2f)
	{
		// Existing UI hands are cleared first; with a null target, no new hand is placed.
		PawManager.Instance.CleanupUIHands (true);
		tutorialHandSoft = null;
        if (target != null)
        {
            tutorialHandSoft = PawManager.Instance.PlayTapHandOnUI(target, 0.3f, 1);
            tutorialHandSoft.LoopDelay = delay;
        }
	}

	public override bool IsUIMoment ()
	{
		return false;
	}


    List<BaseReward> ForcedExplorationRewards()
    {
        List<BaseReward> rewards = new List<BaseReward>();
        if (forcedRewards != null)
            rewards.AddRange(forcedRewards);
        if (forcedHardwareReward != null)
            rewards.Add(forcedHardwareReward);

        return rewards;
    }

    int ExploringCatsCountForLocation(LocationItem location)
    {
        if (location == null)
            return 0;

		return ExplorationManager.Instance.GetExploringCatsForLocation(location).Count;
    }

    public override void PrepareMoment (bool firstMomentAfterRestart = false)
	{
		if (prepared)
			return;

		base.PrepareMoment ();

        if (ExploringCatsCountForLocation(rewardLocation) == 0)
        {
            // When no cat is exploring the reward location, the forced hardware is given straight
            // to the player and the moment ends; forcedHardwareReward has to be assigned for this
            // path.
            HardwareManager.Instance.AddHardware(forcedHardwareReward.Hardware, forcedHardwareReward.GetReward().amount);
            TriggerComplete();
            return;
        }
            
        if (forceRush)
        {
            MapPanelRef.LockAll(false);
        }

        ExplorationManager.Instance.ForceNextRewards(ForcedExplorationRewards());

        if (lockHardwarePurchase)
        {
            RenovatePanel renovatePanel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
            if (renovatePanel != null)
                renovatePanel.LockHardwarePurchase(true);
        }

		if (forceShowMapPanelOnStart)
			MapPanelRef.Show();

		StoryMomentManager.Instance.StartCoroutine(RunIE(0.1f));
	}

	public override void TriggerMoment ()
	{
		base.TriggerMoment ();
	}

	protected override void TriggerComplete ()
	{
		// Completion is reported before the handlers are detached, and the final trigger starts
		// the rewards moment in the current group.
		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup (this);
		base.TriggerComplete ();

		ZoomedLocation.SetVisitButtonLocked (false);

		ZoomedLocation.SetZoomedViewDelegate (null);
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelShown -= OnPanelShown;

		SetSoftHand (null);

		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup (StoryMomentManager.MomentTriggers.RR5_Rewards);
	}

	public override void SetReminder ()
	{
		base.SetReminder ();
	}
}
