/*
 * Serializable record of how many of each lure kind are held for one location, with every count
 * starting at zero.
 */
using System;

[Serializable]
public class Lures
{
    public string location;

    public int salmon;
    public int tuna;
    public int mackerel;
    public int island;
    public int candy;

    public Lures(string location)
    {
        this.location = location;
        salmon = 0;
        tuna = 0;
        mackerel = 0;
		island = 0;
		candy = 0;

    }

    /// <summary>
    /// Overwrites every field; island and candy are reset to 0 unless they are passed.
    /// </summary>
    public void UpdateLures(string location, int salmon, int tuna, int mackerel, int island = 0, int candy = 0)
    {
        this.location = location;
        this.salmon = salmon;
        this.tuna = tuna;
        this.mackerel = mackerel;
		this.island = island;
		this.candy = candy;

    }
}
