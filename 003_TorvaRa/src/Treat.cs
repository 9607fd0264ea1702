/*
 * Serializable record of a named treat with its amount, tier and the date paired with that tier.
 */
using System;

[Serializable]
public class Treat
{
    public string name;
    public int amount;
    public int tier;
    public JsonDateTime date;

    public Treat(string name, int amount = 0)
    {
        this.name = name;
        this.amount = amount;
    }

    public void UpdateAmount(int amount)
    {
        // Negative amounts clamp to zero, so -3 stores 0.
        if (amount < 0)
            this.amount = 0;
        else
            this.amount = amount;
    }

    public void SetTier(int tier, JsonDateTime date)
    {
        this.tier = tier;
        this.date = date;
    }
}
