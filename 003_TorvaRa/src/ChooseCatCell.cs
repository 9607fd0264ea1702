/*
 * Shows one adoptable cat with its name, personalities, image and a background material, and
 * reports its slot index to an adopt callback when tapped. The two Configure overloads differ only
 * in taking the attributes directly or from a KittyItem.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChooseCatCell : MonoBehaviour
{
	public delegate void AdoptDelegate(int index);

	[SerializeField]
	TextMeshProUGUI catName;

	[SerializeField]
	TextMeshProUGUI catPersonality;

	[SerializeField]
	ManagedImage catImage;

	[SerializeField]
	Image backgroundImage;

	[SerializeField]
	KittyButton adoptButton;

	public KittyButton AdoptButton { get { return adoptButton; } }

	CustomKittyAttributes kitty;

	int index;
	public AdoptDelegate adoptDelegate;

	public void Configure(int index, CustomKittyAttributes kitty, AdoptDelegate adoptDelegate = null)
	{
		this.kitty = kitty;
		this.index = index;
		this.adoptDelegate = adoptDelegate;

		UpdateDetails();
	}

	public void Configure(int index, KittyItem kittyItem, AdoptDelegate adoptDelegate = null)
	{
		this.kitty = kittyItem.Attributes;
		this.index = index;
		this.adoptDelegate = adoptDelegate;

		UpdateDetails();
	}

	void UpdateDetails()
	{
		catName.text = kitty.Name;
		catPersonality.text = kitty.Personalities;
		catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, SpriteManager.TransparentSprite));
		// The path is built from GeneratedOrUserDefinedName, so a name X loads
		// Materials/ChooseCat/ChooseCatX; Resources.Load returns null when no such material
		// exists.
		backgroundImage.material = Resources.Load<Material>(string.Format("Materials/ChooseCat/ChooseCat{0}", kitty.GeneratedOrUserDefinedName));
	}

	public void OnAdopt()
	{
		if (adoptDelegate != null)
		{
			adoptDelegate(index);
		}
	}

	public void OnDestroy()
	{
		adoptDelegate = null;
	}
}
