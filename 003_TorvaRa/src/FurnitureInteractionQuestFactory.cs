/*
 * Builds quests that count finished furniture interactions. A Cat condition limits the quest to
 * one cat, and a Furniture condition limits it to one item; when either is empty, any cat or any
 * item counts. A quest subscribes to the static KittyController.onFurnitureInteractionComplete
 * event when it starts or loads, and unsubscribes when it ends. Each matching event adds one to
 * the count and calls DataChanged. The requirement text shows the cat's and the item's names where
 * they can be found.
 */
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Creates quests that count cats finishing an interaction with furniture, optionally one named cat
/// and one named item.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/FurnitureInteraction", fileName = "FurnitureInteractionQuestFactory.asset")]
public class FurnitureInteractionQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new FurnitureInteractionQuest();
        CommonConfigure(quest);
        quest.Configure(QuestRequirements, conditions);
        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is FurnitureInteractionQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Cat,
            KittyQuest.KittyQuestCondition.ConditionType.Furniture
        };
    }

    /// <summary>
    /// Replaces the giver that quests from this factory get.
    /// </summary>
    public void OverrideQuestGiver(KittyQuest.QuestGiverItem questGiver)
    {
        // Stores the giver in the factory's questGiver field, in place of the one set before.
        this.questGiver = questGiver;
    }

    [System.Serializable]
    public class FurnitureInteractionQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        private string furnitureID;
        [SerializeField]
        [JsonProperty]
        private int interactions;

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1.0f;
                }
                return Mathf.Clamp01((float)interactions / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName { get { return ClassQuestName(GetType().Name); } }

        [JsonIgnore]
        public override string QuestHelperInfo { get { return ClassQuestHelperInfo(GetType().Name); } }

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // The integer Random.Range leaves out the maximum; Max(1, ...) keeps the division in
            // Progress from being by zero.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            interactions = 0;
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuestCondition.ConditionType.Cat:
                        // Unlike the giveaway quest, the raw condition value is used here, without
                        // ProcessCondition. An empty value means any cat.
                        assignedCat = conditions[i].Value;
                        break;
                    case KittyQuestCondition.ConditionType.Furniture:
                        furnitureID = conditions[i].Value;
                        break;
                }
            }
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
            if (!string.IsNullOrEmpty(assignedCat))
            {
                var kitty = PlayerKitties.Instance.GetKitty(assignedCat);
                // When the cat is not among the player's cats, the raw ID is shown in place of a
                // name.
                ReplaceRequirementStringTag("{cat}", kitty != null ? kitty.Name : assignedCat);
            }
            if (!string.IsNullOrEmpty(furnitureID))
            {
                var item = ItemManager.GetShopItem(furnitureID);
                // The {furniture} tag stays unfilled when the ID matches no shop item.
                if (item != null)
                {
                    ReplaceRequirementStringTag("{furniture}", item.ItemName);
                }
            }
        }

        public override void OnStartQuest()
        {
            base.OnStartQuest();
            SubscribeToEvents();
        }

        public override void OnQuestLoaded()
        {
            base.OnQuestLoaded();
            SubscribeToEvents();
        }

        public override void OnEndQuest(bool wasCompleted)
        {
            // Unsubscribing here stops an ended quest from counting, and lets the static event let
            // go of the quest.
            KittyController.onFurnitureInteractionComplete -= OnInteractionComplete;
            base.OnEndQuest(wasCompleted);
        }

        void SubscribeToEvents()
        {
            // Removing the handler before adding it means a quest that goes through both start and
            // load, or loads twice, is still subscribed once and counts each event once.
            KittyController.onFurnitureInteractionComplete -= OnInteractionComplete;
            KittyController.onFurnitureInteractionComplete += OnInteractionComplete;
        }

        void OnInteractionComplete(KittyController kitty, FurnitureItem furniture)
        {
            if (kitty == null || furniture == null)
            {
                return;
            }
            // Example: with assignedCat set to one cat's ID, interactions by any other cat are
            // ignored.
            if (!string.IsNullOrEmpty(assignedCat) && kitty.Attributes.catId != assignedCat)
            {
                return;
            }
            // Furniture without data cannot be matched, so it is ignored whenever a furniture ID
            // is set.
            if (!string.IsNullOrEmpty(furnitureID) && (furniture.Data == null || furniture.Data.ItemId != furnitureID))
            {
                return;
            }
            // The count has no cap; Progress clamps it, so extra interactions still read as 1.
            interactions++;
            DataChanged();
        }

        public override string[] GetConditionalStrings()
        {
            // Either entry may be null or empty when the quest has no matching condition.
            return new string[] { assignedCat, furnitureID };
        }
    }
}
