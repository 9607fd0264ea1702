using System;
using UnityEngine;

/// <summary>
/// Cat name generation.
/// </summary>
[Serializable]
public struct PlayerDataNameManager
{
    public int CharacterLimit;
    [Tooltip("Chance out of 100 of a middle name")]
    public int MiddleNameChance;
}
