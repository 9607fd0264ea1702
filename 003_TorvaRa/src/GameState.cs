/*
 * Main gameplay state. Entering it rebuilds the FTU state machine from its waiting state. Each
 * update checks giveaway cats and then special events; when the event check reports true, the rest
 * of that update is skipped. Otherwise it resets kitty chests when they can be gathered, drives
 * the FTU machine, and may open the Lucky Spin panel once a day.
 */
using System;
using UnityEngine;
using TorvaRa;

public class GameState : State {
    float time;
    bool hasUncompletedEvents = false;

    public GameState() { }

    public override void Enter() {
        // time starts from Time.time, not zero, so the PanelDelay test below counts seconds since
        // game start; entering at Time.time 120 already passes a delay of 5.
        time = Time.time;
        // A new machine on every entry restarts FTU sequencing from FTUWaitingState each time
        // gameplay resumes.
        house.FtuStateMachine = new StateMachine();
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }

    /// <summary>
    /// Checks the current story moment group.
    /// </summary>
    bool CurrentStoryMomentGroupActive(bool anytimeMoment) {
        StoryMomentGroup group = StoryMomentManager.Instance.CurrentGroup(anytimeMoment);
        // True only when a group exists and it currently has a moment.
        return group != null && group.GetCurrentMoment() != null;
    }

    public override void Execute() {
        house.CheckCatsFromGiveawayQuests(false);
        
        // Check Special Events
        hasUncompletedEvents = BetterSingleton<SpecialEventManager>.Instance.GetUncompletedEvent() != null;
        // Events are checked while the manager is enabled, or while an unfinished event remains
        // even if it is disabled.
        if (!SpecialEventManager.IsSpecialEventManagerDisabled || hasUncompletedEvents) {
            if (BetterSingleton<SpecialEventManager>.Instance.CheckEvents(
                    specialEvent => {
                        Debug.Log("Showing Event Introduction");
                        if (specialEvent != null) {
                            // A non-null event's introduction is played as an anytime story
                            // moment.
                            StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(specialEvent.AnyTimeMomentTrigger);
                        }
                        return true;
                    }, 
                    specialEvent => {
                        Debug.Log("Showing Event Ended Panel");
                        return true;
                    })) {
                // A true result from CheckEvents ends this update early, so the chests, FTU and
                // lucky spin work waits for a later frame.
                return;
            }
        }

        // The map panel's chest cells are refreshed right after the reset so they match the new
        // chest state.
        if (KittyChestsManager.Instance.CanGatherChests()) {
            KittyChestsManager.Instance.ResetChests();
            MapPanel panel = PanelManager.Instance.GetPanel<MapPanel>();
            panel.UpdateChestCells();
        }

        if (house.FtuStateMachine != null) {
            house.FtuStateMachine.Update();
        }

        CheckLuckySpinAvailability();

        time += Time.deltaTime;
        LuckySpinManager.Instance.CheckForFreeSpin();
    }

    void CheckLuckySpinAvailability()
    {
        // The panel is only considered after the lucky spin FTU is complete and no house action is
        // running.
        if (StoryMomentManager.Instance.HasCompletedLuckySpin && !house.IsProcessingAction)
        {
            int 
                spinCount = LuckySpinManager.Instance.SpinCount, 
                maxSpinCount = PlayerDataManager.Instance.LuckySpin.MaxSpinCount;
      
            // No panel when spins are at the cap; for example, 3 held with a maximum of 3 returns
            // here.
            if (spinCount >= maxSpinCount) {
                return;
            }
        
            // At least a full day must pass since the last check; a check 20 hours ago gives
            // TotalDays of about 0.83 and returns.
            TimeSpan span = DateTime.Now - DataController.Instance.LuckySpinLastCheckDate;
            if (span.TotalDays < 1) {
                return;
            }
            
            if (time >= PlayerDataManager.Instance.LuckySpin.PanelDelay) {
                PanelManager.Instance.ShowPanel(typeof(LuckySpinPanel), false);
                // Storing now as the check date blocks the panel for the next 24 hours through the
                // test above.
                DataController.Instance.LuckySpinLastCheckDate.Value = DateTime.Now;
            }
        }
    }
}
