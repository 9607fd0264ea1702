/*
 * Builds random cat names from word lists stored on a ScriptableObject asset. GenerateName merges
 * the gender-specific and neutral prefix and middle lists. SetName then either returns a lone
 * middle word or passes a prefix, middle and post word to ApplyStyle, which picks a layout at
 * random. Names longer than the CharacterLimit in PlayerDataManager's name settings are thrown
 * away and built again. The four themed lists give one-word names directly, and FindProfanity
 * writes flagged entries from the other lists to a text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class NamesManager : ScriptableObject
{
    private enum Styles
    {
        PreMiddlePost,
        PreMiddle,
        MiddlePost,
        Middle,
        Count
    }

    public List<string> neutralPre;
    public List<string> malePre;
    public List<string> femalePre;

    public List<string> neutralMiddle;
    public List<string> maleMiddle;
    public List<string> femaleMiddle;

    /// <summary>
    /// Post Names (Neutral)
    /// </summary>
    public List<string> post;

    public List<string> poshCat;
    public List<string> dinosaurCat;
    public List<string> sharkCat;
    public List<string> donutCat;

    /// <summary>
    /// Random.Range with ints excludes only the upper bound, so every Styles value can come back,
    /// Count included. Count falls into ApplyStyle's default branch, so of the five values, two
    /// give the three-part form.
    /// </summary>
    private Styles GetNameStyle()
    {
        System.Array values;
        values = Enum.GetValues(typeof(Styles));
        return (Styles)values.GetValue(UnityEngine.Random.Range(0, values.Length));
    }

    private string GetRandomName(List<string> names)
    {
        if (names == null || names.Count == 0)
        {
            return null;
        }
        return names[UnityEngine.Random.Range(0, names.Count)];
    }

    /// <summary>
    /// A suffix that begins with a comma or hyphen is joined to the word before it with no space:
    /// middle Fluff with suffix -a-lot gives Fluff-a-lot, not Fluff -a-lot.
    /// </summary>
    private bool HasConnectedSuffix(string suffix)
    {
        if (string.IsNullOrEmpty(suffix))
        {
            return false;
        }
        return suffix.StartsWith(",") || suffix.StartsWith("-");
    }

    /// <summary>
    /// A new layout is drawn on each call, so the same three words can come out differently, and
    /// words the layout leaves out are dropped.
    /// </summary>
    public string ApplyStyle(string prefix, string middle, string suffix)
    {
        switch (GetNameStyle())
        {
            case Styles.PreMiddlePost:
            default:
                return string.Format(HasConnectedSuffix(suffix) ? "{0} {1}{2}" : "{0} {1} {2}", prefix, middle, suffix);
            case Styles.PreMiddle:
                return string.Format("{0} {1}", prefix, middle);
            case Styles.MiddlePost:
                return string.Format(HasConnectedSuffix(suffix) ? "{0}{1}" : "{0} {1}", middle, suffix);
            case Styles.Middle:
                return string.Format("{0}", middle);
        }
    }

    string ValidNameDescription(bool valid, string name)
    {
        return string.Format("Valid name?: {0} = [{1}, {2}]", valid, name, name.Length);
    }

    /// <summary>
    /// Random.Range(0, 100) gives 0 to 99 and the test is inclusive, so a MiddleNameChance of 30
    /// matches 31 of the 100 values and returns a middle word on its own.
    /// </summary>
    string SetName(List<string> totalPre, List<string> totalMiddle)
    {
        if (UnityEngine.Random.Range(0, 100) <= PlayerDataManager.Instance.NameManager.MiddleNameChance)
        {
            return GetRandomName(totalMiddle);
        }
        return ApplyStyle(GetRandomName(totalPre), GetRandomName(totalMiddle), GetRandomName(post));
    }

    public string GenerateName(KittyController.Gender gender)
    {
        // Male and female candidates are their own words followed by the neutral ones. Any other
        // gender leaves both lists empty.
        List<string> totalPre = new List<string>();
        List<string> totalMiddle = new List<string>();

        switch (gender)
        {
            case KittyController.Gender.Male:
                totalPre = malePre.Concat(neutralPre).ToList();
                totalMiddle = maleMiddle.Concat(neutralMiddle).ToList();
                break;
            case KittyController.Gender.Female:
                totalPre = femalePre.Concat(neutralPre).ToList();
                totalMiddle = femaleMiddle.Concat(neutralMiddle).ToList();
                break;
        }

        string _name = SetName(totalPre, totalMiddle);
        bool valid = _name.Length <= PlayerDataManager.Instance.NameManager.CharacterLimit;

        Debug.LogFormat(ValidNameDescription(valid, _name));
        
        // An over-long name starts a new attempt by recursion, with no cap on the number of tries,
        // and each attempt is logged.
        return valid ? _name : GenerateName(gender);
    }

    public string GeneratePoshCatName()
    {
        return GetRandomName(poshCat);
    }

    public string GenerateDinosaurCatName()
    {
        return GetRandomName(dinosaurCat);
    }

    public string GenerateSharkCatName()
    {
        return GetRandomName(sharkCat);
    }

    public string GenerateDonutCatName()
    {
        return GetRandomName(donutCat);
    }

    public void FindProfanity()
    {
        List<string> profanityNames = new List<string>();

        profanityNames.AddRange(FindNamesContainingProfanity(neutralPre));
        profanityNames.AddRange(FindNamesContainingProfanity(malePre));
        profanityNames.AddRange(FindNamesContainingProfanity(femalePre));

        profanityNames.AddRange(FindNamesContainingProfanity(neutralMiddle));
        profanityNames.AddRange(FindNamesContainingProfanity(maleMiddle));
        profanityNames.AddRange(FindNamesContainingProfanity(femaleMiddle));

        profanityNames.AddRange(FindNamesContainingProfanity(post));

        // Writes one flagged entry per line to a path relative to the working directory, replacing
        // any earlier file. The themed cat lists are not scanned.
        File.WriteAllLines("Assets/_KittyKeeper_Common/DataItems/NamesWithProfanity.txt", profanityNames.ToArray());
    }

    private List<string> FindNamesContainingProfanity(List<string> names)
    {
        // Keeps the non-empty entries for which ProfanityFilter.Check returns false.
        return names.Where(x => !string.IsNullOrEmpty(x) && !ProfanityFilter.Check(x)).ToList();
    }
}
