/*
 * Fills one leaderboard row. Configure sets the medal from the leaderboard panel, then the player
 * details, then the collectable icon with the score as its count. The row whose position equals
 * the player's current rank gets the highlighted background and the player's own profile picture
 * and frame material; other rows show the default kitty and a light gray frame. The gift box
 * depends on the rank, and the profile image is set transparent when the row is destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KittyAdventuresCell : MonoBehaviour
{

	[SerializeField]
	private Sprite normalBackground;

	[SerializeField]
	private Sprite highlightedBackground;

	[SerializeField]
	private Image positionBadge;

	[SerializeField]
	private TextMeshProUGUI position;

	[SerializeField]
	private ManagedImage profileImage;

	[SerializeField]
	private Image profileFrame;

	[SerializeField]
	private TextMeshProUGUI playerName;

	[SerializeField]
	private Image collectionIcon;

	[SerializeField]
	private TextMeshProUGUI collectionCount;

	[SerializeField]
	private ManagedImage presentImage;



	private CustomKittyAttributes DefaultKitty
	{
		get { return BetterSingleton<PlayerKitties>.Instance.Jude; }
	}

	private KittyAdventuresLeaderboardPanel KittyAdventuresLeaderboardPanel
	{
		get { return Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>(); }
	}



	public void Configure(int pos, string name, long score)
	{
		// Positions are one-based but medal lookup is zero-based, so position 1 asks for medal 0;
		// a null sprite hides the badge.
		this.positionBadge.sprite = this.KittyAdventuresLeaderboardPanel.MedalForPosition(pos - 1);
		this.positionBadge.gameObject.SetActive(this.positionBadge.sprite != null);

		this.UpdatePlayerDetails(pos, name, score);

		int collectionIndex = this.KittyAdventuresLeaderboardPanel.GetChallengeItemIndex();

		collectionIcon.sprite = this.KittyAdventuresLeaderboardPanel.Collectables[collectionIndex];
		collectionCount.text = score.ToString();
	}

	private void UpdatePlayerDetails(int pos, string name, long score)
	{
		// Without a KittyAdventuresManager, the background, profile, rank text, name and gift box
		// all keep their previous values.
		if(KittyAdventuresManager.Instance == null)
		{
			return;
		}

		// A row is matched to the player by rank alone, not by name.
		bool isPlayer = pos == KittyAdventuresManager.Instance.GetCurrentLeaderboardRank(false);

		GetComponent<Image>().sprite = isPlayer ? highlightedBackground : normalBackground;

		ProfilePicture profilePicture = BetterSingleton<PlayerManager>.Instance.ProfilePicture;
		this.SetProfileImage(profilePicture, isPlayer);
		this.profileFrame.material = this.GetProfileFrameMaterial(profilePicture, isPlayer);

		position.text = string.Format("{0}", pos);

		playerName.text = name;

		SetPresentImage(pos, SpriteManager.TransparentSprite);
	}

	private bool SetPresentImage(int pos, Sprite fallbackSprite = null)
	{
		return presentImage.SetSprite(ManagedSprite.GetParameterWrapper(KittyAdventuresManager.GetGiftBoxForRank(pos), fallbackSprite));
	}

	/// <summary>
	/// On the player's row, a picture flagged by IsFacebookPicture is configured through
	/// FacebookManager when one exists. Otherwise the picture's kitty is used, or the default kitty
	/// when that is null. Every other path, including a flagged picture with no manager, shows the
	/// default kitty.
	/// </summary>
	private bool SetProfileImage(ProfilePicture profilePicture, bool isPlayer)
	{
		if(profilePicture != null && isPlayer == true)
		{
			if(profilePicture.IsFacebookPicture() == true)
			{
				if(FacebookManager.Instance != null)
				{
					return FacebookManager.Instance.ConfigureForProfilePicture(this.profileImage, SpriteManager.TransparentSprite);
				}
			}
			else
			{
				CustomKittyAttributes kitty = profilePicture.GetKitty();
				if(kitty == null)
				{
					kitty = this.DefaultKitty;
				}

				return this.profileImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
			}
		}

		return this.profileImage.SetSprite(ManagedSprite.GetParameterWrapper(this.DefaultKitty, true, SpriteManager.TransparentSprite));
	}

	/// <summary>
	/// Uses the picture's panel material only on the player's row. If it is null, or the row
	/// belongs to someone else, the light gray material is loaded from Resources.
	/// </summary>
	private Material GetProfileFrameMaterial(ProfilePicture profilePicture, bool isPlayer)
	{
		Material returnMaterial = null;

		if(isPlayer == true && profilePicture != null)
		{
			returnMaterial = profilePicture.LoadPanelMaterial();
		}

		if(returnMaterial == null)
		{
			returnMaterial = Resources.Load<Material>("Materials/ProfilePicture/ProfilePictureLightGray");
		}

		return returnMaterial;
	}

	private void SpriteCleanUp()
	{
		profileImage.SetSpriteAsTransparent();
	}



	private void OnDestroy()
	{
		SpriteCleanUp();
	}
}
