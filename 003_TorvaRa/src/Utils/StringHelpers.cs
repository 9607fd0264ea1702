using System.Text;

namespace Utils
{
    public static class StringHelpers
    {
        /// <summary>
        /// True when value is set and equals other, ignoring case.
        /// </summary>
        public static bool IsNotNullOrEmptyAndMatches(string value, string other)
        {
            return !string.IsNullOrEmpty(value) && string.Equals(value, other, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "BlueFishBowl" becomes "Blue Fish Bowl". With preserveAcronyms, "TVStand" also becomes
        /// "TV Stand".
        /// </summary>
        public static string AddSpacesToSentence(this string text, bool preserveAcronyms)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                {
                    bool afterLower = text[i - 1] != ' ' && !char.IsUpper(text[i - 1]);
                    bool acronymEnd = preserveAcronyms && char.IsUpper(text[i - 1]) && i < text.Length - 1 && !char.IsUpper(text[i + 1]);
                    if (afterLower || acronymEnd)
                    {
                        newText.Append(' ');
                    }
                }
                newText.Append(text[i]);
            }
            return newText.ToString();
        }
    }
}
