/*
 * World-space pop-up menu for one cat, found through the KittyController among its parents; the
 * matching record from the player's collection is looked up on first use and cached. Start points
 * the canvas at the world-space UI camera and writes the name. It then enables buttons from
 * tutorial progress and the static exploreEnabled flag, and starts a timer that plays the "Close"
 * animation, calls the hide callback and destroys the menu. Most actions also destroy the menu at
 * the end of the frame. ForceExploration and ReturnToNormal switch the buttons between a tutorial
 * mode, with a pulsing map button and optional tap hand, and normal use.
 */
using System.Collections;
using DG.Tweening;
using TorvaRa;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CatMenu : MonoBehaviour
{
	public delegate void OnHideDelegate();

	[SerializeField]
	[Header("Buttons")]
	KittyButton infoButton;
	[SerializeField]
	KittyButton clothesButton;
	[SerializeField]
	KittyButton mapButton;
	[SerializeField]
	KittyButton swapButton;
	[SerializeField]
	KittyButton removeHatButton;
	[Header("UI")]
	[SerializeField]
	TextMeshProUGUI catNameBack;
	[SerializeField]
	TextMeshProUGUI catName;
	[SerializeField]
	float secondsTillHide = 5f;
	[SerializeField]
	Image comingSoonImage;

	TutorialHand tutorialHand;

	KittyController CatController;

	Animator animator;
	/// <summary>
	/// Shared by every menu instance and read when the map button's interactability is set in
	/// ConfigureButtons, ForceExploration and ReturnToNormal.
	/// </summary>
	public static bool exploreEnabled = true;

	private OnHideDelegate hideDelegate;

	public KittyController KittyControllerRef
	{
		get {
			if (CatController == null)
			{
				CatController = GetComponentInParent<KittyController>();
			}
			return CatController;
		}
	}

	private CustomKittyAttributes _kitty;

	/// <summary>
	/// Cached only once a match is found; until then each access repeats the search, and it yields
	/// null when no KittyController sits above the menu.
	/// </summary>
	private CustomKittyAttributes kitty {
		get
		{
			if (_kitty == null && KittyControllerRef != null)
			{
				// Matches the collection entry whose catId equals the controller's attributes'
				// catId.
				_kitty = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault((CustomKittyAttributes _kitty) => { return _kitty.catId == CatController.Attributes.catId; });
			}
			return _kitty;
		}
	}

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	void Start()
	{
		Canvas canvas = GetComponentInChildren<Canvas>();
		if (canvas != null)
		{
			canvas.worldCamera = MasterCamera.Instance.WorldSpaceUICam;
		}
		if (kitty != null)
		{
			UpdateCatMenuName(kitty);
		}
		ConfigureButtons();
		StartCoroutine(HideMenuAfterXSeconds());
	}

	void ConfigureButtons()
	{
		clothesButton.gameObject.SetActive(false);
		comingSoonImage.gameObject.SetActive(false);
		mapButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted() && exploreEnabled;
		clothesButton.Interactable = false;
		swapButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
		removeHatButton.gameObject.SetActive(kitty != null && kitty.HasHat);
	}

	/// <summary>
	/// Both waits are realtime, so Time.timeScale does not stretch them: with defaults the Close
	/// trigger fires after 5 s and the menu is destroyed about 5.25 s after Start.
	/// </summary>
	IEnumerator HideMenuAfterXSeconds(float delay = 0.25f)
	{
		yield return new WaitForSecondsRealtime(secondsTillHide);
		if (animator != null)
		{
			animator.SetTrigger("Close");
		}
		yield return new WaitForSecondsRealtime(delay);
		if (hideDelegate != null)
		{
			hideDelegate();
		}
		// Cleared after the call so the hide callback runs at most once.
		hideDelegate = null;
		StartCoroutine(DestroyIE());
	}

	public void SetHideDelegate(OnHideDelegate hideDelegate = null)
	{
		this.hideDelegate = hideDelegate;
	}

	/// <summary>
	/// Removes the tutorial hand so it does not outlive a hidden or destroyed menu.
	/// </summary>
	void OnDisable()
	{
		KillHand();
	}

	public void UpdateCatMenuName(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}

		var catName = kitty.Name;
		this.catName.text = catName;
		this.catNameBack.text = catName;
	}

	public void OnInfoSelected()
	{
		if (kitty == null)
		{
			return;
		}
		ProfilePanel profilePanel = PanelManager.Instance.GetPanel<ProfilePanel>();
		if (profilePanel != null && kitty != null)
		{
			profilePanel.ConfigureKitty(kitty);
		}
		StartCoroutine(DestroyIE());
	}

	public void OnClothesSelected()
	{
		StartCoroutine(DestroyIE());
	}

	public void OnMapSelected()
	{
		MapManager.Instance.CurrentExplorerKitty = kitty;
		MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
		if (mapPanel != null)
		{
			mapPanel.Show();
		}
		StartCoroutine(DestroyIE());
	}

	public void OnSwapSelected()
	{
		if (kitty == null)
		{
			return;
		}
		ManagedSprite.ParameterWrapper sprite = ManagedSprite.GetParameterWrapper(kitty, false);
		CharacterMessagePanel characterMessagePanel = CharacterMessagePanel.ShowMoveMessage(
															sprite,
															string.Format(Translation.Get("Panels/CatMenu/MovePrompt"), kitty.Name)
														  );
		characterMessagePanel.ShowButtonIcons(true);
		// The room selection starts only once the move message's callback runs; this action does
		// not destroy the menu.
		characterMessagePanel.SetMessageDelegate(() =>
		{
			HouseController.Instance.RoomSelection(kitty);
		});
	}

	public void OnRemoveHatSelected()
	{
		if (kitty == null)
		{
			return;
		}
		if (kitty.HasHat)
		{
			ShopHatItem hat = HatManager.Instance.GetHatWithId(kitty.hatId);
			if (hat != null)
			{
				HatManager.Instance.ReturnHatToInventory(hat);
			}
			// The record's hat id is cleared together with the visible hat, and the button is then
			// shown or hidden again from the record.
			if (KittyControllerRef != null)
			{
				KittyControllerRef.RemoveHatFromKitty();
				kitty.SetHat(string.Empty);
			}
			removeHatButton.gameObject.SetActive(kitty != null && kitty.HasHat);
		}
	}
	public void OnToySelected()
	{
		if (kitty == null)
			return;
		ToyInteractionLauncher.Instance.PrepareToyInteraction(ToyInteractionManager.ToyInteractionTypes.LaserPointer, kitty.roomNumber, kitty);
	}

	/// <summary>
	/// Destruction is deferred to the end of the current frame; the hide timer and several button
	/// handlers start it.
	/// </summary>
	IEnumerator DestroyIE()
	{
		yield return new WaitForEndOfFrame();
		Destroy(gameObject);
	}

	/// <summary>
	/// Tutorial mode: every button except map is disabled, map stays usable only while
	/// exploreEnabled and pulses, and showFTUHand also points a tap hand at it.
	/// </summary>
	public void ForceExploration(bool showFTUHand = false)
	{
		infoButton.Interactable = false;
        mapButton.Interactable = exploreEnabled;
		mapButton.Pulsing = true;
		clothesButton.Interactable = false;
		swapButton.Interactable = false;
		if (showFTUHand)
		{
			StartCoroutine(ShowHandIE());
		}
	}

	IEnumerator ShowHandIE()
	{
		yield return new WaitForEndOfFrame();
		// Any earlier hand is removed first so repeated calls leave only one.
		KillHand();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapButton.transform as RectTransform, 0.3f, 1f);
	}

	/// <summary>
	/// Unlike ConfigureButtons, this ignores tutorial completion: map follows exploreEnabled alone
	/// and swap is always enabled.
	/// </summary>
	public void ReturnToNormal()
	{
		infoButton.Interactable = true;
        mapButton.Interactable = exploreEnabled;
		mapButton.Pulsing = false;
		clothesButton.Interactable = true;
		swapButton.Interactable = true;
		KillHand();
	}

	void KillHand()
	{
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand(tutorialHand);
			tutorialHand = null;
		}
	}
}
