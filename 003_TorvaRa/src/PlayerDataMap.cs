using System;
using UnityEngine;

/// <summary>
/// Map tuning.
/// </summary>
[Serializable]
public struct PlayerDataMap
{
    [Tooltip("Seconds between map character visits")]
    public int ShowMapCharacterDuration;
}
