/*
 * Shows a group of rewards as one icon plus their summed amount, with optional rotating light rays
 * and a selection callback that receives the cell's world position. Both configure methods store
 * the rewards and the callback, take the icon from the first reward matching the category, and
 * then refresh the light rays and the total.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExploreRewardCell : MonoBehaviour {

    public delegate void SelectionDelegate(Vector3 position);

    [SerializeField] Image lightRays;
    [SerializeField] ManagedImage item;
    [SerializeField] TextMeshProUGUI amount;
    [SerializeField] Transform badge;

    List<BaseReward> rewards;
    PlayerReward.Reward category;

    SelectionDelegate selectionDelegate;

    public void ConfigureWithReward(BaseReward reward, bool showLightRays = true, SelectionDelegate selectionDelegate = null) {
        rewards = new List<BaseReward>{reward};
        
        this.selectionDelegate = selectionDelegate;
        SetGroupIcon(reward.GetRewardType());
        
        UpdateUI(showLightRays);
    }

    public void ConfigureWithRewards(List<BaseReward> rewards, PlayerReward.Reward? category = null, bool showLightRays = true, SelectionDelegate selectionDelegate = null) {
        this.rewards = rewards;
        if (category != null) {
            this.category = category.Value;
        }
        this.selectionDelegate = selectionDelegate;

        // An explicit category decides the icon. Without one the first reward's own type is used,
        // so the list must be non-empty here.
        SetGroupIcon(category != null ? category.Value : rewards[0].GetRewardType());

        UpdateUI(showLightRays);
    }

    void UpdateUI(bool showLightRays) {
        if (lightRays != null) {
            lightRays.gameObject.SetActive(showLightRays);
        }

        // Shows the sum over all stored rewards; rewards of 100 and 250 show 350.
        amount.text = string.Format("{0}", TotalRewardAmount().ToString ("n0"));
    }

    int TotalRewardAmount() {
        int amount = 0;

        foreach (var reward in rewards) {
            amount += reward.RewardAmount;
        }

        return amount;
    }

    void SetGroupIcon(PlayerReward.Reward category) {
        if (rewards == null && rewards.Count == 0) {
            return;
        }

        // The first reward whose type matches supplies the icon; with no match the previous sprite
        // stays in place.
        int index = rewards.FindIndex(r => r.GetRewardType() == category);
        if (index < 0) {
            return;
        }

        BaseReward reward = rewards[index];
        if (reward != null) {
            item.SetSprite(reward.GetSprite());
        }
        item.preserveAspect = true;
    }

    void Update() {
        if (lightRays != null) {            
            // Rotates clockwise at 50 degrees per second of unscaled time, so the rays keep
            // turning while Time.timeScale is 0.
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

    public void OnSelect() {
        if (selectionDelegate != null) {
            selectionDelegate(transform.position);
        }
    }

    /// <summary>
    /// Drops the callback reference when the cell is destroyed.
    /// </summary>
    void OnDestroy() {
        selectionDelegate = null;
    }
}
