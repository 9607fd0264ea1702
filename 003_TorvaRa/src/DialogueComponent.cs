/*
 * A serializable dialogue line whose text comes from a translation term or raw text, with keyword
 * placeholders replaced afterwards. AddKeywords merges keyword pairs by key. Text resolves the
 * translation, then applies every pair in array order.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

[System.Serializable]
public class DialogueComponent
{
    public bool HasText => !(string.IsNullOrEmpty(term) && string.IsNullOrEmpty(text));
    public DialoguePanel.Expressions expression;
    public string text;
    public string term;
    public bool modal;
    public Translation.KeyWordReplacement[] keywords;

    public void AddKeywords(params Translation.KeyWordReplacement[] keywords)
    {
        // With no existing keywords, the passed array is stored as it is, without the key check,
        // so duplicate keys inside it are kept.
        if (this.keywords == null || this.keywords.Length < 1)
        {
            this.keywords = keywords;
            return;
        }

        List<Translation.KeyWordReplacement> tmpKeywords = new List<Translation.KeyWordReplacement>();
        tmpKeywords.AddRange(this.keywords);

        foreach (Translation.KeyWordReplacement keyword in keywords)
        {
            // Existing keys win. An incoming pair is dropped when its key is already present,
            // including a key added earlier in this same call.
            if(!tmpKeywords.Exists(x => x.key == keyword.key))
            {
                tmpKeywords.Add(keyword);
            }
        }

        this.keywords = tmpKeywords.ToArray();
    }

    public string Text(string termFormat = "")
    {
        string replacementStr = GetTranslation(termFormat);

        if (keywords != null && keywords.Length > 0)
        {
            foreach (Translation.KeyWordReplacement pair in keywords)
            {
                replacementStr = replacementStr.Replace(pair.key, pair.value);
            }
        }
        return replacementStr;
    }

    string GetTranslation(string termFormat = "")
    {
        // The lookup order is as follows. A set term is used alone. Otherwise, an empty termFormat
        // falls back to text, an empty text falls back to termFormat, and when both are present
        // they are passed together.
        if (!string.IsNullOrEmpty(term))
        {

            return Translation.Get(term);
        }

        if(string.IsNullOrEmpty(termFormat))
        {

            MKLog.Log("Unable to Generate Term from termFormat. using text as fallback.", "purple");
            return Translation.Get(text);
        }

        if(string.IsNullOrEmpty(text))
        {

            MKLog.Log("Term data missing. Attempting to load from termFormat", "purple");
            return Translation.Get(termFormat);
        }

        MKLog.Log("Term data missing. Attempting to load from termFormat and text", "purple");
        return Translation.Get(termFormat, text);
    }
}
