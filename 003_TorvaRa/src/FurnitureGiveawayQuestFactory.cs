/*
 * Builds quests in which the player hands furniture from storage to a character. GenerateQuest
 * configures the quest from the factory's conditions and throws it away, returning null, when no
 * furniture ID came out of them. The quest picks a giver when none is set and fills {furniture} in
 * its text with the shop item's name. Progress moves only through TryDonate, after the player has
 * confirmed in the character panel: the items then leave the inventory, and the whole requirement
 * is counted at once.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Creates quests asking the player to give a character furniture from storage; the item is named
/// by a Furniture condition or picked at random from the purchasable items.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/FurnitureGiveaway", fileName = "FurnitureGiveawayQuestFactory.asset")]
public class FurnitureGiveawayQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new FurnitureGiveawayQuest();
        CommonConfigure(quest);
        quest.Configure(QuestRequirements, conditions);
        // Without a Furniture condition, furnitureID stays null and the quest is discarded.
        if (string.IsNullOrEmpty(quest.FurnitureID))
        {
            return null;
        }
        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is FurnitureGiveawayQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Furniture
        };
    }

    [System.Serializable]
    public class FurnitureGiveawayQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        private string furnitureID;
        [SerializeField]
        [JsonProperty]
        private int donated;

        [JsonIgnore]
        public string FurnitureID { get { return furnitureID; } }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1.0f;
                }
                // donated is either 0 or NumberRequired, so progress jumps from 0 to 1 in one
                // step.
                return Mathf.Clamp01((float)donated / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName { get { return ClassQuestName(GetType().Name); } }

        [JsonIgnore]
        public override string QuestHelperInfo { get { return ClassQuestHelperInfo(GetType().Name); } }

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // The integer Random.Range leaves out the maximum; Max(1, ...) makes at least one item
            // required, which also keeps Progress from dividing by zero.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            donated = 0;
            for (int i = 0; i < conditions.Length; i++)
            {
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Furniture)
                {
                    // The ID comes from ProcessCondition, not from the raw condition value. If
                    // there are several Furniture conditions, the last one wins.
                    furnitureID = ProcessCondition(conditions[i]).Value;
                }
            }
            // A giver set earlier is kept; only a quest with no giver gets a random one.
            if (QuestGiver.type == QuestGiverItem.QuestGiverType.None)
            {
                QuestGiver = GetRandomQuestGiver(false, true);
            }
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
            var shopItem = ItemManager.Instance.ShopItems.FirstOrDefault(x => x.ItemId == furnitureID);
            // If the ID matches no shop item, the {furniture} tag is left in the text as it is.
            if (shopItem != null)
            {
                ReplaceRequirementStringTag("{furniture}", shopItem.ItemName);
            }
        }

        /// <summary>
        /// Only items in storage (owned and not placed) can be given; the items leave the inventory
        /// once the player confirms in the character panel.
        /// </summary>
        public void TryDonate()
        {
            ShopItem item = ItemManager.GetShopItem(furnitureID);
            if (item == null)
            {
                // An unknown item ID does nothing, with no message.
                return;
            }
            // Example: 5 owned and 3 placed leaves 2 in storage; with 4 required, the deficit is 2
            // and the player is told that 2 more are needed.
            int inStorage = ItemManager.Instance.GetItemOwnedCount(item) - ItemManager.Instance.GetItemPlacedCount(item);
            int deficit = NumberRequired - inStorage;
            if (deficit > 0)
            {
                var singleButtonPanel = MessagePanel.ShowMessage(
                    MessagePanel.MessageType.TitleAndMessage,
                    Translation.Get("Panels/Common/Term/OhNo!"),
                    string.Format(Translation.Get(GetDeficitMessageTerm(GetType().Name)), deficit, item.ItemName));
                singleButtonPanel.Show();
                return;
            }
            // Enough items are in storage, so the giver's donation panel is shown, with the item
            // and count, for the player to confirm.
            var character = CharacterManager.GetCharacter(QuestGiver.identifier);
            string message = string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)), character.Name, NumberRequired, item.ItemName);
            var characterPanel = CharacterMessagePanel.ShowDonationMessage(
                ManagedSprite.GetParameterWrapper(character, false), message,
                ManagedSprite.GetParameterWrapper(item, true), NumberRequired);
            // Nothing leaves the inventory until the player confirms. Closing the panel in any
            // other way leaves both the quest and the inventory unchanged.
            characterPanel.SetMessageDelegate(() =>
            {
                ItemManager.Instance.RemoveItemOwned(item, NumberRequired);
                // The full requirement is counted in one step, so Progress reads 1 after
                // confirmation.
                donated = NumberRequired;
                DataChanged();
            });
        }

        public override string[] GetConditionalStrings()
        {
            // The furniture ID is the only conditional string.
            return new string[] { furnitureID };
        }
    }
}
