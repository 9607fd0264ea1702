/*
 * Two serialized settings: the gap between cat visits and the gem price of skipping.
 */
using System;
using UnityEngine;

/// <summary>
/// Kitty spawner tuning.
/// </summary>
[Serializable]
public struct PlayerDataKittySpawner
{
    [Tooltip("Minutes between cat visits")]
    public int SpawnInterval;
    [Tooltip("Gems to bring the next visit forward")]
    public int SkipCost;
}
