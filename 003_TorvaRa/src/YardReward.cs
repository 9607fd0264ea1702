/*
 * Picks a random yard reward of coins, gems or a hardware item using the chances and ranges from
 * PlayerDataManager. It shows the reward's sprite and amount, applies the reward and then notifies
 * the caller.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class YardReward : MonoBehaviour
{
    public delegate void CompleteDelegate(Transform tree);

    private enum YardRewardType
    {
        Coin = 0,
        Gem = 1,
        Hardware = 2
    }
    
    [SerializeField] private ManagedImage reward;
    [SerializeField] private TextMeshProUGUI count;
    [SerializeField] private Sprite coin;
    [SerializeField] private Sprite gem;

    private int amount;
    private MaterialItem hardwareItem;

    private Transform tree;
    
    private BaseReward yardReward;

    /// <summary>
    /// Called once with this reward's own transform and then cleared, so repeated dismissals do not
    /// notify twice.
    /// </summary>
    public CompleteDelegate completeDelegate;

    private YardRewardType rewardType; 

    #region Mono Behaviour
    private void Start()
    {
        // Turns the object 90 degrees about X and 180 degrees about Y when it starts.
        transform.Rotate(90, 180, 0);
    }
    #endregion
    
    private YardRewardType ChooseRewardType()
    {
        // The chances are read as fractions and compared in percent against an integer from 0 to
        // 99. For example, hardware 0.1 and coin 0.6 give 0–9 Hardware, 10–69 Coin and 70–99 Gem.
        var randomNum = Random.Range(0, 100);
        var hardwareRate = PlayerDataManager.Instance.YardRewards.YardHardwareChance;
        var cointRate = hardwareRate + PlayerDataManager.Instance.YardRewards.YardCoinChance;

        // Everything left over above the hardware and coin share becomes a gem, so gem chance is
        // not read directly.
        if (randomNum >= cointRate * 100)
        {
            return YardRewardType.Gem;
        }

        if (randomNum >= hardwareRate * 100)
        {
            return YardRewardType.Coin;
        }

        return YardRewardType.Hardware;
    }

    public void ConfigureRewards(Transform tree, CompleteDelegate completeDelegate = null)
    {
        this.tree = tree;
        this.completeDelegate = completeDelegate;

        rewardType = ChooseRewardType();
        
        switch (rewardType)
        {
            case YardRewardType.Coin:
                reward.SetSprite(this.coin, ManagedSprite.LoadOrigins.Preloaded);
                // Unity's integer Random.Range excludes the maximum, so the amount ranges from min
                // to max minus 1.
                amount = Random.Range(PlayerDataManager.Instance.YardRewards.YardCoinMinRange, PlayerDataManager.Instance.YardRewards.YardCoinMaxRange);
                yardReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, amount, "Reward_Yard"));
                break;

            case YardRewardType.Gem:
                reward.SetSprite(this.gem, ManagedSprite.LoadOrigins.Preloaded);
                amount = Random.Range(PlayerDataManager.Instance.YardRewards.YardGemMinRange, PlayerDataManager.Instance.YardRewards.YardGemMaxRange);
                yardReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, amount, "Reward_Yard"));
                break;

            case YardRewardType.Hardware:
                List<MaterialItem> allHardware = HardwareManager.Instance.AllHardware;
                // An item is picked uniformly from the whole hardware list, which must not be
                // empty.
                hardwareItem = allHardware[Random.Range(0, allHardware.Count)];
                reward.SetSprite(ManagedSprite.GetParameterWrapper(hardwareItem));
                yardReward = new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, 1, "Reward_Yard"), hardwareItem);
                break;

            default:
                return;
        }

        // The reward is applied and completeDelegate is invoked right away during configuration,
        // before the amount text is set.
        OnDismiss();

        reward.preserveAspect = true;
        count.text = amount.ToString();
    }
    
    private void ApplyWeightedReward()
    {
        if (yardReward != null)
        {
            // Particles start at the reward's screen position taken from the main camera.
            yardReward.ApplyWithParticles(Camera.main.WorldToScreenPoint(transform.position));
        }    
    }

    public void OnDismiss()
    {
        ApplyWeightedReward();

        completeDelegate?.Invoke(transform);
        completeDelegate = null;
    }

    private IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();
        Destroy(gameObject);
    }
}
