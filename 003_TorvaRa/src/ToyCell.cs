/*
 * Stores a toy and a selection callback, and passes the stored toy to that callback when the cell
 * is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToyCell : MonoBehaviour {
	public delegate void SelectionDelegate(ToyItem toy);

	/*** OBJECT REFERENCES ***/
	[SerializeField] private Image itemImage = null;
	[SerializeField] private Image lockIcon = null;
	[SerializeField] private TextMeshProUGUI lockLevel = null;
	private ToyItem toy;
	public SelectionDelegate selectionDelegate;

	/*** MAIN METHODS ***/
	public void Configure(ToyItem toy, SelectionDelegate selectionDelegate) {
		// The image and lock fields are not touched here.
		this.toy = toy;

		this.selectionDelegate = selectionDelegate;
	}

	public void OnSelection() {
		if (selectionDelegate != null) selectionDelegate(toy);
	}
} //end of ToyCell class
