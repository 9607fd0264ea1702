/*
 * Animator state behaviour that tells the Panel on the animated object its hide has finished once
 * the state reaches a normalised time of 1. It logs an error if that object has no Panel.
 */
using UnityEngine;

public class PanelHideListener : StateMachineBehaviour
{
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        //State is finished.
        if (stateInfo.normalizedTime >= 1f)
        {
            Panel panel = animator.GetComponent<Panel>();
            if (panel != null)
            {
                panel.HideComplete();
            }
            else
            {
                Debug.LogError("No Panel found on gameObject");
            }
        }
    }
}
