using System;

/// <summary>
/// Heights of the popups above a cat.
/// </summary>
[Serializable]
public struct PlayerDataKitties
{
    public float CatMenuPopupHeight;
    public float TreatsButtonHeight;
    public float CoinsAndXPPopupHeight;
    public float VisitingCatsAlertHeight;
}
