/*
 * Holds a singular and a plural text, each with an availability flag, and chooses between them by
 * count. Both GetString and GetReturnType use the absolute count. The singular text is chosen only
 * when that count is 1 and the singular is available, and the plural otherwise. If the plural is
 * unavailable, GetString returns null and GetReturnType logs an error and returns Unknown.
 */
using System;
using UnityEngine;

[Serializable]
public class PluralString
{
    [SerializeField]
    protected StringAvailable plural;
    
    [SerializeField]
    protected StringAvailable one;

    public virtual string GetString(int count)
    {
        // The sign is dropped, so -1 counts as singular, while 0 and every other value count as
        // plural.
        int realCount = Mathf.Abs(count);
        
        if (realCount == 1 && one.Available)
        {
            return one.text;
        }
        if (plural.Available)
        {
            return plural.text;
        }
        return null;
    }
    
    public PluralTypes GetReturnType(int count)
    {
        int realCount = Mathf.Abs(count);

        if (realCount == 1 && one.Available)
        {
            return PluralTypes.One;
        }
        if (plural.Available)
        {
            return PluralTypes.Plural;
        }
        
        Debug.LogError("Invalid Plural Type. Check Data");
        // Only One, Plural or Unknown is ever returned here.
        return PluralTypes.Unknown;
    }

    public bool IsReturnTypeAvailable(PluralTypes type)
    {
        // Only Plural and One can be available. Every other enum value gives false.
        switch (type)
        {
            case PluralTypes.Plural:
                return plural.Available;
            case PluralTypes.One:
                return one.Available;
        }

        return false;
    }

    [Serializable]
    public struct StringAvailable
    {
        [SerializeField]
        bool available;
        /// <summary>
        /// A slot counts as available only if its flag is set and its text is not empty. A flagged
        /// slot with blank text therefore falls through to the plural or null.
        /// </summary>
        public bool Available { get { return available && !string.IsNullOrEmpty(text); } set { available = value; } }

        public string text;
    }

    public enum PluralTypes
    {
        Plural,
        Zero,
        One,
        Two,
        Four,
        Many,
        Unknown
    }
}
