using System;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Localised text by term, from I2. Terms are formatted with their arguments first; a term with no
/// translation is returned as it is.
/// </summary>
public static class Translation
{
    [Serializable]
    public class KeyWordReplacement
    {
        public string key;
        public string value;
    }

    public static string Get(string term, params object[] args)
    {
        if (string.IsNullOrEmpty(term))
        {
            return string.Empty;
        }

        if (args != null && args.Length > 0)
        {
            term = string.Format(term, args);
        }

        string translation = LocalizationManager.GetTranslation(term);
        return string.IsNullOrEmpty(translation) ? term : translation;
    }

    public static bool Has(string term)
    {
        return !string.IsNullOrEmpty(term) && !string.IsNullOrEmpty(LocalizationManager.GetTranslation(term));
    }

    /// <summary>
    /// The translations of term/0, term/1, ... up to the first missing one.
    /// </summary>
    public static string[] GetTranslationList(string term)
    {
        List<string> list = new List<string>();
        for (int i = 0; Has(term + "/" + i); i++)
        {
            list.Add(Get(term + "/" + i));
        }
        return list.ToArray();
    }
}
