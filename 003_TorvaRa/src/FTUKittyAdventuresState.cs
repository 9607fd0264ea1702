using TorvaRa;
using UnityEngine;

/// <summary>
/// Handles the first time sequence of moments regarding Kitty Adventures
/// </summary>
public class FTUKittyAdventuresState : State {
	
	#region Constructurse
	public FTUKittyAdventuresState() { }
	#endregion

    #region Public properties
    /// <summary>
    /// Returns whether or not the story moment for the kitty adventures has been shown
    /// </summary>
    /// <value><c>true</c> if can introduce kitty adventures; otherwise, <c>false</c>.</value>
    bool CanIntroduceKittyAdventures {
        get {
            // Also rechecks completion, so no trigger fires after it finishes.
            return !KittyAdventuresManager.IsKittyAdventuresDisabled && 
                   KittyAdventuresManager.Instance.CanKittyAdventuresBeIntroduced &&
                   !StoryMomentManager.Instance.HasCompletedKittyAdventures;               
        }
    }
    #endregion
    
    #region Private methods

    /// <summary>
    /// Checks that all conditions are met to allow Kitty Adventures.
    /// If so, it triggers the story moment 
    /// </summary>
    void TryIntroducingKittyAdventures() {
        //Only trigger when no story moment is being processed
        if (BetterSingleton<PlayerLevel>.Instance.LevelUpPanelShown && !house.IsProcessing(true) && !StoryMomentManager.Instance.ContinueCurrentGroup(true)) {
            //Trigger the moment group
            StoryMomentManager.Instance.TriggerGroup(StoryMomentManager.MomentGroupTriggers.KittyAdventures, true);
            // The group is triggered first so that the moment can start on it.
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KA1_Introduction, true);
        }
    }
    #endregion
    
    #region State methods
    public override void Execute() {
    
        //If the player has completed the kitty adventures story moment, exit
        if (StoryMomentManager.Instance.HasCompletedKittyAdventures) {
            Exit();
            return;
        }

        //If the player qualifies for kityt adventures, introduce it
        if (CanIntroduceKittyAdventures) {
            TryIntroducingKittyAdventures();        
        }
    }

    public override void Exit() {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
    #endregion
}
