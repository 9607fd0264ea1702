/*
 * Shows one chest slot: the opened sprite when the chest is found, the closed sprite otherwise,
 * and a lock overlay while it is locked. Tapping acts on the chest's state. A chest still to
 * locate opens the map on the mystery island, a locked one is unlocked through the chest manager
 * by this cell's serialized index, and other states do nothing. HideChest blanks both sprites
 * without changing which image is active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChestCell : MonoBehaviour
{
    [SerializeField]
    int index;
    [SerializeField]
    Image background;
    [SerializeField]
    ManagedImage chestType;
    [SerializeField]
    ManagedImage openedChestType;
    [SerializeField]
    Image foundState;
    [SerializeField]
    Image lockedState;
    
    KittyChestsManager.KittyChestItem chestItem;

    public int Index { get => index; }
    public ManagedImage ChestType { get => chestType; }
    public ManagedImage OpenedChestType { get => openedChestType; }

    public void Configure(KittyChestsManager.KittyChestItem chestItem)
    {
        this.chestItem = chestItem;

        UpdateUI();
    }

    public void HideChest()
    {
        DisplayChestIcon(false);
    }

    void UpdateUI()
    {
        // The found overlay is hidden on every update; nothing in this class turns it on.
        foundState.gameObject.SetActive(false);
        DisplayChestIcon();

        if (lockedState != null)
        {
            lockedState.gameObject.SetActive(chestItem.foundState == KittyChestsManager.ChestFoundStates.Locked);
        }
    }

    void DisplayChestIcon(bool show = true)
    {
        if (show == true)
        {
            // Only the matching image gets a real sprite; the other is set transparent and
            // deactivated, so the two never show together.
            bool isChestFound = chestItem.foundState == KittyChestsManager.ChestFoundStates.Found;
            if (isChestFound)
            {
                openedChestType.SetSprite(ManagedSprite.GetParameterWrapper(chestItem));
                chestType.SetSpriteAsTransparent();
            }
            else
            {
                openedChestType.SetSpriteAsTransparent();
                chestType.SetSprite(ManagedSprite.GetParameterWrapper(chestItem, false));
            }
            chestType.gameObject.SetActive(!isChestFound);
            openedChestType.gameObject.SetActive(isChestFound);
        }
        else
        {
            // Both sprites go transparent while the images' active states stay as they were.
            chestType.SetSpriteAsTransparent();
            openedChestType.SetSpriteAsTransparent();
        }
    }

    public void OnSelect()
    {
        switch (chestItem.foundState)
        {
            case KittyChestsManager.ChestFoundStates.Locate:
                {
                    MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
                    if (mapPanel != null)
                    {
                        mapPanel.ShowMysteryIsland();
                    }
                }
                break;
            case KittyChestsManager.ChestFoundStates.Locked:
                {
                    // The chest is chosen by the inspector-set index, not by chestItem.
                    KittyChestsManager.Instance.UnlockChest(index);
                }
                break;
        }
    }
}
