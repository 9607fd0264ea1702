/**
 * VisitingState represents the general state of a cat that has gone to visit
 * another cat.
 *
 */

using UnityEngine;

public class VisitingState : State
{
	// ---------------------------------------------- //
	// State methods
	// ---------------------------------------------- //

	public override void Execute()
	{
		// The reveal waits until the configured duration has passed and the house is not
		// processing an action.
		if ((System.DateTime.Now - PlayerInventory.Instance.ShowMapCharacterDate.Value).TotalSeconds >= PlayerDataManager.Instance.Map.ShowMapCharacterDuration && !house.IsProcessingAction)
		{
			// MaxValue makes the elapsed time negative, so the reveal fires only once until the
			// date is set again.
			PlayerInventory.Instance.ShowMapCharacterDate.Value = System.DateTime.MaxValue;

            MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
			if (mapPanel != null && PlayerLevel.Instance.GetUnlockedLocation() != null)
			{
				mapPanel.ShowWithUnlockedCharacter();
				// Returning skips the visiting-cat check for this tick while the map panel is
				// shown.
				return;
			} // if
		} // if
		
		// Visiting cats are only processed once every tutorial group is completed.
		if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
		{
			house.CheckVisitingCats();
		}
	} // Execute()

} // VisitingState
