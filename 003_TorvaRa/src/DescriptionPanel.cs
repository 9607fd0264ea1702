/*
 * Shows a title with an optional description and hides itself one realtime second after being
 * shown. The description line is hidden when its text is null or empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DescriptionPanel : Panel
{
    [SerializeField] TextMeshProUGUI itemTitle;
    [SerializeField] TextMeshProUGUI itemDescription;

    public void Configure( string title, string description = null)
    {
        itemTitle.text = title;
        itemDescription.text = description;
        itemDescription.gameObject.SetActive(!string.IsNullOrEmpty(description));

        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        StartCoroutine(HideAfterDelay(1.0f));
    }

    IEnumerator HideAfterDelay(float time)
    {
        // This is a realtime wait, so the panel still closes when the time scale is zero.
        yield return new WaitForSecondsRealtime(time);
        base.Hide();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }
}
