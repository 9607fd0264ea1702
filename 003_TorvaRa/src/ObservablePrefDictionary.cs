using System.Collections.Generic;

/// <summary>
/// Preferences that share a key prefix; each entry is created and loaded on first use.
/// </summary>
public class ObservablePrefDictionary<TPref, TValue> where TPref : ObservablePref<TValue>, new()
{
    private readonly string prefix;
    private readonly TValue defaultValue;
    private readonly Dictionary<string, TPref> prefs = new Dictionary<string, TPref>();

    public ObservablePrefDictionary(string prefix, TValue defaultValue = default(TValue))
    {
        this.prefix = prefix;
        this.defaultValue = defaultValue;
    }

    public TPref this[string key]
    {
        get
        {
            TPref pref;
            if (!prefs.TryGetValue(key, out pref))
            {
                pref = new TPref();
                pref.Initialize(prefix + key, defaultValue);
                prefs.Add(key, pref);
            }
            return pref;
        }
    }
}
