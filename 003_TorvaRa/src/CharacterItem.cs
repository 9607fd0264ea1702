/*
 * Holds a story character's editor-set details: a unique ID, a display name, a dialogue portrait
 * enum, a location and a list of custom flavour texts. The localized introduction and the portrait
 * sprite paths come from the asset's own name, not from the stored fields. Renaming the asset
 * therefore changes which translation and which sprite are found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Character Item.asset", menuName = "KittyKeeper/CharacterItems/Character")]
public class CharacterItem : ScriptableObject
{
    /// <summary>
    /// Pairs a flavour type with the quest string and the plural term shown for it. Requirements
    /// exposes only requirementString.
    /// </summary>
    [Serializable]
    public struct CustomFlavourText
    {
        public CustomFlavourType type;
        public QuestStrings.StringItem requirementString;
        public PluralStringTerm questRequirements;

        public QuestStrings.StringItem Requirements
        {
            get
            {
                return requirementString;
            }
        }
    }

    [Serializable]
    public enum CustomFlavourType
    {
        Exploration
    }

    /// <summary>
    /// fullName doubles as the character's unique ID through the ID property.
    /// </summary>
    [Tooltip("This is a Unique ID")]
    [SerializeField, Header("In Game Details")] private string fullName;
    [SerializeField] private string displayName;
    [SerializeField] private string introduction;
    [SerializeField] private DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField] private string location;
    [SerializeField] private List<CustomFlavourText> flavourText;

    public string ID
    {
        get
        {
            return fullName;
        }
    }

    public string Name
    {
        get
        {
            return displayName;
        }
    }

    // Introduction

    public string IntroductionTerm
    {
        get
        {
            // Built from the asset name, so an asset named Keeper reads the term
            // Characters/Keeper/Introduction. The introduction field plays no part here.
            return string.Format("Characters/{0}/Introduction", name);
        }
    }

    public string Introduction
    {
        get
        {
            return Translation.Get(IntroductionTerm);
        }
    }

    // DialogueCharacter


    public DialoguePanel.DialogueCharacters DialogueCharacter
    {
        get
        {
            return dialogueCharacter;
        }
    }

    // Location

    public string Location
    {
        get
        {
            return location;
        }
    }

    public string GetSpriteResourcePath(bool thumbnail = false)
    {
        // An asset named Keeper maps to DialogueCharacters/Keeper, or to
        // DialogueCharacters/Thumbs/Keeper_Thumb when thumbnail is true.
        return string.Format(thumbnail ? "DialogueCharacters/Thumbs/{0}_Thumb" : "DialogueCharacters/{0}", name);
    }

    // FlavourText

    public List<CustomFlavourText> FlavourText
    {
        get
        {
            // Returns the serialized list itself, so changes made by callers alter the asset's
            // data.
            return flavourText;
        }
    }
}
