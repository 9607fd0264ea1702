/*
 * Fills one result cell from a reward, from a sprite plus name, or from a shop item, then shows
 * its reveal anchor either at once or after a realtime delay. One select callback can be stored,
 * and it is cleared after it fires.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ResultCell : MonoBehaviour {
	public delegate void SelectDelegate();

	private SelectDelegate selectDelegate;
	[SerializeField] private ManagedImage item;
	[SerializeField] private TextMeshProUGUI amount;
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private Transform revealAnchor;
    [SerializeField] private KittyButton button;

    public KittyButton Button => button;

    /// <summary>
    /// A null reward falls back to the safe fallback sprite, marked preloaded, with the transparent
    /// sprite as its alternate. Otherwise the reward supplies its own sprite.
    /// </summary>
    private ManagedSprite.ParameterWrapper GetParameterWrapper(BaseReward reward, Sprite fallbackSprite = null) {
		fallbackSprite = ManagedSprite.GetSafeFallback(fallbackSprite);
		if (reward != null)
			return reward.GetSprite();
		return new ManagedSprite.ParameterWrapper(fallbackSprite, ManagedSprite.LoadOrigins.Preloaded,
			SpriteManager.TransparentSprite);
	}

	public void ConfigureCell(BaseReward reward, float revealDelay = 0) {
		item.SetSprite(GetParameterWrapper(reward));
		// The n0 format adds group separators and no decimals, so 12500 shows as 12,500 in an
		// English culture.
		if (amount != null) amount.text = string.Format("{0}", reward.GetReward().amount.ToString("n0"));
		UpdateText(reward);
		InitReveal(revealDelay);
	}

	private void UpdateText(BaseReward reward) {
		if (reward == null || titleText == null)
			return;

		// Room and location rewards show their name or id only when the object really is that
		// subclass. Any other reward type hides the title.
		switch (reward.GetRewardType()) {
			case PlayerReward.Reward.Room:
				if (reward is RoomReward roomR) {
					titleText.text = string.Format("{0}", roomR.Room.Name);
					titleText.gameObject.SetActive(true);
				}

				break;
			case PlayerReward.Reward.Location:
				if (reward is LocationReward locationR) {
					titleText.text = string.Format("{0}", locationR.Location.Id);
					titleText.gameObject.SetActive(true);
				}

				break;
			case PlayerReward.Reward.Daily:
				titleText.text = string.Format("Daily Rewards");
				titleText.gameObject.SetActive(true);
				break;
			default:
				titleText.gameObject.SetActive(false);
				break;
		}
	}

	public void ConfigureCell(ManagedSprite.ParameterWrapper spriteParameterWrapper, string roomName, float revealDelay = -1f) {
		item.SetSprite(spriteParameterWrapper);
		if (titleText != null) {
			titleText.text = roomName;
			titleText.gameObject.SetActive(true);
		}

		InitReveal(revealDelay);
	}

	public void ConfigureCell(ShopItem shopItem, float revealDelay = -1f) {
		item.SetSprite(ManagedSprite.GetParameterWrapper(shopItem, true, SpriteManager.TransparentSprite));
		if (amount != null)
			amount.gameObject.SetActive(false);
		if (titleText != null) titleText.gameObject.SetActive(false);

		InitReveal(revealDelay);
	}

	private void InitReveal(float delay) {
		if (revealAnchor != null) {
			// Delays under 0.1 seconds skip the coroutine and show the anchor at once. This
			// includes the -1 and 0 defaults.
			if (delay >= .1f)
				StartCoroutine(Reveal(delay));
			else
				revealAnchor.gameObject.SetActive(true);
		}
	}

	public void SetSelectDelegate(SelectDelegate selectDelegate = null) {
		this.selectDelegate = selectDelegate;
	}

	public void OnSelect() {
		if (selectDelegate != null) selectDelegate();
		// Clearing after the call makes each stored callback fire at most once.
		selectDelegate = null;
	}

	private IEnumerator Reveal(float delay) {
		if (revealAnchor == null) yield break;

		revealAnchor.gameObject.SetActive(false);
		yield return new WaitForSecondsRealtime(delay);
		revealAnchor.gameObject.SetActive(true);
	}
}
