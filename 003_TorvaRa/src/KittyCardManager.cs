/*
 * Keeps the catalogue of kitty cards set in the inspector and the player's per-card counters. The
 * counters are loaded lazily from one JSON pref and rewritten after every add or remove. A card
 * counts as found once a counter with its identifier exists, and as owned while that counter's
 * count is above zero, so removing a card down to zero leaves it found but not owned. The static
 * KittyCard helpers read the singleton's counters, and GetCardList combines them to filter and
 * order the catalogue. Matching cards against kitties goes through a CardCategory list indexed by
 * the card's category value.
 */
using TorvaRa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region Data structs

[Serializable]
public struct KittyCard : IComparable
{
    /// <summary>
    /// Saved counters, lookups by identifier and KittyCardComparer all match cards by this value.
    /// </summary>
    public string identifier;
    /// <summary>
    /// CompareTo orders cards by this value when sorting; DisplayName does not use it.
    /// </summary>
    public string name;
    public KittyCardManager.KittyCardCategory category;
    public KittyCardManager.KittyCardType type;
    /// <summary>
    /// Hex colour string that GetColourForCardType turns into a Color.
    /// </summary>
    public string colour;
    public bool found;

    /// <summary>
    /// The translation key is built from the enum names, for example category Food and type Snack
    /// give "Cats/Food/Snack".
    /// </summary>
    public string DisplayName { get { return Translation.Get(string.Format("Cats/{0}/{1}", category.ToString(), type.ToString())); } }

    /// <summary>
    /// Reads the count from the KittyCardManager singleton, so that instance must exist before this
    /// is called.
    /// </summary>
    public static int OwnedCount(KittyCard kittyCard)
    {
        return Singleton<KittyCardManager>.Instance.GetOwnedCardCount(kittyCard);
    }

    /// <summary>
    /// Taking the card as a parameter lets this be passed as a Func&lt;KittyCard, bool&gt;
    /// selector, as GetCardList and PlayerHasCards do.
    /// </summary>
    public static bool Owned(KittyCard kittyCard)
    {
        return Singleton<KittyCardManager>.Instance.GetOwnedCardCount(kittyCard) > 0;
    }

    public static bool HasBeenFound(KittyCard kittyCard)
    {
        return Singleton<KittyCardManager>.Instance.CheckIfFound(kittyCard);
    }

    /// <summary>
    /// Lets List.Sort in GetCardList order cards by name; comparing with anything that is not a
    /// KittyCard, a null included, throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is KittyCard)
        {
            return this.name.CompareTo(((KittyCard)obj).name);

        }
        throw new ArgumentException("Object is not a KittyCard");
    }
}

[Serializable]
public struct KittyCardCounter
{
    public string identifier;
    public int count;
    public bool found;

    /// <summary>
    /// Starts at zero because AddCards increments straight after creating it, so a first add leaves
    /// count 1; found is set true on every new counter.
    /// </summary>
    public static KittyCardCounter MakeCounter(KittyCard kittyCard)
    {
        return new KittyCardCounter() { identifier = kittyCard.identifier, count = 0, found = true };
    }
}
#endregion

public class KittyCardManager : Singleton<KittyCardManager>
{
    #region Embedded Classes/enums for Kitties
    public enum KittyCardCategory
    {
        Interests,
        Personality,
        Food,
        Unknown
    }

    public enum KittyCardType
    {
        // Interests
        Sports,
        Academic,
        Creatures,
        Relaxation,
        Extreme,
        // Personalities
        CatThings,
        RandomStuff,
        HumanThings,
        Culture,
        Fun,
        // Difficult
        Difficult,
        Lively,
        Quiet,
        Frightened,
        Mad,
        Positive,
        // Food
        Sweets,
        Extras,
        Snack,
        Healthy,
        Breakfast,
        Dinner,
        Global,
        Ocean,
        None
    }

    public enum KittyCardSort
    {
        None,
        Alphabetical,
        OwnedFoundUndiscovered
    }
    #endregion

    #region Cards properties
    [Header("Cards")]
    [SerializeField] private List<KittyCard> kittyCards;
    /// <summary>
    /// Returned by GetRandomPlayerCard when the player owns no cards.
    /// </summary>
    [SerializeField, Header("Unknown card")] private KittyCard unknownCard;
    public List<KittyCard> KittyCards { get { return kittyCards; } }
    public KittyCard UnknownCard { get { return unknownCard; } }

    /// <summary>
    /// Indexed by the integer value of KittyCardCategory, so the entries must follow the enum
    /// order: Interests, Personality, Food, Unknown.
    /// </summary>
    [Header("Categories")]
    [SerializeField] private List<CardCategory> cardCategories;
    #endregion

    #region Player prefs
    const string prefsKey = "KittyCardManager_PlayerCards";
    const string KittyCardCountPrefsKey = "KittyCardManager_PlayerCardCount";
    ObservablePrefString playerCardsPref;
    /// <summary>
    /// Created on first access, so no pref object exists until the counters are first read or
    /// saved.
    /// </summary>
    private ObservablePrefString PlayerCardsPref { get { if (playerCardsPref == null) { playerCardsPref = new ObservablePrefString(KittyCardManager.KittyCardCountPrefsKey); } return playerCardsPref; } }

    List<KittyCardCounter> playerCards;
    /// <summary>
    /// Loads the counters on the first read: a missing or empty pref string gives an empty list,
    /// otherwise the JSON array is parsed. Later reads return the same list, which AddCards and
    /// RemoveCards edit in place before saving.
    /// </summary>
    public List<KittyCardCounter> PlayerCardsCounterTemp
    {
        get
        {
            if (playerCards == null)
            {
                playerCards = new List<KittyCardCounter>();
                string prefsString = PlayerCardsPref.Value;
                if (!string.IsNullOrEmpty(prefsString))
                {
                    playerCards = JsonHelper.FromJson<KittyCardCounter>(prefsString).ToList();
                }
            }
            return playerCards;
        }
    }
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Forces the lazy load of the saved counters before the debug menu entry is registered.
    /// </summary>
    void Start()
    {
        LoadKittyCards();
        AddDebugOptions();
    }
    #endregion

    #region debug menu stuff
    void AddDebugOptions()
    {
        DebugMenu.Instance.SetFunction("KittyCards_AddEveryCardx100", "Add 100 of Each Card", () => { AddXCardsOfEachType(100); });
    }

    /// <summary>
    /// Builds one flat list holding count copies of every catalogue card, so a single AddCards call
    /// and a single save cover them all; count 100 with 40 cards gives 4000 entries.
    /// </summary>
    void AddXCardsOfEachType(int count)
    {
        List<KittyCard> cardsToGive = new List<KittyCard>();

        foreach (var card in KittyCards)
        {
            for (int i = 0; i < count; i++)
            {
                cardsToGive.Add(card);
            }
        }

        AddCards(cardsToGive);
    }
    #endregion

    #region Save and Load user kitty cards
    public void LoadKittyCards()
    {
        // Reading the property triggers the lazy load, and the getter never returns null, so the
        // error branch only acts as a guard.
        if (PlayerCardsCounterTemp == null)
        {
            Debug.LogError("PlayerCardsCounterTemp not loaded correctly"); // This shouldn't happen any longer as we set the default value to an empty array
        }
    }

    public void SaveKittyCards()
    {
    }
    #endregion

    #region utils for cards
    public Color GetColourForCardType(KittyCard kittyCard)
    {
        return Utils.Colours.NormaliseColour(Utils.Colours.HexToColour(kittyCard.colour));
    }

    /// <summary>
    /// Category Food with type Snack gives "KittyCards/Food/Snack".
    /// </summary>
    public static string GetKittyCardSpriteResourcePath(KittyCard kittyCard)
    {
        return string.Format("KittyCards/{0}/{1}", Enum.GetName(typeof(KittyCardManager.KittyCardCategory), kittyCard.category), Enum.GetName(typeof(KittyCardManager.KittyCardType), kittyCard.type));
    }

    /// <summary>
    /// small picks the "CardSmall_" prefix and otherwise "Card_" is used; Personality with small
    /// true gives "KittyCards/Overlays/CardSmall_Personality".
    /// </summary>
    public static string GetKittyCardCategoryOverlaySpriteResourcePath(KittyCardManager.KittyCardCategory kittyCardCategory, bool small = false)
    {
        return string.Format("KittyCards/Overlays/Card{0}_{1}", small ? "Small" : string.Empty, Enum.GetName(typeof(KittyCardManager.KittyCardCategory), kittyCardCategory));
    }

    #endregion

    #region Helper methods kitty card management
    /// <summary>
    /// A null or empty identifier gives null, but an unknown identifier gives a default KittyCard
    /// with HasValue true, because FirstOrDefault on a struct returns its default value.
    /// </summary>
    public KittyCard? GetKittyCardFromIdentifier(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }
        return KittyCards.FirstOrDefault(x => x.identifier == identifier);
    }

    public int GetOwnedCardCount(KittyCard kittyCard)
    {
        // A card with no counter returns 0 here; a card with a counter returns its stored count,
        // which can also be 0 after removals.
        if (!CheckIfFound(kittyCard))
        {
            return 0;
        }

        return PlayerCardsCounterTemp.FirstOrDefault(x => x.identifier == kittyCard.identifier).count;
    }

    public bool CheckIfFound(KittyCard kittyCard)
    {
        return PlayerCardsCounterTemp.Exists(x => x.identifier == kittyCard.identifier);
    }

    /// <summary>
    /// Returns null for a null kitty. Otherwise it keeps each catalogue card whose category's
    /// traits for the card's type contain the kitty's value for that category.
    /// </summary>
    public List<KittyCard> GetCardsThatMatch(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return null;
        }

        List<KittyCard> cardsThatMatch = new List<KittyCard>();

        foreach (KittyCard kittyCard in kittyCards)
        {
            CardCategory cardCategory = GetCardCategory(kittyCard);
            // The kitty's trait that fits the card's category is checked; other categories use interests.
            bool matches;
            switch (kittyCard.category)
            {
                case KittyCardCategory.Personality:
                    matches = cardCategory.GetTraitsForType(kittyCard).Contains(kitty.personalities);
                    break;
                case KittyCardCategory.Food:
                    matches = cardCategory.GetTraitsForType(kittyCard).Contains(kitty.favouriteFoods);
                    break;
                default:
                    matches = cardCategory.GetTraitsForType(kittyCard).Contains(kitty.interests);
                    break;
            }
            if (matches)
            {
                cardsThatMatch.Add(kittyCard);
            }
        }

        return cardsThatMatch;
    }

    public CardCategory GetCardCategory(KittyCard card)
    {
        return cardCategories[(int)card.category];
    }

    /// <summary>
    /// Unlike GetCardsThatMatch, an Unknown category card keeps no kitties here, and a null kitties
    /// list comes back as null rather than an empty list.
    /// </summary>
    public List<CustomKittyAttributes> FilteredList(KittyCard card, List<CustomKittyAttributes> kitties)
    {
        if (kitties == null)
        {
            return kitties;
        }

        List<CustomKittyAttributes> retList = new List<CustomKittyAttributes>();
        CardCategory cardCategory = GetCardCategory(card);
        foreach (CustomKittyAttributes kitty in kitties)
        {
            switch (card.category)
            {
                case KittyCardCategory.Interests:
                    if (cardCategory.GetTraitsForType(card).Contains(kitty.interests))
                    {
                        retList.Add(kitty);
                    }
                    break;
                case KittyCardCategory.Personality:
                    if (cardCategory.GetTraitsForType(card).Contains(kitty.personalities))
                    {
                        retList.Add(kitty);
                    }
                    break;
                case KittyCardCategory.Food:
                    if (cardCategory.GetTraitsForType(card).Contains(kitty.favouriteFoods))
                    {
                        retList.Add(kitty);
                    }
                    break;
                default:
                    break;
            }
        }

        return retList;
    }

    public void AddCards(KittyCard kittyCard)
    {
        // Wraps the single card in a list so both overloads share one loop and one save.
        List<KittyCard> cards = new List<KittyCard>();
        cards.Add(kittyCard);
        AddCards(cards);
    }

    public void AddCards(List<KittyCard> kittyCards)
    {
        // Duplicates in the list each count: adding [A, A] for a player without A creates A's
        // counter and leaves it at 2.
        foreach (var kC in kittyCards)
        {
            if (!PlayerCardsCounterTemp.Exists(x => x.identifier == kC.identifier))
            {
                PlayerCardsCounterTemp.Add(KittyCardCounter.MakeCounter(kC));
            }

            int indexToEdit = PlayerCardsCounterTemp.FindIndex(x => x.identifier == kC.identifier);
            // KittyCardCounter is a struct, so the indexer returns a copy; the copy is changed and
            // written back, otherwise the increment would be lost.
            KittyCardCounter temp = PlayerCardsCounterTemp[indexToEdit];
            temp.count++;
            PlayerCardsCounterTemp[indexToEdit] = temp;
        }

        // Saves once after the whole batch rather than once per card.
        SavePlayerCardsPref();
        SaveKittyCards();
    }

    public void RemoveCard(KittyCard kittyCard)
    {
        List<KittyCard> cards = new List<KittyCard>();
        cards.Add(kittyCard);
        RemoveCards(cards);
    }

    public void RemoveCards(List<KittyCard> kittyCards)
    {
        foreach (var kC in kittyCards)
        {
            // A card that was never found is skipped with a log message, so removal never creates
            // a counter.
            if (!PlayerCardsCounterTemp.Exists(x => x.identifier == kC.identifier))
            {
                Debug.Log("Trying to remove item from list when it is not in the list");
                continue; // we don't want to do anything here 
            }

            int indexToEdit = PlayerCardsCounterTemp.FindIndex(x => x.identifier == kC.identifier);
            KittyCardCounter temp = PlayerCardsCounterTemp[indexToEdit];
            // The count is clamped at 0 and the counter is kept, so the card stays found while
            // Owned turns false; removing A twice when its count is 1 leaves count 0.
            temp.count = Mathf.Max(0, temp.count - 1);
            PlayerCardsCounterTemp[indexToEdit] = temp;
        }

        SavePlayerCardsPref();
        SaveKittyCards();
    }

    void SavePlayerCardsPref()
    {
        // Serialises the whole counter list into the pref and saves it immediately.
        PlayerCardsPref.Value = JsonHelper.ToJson<KittyCardCounter>(PlayerCardsCounterTemp.ToArray());
        PlayerCardsPref.Save();
    }
    #endregion

    #region get methods
    public KittyCard GetCard(string identifier)
    {
        // Returns a default KittyCard when no identifier matches.
        return KittyCards.FirstOrDefault(x => x.identifier == identifier);
    }

    public bool PlayerHasCards { get { return GetCardList(KittyCardSort.None, KittyCard.Owned).Count > 0; } }

    /// <summary>
    /// Picks through RandomItem from the owned cards; when none are owned it logs an error and
    /// returns unknownCard.
    /// </summary>
    public KittyCard GetRandomPlayerCard()
    {
        if (PlayerHasCards)
        {
            List<KittyCard> playerCards = GetCardList(selector: KittyCard.Owned);
            return playerCards.RandomItem();
        }

        Debug.LogError("This should not be returning the default card");
        return unknownCard;
    }

    public List<KittyCard> GetCardList(KittyCardSort sort = KittyCardSort.None, Func<KittyCard, bool> selector = null)
    {
        // Passes the catalogue through Distinct with KittyCardComparer into a new list, so the
        // filtering and sorting below never change KittyCards itself.
        List<KittyCard> cardList = KittyCards.Distinct(new KittyCardComparer()).ToList();
        if (selector != null)
        {
            cardList = cardList.Where(selector).ToList();
        }
        if (sort == KittyCardSort.None)
        {
            return cardList;
        }
        // Sorting happens before the grouping below, and Where keeps order, so each group in
        // OwnedFoundUndiscovered stays sorted by name.
        cardList.Sort();
        if (sort == KittyCardSort.Alphabetical)
        {
            return cardList;
        }
        // The three groups do not overlap: owned means a count above zero, found means a counter
        // with count 0, and undiscovered means no counter. Cards A (count 2), B (count 0) and C
        // (no counter) come out as A, B, C.
        IEnumerable<KittyCard> ownedList = cardList.Where(KittyCard.Owned);
        IEnumerable<KittyCard> foundList = cardList.Where((x) => { return !KittyCard.Owned(x) && KittyCard.HasBeenFound(x); });
        IEnumerable<KittyCard> undiscovered = cardList.Where((x) => { return !KittyCard.HasBeenFound(x); });

        List<KittyCard> ret = new List<KittyCard>();
        ret.AddRange(ownedList);
        ret.AddRange(foundList);
        ret.AddRange(undiscovered);

        return ret;
    }
    #endregion
}

public class KittyCardComparer : IEqualityComparer<KittyCard>
{
    public bool Equals(KittyCard card, KittyCard other)
    {
        // Two cards are equal when their identifiers match; all other fields are ignored.
        return card.identifier == other.identifier;
    }

    public int GetHashCode(KittyCard card)
    {
        return card.GetHashCode();
    }
}
