/*
 * One selectable cat in the cat selection panel. Configure fills the name, button label,
 * personality, exploration marker and bonus multipliers, and resets tick, selection, lock and
 * quest display. Pressing select toggles Selected and the tick, then reports the cell to the
 * panel's callback; Locked dims the cell to half opacity and disables its button. CheckSprite lets
 * the owner load the cat image while the cell is visible to the UI camera and release it once it
 * is out of view.
 */
using DG.Tweening;
using TorvaRa;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class CatSelectCell : MonoBehaviour
{
	[SerializeField]
	ManagedImage catImage;

	[SerializeField]
	TextMeshProUGUI catName;

	[SerializeField]
	TextMeshProUGUI buttonText;

	[SerializeField]
	GameObject exploreMarker;

	[SerializeField]
	bool useThumbSprite = false;

	[SerializeField]
	KittyButton selectButton;

	[SerializeField]
	GameObject tickbox;

	[SerializeField]
	GameObject tick;

	public GameObject Tick { get { return tick; } }

	[SerializeField]
	GameObject questDisplay;

	[SerializeField]
	ManagedImage questCharacterImage;

	[SerializeField]
	MultipliersCell bonsuDisplays;

    [SerializeField]
    TextMeshProUGUI personalityText;

    CanvasGroup canvasGroup;

    bool spriteLoaded = false;
    bool spriteLoadedFromResources = false;

    public bool Selected { get; set; }
    public CustomKittyAttributes Kitty { get; private set; }
    /// <summary>
    /// Uses activeInHierarchy, so it reads false while the cell itself is inactive even if a quest
    /// character is set.
    /// </summary>
    public bool ShowingQuest => questDisplay.activeInHierarchy;

	CatSelectionPanel.CellSelectedDelegate onSelect;

	bool locked = false;
	/// <summary>
	/// The CanvasGroup is fetched on first set; without one only the button's interactability
	/// changes.
	/// </summary>
	public bool Locked
	{
		get
		{
			return locked;
		}
		set
		{
			locked = value;
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
			}
			if (canvasGroup != null)
			{
				canvasGroup.alpha = value ? 0.5f : 1;
			}
			selectButton.Interactable = !value;
		}
	}

	public void Configure(CustomKittyAttributes cat, string buttonLabel, CatSelectionPanel.CellSelectedDelegate selectDelegate)
	{
		Kitty = cat;
		onSelect = selectDelegate;

		catName.text = cat.Name;
		buttonText.text = buttonLabel;
        personalityText.text = cat.personalities.ToString();

        exploreMarker.SetActive(BetterSingleton<PlayerKitties>.Instance.IsExploring(this.Kitty));

		tick.SetActive(false);
		Selected = false;
		// Reused cells start unlocked, fully opaque and with an interactable button.
		Locked = false;
		SetQuestCharacter(null);
		bonsuDisplays.ConfigureMultipliersForExploration(
			cat.luckMultiplier, cat.coinMultiplier, cat.xpMultiplier
		);
	}

	IEnumerator LoadCatImage()
	{
		yield return new WaitForEndOfFrame();
		SetCatImage();
	}

	/// <summary>
	/// Returns true only when a sprite was requested, which needs a cat, an image and visibility;
	/// CheckSprite treats false as nothing loaded.
	/// </summary>
	bool SetCatImage(bool visible = true)
	{
        bool done = false;
		if (Kitty != null && catImage != null && visible)
		{
			catImage.SetSprite(ManagedSprite.GetParameterWrapper(Kitty, true, SpriteManager.TransparentSprite));
			done = true;
		}
        return done;
	}

	public void CheckSprite()
	{
		if (catImage == null)
		{
			return;
		}
		RectTransform myRect = transform as RectTransform;
		bool visible = myRect.IsVisibleFrom(MasterCamera.Instance.UiCam);
		// Acts only while the image shows the transparent placeholder; a cell already holding a
		// real sprite is left as is, even off-screen.
		bool isTransparent = ManagedSprite.GetSafeFallback(catImage.sprite) == SpriteManager.TransparentSprite;
		if (isTransparent == true)
		{
			if (!SetCatImage(visible))
			{
				// Reached when no sprite could be requested: it is cleared if missing or
				// off-screen, and ClearCatSprite skips sprites that are already transparent.
				if (catImage.sprite == null || !visible)
				{
					ClearCatSprite();
				}
			}
		}
	}

	void ClearCatSprite()
	{
        if (catImage != null && !SpriteManager.IsTransparent(catImage.sprite))
		{
            MKLog.Log("CLEARING SPRITE FOR CAT: " + Kitty.catId, "yellow");
			catImage.SetSpriteAsTransparent();
        }
    }

    void ClearQuestSprite()
	{
		if (questCharacterImage != null && !SpriteManager.IsTransparent(questCharacterImage.sprite))
		{
			questCharacterImage.SetSpriteAsTransparent();
		}
	}

	public void OnSelectPressed()
	{
		if (locked)
		{
			return;
		}
		// Toggled before the callback, so the panel sees the new state.
		Selected = !Selected;
		tick.SetActive(Selected);
		if (onSelect != null)
		{
			onSelect(this);
		}
	}

	public void OnInfoPressed()
	{
		PanelManager.Instance.GetPanel<ProfilePanel>().ConfigureKitty(Kitty, true);
	}

	public void SetQuestCharacter(CharacterItem character)
	{
		if (questDisplay != null)
		{
			questDisplay.SetActive(true);
			questDisplay.SetActive(character != null);
		}

		// Null hides the quest display and releases its sprite; Configure passes null for every
		// cell.
		if (character == null)
		{
			ClearQuestSprite();
		}
		else if (questCharacterImage != null)
		{
			questCharacterImage.SetSprite(ManagedSprite.GetParameterWrapper(character));
		}
	}
}
