using System;

/// <summary>
/// A cat level: its XP and coin bonus (0.2 = +20%) and what reaching it unlocks.
/// </summary>
[Serializable]
public struct CatLevel
{
    public int level;
    public float xpAndCoinBonus;
    public UnlockLevel unlockLevels;
}
