using System;
using UnityEngine;

/// <summary>
/// Candy drop chances for one lure count. The small and medium chances are cumulative bands;
/// whatever is left over is the large chance.
/// </summary>
[Serializable]
public struct CandyLure
{
    [Range(0, 1)]
    public float smallLureChance;
    [Range(0, 1)]
    public float mediumLureChance;
}
