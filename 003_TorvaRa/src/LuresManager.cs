using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chest-size chances for island explorations, one entry per number of island lures used.
/// </summary>
public class LuresManager : Singleton<LuresManager>
{
    /// <summary>
    /// The small and medium chances are cumulative bands; whatever is left over is the large
    /// chance.
    /// </summary>
    [Serializable]
    public struct Lure
    {
        [Range(0, 1)]
        public float smallLureChance;
        [Range(0, 1)]
        public float mediumLureChance;
    }

    [Header("Island lures")]
    [SerializeField]
    private List<Lure> lureChances;

    /// <summary>
    /// Indexed by the island lure count, so entry 0 is an exploration without lures.
    /// </summary>
    public List<Lure> LureChances
    {
        get
        {
            return lureChances;
        }
    }

    public Lure GetChancesForLure(int lureCount)
    {
        // lureCount indexes the list directly, so values outside its range throw.
        return lureChances[lureCount];
    }
}
