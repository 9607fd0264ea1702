/*
 * Shared data and completion bookkeeping for story moment groups: the serialized id, version
 * numbers and moment list, plus a persistent per-moment completion dictionary that
 * GetMomentComplete reads and completion writes.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

public abstract class StoryMomentGroupBase : ScriptableObject {
    [SerializeField] protected string groupId;

    [SerializeField, Header("VersionNumber will also need to be updated in the LoaderScene")]
    protected int versionNumber;

    [Space(10)] [SerializeField] protected int forceResetIfBelowVersionNumber;

    [SerializeField] protected List<StoryMoment> storyMoments;

    protected const string completedMomentsPref = "Completed_Moments_";

    /// <summary>
    /// Entries are looked up by MomentId. Completion is recorded by setting an entry's Value to
    /// true.
    /// </summary>
    protected readonly ObservablePrefDictionary<ObservablePrefBool, bool> completedMoments =
        new ObservablePrefDictionary<ObservablePrefBool, bool>(completedMomentsPref);
    
    public string GroupId => groupId;

    public List<StoryMoment> StoryMoments => storyMoments;

    /// <summary>
    /// The anytime group uses this as is. Unlike the linear group's override, it always shows the
    /// HUD buttons and starts no follow-up coroutines.
    /// </summary>
    public virtual void MomentComplete(StoryMoment moment) {
        PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons();

        MKLog.Log("Moment Complete: " + moment);
        completedMoments[moment.MomentId].Value = true;

        MKAnalytics.ReportKittyEvent("tutorial_step", new Dictionary<string, object> {
            {"tutorial_name", groupId},
            {"tutorial_version", versionNumber},
            {"step_index", storyMoments.IndexOf(moment)},
            {"step_name", moment.MomentId}
        });
    }

    public bool GetMomentComplete(StoryMoment moment) {
        return completedMoments[moment.MomentId];
    }
}
