/*
 * Asset holding the unlock tiers a cat level refers to.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New UnlockLevel.asset", menuName = "KittyKeeper/Levels/UnlockLevel")]
public class UnlockLevel : ScriptableObject
{
    public List<UnlockTier> unlockTiers;
}
