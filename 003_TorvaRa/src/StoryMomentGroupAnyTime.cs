/*
 * Holds the anytime story moments, fired by AnytimeMomentTriggers rather than in sequence, plus
 * the list of groups the manager treats as anytime groups. Each TriggerMoment call starts at most
 * one moment: the first incomplete one whose trigger matches, prepared now and fired after the end
 * of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupAnyTime")]
public class StoryMomentGroupAnyTime : StoryMomentGroupBase
{
    [SerializeField] private List<StoryMomentGroup> storyMomentGroups;
    public List<StoryMomentGroup> StoryMomentGroups => storyMomentGroups;

    public void TriggerMoment(StoryMomentManager.AnytimeMomentTriggers trigger)
    {
        foreach (StoryMoment moment in storyMoments)
        {
            if (moment != null && moment.AnytimeTrigger == trigger && !GetMomentComplete(moment))
            {
                StoryMomentManager.Instance.StartCoroutine(RunMoment(moment));
                return;
            }
        }
    }

    private IEnumerator RunMoment(StoryMoment moment)
    {
        moment.PrepareMoment(false);

        yield return new WaitForEndOfFrame();
        
        moment.TriggerMoment();
    }
}
