using System.Linq;
using System.Text;

/// <summary>
/// Checks player-entered and generated names. Check is true for clean text and false when a
/// banned word appears.
/// </summary>
public static class ProfanityFilter
{
    // Found anywhere in the text, spaces and punctuation removed.
    private static readonly string[] bannedParts =
    {
        "fuck", "shit", "cunt", "bitch", "whore", "slut", "wank", "twat", "nigg", "penis",
        "vagina", "asshole", "bollock", "bastard", "pussy", "dildo", "porn", "rape"
    };

    // Found only as whole words, since they occur inside ordinary names.
    private static readonly string[] bannedWords =
    {
        "ass", "arse", "dick", "cock", "fag", "crap", "damn", "prick", "tit", "tits", "piss", "sex", "hell"
    };

    public static bool Check(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }

        string lower = text.ToLowerInvariant();

        StringBuilder letters = new StringBuilder();
        foreach (char c in lower)
        {
            if (char.IsLetter(c))
            {
                letters.Append(c);
            }
        }
        string collapsed = letters.ToString();
        if (bannedParts.Any(part => collapsed.Contains(part)))
        {
            return false;
        }

        string[] words = lower.Split(lower.Where(c => !char.IsLetter(c)).Distinct().ToArray());
        return !words.Any(word => bannedWords.Contains(word));
    }
}
