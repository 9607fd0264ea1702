/*
 * Holds quest text for translation: singular and plural string pairs, plus a set of
 * PluralStringTerm quest requirements. StringItem builds terms the same way as PluralStringTerm,
 * but takes a bool in place of a count. GetQuestString returns a requirement by index, falling
 * back to RandomItem() when the index is out of range, and to an empty term when there are none.
 * HardwareQuestStringHelper fills a requirement term with a character, a hardware requirement and,
 * when plural, the count.
 */
using UnityEngine;


[System.Serializable]
public class QuestStrings
{
    [SerializeField]
    StringItem[] stringItems = null;
    
    [SerializeField]
    PluralStringTerm[] questRequirements = null;
    public PluralStringTerm[] QuestRequirements { get { return questRequirements; } }

    [System.Serializable]
    public struct StringItem
    {
        public string singular;
        public string plural;
        
        public string GetTerm(bool usePlural, string termFormat = "", params object[] parameters)
        {
            // The suffix below follows the same bool, so a plural text always gets "/Plural" and a
            // singular text "/Singular".
            string returnedTerm = usePlural ? plural : singular;

            if (string.IsNullOrEmpty(termFormat))
            {
                termFormat = "{0}";
            }

            string stringUnformatted = string.Format(termFormat, returnedTerm);

            string newTerm = stringUnformatted + (usePlural ? "/Plural" : "/Singular");

            if (parameters == null || parameters.Length == 0)
            {
                return FixForLoadFromJson(newTerm, stringUnformatted);
            }

            // Parameters are applied to the suffixed term. When that term is not a translation
            // term, the fallback is the formatted text without parameters.
            return FixForLoadFromJson(string.Format(newTerm, parameters), stringUnformatted);
        }

        string FixForLoadFromJson(string newTerm, string oldTerm)
        {
            return Translation.Has(newTerm) ? newTerm : oldTerm;
        }

        public string GetString(bool usePlural, string termFormat = "", params object[] parameters)
        {
            string term = GetTerm(usePlural, termFormat, parameters);
            return Translation.Get(term);
        }

        /// <summary>
        /// HasBothStrings is true only when neither text is null or empty.
        /// </summary>
        public bool HasBothStrings
        {
            get { return !string.IsNullOrEmpty(singular) && !string.IsNullOrEmpty(plural); }
        }
    }

    public int GetRandomQuestRequirementsIndex()
    {
        // Returns -1 when there are no requirements, so callers can pass the result straight to
        // GetQuestString and get its fallback.
        if(questRequirements == null || questRequirements.Length == 0)
        {
            return -1;
        }

        // Random.Range with ints excludes the upper bound, so the result is always a valid index.
        return UnityEngine.Random.Range(0, questRequirements.Length);
    }

    /// <summary>
    /// The default of -1 skips the index check and goes straight to the RandomItem() fallback.
    /// </summary>
    public PluralStringTerm GetQuestString( int index = -1 )
    {
        if( index >= 0 && index < QuestRequirements.Length )
        {
            return QuestRequirements[index];
        }

        if( QuestRequirements.Length > 0 )
        {
            return QuestRequirements.RandomItem();
        }

        Debug.Log("No valid quest string, returning empty quest string");
        // An empty requirement list gives a new PluralStringTerm instead of null.
        return new PluralStringTerm();
    }
}


public static class HardwareQuestStringHelper
{
    /// <summary>
    /// The character fills {0} and the hardware's requirement text for the count fills {1}. The
    /// count itself fills {2} only when it is above 1. The format string is the term returned by
    /// GetTerm, not a Translation.Get result.
    /// </summary>
    public static string GetFormattedString(PluralStringTerm questRequirements, string character,
        MaterialItem hardware, int requiredCount)
    {
        bool usePlural = requiredCount > 1;

        if (usePlural)
        {
            return string.Format(questRequirements.GetTerm(requiredCount),
                character, hardware.QuestRequirementForCount(requiredCount), requiredCount);
        }


        return string.Format(questRequirements.GetTerm(requiredCount),
            character, hardware.QuestRequirementForCount(requiredCount));

    }
}
