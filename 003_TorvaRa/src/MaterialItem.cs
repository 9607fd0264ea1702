/*
 * Describes a crafting material with a category, a fixed key and id, a description and an image
 * name. Translations are keyed by materialKey under Hardware/. The image path uses the same
 * Hardware/ prefix with imageName. Quest text for a given count comes from the plural term asset,
 * using the key's QuestStringName term.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Material Item.asset", menuName = "KittyKeeper/MaterialItems/MaterialItem")]
public class MaterialItem : ScriptableObject
{
    public enum MaterialCategories
    {
        Normal, Special
    }
    [SerializeField] private MaterialCategories category;
    [Tooltip("This is a Unique ID and should not be changed"), SerializeField] private string materialKey;
    [Tooltip("This is a Unique ID and should not be changed"), SerializeField, FormerlySerializedAs("materialName")] private string id;
    [SerializeField] private string materialDescription;
    [SerializeField] private string imageName;
    [Tooltip("Name for the item used in quest strings, eg: 'Hammer' and 'Hammers'"), SerializeField]
    private QuestStrings.StringItem questStringName;
    [Tooltip("Name for the item used in quest strings, eg: 'Hammer' and 'Hammers'"), SerializeField]
    private PluralStringTerm questRequirements;

    public MaterialCategories Category { get { return category; } }
    public string MaterialKey { get { return materialKey; } }
    public string ID { get { return id; } }

    // Translation
    private string Term { get { return string.Format("Hardware/{0}", materialKey); } }

    /// <summary>
    /// Translations key on materialKey, not on id; a key of Nail gives Hardware/Nail and the name
    /// term Hardware/Nail/Name.
    /// </summary>
    public string NameTerm { get { return string.Format("{0}/Name", Term); } }

    public string Name { get { return Translation.Get(NameTerm); } }

    public string MaterialDescription { get { return materialDescription; } }

    public string ImageName { get { return imageName; } }

    public string ImageResourcePath { get { return "Hardware/" + ImageName; } }

    private PluralStringTerm QuestRequirements { get { return questRequirements; } }

    /// <summary>
    /// Hands the count and the term Hardware/ plus key plus /QuestStringName to the
    /// PluralStringTerm's GetString and returns its result.
    /// </summary>
    public string QuestRequirementForCount(int count)
    {
        return QuestRequirements.GetString(count: count, termFormat: string.Format("{0}/QuestStringName", Term));
    }
}
