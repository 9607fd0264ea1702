/*
 * Turns a PluralString into a translation term and then into translated text. GetTerm picks the
 * plural text when count > 1 and the singular text otherwise. It wraps that text in termFormat,
 * which defaults to "{0}", and appends "/Singular" or "/Plural" using PluralString's
 * absolute-count rule. It then applies any parameters to the result. If Translation has the result
 * as a term, that term is used; if not, the plain formatted text is used. GetString passes the
 * chosen term to Translation.Get.
 */
using System;
using UnityEngine;

[Serializable]
public class PluralStringTerm : PluralString
{
    public string GetTerm(int count, string termFormat = "", params object[] parameters)
    {
        // The text is chosen from the signed count and ignores availability, so 0 and negative
        // counts take the singular text.
        string returnedTerm = count > 1 ? plural.text : one.text;

        if (string.IsNullOrEmpty(termFormat))
        {
            termFormat = "{0}";
        }

        string stringUnformatted = string.Format(termFormat, returnedTerm);

        // The suffix follows GetReturnType, not the test above. An Unknown result returns null,
        // which adds nothing to the string.
        string newTerm = stringUnformatted + GetTermPostfix(GetReturnType(count));

        if (parameters == null || parameters.Length == 0)
        {
            return FixForLoadFromJson(newTerm, stringUnformatted);
        }
        
        // For example, with plural text "X", count 3 and the parameter 5, the term is "X/Plural"
        // with {0} inside it replaced by 5. If no translation term matches, the fallback is "X",
        // without the parameters applied.
        return FixForLoadFromJson(string.Format(newTerm, parameters), stringUnformatted);
    }

    string FixForLoadFromJson(string newTerm, string oldTerm)
    {
        return Translation.Has(newTerm) ? newTerm : oldTerm;
    }

    public override string GetString(int count)
    {
        // An empty format selects the default "{0}" in the three-argument overload.
        return GetString(count, "");
    }

    public string GetString(int count, string termFormat = "", params object[] parameters)
    {
        string term = GetTerm(count, termFormat, parameters);
        return Translation.Get(term);
    }

    public bool HasBothStrings
    {
        get { return IsReturnTypeAvailable(PluralTypes.One) && IsReturnTypeAvailable(PluralTypes.Plural); }
    }

    string GetTermPostfix(PluralTypes type)
    {
        switch (type)
        {
            case PluralTypes.One:
                return "/Singular";
            case PluralTypes.Plural:
                return "/" + type.ToString();
        }

        return null;
    }
}
