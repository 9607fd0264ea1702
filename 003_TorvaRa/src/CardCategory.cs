using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One card category (interests, personality or food): for each card type, the cat traits a card
/// of that type matches.
/// </summary>
[Serializable]
public class CardCategory
{
    [Serializable]
    public struct CardTypeTraits
    {
        public KittyCardManager.KittyCardType type;
        public List<string> traits;
    }

    [SerializeField]
    private List<CardTypeTraits> cardTypeTraits;

    /// <summary>
    /// A type with no entry matches no trait.
    /// </summary>
    public List<string> GetTraitsForType(KittyCard kittyCard)
    {
        if (cardTypeTraits != null)
        {
            foreach (CardTypeTraits entry in cardTypeTraits)
            {
                if (entry.type == kittyCard.type && entry.traits != null)
                {
                    return entry.traits;
                }
            }
        }

        return new List<string>();
    }
}
