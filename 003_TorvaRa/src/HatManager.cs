using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

/// <summary>
/// The hats of the game: which are unlocked in the store, how many of each the player holds, and
/// putting a held hat on a cat.
/// </summary>
public class HatManager : Singleton<HatManager>
{
    private const string unlockedPrefsKey = "HatManager_Unlocked_{0}";
    private const string ownedPrefsKey = "HatManager_Owned_{0}";

    [SerializeField] private List<ShopHatItem> hatItems = new List<ShopHatItem>();

    public List<ShopHatItem> HatItems { get { return hatItems; } }

    /// <summary>
    /// The hat being given, shown on the menus over the cats until one is picked.
    /// </summary>
    public ShopHatItem SelectedHat { get; private set; }

    /// <summary>
    /// A cat can wear a hat while it is at home; with needsOwnedHat the player must also hold one.
    /// </summary>
    public static bool CanWearHat(CustomKittyAttributes kitty, bool needsOwnedHat = true)
    {
        if (kitty == null || kitty.exploring || kitty.isVisiting)
        {
            return false;
        }

        return !needsOwnedHat || Instance.AllOwnedHats().Count > 0;
    }

    public ShopHatItem GetHatWithId(string hatId)
    {
        if (string.IsNullOrEmpty(hatId))
        {
            return null;
        }

        return hatItems.FirstOrDefault(hat => hat != null && hat.ItemId == hatId);
    }

    public bool IsHatUnlocked(ShopHatItem hat)
    {
        return hat != null && MKPlayerPrefs.GetBool(string.Format(unlockedPrefsKey, hat.ItemId), false);
    }

    public void SetHatUnlocked(ShopHatItem hat)
    {
        if (hat == null)
        {
            return;
        }

        MKPlayerPrefs.SetBool(string.Format(unlockedPrefsKey, hat.ItemId), true);
    }

    public int GetHatOwnedCount(ShopHatItem hat)
    {
        return hat == null ? 0 : MKPlayerPrefs.GetInt(string.Format(ownedPrefsKey, hat.ItemId), 0);
    }

    public bool GetHatOwned(ShopHatItem hat)
    {
        return GetHatOwnedCount(hat) > 0;
    }

    public List<ShopHatItem> AllOwnedHats()
    {
        return hatItems.Where(GetHatOwned).ToList();
    }

    public void IncreaseHatOwned(ShopHatItem hat)
    {
        SetHatOwnedCount(hat, GetHatOwnedCount(hat) + 1);
    }

    private void DecreaseHatOwned(ShopHatItem hat)
    {
        SetHatOwnedCount(hat, Mathf.Max(0, GetHatOwnedCount(hat) - 1));
    }

    private void SetHatOwnedCount(ShopHatItem hat, int count)
    {
        if (hat == null)
        {
            return;
        }

        MKPlayerPrefs.SetInt(string.Format(ownedPrefsKey, hat.ItemId), count);
    }

    /// <summary>
    /// A hat taken off a cat goes back to the player's hats.
    /// </summary>
    public void ReturnHatToInventory(ShopHatItem hat)
    {
        IncreaseHatOwned(hat);
    }

    public ShopHatItem GetRandomHat()
    {
        if (hatItems.Count == 0)
        {
            return null;
        }

        return hatItems[Random.Range(0, hatItems.Count)];
    }

    /// <summary>
    /// Shows a hat menu over each cat of the current room that can wear one; the cat picked gets
    /// the hat, which leaves the player's hats.
    /// </summary>
    public void GiveHat(ShopHatItem hat)
    {
        if (hat == null || HouseController.Instance == null || HouseController.Instance.CurrentRoom == null)
        {
            return;
        }

        SelectedHat = hat;
        List<KittyController> kitties = HouseController.Instance.CurrentRoom.RoomKitties.KittiesInRoom
            .Where(kitty => kitty != null && !kitty.Attributes.HasHat && CanWearHat(kitty.Attributes, false))
            .ToList();

        foreach (KittyController kitty in kitties)
        {
            kitty.ShowHatMenu(selected =>
            {
                foreach (KittyController other in kitties)
                {
                    if (other != null)
                    {
                        other.HideHatMenu();
                    }
                }

                PutHatOn(selected, hat);
                SelectedHat = null;
            });
        }
    }

    /// <summary>
    /// Each cat of the room without a hat gets a random one of the player's hats while any are left.
    /// </summary>
    public void RandomHatForAllCatsInRoom(RoomManager room)
    {
        if (room == null)
        {
            return;
        }

        foreach (KittyController kitty in room.RoomKitties.KittiesInRoom.ToList())
        {
            if (kitty == null || kitty.Attributes.HasHat || !CanWearHat(kitty.Attributes, false))
            {
                continue;
            }

            List<ShopHatItem> ownedHats = AllOwnedHats();
            if (ownedHats.Count == 0)
            {
                return;
            }

            PutHatOn(kitty, ownedHats[Random.Range(0, ownedHats.Count)]);
        }
    }

    private void PutHatOn(KittyController kitty, ShopHatItem hat)
    {
        if (kitty == null || hat == null || !GetHatOwned(hat))
        {
            return;
        }

        DecreaseHatOwned(hat);
        kitty.AddHatToKitty(hat.ItemId);

        // The collection copy is the one saved.
        CustomKittyAttributes ownedKitty = PlayerKitties.Instance.GetKitty(kitty.Attributes.catId);
        if (ownedKitty != null && ownedKitty != kitty.Attributes)
        {
            ownedKitty.SetHat(hat.ItemId);
            PlayerKitties.Instance.SaveCats();
        }
    }
}
