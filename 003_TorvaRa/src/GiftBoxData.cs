using System;

/// <summary>
/// Saved progress of the event gift box bar: the present being filled and its filled bars.
/// </summary>
[Serializable]
public struct GiftBoxData
{
    public GiftBoxProgressBar.Gift gift;
    public int progress;
}
