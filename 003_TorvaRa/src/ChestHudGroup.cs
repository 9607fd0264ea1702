/*
 * Drives a chest HUD widget from KittyChestsManager, refreshing its reset countdown, chest count
 * label and chest icon every frame. Selecting it flips both of the HUD panel's chest views, and a
 * realtime delay flips them back if they are still open. The HUD panel is looked up once and then
 * cached.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestHudGroup : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI remainingTime;
    [SerializeField] ChestCell cell;
    [SerializeField] TextMeshProUGUI chestCount;
    [SerializeField] Image lightRays;



    HUDPanel hudPanel;

    HUDPanel HUDPanelRef =>
        hudPanel == null ?
            hudPanel = PanelManager.Instance.GetPanel<HUDPanel>() : hudPanel;

    string ResetChestsRemainingTime =>
          $"{KittyChestsManager.Instance.GatherDateTimeFormat()}";

    string ChestCount =>
        $"{GetUnlockedChestCount()} / {KittyChestsManager.Instance.FoundChests.Count}";

    /// <summary>
    /// Counts the chests whose state is neither Found nor Locked. With 5 chests, 2 Found and 1
    /// Locked, it returns 2 and the label reads "2 / 5".
    /// </summary>
    int GetUnlockedChestCount()
    {
        int unlockedCount = 0;
        int lockedCount = 0;
        foreach (var chest in KittyChestsManager.Instance.FoundChests)
        {
            if(chest.foundState ==  KittyChestsManager.ChestFoundStates.Found)
            {
                unlockedCount++;
            }
            if(chest.foundState ==  KittyChestsManager.ChestFoundStates.Locked)
            {
                lockedCount++;
            }
        }
        return (KittyChestsManager.Instance.FoundChests.Count - lockedCount - unlockedCount);
    }

    void UpdateChest()
    {
        // The closed chest icon shows only when that count is zero. Any such chest switches the
        // cell to the opened icon.
        bool unlocked = GetUnlockedChestCount() == 0;
        
        if(cell!=null)
        {
            cell.ChestType.gameObject.SetActive(unlocked);
            cell.OpenedChestType.gameObject.SetActive(!unlocked);
        }
    }

    void Update()
    {
        if(lightRays != null)
        {
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
            lightRays.gameObject.SetActive(KittyChestsManager.Instance.CanFindChestCells());
        }
        
        if(remainingTime != null)
        {
           remainingTime.text = ResetChestsRemainingTime;
        }
        if(chestCount != null)
        {
            chestCount.text = ChestCount;
        }
        UpdateChest();
    }

    public void OnSelect()
    {
        UpdateHud();
        // The coroutine runs on HouseController rather than on this component. Unity stops a
        // component's coroutines when its GameObject goes inactive, so the delayed close still
        // runs if the toggle deactivates this object.
        HouseController.Instance.StartCoroutine(ClosePanelAfterDelay());

    }

    public void UpdateHud()
    {
        if (HUDPanelRef.ChestHud != null)
        {
            HUDPanelRef.ChestHud.gameObject.SetActive(!HUDPanelRef.ChestHud.gameObject.activeInHierarchy);
        }
        if(HUDPanelRef.ChestHudGroup!=null)
        {
            HUDPanelRef.ChestHudGroup.gameObject.SetActive(!HUDPanelRef.ChestHudGroup.gameObject.activeInHierarchy);
        }
    }

    IEnumerator ClosePanelAfterDelay(float delay = 3.0f)
    {
        yield return new WaitForSecondsRealtime(delay);
        // Flips back only when the chest view is still open, so a view the player already closed
        // is not reopened.
        if (HUDPanelRef.ChestHud.gameObject.activeInHierarchy)
        {
            UpdateHud();
        }
    }
}
