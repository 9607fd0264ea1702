/*
 * Runs one linear story group: an asset whose moments play in list order. Completion is stored per
 * moment, and the version the group last ran with is stored per group id. ContinueGroup checks
 * that stored version first. An older one either sends the game to a data-deletion scene or
 * back-fills completion. The group is then prepared and its current moment is fired with the
 * Instant trigger. Completing a moment records it, reports analytics and, through coroutines
 * hosted on StoryMomentManager, advances to the next moment and briefly locks input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using TorvaRa;
using TorvaRa.Networking.UserData;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

public abstract class StoryMomentGroup : StoryMomentGroupBase
{
    /// <summary>
    /// Version this group last ran with. It is rebuilt in each ContinueGroup under the key prefix
    /// plus groupId.
    /// </summary>
    private ObservablePrefInt lastRunGroupVersion;
    private const string lastRunGroupVersionPref = "Story_Moment_Group_Version_";

    /// <summary>
    /// Compared by StoryMomentManager.TriggerGroup to choose which group to start.
    /// </summary>
    [SerializeField] private StoryMomentManager.MomentGroupTriggers trigger;
    private bool prepared;

    /// <summary>
    /// Passed to StoryMomentManager.GroupComplete to choose which current-group id is cleared when
    /// this group finishes: the linear one or the anytime one.
    /// </summary>
    public bool IsAnyTimeMoment;

    /// <summary>
    /// Handles kept so MomentComplete can stop a pending auto-advance or input lock before starting
    /// new ones.
    /// </summary>
    private Coroutine autoTriggerIE;
    private Coroutine disableTouchIE;

    public StoryMomentManager.MomentGroupTriggers Trigger => trigger;

    public void ContinueGroup(bool firstMomentAfterRestart = false)
    {
        MKLog.Log("Continue Moment Group: " + groupId);
        
        // -99 is the fallback passed here, and PrepareVersionUpgrade treats -99 as a group that
        // has never run.
        lastRunGroupVersion =
            new ObservablePrefInt(lastRunGroupVersionPref + groupId, -99);
        // The upgrade runs only when the asset's versionNumber is newer than the stored one. If it
        // returns false, the data reset has begun and nothing else runs.
        if(versionNumber > lastRunGroupVersion && !PrepareVersionUpgrade())
        {
            return;
        }
        PrepareGroup();
        TriggerMoment(StoryMomentManager.MomentTriggers.Instant, firstMomentAfterRestart);
    }
    
    private IEnumerator LoadDeleteDataScene() {
        // Time is frozen first. The poll below uses real-time waits because scaled waits never
        // finish at a time scale of zero.
        Time.timeScale = 0;
        yield return new WaitForEndOfFrame();
       
        // The scene loads only once user data reports Idle, checked every tenth of a second.
        while (MKUserData.CurrentState != MKUserData.State.Idle) {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        MKLog.Log("DELETING ALL DATA. VERSION BELOW MIN VERSION NUMBER", "purple");
        SceneManager.LoadScene("DeleteDataScene", LoadSceneMode.Single);
    }
    

    private bool PrepareVersionUpgrade()
    {
        MKLog.Log("Current story moment group is upgrading to version : " + versionNumber);
        // A reset needs three things: a stored version (not -99), that version below
        // forceResetIfBelowVersionNumber, and the group not already complete. A first run
        // therefore never resets.
        if(lastRunGroupVersion != -99 && lastRunGroupVersion < forceResetIfBelowVersionNumber && !StoryMomentManager.Instance.IsGroupComplete(this))
        {
            CoroutineHelper.Instance.StartCoroutine(LoadDeleteDataScene());
            return false;

        }
        bool wasComplete = false;
        // Walks from the last moment back, and once a completed moment is seen, every earlier
        // moment is marked complete. With moments A, B, C and only B complete, A becomes complete
        // and C stays open, so the group resumes at C.
        for(int i = storyMoments.Count - 1; i >= 0; i--)
        {
            if (wasComplete)
            {
                completedMoments[storyMoments[i].MomentId].Value = true;
            }
            else if (GetMomentComplete(storyMoments[i]))
            {
                wasComplete = true;
            }
        }
        // Storing the new version keeps this upgrade from running again on the next ContinueGroup.
        lastRunGroupVersion.Value = versionNumber;
        return true;
    }

    /// <summary>
    /// The flag only skips this base body. Code that an override places after base.PrepareGroup()
    /// still runs on every call.
    /// </summary>
    protected virtual void PrepareGroup()
    {
        if (prepared)
        {
            return;
        }

        prepared = true;
    }

    public virtual void GroupComplete()
    {
        MKAnalytics.ReportKittyEvent("tutorial_complete", new Dictionary<string, object>
        {
            {"tutorial_name", groupId},
            {"tutorial_version", versionNumber}
        });
    }

    /// <summary>
    /// Returns the first incomplete moment in list order. When none is left, including for an empty
    /// list, it reports the group complete to the manager and returns null. The manager ignores
    /// repeat reports for a group already marked complete.
    /// </summary>
    public StoryMoment GetCurrentMoment()
    {
        foreach (StoryMoment moment in storyMoments)
        {
            if (!GetMomentComplete(moment))
            {
                return moment;
            }
        }
        StoryMomentManager.Instance.GroupComplete(this, IsAnyTimeMoment);
        MKLog.Log("Completed Moment Group: " + groupId);
        return null;
    }

    public void TriggerMoment(StoryMomentManager.MomentTriggers trigger, bool firstMomentAfterRestart = false)
    {
        // The current moment is prepared even when the trigger does not match, so it is set up
        // before its own trigger arrives.
        StoryMoment moment = GetCurrentMoment();

        if (moment != null)
        {
            moment.PrepareMoment(firstMomentAfterRestart);
        }

        if (moment != null && moment.MomentTrigger == trigger)
        {
            // UI moments hide the HUD buttons, except while item placement is in an edit mode.
            if (moment != null && moment.IsUIMoment() && ItemPlacement.Instance.CurrentEditMode == ItemPlacement.EditModes.None)
            {
                PanelManager.Instance.GetPanel<HUDPanel>().HideButtons(false);
            }

            moment.TriggerMoment();
            
            if (MomentIsFirstMoment(moment))
            {
                MKAnalytics.ReportKittyEvent("tutorial_start", new Dictionary<string, object>
                {
                    {"tutorial_name",  groupId},
                    {"tutorial_version", versionNumber}
                });
            }
        }
    }

    public override void MomentComplete(StoryMoment moment)
    {
        // The HUD buttons come back only outside item placement edit mode, mirroring the hiding in
        // TriggerMoment.
        if (ItemPlacement.Instance.CurrentEditMode == ItemPlacement.EditModes.None)
        {
            PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons(false);
        }

        MarkMomentComplete(moment);
        // IndexOf gives -1 when the moment is not in this group's list, and that value is reported
        // as is.
        int stepIndex = storyMoments.IndexOf(moment);
        MKAnalytics.ReportKittyEvent("tutorial_step", new Dictionary<string, object>
        {
            {"tutorial_name",  groupId},
            {"tutorial_version", versionNumber},
            {"step_index",  stepIndex},
            {"step_name", moment.MomentId}
        });
        
        //If there is a coroutine running, interrupt it.
        if (autoTriggerIE != null)
        {
            StoryMomentManager.Instance.StopCoroutine(autoTriggerIE);
        }
        
        if (disableTouchIE != null)
        {
            StoryMomentManager.Instance.StopCoroutine(disableTouchIE);
        }

        // Advances after 0.5 seconds unless the moment asks to skip the wait. The manager hosts
        // the coroutines because StartCoroutine belongs to MonoBehaviour, not ScriptableObject.
        autoTriggerIE = StoryMomentManager.Instance.StartCoroutine(AutoTriggerNextInstant(0.5f, moment.SkipWaitBeforeNextState));
        
        //Disable touch until a period after the moment has triggered.
        disableTouchIE = StoryMomentManager.Instance.StartCoroutine(DisableTouchBetweenStatesIE());
    }
    
    public void MarkMomentComplete(StoryMoment moment)
    {
        MKLog.Log("Moment Complete: (" + Time.frameCount + ")" + moment);
        completedMoments[moment.MomentId].Value = true;
    }

    private IEnumerator DisableTouchBetweenStatesIE()
    {
        LockdownManager.Instance.LockEventSystem(true);
        yield return new WaitForSecondsRealtime(0.5f);
        LockdownManager.Instance.LockEventSystem(false);
    }
    
    /// <summary>
    /// The wait uses scaled time, so it stretches with Time.timeScale. Re-firing Instant prepares
    /// the next moment and starts it only if its trigger is Instant; if no moment is left, the
    /// group is completed.
    /// </summary>
    private IEnumerator AutoTriggerNextInstant(float wait = 0.5f, bool instant = false)
    {
        if (!instant)
        {
            yield return new WaitForSeconds(wait);
        }

        TriggerMoment(StoryMomentManager.MomentTriggers.Instant);
    }

    /// <summary>
    /// Compares by MomentId rather than by reference, and gives false for a null moment or an empty
    /// list.
    /// </summary>
    private bool MomentIsFirstMoment(StoryMoment moment)
    {
        if (moment != null && storyMoments.Count > 0 && moment.MomentId == storyMoments[0].MomentId)
        {
            return true;
        }

        return false;
    }
}
