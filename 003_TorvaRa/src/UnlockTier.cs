using System;
using UnityEngine;

/// <summary>
/// One unlock of a level: a shop item, or a cat whose level-up grants it.
/// </summary>
[Serializable]
public class UnlockTier
{
    public ScriptableObject unlockItem;
    public KittyItem kitty;
}
