using System;

/// <summary>
/// Facebook tuning.
/// </summary>
[Serializable]
public struct PlayerDataFacebook
{
}
