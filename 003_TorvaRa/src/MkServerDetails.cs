using System;

/// <summary>
/// Backend server tuning.
/// </summary>
[Serializable]
public struct MkServerDetails
{
}
