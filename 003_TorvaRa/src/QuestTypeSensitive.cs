/*
 * Lets QuestPopupCell switch child visuals between normal and story quests: QuestTypeSprite swaps
 * an Image's sprite, and QuestTypeText swaps a TextMeshPro font material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class QuestTypeSensitive : MonoBehaviour
{
    public enum Type
    {
        Normal,
        Story
    }

    public abstract void SetType(Type type);
}

[RequireComponent(typeof(Image))]
public class QuestTypeSprite : QuestTypeSensitive
{
    [SerializeField]
    private Sprite normalQuest;
    [SerializeField]
    private Sprite storyQuest;
    [SerializeField]
    private bool hideIfNull = true;
    private UnityEngine.UI.Image image;

    public override void SetType(Type type)
    {
        // Cached on the first call; RequireComponent ensures an Image is present.
        image = image ?? GetComponent<Image>();

        switch (type)
        {
            case Type.Normal:
                image.sprite = normalQuest;
                break;
            case Type.Story:
                image.sprite = storyQuest;
                break;
        }

        // With hideIfNull, a missing sprite for the chosen type deactivates the whole GameObject,
        // for example Story with no storyQuest assigned; a later call that picks a non-null sprite
        // turns it back on.
        image.gameObject.SetActive(!(hideIfNull && image.sprite == null));
    }
}

[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public class QuestTypeText : QuestTypeSensitive
{
    [SerializeField]
    private Material normalQuest;
    [SerializeField]
    private Material storyQuest;
    private TMPro.TextMeshProUGUI text;
    public override void SetType(Type type)
    {
        text = text ?? GetComponent<TMPro.TextMeshProUGUI>();
        switch (type)
        {
            case Type.Normal:
                text.fontMaterial = normalQuest;
                break;
            case Type.Story:
                text.fontMaterial = storyQuest;
                break;
        }
    }
}
