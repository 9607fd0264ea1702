/*
 * One collectable slot: an unlocked collectable shows its image, while a locked or missing one
 * shows the found label instead. Tapping passes the collectable to the selection callback, and
 * PulseButton lets the owner highlight the cell.
 */
using UnityEngine;
using TMPro;

public class CollectableCell : MonoBehaviour
{
	public delegate void SelectionDelegate(CollectableItem keepsake);

	[SerializeField]
	ManagedImage collectableImage;

	[SerializeField]
	TextMeshProUGUI found;

	[SerializeField]
	TextMeshProUGUI newLabel;

	[SerializeField]
	KittyButton button;
	
	CollectableItem collectable;
	
	public SelectionDelegate selectionDelegate;

	public void Configure(CollectableItem collectable, SelectionDelegate selectionDelegate = null)
	{
		this.collectable = collectable;
		this.selectionDelegate = selectionDelegate;

		collectableImage.preserveAspect = true;

		// A null collectable is shown like a locked one, and a tap still passes null to the
		// callback.
		if (collectable == null)
		{
			collectableImage.gameObject.SetActive(false);
			found.gameObject.SetActive(true);
			return;
		}

		if (collectable.Unlocked)
		{
			collectableImage.SetSprite(ManagedSprite.GetParameterWrapper(collectable, true, SpriteManager.TransparentSprite));
			collectableImage.gameObject.SetActive(true);
			found.gameObject.SetActive(false);
		}
		else
		{
			collectableImage.gameObject.SetActive(false);
			found.gameObject.SetActive(true);
		}
	}

	public void OnSelection()
	{
		if (selectionDelegate != null)
		{
			selectionDelegate(collectable);
		}
	}

	public void PulseButton(bool pulse)
	{
		button.Pulsing = pulse;
	}
}
