/*
 * Hides itself two seconds after showing, counted in unscaled real time, and ignores the back
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FadeToBlackPanel : Panel
{
    protected override void OnShow()
    {
        base.OnShow();
        StartCoroutine(HideAfterTime());
    }

    IEnumerator HideAfterTime()
    {
        yield return new WaitForSecondsRealtime(2);
        Hide();
    }

    public override void OnBackPressed() { }
}
