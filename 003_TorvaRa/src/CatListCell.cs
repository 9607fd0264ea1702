/*
 * Lists one owned cat with its name and image, showing the explore marker while it explores and
 * the find button when it is placed or exploring. OnFind first runs any registered find callback.
 * It then opens the map on the cat's location if the cat is exploring. Otherwise it looks the cat
 * up in the house rooms and, at the end of the frame, puts the camera into cat view on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CatListCell : MonoBehaviour
{
	[SerializeField]
	ManagedImage catImage;

	[SerializeField]
	TextMeshProUGUI catName;

	[SerializeField]
	KittyButton findButton;

	[SerializeField]
	Image exploreImage;

	CustomKittyAttributes attributes;

	public Action findDelegate;

	public void Configure(CustomKittyAttributes attributes)
	{
		this.attributes = attributes;
		this.catName.text = attributes.Name;
		this.catImage.SetSprite(ManagedSprite.GetParameterWrapper(attributes, true, SpriteManager.TransparentSprite));
		this.exploreImage.gameObject.SetActive(attributes.exploring);
		this.findButton.gameObject.SetActive(attributes.placed || attributes.exploring);
	}

	public void SetFindDelegate(Action findDelegate)
	{
		this.findDelegate = findDelegate;
	}

	public void OnFind()
	{
		if (findDelegate != null)
		{
			findDelegate();
		}

		if (attributes.exploring)
		{
			MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
			if (mapPanel != null)
			{
				mapPanel.ShowWithLocation(attributes.locationObject);
			}
		}
		else
		{
			GameObject newKitty = HouseController.Instance.FindCatInRooms(attributes.catId);
			// The coroutine is started on the camera's behaviour, so deactivating this cell's
			// object does not stop it.
			MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
		}
	}

	IEnumerator SetCamNode(GameObject newKitty)
	{
		yield return new WaitForEndOfFrame();
		MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), dismissPanel: false);
	}
}
