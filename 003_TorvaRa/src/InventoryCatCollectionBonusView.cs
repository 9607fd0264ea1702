/*
 * Builds the row of bonus cells for one kitty by cloning prefab cells into a container: a treat
 * cell, a hat cell, an equip-hat prompt and a combined multipliers cell, each only when it
 * applies. Every load first destroys the previous clones, and the view hides itself when nothing
 * was added.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryCatCollectionBonusView : MonoBehaviour {
	[SerializeField] InventoryCatCollectionBonusCell bonusCell;
	[SerializeField] InventoryCatCollectionBonusCell equipHatCell;
	[SerializeField] Transform container;
	
	List<InventoryCatCollectionBonusCell> bonusCells = new List<InventoryCatCollectionBonusCell>();

    public void LoadBonuses(CustomKittyAttributes kitty, bool showMultipliers=false, bool hideEquipHat = false) {
	    ClearBonuses();
	    if (kitty == null) {
		    return;
	    }
	    
	    if (kitty.HasTreat) {
		    // Configure runs before SetActive, so a clone of an inactive prefab is filled in by
		    // its own OnEnable.
		    GameObject go = Instantiate(bonusCell.gameObject, container);
		    if (go != null) {
			    InventoryCatCollectionBonusCell cell = go.GetComponent<InventoryCatCollectionBonusCell>();
			    if (cell != null) {
				    bonusCells.Add(cell);
				    cell.Configure(kitty, InventoryCatCollectionBonusCell.BonusType.Treat);
				    go.SetActive(true);
			    }
		    }
	    }

	    if (kitty.HasHat) {
		    GameObject go = Instantiate(bonusCell.gameObject, container);
		    if (go != null) {
			    InventoryCatCollectionBonusCell cell = go.GetComponent<InventoryCatCollectionBonusCell>();
			    if (cell != null) {
				    bonusCells.Add(cell);
				    cell.Configure(kitty, InventoryCatCollectionBonusCell.BonusType.Hat);
				    go.SetActive(true);
			    }
		    }
	    }

	    if (CanEquipHat(kitty) && !hideEquipHat) {
		    InventoryCatCollectionBonusCell cell = Instantiate(equipHatCell, container);
		    if (cell != null) {
			    cell.Configure(kitty, InventoryCatCollectionBonusCell.BonusType.EquipHat);
			    cell.gameObject.SetActive(true);
			    bonusCells.Add(cell);
		    }
	    }
	    
	    if (showMultipliers) {
		    // add multipliers cell
		    if(kitty.HasTreat || kitty.HasHat) {
			    // The multipliers cell is an unconfigured bonus cell. With type None its timer
			    // logic does nothing, its timer text is hidden, and it shows the kitty's own
			    // multiplier totals.
			    InventoryCatCollectionBonusCell cell = Instantiate(bonusCell, container);
			    if(cell != null) {
				    cell.BonusTimerText.gameObject.SetActive(false);
				    cell.MultipliersCell.gameObject.SetActive(true);
				    cell.MultipliersCell.ConfigureMultipliers(kitty.luckMultiplier, kitty.coinMultiplier, kitty.xpMultiplier, false, 0, true, false);
				    cell.gameObject.SetActive(true);
				    bonusCells.Add(cell);
			    }
		    }
	    }
	    
	    gameObject.SetActive(bonusCells.Count > 0);
    }

    /// <summary>
    /// An equip prompt needs a kitty with no hat that can wear one, plus a completed hats
    /// introduction.
    /// </summary>
    public bool CanEquipHat(CustomKittyAttributes kitty) => !kitty.HasHat && HatManager.CanWearHat(kitty, false) && StoryMomentManager.Instance.HasCompletedHatsFtu;
    public bool HasBonusCells => bonusCells != null && bonusCells.Count > 0;
	
	public void ClearBonuses() {
		// Null checks skip cells that were already destroyed elsewhere; clearing the list lets
		// LoadBonuses start from an empty row.
		foreach(InventoryCatCollectionBonusCell bonus in bonusCells) {
			if(bonus != null) {
				Destroy(bonus.gameObject);
			}
		}
		bonusCells.Clear();
	}
}
