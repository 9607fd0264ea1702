using System;

/// <summary>
/// In-app offers: special cat offer durations (hours) and levels, and the coin and gem pack sizes.
/// </summary>
[Serializable]
public struct PlayerDataIAP
{
    public int SpecialTippleOfferDuration;
    public int SpecialKolaOfferDuration;
    public int SpecialKolaOfferMinLevel;
    public int SpecialKolaOfferMaxLevel;
    public int SpecialEventMinLevel;
    public int XPDoublerLevelUnlock;
    public int XPDoublerPopupOfferLevel;
    public int PileOfCoins;
    public int StackOfCoins;
    public int BagOfCoins;
    public int BoxOfCoins;
    public int BasketOfCoins;
    public int TrunkOfCoins;
    public int PileOfGems;
    public int StackOfGems;
    public int BagOfGems;
    public int BoxOfGems;
    public int BasketOfGems;
    public int TrunkOfGems;
}
