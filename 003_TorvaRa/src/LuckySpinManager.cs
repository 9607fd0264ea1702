using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the lucky wheel: the rewards on its slots, the spins taken in the current cooldown and the
/// date of the first of them. The first spin of a cooldown is free (see PlayerDataLuckySpin.GemCost).
/// </summary>
public class LuckySpinManager : BetterSingleton<LuckySpinManager>
{
    public enum LuckySpinRewardType
    {
        Cat,
        Furniture,
        Gift,
        Coins,
        Gems,
        Hardware,
        Treats
    }

    [Serializable]
    public struct LuckySpinReward
    {
        public LuckySpinRewardType type;
        public string identifier;
        public int amount;
    }

    private const string spinCountPrefsKey = "LuckySpinManager_SpinCount";
    private const string lastSpinDatePrefsKey = "LuckySpinManager_LastSpinDate";

    [Header("Wheel slots, clockwise from the pin")]
    [SerializeField]
    private List<LuckySpinRewardType> rewardTypes = new List<LuckySpinRewardType>
    {
        LuckySpinRewardType.Cat,
        LuckySpinRewardType.Coins,
        LuckySpinRewardType.Hardware,
        LuckySpinRewardType.Gems,
        LuckySpinRewardType.Furniture,
        LuckySpinRewardType.Treats,
        LuckySpinRewardType.Coins,
        LuckySpinRewardType.Gift
    };

    [Header("Sounds")]
    [SerializeField] private AudioClip spinSlowClip;
    [SerializeField] private AudioClip spinLoopClip;
    [SerializeField] private AudioClip rewardRevealClip;
    [SerializeField] private AudioClip catRewardClip;
    [SerializeField] private AudioClip furnitureRewardClip;
    [SerializeField] private AudioClip coinRewardClip;
    [SerializeField] private AudioClip gemRewardClip;
    [SerializeField] private AudioClip hardwareRewardClip;
    [SerializeField] private AudioClip treatRewardClip;

    private List<LuckySpinReward> rewards = new List<LuckySpinReward>();
    private ObservablePrefInt spinCount;
    private ObservablePrefDateTime lastSpinDate;

    public AudioClip SpinSlowClip => spinSlowClip;
    public AudioClip SpinLoopClip => spinLoopClip;
    public AudioClip RewardRevealClip => rewardRevealClip;
    public AudioClip CatRewardClip => catRewardClip;
    public AudioClip FurnitureRewardClip => furnitureRewardClip;
    public AudioClip CoinRewardClip => coinRewardClip;
    public AudioClip GemRewardClip => gemRewardClip;
    public AudioClip HardwareRewardClip => hardwareRewardClip;
    public AudioClip TreatRewardClip => treatRewardClip;

    /// <summary>
    /// The rewards of the last GenerateRewardTypes, one a slot.
    /// </summary>
    public List<LuckySpinReward> Rewards => rewards;

    /// <summary>
    /// Spins taken since the cooldown last ran out; it prices the next spin.
    /// </summary>
    public ObservablePrefInt SpinCount => spinCount;

    /// <summary>
    /// The date of the first spin since the cooldown last ran out.
    /// </summary>
    public ObservablePrefDateTime LastSpinDate => lastSpinDate;

    public float AnglePerItem => rewardTypes.Count > 0 ? 360f / rewardTypes.Count : 0f;

    protected override void Initialize()
    {
        spinCount = new ObservablePrefInt(spinCountPrefsKey, 0);
        lastSpinDate = new ObservablePrefDateTime(lastSpinDatePrefsKey, DateTime.MinValue);
    }

    /// <summary>
    /// Once SpinCountCooldown hours have passed since the first spin of a cooldown, the count
    /// starts again from zero, which makes the next spin free.
    /// </summary>
    public void CheckForFreeSpin()
    {
        if (spinCount.Value == 0)
        {
            return;
        }

        if (DateTime.Now >= lastSpinDate.Value.AddHours(PlayerDataManager.Instance.LuckySpin.SpinCountCooldown))
        {
            spinCount.Value = 0;
        }
    }

    public LuckySpinReward? GetReward(int index)
    {
        if (index < 0 || index >= rewards.Count)
        {
            return null;
        }

        return rewards[index];
    }

    /// <summary>
    /// Currency, hardware and treat slots show their amount; cats, furniture and gifts show none.
    /// </summary>
    public string GetItemAmount(LuckySpinReward reward)
    {
        switch (reward.type)
        {
            case LuckySpinRewardType.Coins:
            case LuckySpinRewardType.Gems:
            case LuckySpinRewardType.Hardware:
            case LuckySpinRewardType.Treats:
                return reward.amount.ToString("n0");
        }

        return string.Empty;
    }

    /// <summary>
    /// Fills every slot with a fresh reward of its type. Amounts come from the PlayerDataLuckySpin
    /// ranges, both ends included. A slot whose item cannot be found (no hardware, treat or
    /// furniture left to give) becomes a coin slot.
    /// </summary>
    public void GenerateRewardTypes()
    {
        PlayerDataLuckySpin data = PlayerDataManager.Instance.LuckySpin;
        rewards = new List<LuckySpinReward>();

        foreach (LuckySpinRewardType type in rewardTypes)
        {
            LuckySpinReward reward = new LuckySpinReward { type = type, identifier = string.Empty, amount = 1 };

            switch (type)
            {
                case LuckySpinRewardType.Coins:
                    reward.amount = UnityEngine.Random.Range(data.MinCoins, data.MaxCoins + 1);
                    break;
                case LuckySpinRewardType.Gems:
                    reward.amount = UnityEngine.Random.Range(data.MinGems, data.MaxGems + 1);
                    break;
                case LuckySpinRewardType.Hardware:
                    reward.identifier = GetRandomHardwareIdentifier();
                    reward.amount = UnityEngine.Random.Range(data.MinHardware, data.MaxHardware + 1);
                    break;
                case LuckySpinRewardType.Treats:
                    reward.identifier = GetRandomTreatIdentifier();
                    reward.amount = UnityEngine.Random.Range(data.MinTreats, data.MaxTreats + 1);
                    break;
                case LuckySpinRewardType.Furniture:
                case LuckySpinRewardType.Gift:
                    reward.identifier = GetRandomFurnitureIdentifier(data);
                    break;
            }

            if (type != LuckySpinRewardType.Cat && type != LuckySpinRewardType.Coins && type != LuckySpinRewardType.Gems && string.IsNullOrEmpty(reward.identifier))
            {
                reward.type = LuckySpinRewardType.Coins;
                reward.amount = UnityEngine.Random.Range(data.MinCoins, data.MaxCoins + 1);
            }

            rewards.Add(reward);
        }
    }

    private string GetRandomHardwareIdentifier()
    {
        if (HardwareManager.Instance == null || HardwareManager.Instance.AllHardware == null || HardwareManager.Instance.AllHardware.Count == 0)
        {
            return null;
        }

        List<MaterialItem> allHardware = HardwareManager.Instance.AllHardware;
        return allHardware[UnityEngine.Random.Range(0, allHardware.Count)].MaterialKey;
    }

    private string GetRandomTreatIdentifier()
    {
        if (TreatsManager.Instance == null || TreatsManager.Instance.Treats == null || TreatsManager.Instance.Treats.Count == 0)
        {
            return null;
        }

        List<TreatItem> treats = TreatsManager.Instance.Treats;
        return treats[UnityEngine.Random.Range(0, treats.Count)].TreatId;
    }

    /// <summary>
    /// Furniture the player does not own yet, up to the player's level plus the level offset.
    /// </summary>
    private string GetRandomFurnitureIdentifier(PlayerDataLuckySpin data)
    {
        if (ItemManager.Instance == null || ItemManager.Instance.ShopItems == null)
        {
            return null;
        }

        int level = BetterSingleton<PlayerLevel>.Instance.Level.Value;
        int maximumLevel = level + data.GetFurnitureLevelOffset(level);

        List<ShopItem> furniture = ItemManager.Instance.ShopItems.Where(item =>
            item is ShopFurnitureItem &&
            !item.IsSpecialEventItem &&
            !item.IsKittyAdventuresItem &&
            item.MinimumLevel <= maximumLevel &&
            !ItemManager.Instance.GetItemOwned(item)).ToList();

        if (furniture.Count == 0)
        {
            return null;
        }

        return furniture[UnityEngine.Random.Range(0, furniture.Count)].ItemId;
    }
}
