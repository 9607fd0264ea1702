using System;

/// <summary>
/// The treat prefabs (under Resources/Prefabs/Treats) for a treat id.
/// </summary>
[Serializable]
public struct TreatObject
{
    public string key;
    public string[] items;
}
