/*
 * Defines a game cat as an editor asset: shop cost and availability windows, event flags, a lure
 * recipe, attributes and the rig prefab id. Its methods put a cat's GameObject into a room, which
 * registers it with the room's kitty list and places it on the nav mesh. They can hand the cat to
 * the kitty camera and take it back out again. Ownership is checked against the player's cat
 * collection by catId, and store availability through AvailabilityItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.AI;

/// <summary>
/// Lets store code check any item that carries availability windows.
/// </summary>
public interface iAvailabilityItemChecking
{
    List<AvailabilityItem> AvailabilityItems { get; }
    bool AvailableInStore();
}

[CreateAssetMenu(fileName = "New Kitty Item.asset", menuName = "KittyKeeper/KittyItems/Kitty")]
public class KittyItem : ScriptableObject, iAvailabilityItemChecking
{
    [Serializable]
    public enum KittyEventType { None, SpecialEvent, KittyAdventures }
    [Serializable]                          
    public struct LureCombo
    {
        public int salmon;
        public int tuna;
        public int mackerel;

        public LureCombo(int salmon, int tuna, int mackerel)
        {
            this.salmon = salmon;
            this.tuna = tuna;
            this.mackerel = mackerel;
        }
    }

    [SerializeField, Header("IAP")] bool purchasable;
    [SerializeField] string popupDescription;
    [SerializeField, Header("Kitty events")] KittyEventType kittyEventType;
    [SerializeField, Header("Special event")] bool specialEventItem;
    [SerializeField] string specialEventId;
    [SerializeField] bool giftBoxItem;
    [SerializeField, Header("Kitty adventures")] bool kittyAdventuresItem;
    [SerializeField, Header("Cost")]
    protected ShopItemCost itemCost;
    [SerializeField, Header("Attributes")] CustomKittyAttributes attributes;

    /// <summary>
    /// Cache for the loaded rig prefab, filled on the first access to Rig.
    /// </summary>
    private GameObject rig;
    [SerializeField] string rigId;

    [SerializeField] LureCombo luresCombo;
    [SerializeField] string introduction;
    [SerializeField] int multiplier;

    [SerializeField] List<AvailabilityItem> availabilityItems;

    public bool Purchasable { get { return purchasable; } }
    public string PopupDescription { get { return popupDescription; } }
    public KittyEventType KittyType { get { return kittyEventType; } }
    public bool IsSpecialEventItem { get { return specialEventItem; } }
    public string SpecialEventId { get { return specialEventId; } }
    public bool IsGiftBoxItem { get { return giftBoxItem; } }
    public bool IsKittyAdventuresItem { get { return kittyAdventuresItem; } }
    public ShopItemCost ItemCost { get { return itemCost; } }
    public CustomKittyAttributes Attributes { get { return attributes; } }
    /// <summary>
    /// Loads Prefabs/Cats/ plus rigId from Resources once and caches it. A failed load leaves the
    /// cache null, so the next access tries again.
    /// </summary>
    public GameObject Rig { get { if (rig == null)
                rig = Resources.Load<GameObject>("Prefabs/Cats/" + rigId);
                return rig; } }
    public string RigId { get { return rigId; } }
    public KittyItem.LureCombo LuresCombo { get { return luresCombo; } }
    public string IntroductionTerm { get { return string.Format("Cats/{0}/Introduction", attributes.catId); } }
    public string Introduction { get { return Translation.Get(IntroductionTerm); } }
    public int Multiplier { get { return multiplier; } }

    /// <summary>
    /// Creates the list on first access, so callers never get null.
    /// </summary>
    public List<AvailabilityItem> AvailabilityItems { get { if (availabilityItems == null) availabilityItems = new List<AvailabilityItem>(); return availabilityItems; } }

    /// <summary>
    /// Adds a non-hero cat for a screenshot. It passes a new CustomKittyAttributes built from this
    /// asset's attributes rather than the player's saved cat.
    /// </summary>
    public void AddCatForScreenshot(GameObject kitty, RoomManager room)
    {
        if (kitty == null)
            return;
        
        AddKitty(kitty, room, false, new CustomKittyAttributes(attributes));
    }

    public void RemoveCat(GameObject kitty, RoomManager room)
    {
        if (kitty == null)
            return;
        // Without a KittyController the object is left untouched, not destroyed.
        KittyController kittyController = kitty.GetComponent<KittyController>();
        if(kittyController == null)
        {
            return;
        }
        // The room's kitty list is updated before the object is destroyed.
        room.RoomKitties.LeaveRoom(kittyController);
        Destroy(kitty);
    }

    /// <summary>
    /// Shared setup for placing a cat. Returns null when kitty is null or has no KittyController.
    /// Otherwise it wires the controller to its agent, animator, room and attributes and registers
    /// it with the room.
    /// </summary>
    GameObject AddKitty(GameObject kitty, RoomManager node, bool isHeroCat, CustomKittyAttributes useAttributes)
    {
        if (kitty == null)
            return null;

        KittyController ctrl = kitty.GetComponent<KittyController>();
        if(ctrl == null)
        {
            return null;
        }
        
        ctrl.NavMeshAgent = kitty.GetComponent<NavMeshAgent>();
        ctrl.Animator = kitty.GetComponent<Animator>();
        ctrl.Room = node;
        ctrl.IsHeroCat = isHeroCat;
        ctrl.Attributes = useAttributes;
        node.RoomKitties.EnterRoom(ctrl);
        // The cat starts at the centre of the room bounds, then is parented to the room while
        // keeping that world position.
        kitty.transform.position = node.GetBounds().center;
        kitty.transform.SetParent(node.transform, true);
        ctrl.NavMeshAgent.areaMask = node.NavMeshMask;
        // The agent is off while the transform moves, because an enabled NavMeshAgent drives the
        // object's position itself.
        ctrl.NavMeshAgent.enabled = false;
        // Integer Random.Range gives offsets of -2 to 1 on x and on z, so the cat lands up to two
        // units from the centre.
        Vector3 newNewPosition = kitty.transform.position + new Vector3(UnityEngine.Random.Range(-2, 2), 0, UnityEngine.Random.Range(-2, 2));
        NavMeshHit hit;
        // Looks for nav mesh in the room's area within one unit of that point. If none is found,
        // the unsnapped offset position is kept.
        if (NavMesh.SamplePosition(newNewPosition, out hit, 1, ctrl.NavMeshAgent.areaMask))
        {
            newNewPosition = hit.position;
        }
        kitty.transform.position = newNewPosition;
        ctrl.NavMeshAgent.enabled = true;
        return kitty;
    }

    /// <summary>
    /// Spawns the player's cat for this asset as the hero cat. The room defaults to the house room
    /// numbered in the asset's attributes. The cat record is the player's saved one with this
    /// catId, unless kitty is given. A found record is marked owned and placed in that room, and
    /// the cats are saved before the rig is loaded.
    /// </summary>
    public GameObject AddKittyRig(RoomManager room = null, bool newCat = false, CustomKittyAttributes kitty = null)
    {
        RoomManager useRoom = room ?? HouseController.Instance.GetRoom(attributes.roomNumber);
        CustomKittyAttributes useCat = PlayerKitties.Instance.GetKitty(attributes.catId);
        if(kitty != null)
            useCat = kitty;
        if (useCat != null)
        {
            useCat.roomNumber = useRoom.RoomNumber;
            useCat.owned = true;
            useCat.placed = true;
            PlayerKitties.Instance.SaveCats(false);
        }
        GameObject kittyGo = KittyGenerator.Instance.LoadKittyRig(useCat);
        GameObject result = AddKitty(kittyGo, useRoom, true, useCat);
        // With newCat set, the camera coroutine runs on MasterCamera, because a ScriptableObject
        // cannot start coroutines.
        if(result != null && newCat)
        MasterCamera.Instance.StartCoroutine(SetCamNode(result));
        return result;
    }

    IEnumerator SetCamNode(GameObject kitty)
    {
        if (kitty == null) yield break;
        // Waits until the end of the frame before the camera switches to the new cat.
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>());
    }

    public void RemoveKitty(KittyController controller)
    {
        if(controller == null)
        {
            return;
        }
        // If the kitty camera is following this cat, the view returns to the room first.
        if(MasterCamera.Instance.CurrentKittyCamKitty == controller == true)
        {
            MasterCamera.Instance.ReturnToRoom();
        }
        controller.Room.RoomKitties.LeaveRoom(controller);
        Destroy(controller.gameObject);
      
    }

    public string GetSpriteResourcePath(bool thumbnail = false)
    {
        if(attributes != null)
        {
            return attributes.GetSpriteResourcePath(thumbnail);
        }
        // Without attributes there is no sprite path, so an empty string is returned.
        return string.Empty;
    }
    public void SavePhoto(CustomKittyAttributes kitty)
    {
        KittyGenerator.Instance.SaveCatImage(kitty);
    }

    public bool AvailableInStore()
    {
        // Same check as AvailableInStoreAt, taken at the time Utils.Date.GetServerTime returns.
        return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, Utils.Date.GetServerTime());
    }

    public bool AvailableInStoreAt(DateTime dateTime)
    {
        return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, dateTime);
    }

    public bool AddAvailability(AvailabilityItem availabilityItem)
    {
        return AvailabilityItem.AddAvailability(AvailabilityItems, availabilityItem);
    }

    /// <summary>
    /// True when any cat in the player's collection shares this asset's catId; a null item gives
    /// false.
    /// </summary>
    public static bool IsOwned(KittyItem kittyItem)
    {
        if (kittyItem == null)
            return false;
        var result = PlayerKitties.Instance.CatCollection.Where(kitty => kitty.catId == kittyItem.attributes.catId);
        return result != null && result.Count() > 0;
    }
}
