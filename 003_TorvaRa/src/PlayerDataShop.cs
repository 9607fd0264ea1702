using System;

/// <summary>
/// Shop tuning.
/// </summary>
[Serializable]
public struct PlayerDataShop
{
}
