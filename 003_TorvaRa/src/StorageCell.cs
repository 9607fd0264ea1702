/*
 * Shows one storage item, which can be a hardware material, a treat or a plain sprite, with its
 * count. On selection it shows the item's title and description in a panel that hides itself after
 * one realtime second. The item-specific overloads look up the count and text and pass them to the
 * general Configure overloads, which store the text for selection.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class StorageCell : MonoBehaviour {
	public delegate void SelectionDelegate(MaterialItem item, Transform transform);


	/*** OBJECT REFERENCES ***/
	[SerializeField] private ManagedImage item = null;
	[SerializeField] private TextMeshProUGUI amount = null;
	[SerializeField] private DescriptionPanel description = null;
	public SelectionDelegate selectionDelegate;
	private MaterialItem hardwareItem;
	private TreatItem treatItem;
	private string title;
	private string info;
	private Coroutine coroutine;

	/*** PROPERTIES & VARIABLES ***/
	private const string amountFormat = "{0}";

	public void Configure(ManagedSprite.ParameterWrapper managedSpriteWrapper, int count, string title, string info,
		SelectionDelegate selectionDelegate = null) {
		this.selectionDelegate = selectionDelegate;
		this.title = title;
		this.info = info;
		// A wrapper without a sprite leaves the previous image in place, and only the count is
		// updated.
		if (managedSpriteWrapper.sprite != null) {
			item.SetSprite(managedSpriteWrapper);
			item.preserveAspect = true;
		}

		amount.text = string.Format(amountFormat, count);
	}

	public void Configure(Sprite sprite, int count, string title, string info,
		SelectionDelegate selectionDelegate = null) {
		this.selectionDelegate = selectionDelegate;
		this.title = title;
		this.info = info;
		if (sprite != null) {
			item.SetSprite(sprite);
			item.preserveAspect = true;
		}

		amount.text = string.Format(amountFormat, count);
	}

	public void Configure(TreatItem treatItem, SelectionDelegate selectionDelegate = null) {
		this.treatItem = treatItem;
		// The count is the amount of this treat that the player owns.
		Configure(ManagedSprite.GetParameterWrapper(treatItem), BetterSingleton<PlayerTreats>.Instance.GetTreat(treatItem.TreatId).amount, treatItem.TreatDisplayName,
			treatItem.TreatDescription, selectionDelegate);
	}

	public void Configure(MaterialItem hardwareItem, SelectionDelegate selectionDelegate = null) {
		this.hardwareItem = hardwareItem;
		Configure(ManagedSprite.GetParameterWrapper(hardwareItem), HardwareManager.Instance.GetHardwareCount(hardwareItem), hardwareItem.Name,
			hardwareItem.MaterialDescription, selectionDelegate);
	}

	/*** PUBLIC METHODS ***/
	public void Refresh() {
		// Only hardware items are reloaded. A cell set up from a treat or a sprite keeps its
		// values.
		if (hardwareItem != null)
			Configure(hardwareItem, selectionDelegate);
	}

	/*** INPUT ***/
	public void OnSelection() {
		description.Configure(title, info);
		coroutine = StartCoroutine(HideAfterDelay(1));
	}

	private IEnumerator HideAfterDelay(float time) {
		yield return new WaitForSecondsRealtime(time);
		description.Hide();
		coroutine = null;
	}

	private void OnDisable() {
		// Stopping the pending hide and hiding at once leaves no description showing while the
		// cell is disabled.
		if (coroutine != null) StopCoroutine(coroutine);
		coroutine = null;
        description.Hide();
	}
} //end of StorageCell class
