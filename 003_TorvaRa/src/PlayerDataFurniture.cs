using System;
using UnityEngine;

/// <summary>
/// Furniture interactions: base rewards, timers and the XP multiplier of each repeated interaction.
/// </summary>
[Serializable]
public struct PlayerDataFurniture
{
    public int BaseCoins;
    public int BaseXP;
    [Tooltip("Seconds a cat stays on furniture before it can interact again")]
    public float CooldownDuration;
    [Tooltip("Seconds the helper text shows")]
    public float DescriptionDuration;
    [Tooltip("Minutes until the XP decay resets")]
    public int ResetXPDuration;
    public float[] DecayXP;
}
