using System;

/// <summary>
/// Kitty Adventures tuning.
/// </summary>
[Serializable]
public struct PlayerDataKittyAdventures
{
}
