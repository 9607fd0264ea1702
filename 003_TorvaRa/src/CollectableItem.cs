/*
 * Abstract base for unlockable collectables tied to a character. It resolves translated display
 * names and text lists from a term built on the id, and builds sprite paths from it. Subclasses
 * supply the resource folders and decide how the unlocked state is stored.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class CollectableItem : ScriptableObject
{
    [SerializeField, FormerlySerializedAs("keepsakeId")]
    protected string id;
    [SerializeField, FormerlySerializedAs("keepsakeName")]
    protected string displayName;
    [SerializeField]
    protected string[] text;
    [SerializeField]
    protected CharacterItem character;

    public string ID => id;

    protected virtual string TranslationTerm => string.Format("Collectables/{0}", id);

    /// <summary>
    /// Subclasses can change both the term prefix and this suffix, as the scrapbook version does.
    /// </summary>
    public virtual string DisplayName { get { return Translation.Get(TranslationTerm + "/DisplayName"); } }

    public string[] Text { get { return Translation.GetTranslationList(string.Format(TranslationTerm + "/Text")); } }

    public CharacterItem Character { get { return character; } }

    public string GetSpriteResourcePath(bool thumbnail = false)
    {
        // Plain concatenation, so the folder strings must end with a slash, e.g. Keepsakes/
        // followed by the id.
        return (thumbnail ? ResourceThumbsLocation : ResourceLocation) + id;
    }

    public abstract string ResourceLocation { get; }

    public abstract string ResourceThumbsLocation { get; }

    public abstract bool Unlocked { get; set; }
}
