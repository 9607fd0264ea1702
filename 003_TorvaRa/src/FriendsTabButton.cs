using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tab button for the friends panel. The selected tab shows its own sprite and cannot be pressed
/// again.
/// </summary>
public class FriendsTabButton : KittyButton
{
	#region FIELDS
	[SerializeField] private Image tabIcon;
	[SerializeField] private Sprite selectedSprite;
	[SerializeField] private Sprite deselectedSprite;
	private Image buttonImage;
	#endregion

	// Get references to buttonImage
	protected override void Awake ()
	{
		// Takes the first Image found on this object or its children. The sprite swaps are skipped
		// if there is none.
		buttonImage = GetComponentInChildren<Image>();
		// Every tab starts deselected. The panel selects one later through TabSelected.
		Deselect();
	}

	// Swap the Button Image to the Selected Sprite and make this button non-interactible
	public void Select()
	{
		if (buttonImage != null)
			buttonImage.sprite = selectedSprite;
        
		Interactable = false;
	}

	// Swap the Button Image back to the Deselected Sprite and make this button interactible
	public void Deselect()
	{
		if (buttonImage != null)
			buttonImage.sprite = deselectedSprite;

        Interactable = true;
	}

	// Called by the OnClick Event to transition between tabs
	public void TabPressed()
	{		
		// The panel decides which tab becomes selected and deselects the others.
		PanelManager.Instance.GetPanel<FriendsPanel>().TabSelected(this);	
	}
}
