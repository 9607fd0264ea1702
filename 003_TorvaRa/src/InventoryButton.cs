/*
 * A KittyButton whose InventoryInteractable property keeps three things in step: its own
 * Interactable flag, the inventory image's alpha (1 when interactable, 0.5 when not) and the
 * linked cards button's Interactable flag. Either linked object may be left unassigned.
 */
using UnityEngine;

public class InventoryButton : KittyButton {
    [SerializeField]
    private UnityEngine.UI.Image inventory;
    [SerializeField]
    private KittyButton cards;

    private bool inventoryInteractable = false;
    public bool InventoryInteractable {
        get {
            return this.inventoryInteractable;
        }
        set {
            inventoryInteractable = value;
            this.Interactable = inventoryInteractable;

            if (inventory != null) {
                Color inventoryColor = inventory.color;
                inventoryColor.a = inventoryInteractable ? 1f : 0.5f;
                inventory.color = inventoryColor;
            }

            if (cards != null) {
                cards.Interactable = inventoryInteractable;
            }
            
        }
    }
}
