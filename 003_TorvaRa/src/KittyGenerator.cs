using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Makes new common cats (attributes with a name, bio and id) and the cat objects placed in rooms:
/// the common cat prefab for generated cats and the catalog rig for the others.
/// </summary>
public class KittyGenerator : Singleton<KittyGenerator>
{
    [SerializeField] private GameObject kittyPrefab;

    private GameObject KittyPrefab
    {
        get
        {
            if (kittyPrefab == null)
            {
                kittyPrefab = Resources.Load<GameObject>("Prefabs/Cats/Kitty");
            }
            return kittyPrefab;
        }
    }

    /// <summary>
    /// A new common cat, added to the player's collection (not yet owned or placed). With save the
    /// collection is written at once; otherwise the caller saves it.
    /// </summary>
    public CustomKittyAttributes GenerateNewKittyAttributes(KittyController.Gender gender, string roomNumber = "", bool save = true)
    {
        CustomKittyAttributes kitty = new CustomKittyAttributes();
        kitty.catId = "C" + Guid.NewGuid().ToString("N").Substring(0, 12);
        kitty.rarity = KittyController.Rarity.Common;
        kitty.gender = gender;
        kitty.level = 1;
        kitty.roomNumber = roomNumber;
        kitty.isNew = true;
        kitty.playerAgeOnCreation = TorvaRa.MKAnalytics.SessionManager.DaysPlayed;
        kitty.playerSessionCountOnCreation = TorvaRa.MKAnalytics.SessionManager.SessionCount;

        if (DataController.Instance != null)
        {
            if (DataController.Instance.NamesManager != null)
            {
                kitty.GeneratedOrUserDefinedName = DataController.Instance.NamesManager.GenerateName(gender);
            }
            if (DataController.Instance.CatBioManager != null)
            {
                kitty.SetBio(DataController.Instance.CatBioManager.GenerateBio());
            }
        }

        PlayerKitties.Instance.CatCollection.Add(kitty);
        if (save)
        {
            PlayerKitties.Instance.SaveCats();
        }

        return kitty;
    }

    /// <summary>
    /// The draggable common cat object for these attributes.
    /// </summary>
    public GameObject LoadKitty(CustomKittyAttributes attributes)
    {
        if (attributes == null || KittyPrefab == null)
        {
            return null;
        }

        return Spawn(KittyPrefab, attributes);
    }

    /// <summary>
    /// The catalog cat's rig; a cat without one (or a generated cat) gets the common cat object.
    /// </summary>
    public GameObject LoadKittyRig(CustomKittyAttributes attributes)
    {
        if (attributes == null)
        {
            return null;
        }

        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(attributes.catId);
        GameObject rig = kittyItem != null ? kittyItem.Rig : null;
        if (rig == null)
        {
            return LoadKitty(attributes);
        }

        return Spawn(rig, attributes);
    }

    private GameObject Spawn(GameObject prefab, CustomKittyAttributes attributes)
    {
        GameObject kitty = Instantiate(prefab);
        KittyController controller = kitty.GetComponent<KittyController>();
        if (controller != null)
        {
            controller.Attributes = attributes;
        }

        return kitty;
    }

    /// <summary>
    /// Generated cats get their picture saved on the device for the collection screens; pictures are
    /// rendered by the engine, so only the folder is prepared here.
    /// </summary>
    public void SaveCatImage(CustomKittyAttributes attributes)
    {
        if (attributes == null)
        {
            return;
        }

        string folder = Path.GetDirectoryName(attributes.GetSpriteTexturePath(false));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// A Kitty Adventures cat copies the picture of the catalog cat it was made from.
    /// </summary>
    public void SaveAdventureCatImage(string templateCatId, string catId)
    {
        CustomKittyAttributes template = new CustomKittyAttributes { catId = templateCatId };
        CustomKittyAttributes copy = new CustomKittyAttributes { catId = catId };

        foreach (bool thumbnail in new[] { false, true })
        {
            string from = template.GetSpriteTexturePath(thumbnail);
            if (File.Exists(from))
            {
                string to = copy.GetSpriteTexturePath(thumbnail);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(from, to, true);
            }
        }
    }
}
