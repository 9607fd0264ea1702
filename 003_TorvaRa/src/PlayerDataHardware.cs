using System;

/// <summary>
/// Hardware tuning.
/// </summary>
[Serializable]
public struct PlayerDataHardware
{
    public int GemsCost;
}
