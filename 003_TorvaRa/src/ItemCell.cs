/*
 * Shows a cat or furniture reward icon, with a found marker when the player already owns it, and
 * spins optional light rays every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ItemCell : MonoBehaviour
{

	[SerializeField]
	private Image lightRays;

	[SerializeField]
	private ManagedImage item;

	[SerializeField]
	private Image found;

	public ManagedImage Item
	{
		get { return item; }
	}

	public void Configure(BaseReward reward)
	{
		if(reward is CatReward)
		{
			CatReward catReward = (CatReward)reward;

			string catId = catReward.KittyItem.Attributes.catId;

			item.SetSprite(ManagedSprite.GetParameterWrapper(catReward.KittyItem, false, null));

			// A cat counts as found when any collected cat has the same catId.
			found.gameObject.SetActive(BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null);
			return;
		}
		if(reward is FurnitureReward)
		{
			FurnitureReward furnitureReward = (FurnitureReward)reward;

			item.SetSprite(ManagedSprite.GetParameterWrapper(furnitureReward.ShopItem, false, null));

			found.gameObject.SetActive(ItemManager.Instance.GetItemOwned(furnitureReward.ShopItem));
			return;
		}
		// Any other reward type shows a transparent sprite and leaves the found marker as it was.
		item.SetSpriteAsTransparent();
	}

	private void Update()
	{
		if(lightRays != null)
		{
			lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
		}
	}
}
