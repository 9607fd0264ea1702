/*
 * Panel whose OnBackPressed override is empty, so back presses do nothing.
 */
using UnityEngine;
using DG.Tweening;

public class LoadingPurchasePanel : Panel
{
    public override void OnBackPressed()
    {

    }
}
