/*
 * A quest reward bundle: a dialogue plus a list of typed QuestReward entries, serialized by both
 * Unity and Json.NET. Claim grants one entry by index. It dispatches on the entry's currency type
 * to the matching manager and can spawn a particle storm at the given position. Furniture and hat
 * entries instead open an unlock panel. Clone produces a copy with its own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class Reward
{
    /// <summary>
    /// JsonProperty on the private fields and JsonIgnore on the getters make Json.NET serialize
    /// each value once, through the field.
    /// </summary>
    [SerializeField]
    [JsonProperty]
    private DialogueComponent rewardDialogue;

    [SerializeField]
    [JsonProperty]
    private List<QuestReward> rewards;

    [JsonIgnore]
    public DialogueComponent RewardDialogue
    {
        get
        {
            return rewardDialogue;
        }
    }

    [JsonIgnore]
    public List<QuestReward> Rewards
    {
        get
        {
            return rewards;
        }
    }

    public void Claim(int index, Vector3 stormLocation, bool showParticles = true)
    {
        // The index must be in range; the List indexer throws otherwise. The entry stays in the
        // list after claiming.
        QuestReward questReward = rewards[index];
        switch (questReward.type)
        {
            case CurrencyTypes.Coin:
                // Coins and gems are both added with the "Reward_Quest" source tag.
                PlayerCurrency.Instance.AddCoins(questReward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_Quest");
                if (showParticles)
                {
                    ParticleStorms.Instance.SpawnCoinStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(questReward.amount));
                }

                break;
            case CurrencyTypes.Gem:
                PlayerCurrency.Instance.AddGems(questReward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_Quest");
                if (showParticles)
                {
                    ParticleStorms.Instance.SpawnGemStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(questReward.amount));
                }

                break;
            case CurrencyTypes.XP:
                int amount = questReward.amount;
                // Example: 50 XP with the doubler active adds 100. The storm's particle count is
                // still sized from 50.
                if (PlayerLevel.Instance.HasXPDoubler)
                {
                    amount *= 2;
                }

                PlayerLevel.Instance.AddXP(amount, PlayerLevel.XPSources.QuestReward, false);
                if (showParticles)
                {
                    ParticleStorms.Instance.SpawnXPStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(questReward.amount));
                }

                break;
            case CurrencyTypes.Hardware:
                MaterialItem hardware = HardwareManager.Instance.GetHardwareItem(questReward.itemId);
                // An unknown hardware id grants nothing, and no error is raised.
                if (hardware != null)
                {
                    HardwareManager.Instance.AddHardware(hardware, questReward.amount);
                    if (showParticles)
                    {
                        ParticleStorms.Instance.SpawnHardwareStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(questReward.amount), hardware);
                    }
                }

                break;
            case CurrencyTypes.Treats:
                TreatItem treat = TreatsManager.Instance.GetTreatWithName(questReward.itemId);
                if (treat != null)
                {
                    // Increments the player's treat entry in place, then persists it with
                    // SaveTreats.
                    Treat playerTreat = PlayerTreats.Instance.GetTreat(treat.TreatId);
                    playerTreat.amount += questReward.amount;
                    PlayerTreats.Instance.SaveTreats();
                    if (showParticles)
                    {
                        ParticleStorms.Instance.SpawnTreatsStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(questReward.amount), treat);
                    }
                }

                break;
            case CurrencyTypes.Furniture:
                ShopItem furniture = ItemManager.Instance.ShopItems.FirstOrDefault(x => x.ItemId == questReward.itemId);
                if (furniture != null)
                {
                    ShopFurnitureItem shopFurnitureitem = furniture as ShopFurnitureItem;
                    // Only an item of the ShopFurnitureItem subtype opens a panel; Claim itself
                    // only configures and shows that panel.
                    if (shopFurnitureitem != null)
                    {
                        // The panel prefab is instantiated under the scalar parent. Its second
                        // configure argument says whether all tutorial groups are completed.
                        UnlockSpecialPanel unlockSpecialPanel = UnityEngine.Object.Instantiate<UnlockSpecialPanel>(PanelManager.Instance.GetPanel<UnlockSpecialPanel>(), PanelManager.Instance.ScalarParent);
                        if (unlockSpecialPanel != null)
                        {
                            unlockSpecialPanel.ConfigureShopItem(shopFurnitureitem, StoryMomentManager.Instance.AllTutorialGroupsCompleted());
                            unlockSpecialPanel.Show();
                        }
                    }
                }

                break;
            case CurrencyTypes.Hat:
                ShopHatItem hat = HatManager.Instance.HatItems.FirstOrDefault(x => x.ItemId == questReward.itemId);
                if (hat != null)
                {
                    UnlockSpecialPanel unlockSpecialPanel = UnityEngine.Object.Instantiate<UnlockSpecialPanel>(PanelManager.Instance.GetPanel<UnlockSpecialPanel>(), PanelManager.Instance.ScalarParent);
                    if (unlockSpecialPanel != null)
                    {
                        unlockSpecialPanel.ConfigureHatItem(hat);
                        unlockSpecialPanel.Show();
                    }
                }

                break;
            case CurrencyTypes.Clothing:
                // Clothing, like None, has no effect here.
                break;
        }
    }

    public Reward Clone()
    {
        Reward reward = new Reward();
        reward.rewards = new List<QuestReward>();
        reward.rewardDialogue = this.rewardDialogue;
        // QuestReward is a struct, so each entry is copied by value. The dialogue reference is
        // shared with the original.
        for (int i = 0; i < rewards.Count; i++)
        {
            reward.rewards.Add(rewards[i]);
        }

        return reward;
    }

    /// <summary>
    /// Unity and Json.NET store enums by their integer value by default, so reordering these
    /// members changes the meaning of saved data.
    /// </summary>
    public enum CurrencyTypes
    {
        Coin,
        Gem,
        XP,
        Hardware,
        Furniture,
        Clothing,
        None,
        Treats,
        Hat
    }

    [Serializable]
    public struct QuestReward
    {
        public CurrencyTypes type;
        public string itemId;
        public int amount;

        public static string GetRandomHardwareItem()
        {
            // Picks a random item from the Normal hardware category and returns its key, suitable
            // for an itemId.
            List<MaterialItem> hardwareItems = HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Normal);
            MaterialItem materialItem = hardwareItems.RandomItem();
            return materialItem.MaterialKey;
        }
    }
}
