using System;

/// <summary>
/// Mystery island tuning.
/// </summary>
[Serializable]
public struct PlayerDataMysteryIsland
{
}
