/*
 * Describes one reward as a type, an amount and a source label, all serializable. The constructor
 * defaults the amount to 0 and the source to an empty string. ToString formats all three fields
 * for logging.
 */
using System;

[Serializable]
public struct PlayerReward
{
    public Reward type;
    public int amount;
    public string source;

    public PlayerReward(Reward type, int amount = 0, string source = "")
    {
        this.type = type;
        this.amount = amount;
        this.source = source;
    }

    public override string ToString()
    {
        return string.Format("[PlayerReward]: type = {0}, amount = {1}, source = {2}", type, amount, source);
    }
    
    /// <summary>
    /// The Reward enum lists the kinds of reward a PlayerReward can carry.
    /// </summary>
    public enum Reward
    {
        Coins,
        Gems,
        Cat,
        Furniture,
        Room,
        Keepsake,
        Toy,
        Hardware,
        XP,
        scrapbook,
        Treat,
        Hat,
        Chest,
        Candy,
        Ribbon,
        ChallengeItem,
        Location,
        Daily
    }


}
