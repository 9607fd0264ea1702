using System;
using UnityEngine;

/// <summary>
/// Kitty chest timers.
/// </summary>
[Serializable]
public struct PlayerKittyChests
{
    [Tooltip("Hours until chests can be gathered again")]
    public int CooldownDuration;
}
