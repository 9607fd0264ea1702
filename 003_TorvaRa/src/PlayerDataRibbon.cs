using System;

/// <summary>
/// Ribbon tuning.
/// </summary>
[Serializable]
public struct PlayerDataRibbon
{
    public int IntroductionAmount;
}
