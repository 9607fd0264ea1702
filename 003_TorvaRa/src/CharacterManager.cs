/*
 * Provides static lookups over a serialized list of character entries, by ID, by location, by
 * dialogue character or by any predicate. The first instance to run Awake becomes Instance, and
 * the static lookups read that instance's lazily created list. When no entry matches a location,
 * the location lookup logs an error and falls back to a fixed default character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterManager : MonoBehaviour
{
    [SerializeField]
    private List<CharacterItem> characters;

    public static CharacterManager Instance { get; private set; }
    
    public List<CharacterItem> Characters 
    {
        get
        {
            // Creates an empty list on first access so callers never receive null.
            if (characters == null)
            {
                characters = new List<CharacterItem>();
            }
         
            return characters;
        }
    }
    private void Awake()
    {
        // Be second singleton.
        // Yeah. I know it's not the best way to do it.
        // But oh well...
        if (Instance != null)
            return;
        // Later instances are not destroyed; they are just never assigned to Instance.
        Instance = this;
    }

    public CharacterItem GetCharacterItemForDialogueCharacter(DialoguePanel.DialogueCharacters dialogueCharacter)
    {
        // Reads the field rather than the Characters property and skips null entries; the first
        // match wins.
        foreach (CharacterItem characterItem in characters)
        {
            if (characterItem != null &&
                characterItem.DialogueCharacter == dialogueCharacter) {
                return characterItem;
            }
        }
        return null;
    }

    public static CharacterItem GetCharacter(string identifier)
    {
        // Returns null for an empty ID, before Awake has set Instance, or when no entry has that
        // ID.
        if (string.IsNullOrEmpty(identifier))
            return null;

        if (Instance == null)
        {
            return null;
        }

        List<CharacterItem> characters = Instance.Characters;

        if (characters == null || characters.Count < 1)
            return null;

        return characters.FirstOrDefault((character) => {
            return character.ID == identifier;
        });
    }

    public static CharacterItem GetCharacter(Func<CharacterItem, bool> validation)
    {
        List<CharacterItem> characters = Instance.Characters;

        if (characters == null || characters.Count < 1)
            return null;

        // Returns the first entry the predicate accepts, or null.
        return characters.FirstOrDefault(validation);
    }

    public static CharacterItem GetCharacterWithLocationID(string locationID)
    {
        if (string.IsNullOrEmpty(locationID))
            return null;

        List<CharacterItem> characters = Instance.Characters;

        if (characters == null || characters.Count < 1)
            return null;

        CharacterItem returnedCharacter = characters.FirstOrDefault((character) =>
        {
            return character.Location == locationID;
        });

        if (returnedCharacter == null)
        {
            Debug.LogError(string.Format("Unable to locate character with location: {0}. Loading default Character", locationID));
            // The fallback can also be null if no entry carries the default ID.
            returnedCharacter = GetCharacter("Jordan Sample");
        }

        return returnedCharacter;
    }
}
