/*
 * Shows a room's cat count and how many of its cats still lack a treat, and gates the treat-all
 * and random-hats buttons; all of it is recomputed each time the panel's object is enabled.
 * EnterRoom moves the camera into the room and then opens the inventory for giving treats.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoomInfoPanel : Panel
{
    [SerializeField] private RoomManager room;
    [SerializeField] private TextMeshProUGUI kittieCount;
    [SerializeField] public KittyButton TreatButton;

    [SerializeField] public Image FrameBG;
    [SerializeField] public Image InfoBar;
    [SerializeField] private TextMeshProUGUI catsToTreat;
    [SerializeField] private KittyButton randomHatsButton;

    public KittyButton RandomHatsButton { get { return randomHatsButton; } }

    private string CountFormat { get { return "{0} / {1}"; } }

    private void OnEnable()
    {
        if (kittieCount != null)
        {
            // Shows current over capacity, where capacity adds the room's extra cat slots; 3 cats
            // in a 4-cat room with 2 extra slots reads "3 / 6".
            kittieCount.text = string.Format(CountFormat, room.GetTotalKittiesFromRoom(), room.RoomKitties.TotalNumberOfCats + room.AdditionalNumberOfCats);
        }

        int treatCount = UpdateTreatCount();

        // The button is enabled only while some cat in the room still has no treat.
        if (TreatButton != null)
        {
            TreatButton.Interactable = room.RoomKitties.KittiesInRoom.Count > 0 && treatCount > 0;
        }

        if (randomHatsButton != null)
        {
            randomHatsButton.Interactable = CheckForAvailableHats();
        }
    }

    public int UpdateTreatCount()
    {
        int treats = CheckForBuffs();

        // Exactly one untreated cat picks the Singular text; zero or several pick Plural.
        string toTreatString = Translation.Get(string.Format("Panels/RoomInfoPanel/TreatCount{0}", treats == 1 ? "Singular" : "Plural"));

        catsToTreat.text = string.Format(toTreatString, treats);

        return treats;
    }

    private bool CheckForAvailableHats()
    {
        if (room == null)
        {
            return false;
        }

        return room.GetTotalKittiesFromRoom() > 0 && HatManager.Instance.AllOwnedHats().Count > 0;
    }

    public void OnRandomiseHats()
    {
        if (room != null)
        {
            MasterCamera.Instance.EnterRoomCam(room, false);
            HatManager.Instance.RandomHatForAllCatsInRoom(room);
        }
    }

    /// <summary>
    /// Counts cats in the room whose entry in the player's collection, matched by catId, has no
    /// treat; cats with no matching entry are not counted.
    /// </summary>
    public int CheckForBuffs()
    {
        int treats = 0;
        {
            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
            {
                if (kitty == null)
                {
                    continue;
                }
                CustomKittyAttributes attributes = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kitty.Attributes.catId);
                if (attributes != null && !attributes.HasTreat)
                {
                    treats++;
                }
            }
        }

        return treats;
    }
    
    public void EnterRoom()
    {
        // Runs on HouseController, so the coroutine is not stopped if this panel's object is
        // disabled.
        HouseController.Instance.StartCoroutine(EnterRoomIE());
    }

    private IEnumerator EnterRoomIE(float delay = 0.5f)
    {
        if (room != null && MasterCamera.Instance != null)
        {
            MasterCamera.Instance.EnterRoomCam(room, false);
            // A realtime wait, so the half-second delay holds even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(delay);
            TreatsManager.Instance.GivingAllTreats = true;
            Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().ShowWithCategory(2);
        }
    }
    
    /// <summary>
    /// Color is a struct, so each colour is copied, given the new alpha and written back; setting
    /// .a on the property directly would not compile.
    /// </summary>
    public void FadePanel(float alpha)
    {
        Color frameBGColor = FrameBG.color;
        Color infoBarColor = InfoBar.color;

        frameBGColor.a = alpha;
        infoBarColor.a = alpha;

        FrameBG.color = frameBGColor;
        InfoBar.color = infoBarColor;
    }
}
