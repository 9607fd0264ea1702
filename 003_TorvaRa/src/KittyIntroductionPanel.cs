/*
 * Shows a one-time introduction for a rare cat and, on accept, takes the player to the map
 * location where it can be found. IntroduceKitty rejects null kitties, kitties already marked as
 * seen in player prefs, and kitties whose location is missing an unlock level or is above the
 * player's level. On rejection it restores the previous kitty. Otherwise it fills in the title,
 * image and location text and shows the panel. OnHide writes the seen flag, and OnAccept uses the
 * location found during IntroduceKitty.
 */
using TorvaRa;

using UnityEngine;
using UnityEngine.UI;

public class KittyIntroductionPanel : Panel
{
	/// 
	/// Inspector
	/// 

	[Header("Components")]
	[SerializeField]
	private Image lightRays;

	[SerializeField]
	private KittyButton closeButton;

	[SerializeField]
	private TMPro.TextMeshProUGUI titleBack;

	[SerializeField]
	private TMPro.TextMeshProUGUI titleFront;

	[SerializeField]
	private ManagedImage catImage;

	[SerializeField]
	private TMPro.TextMeshProUGUI description;

	[SerializeField]
	private ManagedImage locationImage;

	/// 
	/// Components    
	/// 

	private const string PrefsKey = "KittyIntroduction_";

	private CustomKittyAttributes kitty;

	private LocationItem location;

	/// 
	/// API
	/// 

	public void IntroduceKitty(CustomKittyAttributes kitty)
	{
		// The kitty is stored before the checks and restored when it is rejected; OnHide reads its catId.
		CustomKittyAttributes previousKitty = this.kitty;
		this.kitty = kitty;

		if (kitty == null)
		{
			this.kitty = previousKitty;
			return;
		}

		if (!CanIntroduceKitty())
		{
			this.kitty = previousKitty;
			return;
		}

		UpdateLocationDetails();

		// A kitty with no known location passes this check and is shown; OnAccept then only hides
		// the panel.
		if (location != null)
		{
			int? requiredLevel = LocationManager.Instance.GetUnlockedLevel(location);

			if (requiredLevel.HasValue)
			{
				// For example, with a required level of 5 and a player at level 4, the kitty is
				// rejected.
				if ((int)PlayerLevel.Instance.Level < requiredLevel.Value)
				{
					this.kitty = previousKitty;
					// The location is recomputed for the restored kitty so that location and the
					// text and image match it again.
					UpdateLocationDetails();
					return;
				}
			}
			else
			{
				// A location with no unlock level is treated the same as one that is too high.
				this.kitty = previousKitty;
				UpdateLocationDetails();
				return;
			}
		}

		UpdateCatDetails();

		Show();
	}

	private bool CanIntroduceKitty()
	{
		// An empty id is rejected because the seen flag is keyed by this id.
		if (string.IsNullOrEmpty(kitty.catId))
		{
			return false;
		}

		// The key is the prefix plus the id, for example "KittyIntroduction_abc" for id "abc".
		return !MKPlayerPrefs.HasKey(PrefsKey + kitty.catId);
	}

	private void UpdateLocationDetails()
	{
		location = LocationManager.Instance.FindLocationForRareCat(kitty);

		if (location == null)
		{
			return;
		}

		if (description != null)
		{
			description.text = string.Format(Translation.Get("Panels/KittyIntroductionPanel/Description"), location.NameText);
		}

		if (locationImage != null)
		{
			locationImage.SetSprite(location.MapIconSpriteResourcePath(), SpriteManager.TransparentSprite);
		}
	}

	private void UpdateCatDetails()
	{
		if (titleBack != null)
		{
			titleBack.text = kitty.GeneratedOrUserDefinedName;
		}

		if (titleFront != null)
		{
			titleFront.text = kitty.GeneratedOrUserDefinedName;
		}

		if (catImage != null)
		{
			catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, SpriteManager.TransparentSprite));
		}
	}

	private void Clear()
	{
		if (catImage != null)
		{
			catImage.SetSpriteAsTransparent();
		}

		if (locationImage != null)
		{
			locationImage.SetSpriteAsTransparent();
		}
	}

	/// 
	/// Unity
	/// 

	protected override void OnShow()
	{
		base.OnShow();
	}

	protected override void OnHide()
	{
		// The "seen" flag is set on every hide with a kitty, so closing the panel counts as introduced and it
		// will not appear again.
		if (kitty != null)
		{
			MKPlayerPrefs.SetBool(PrefsKey + kitty.catId, true);
		}
		base.OnHide();
	}

	public override void OnBackPressed()
	{
		// The back action is ignored while the close button is not interactable.
		if (closeButton.Interactable)
		{
			Hide();
		}
	}

	private void Update()
	{
		if (lightRays != null)
		{
			// Spins at 50 degrees per second of unscaled time, so it keeps turning when the time
			// scale is changed.
			lightRays.transform.Rotate(0.0f, 0.0f, -50.0f * Time.unscaledDeltaTime);
		}
	}

	public void OnAccept()
	{
		if (location == null)
		{
			Hide();
			return;
		}

		MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();

		if (mapPanel != null)
		{
			mapPanel.ShowWithLocation(location);
		}
		// The zoom runs even when no map panel is found.
		MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false, false, false);

		Hide();
	}
}
