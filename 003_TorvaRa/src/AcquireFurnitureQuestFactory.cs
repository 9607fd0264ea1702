/*
 * Generates and tracks quests that ask the player to acquire one piece of furniture. The item is
 * named by a Furniture condition or drawn at random from the findable or purchasable pool. The
 * factory checks that the chosen pool is non-empty, creates the nested quest, runs the shared
 * CommonConfigure and then the quest's own Configure, and discards the quest if no item ID
 * resulted. The quest records how many of the item the player already owns, and listens to
 * ItemManager's onItemOwned event from start or load until it ends. Completion is latched in the
 * owned flag, which both Progress and the event handler update.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/AcquireFurniture", fileName = "AcquireFurnitureQuestFactory.asset")]
public class AcquireFurnitureQuestFactory : KittyQuestFactory
{
    /// <summary>
    /// Picks which item pool both CanGenerateQuest and the quest's random selection draw from. It
    /// matters only when no Furniture condition supplies an item ID.
    /// </summary>
    public enum AcquisitionType
    {
        /// <summary>
        /// Get all items that have been meant to be found.
        /// </summary>
        Find,
        /// <summary>
        /// Only get purchasable items.
        /// </summary>
        Purchase
    }
    [SerializeField]
    [Tooltip("If randomly selecting an item, this will determine what items to select from.")]
    AcquisitionType acquisitionType;

    /// <summary>
    /// Returns null in two cases: CanGenerateQuest fails, or Configure leaves FurnitureID empty.
    /// Callers must therefore handle a null quest.
    /// </summary>
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new AcquireFurnitureQuest();
        CommonConfigure(quest);
        quest.Configure(acquisitionType, QuestRequirements, conditions);
        if(string.IsNullOrEmpty(quest.FurnitureID))
        {
            return null;
        } 
        return quest;
    }

    /// <summary>
    /// Beyond the base checks, this fails when the pool matching acquisitionType is empty.
    /// Configure's random pick relies on that pool having at least one candidate.
    /// </summary>
    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if (base.CanGenerateQuest(playerLevel) == false)
            return false;
        if (acquisitionType == AcquisitionType.Purchase && 
            ItemManager.Instance.AllPurchasableItems(includePremium: true, includeSpecial: false, includeStarting: false).Count <= 0)
        {
            //no item to generate, return;
            return false;
        }

        if (acquisitionType == AcquisitionType.Find &&
            ItemManager.Instance.AllFindableItems(includePremium: true, includeSpecial: true, includeStarting: true, includeAppearance: false, includeUnlockAnywhere: true).Count <= 0)
        {
            //no item to generate, return;
            return false;
        }
        return true;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is AcquireFurnitureQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Furniture
        };
    }

    /// <summary>
    /// Scans this factory's configured conditions, not a quest's, for a Furniture condition whose
    /// value equals id exactly. Returns false when there is none.
    /// </summary>
    public bool HasFurnitureCondition(string id)
    {
        for (int i = 0; i < conditions.Length; i++)
        {
            if (conditions[i].Type == KittyQuest.KittyQuestCondition.ConditionType.Furniture
                && conditions[i].Value == id)
            {
                return true;
            }
        }
        return false;
    }

    [System.Serializable]
    public class AcquireFurnitureQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        private string furnitureID;
        /// <summary>
        /// Latch for completion. Once set true it stays true: Progress and OnItemOwned only
        /// recompute it while it is false, and it is saved with the quest.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private bool owned;
        /// <summary>
        /// Count of this item owned when Configure ran. HasBeenAcquired adds NumberRequired to it,
        /// so copies owned before the quest do not count toward it.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private int previouslyOwnedCount;

        [JsonIgnore]
        public string FurnitureID
        {
            get
            {
                return furnitureID;
            }
        }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                // A forced completion wins over any ownership check.
                if (forceComplete == true)
                {
                    return 1.0f;
                }
                // The getter has a side effect: while owned is false, every read re-queries
                // ItemManager and may set owned.
                if (!owned)
                {
                    owned = HasBeenAcquired();
                }

                return owned ? 1.0f : 0.0f;
            }
        }

        bool HasBeenAcquired()
        {
            var item = ItemManager.GetShopItem(furnitureID);
            // If the ID no longer matches a shop item, the quest is treated as acquired rather
            // than left uncompletable.
            if (item == null)
            {
                Debug.LogError("Item not found. Auto Completing Quest");
                return true;
            }

            // Example: 2 owned at configure time and NumberRequired 1 give requiredCount 3. Owning
            // 3 completes the quest, and so does an item whose Quantity is 2, since 2 < 3.
            int requiredCount = previouslyOwnedCount + NumberRequired;//whichever is less is enough
            return ItemManager.Instance.GetItemOwnedCount(item) >= requiredCount || item.Quantity < requiredCount;
        }

        [JsonIgnore]
        public override string QuestName
        {
            get
            {
                return ClassQuestName(GetType().Name);
            }
        }
        [JsonIgnore]
        public override string QuestHelperInfo
        {
            get
            {
                return ClassQuestHelperInfo(GetType().Name);
            }
        }

        /// <summary>
        /// Fills in the item, quest giver and requirement text, then snapshots ownership. Call it
        /// after CommonConfigure, because it reads questClass and QuestGiver.
        /// </summary>
        public void Configure(AcquisitionType acquisitionType, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            NumberRequired = 1;

            // If several Furniture conditions are present, the last one wins.
            for (int i = 0; i < conditions.Length; i++)
            {
                if (conditions[i].Type == KittyQuest.KittyQuestCondition.ConditionType.Furniture)
                {
                    furnitureID = conditions[i].Value;
                }
            }
            // Random selection happens only when no condition supplied a non-empty ID.
            if (string.IsNullOrEmpty(furnitureID))
            {
                //must "randomly" select an item
                //create the list of possible items to choose
                List<ShopItem> items = new List<ShopItem>();
                // Any other enum value leaves the list empty.
                switch (acquisitionType)
                {
                    case AcquisitionType.Find:
                        items = ItemManager.Instance.AllFindableItems(includePremium: true, includeSpecial: true, includeStarting: true, includeAppearance: false, includeUnlockAnywhere: true);
                        break;
                    case AcquisitionType.Purchase:
                        items = ItemManager.Instance.AllPurchasableItems(includePremium: true, includeSpecial: true, includeStarting: false);
                        break;
                    default:
                        break;
                }
                //now select it
                furnitureID = items.RandomItem().ItemId;
            }

            

            // Only Character-class quests with no giver yet receive a random giver.
            if (questClass == QuestClasses.Character)
            {
                if (QuestGiver.type == QuestGiverItem.QuestGiverType.None)
                {
                    QuestGiver = GetRandomQuestGiver(false, true);
                }
            }
            // Runs before the snapshot below, so the requirement text is built even when the item
            // lookup fails.
            GenerateRequirementTerm(questRequirements);

            //this is just to set the legacy value as a fallback, if quest loses its item, at least it will adjust correctly if
            //you had a number of the original items when you generate old values
            ShopItem item = ItemManager.GetShopItem(furnitureID);
            if (item == null)
            {
                owned = false;
                previouslyOwnedCount = 0;
                return;
            }
            // A Find quest marks itself owned at once if the player already has the item, so it
            // completes immediately. A Purchase quest leaves owned false and needs one more copy
            // beyond previouslyOwnedCount.
            if (acquisitionType == AcquisitionType.Find)
            {
                owned = ItemManager.Instance.GetItemOwned(item);
            }
            previouslyOwnedCount = ItemManager.Instance.GetItemOwnedCount(item);
        }

        /// <summary>
        /// Builds the text from the plural term for NumberRequired, then swaps {furniture} for the
        /// item's display name. SingleOrDefault throws if more than one shop item shares the ID.
        /// The tag stays in place when no item matches.
        /// </summary>
        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            if (string.IsNullOrEmpty(furnitureID) == false)
            {
                //get the name of the furniture
                var shopItem = ItemManager.Instance.ShopItems.SingleOrDefault(x => x.ItemId == furnitureID);
                if (shopItem != null)
                    ReplaceRequirementStringTag("{furniture}", shopItem.ItemName);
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

        /// <summary>
        /// Unsubscribes before the base end logic, so no later ownership event can change this
        /// quest.
        /// </summary>
        public override void OnEndQuest(bool wasCompleted)
        {
            ItemManager.Instance.onItemOwned -= OnItemOwned;
            base.OnEndQuest(wasCompleted);
        }

        /// <summary>
        /// Removing before adding keeps exactly one handler registered, even when OnStartQuest and
        /// OnQuestLoaded both run. Removing a handler that is not registered is a no-op.
        /// </summary>
        void SubscribeToEvents()
        {
            ItemManager.Instance.onItemOwned -= OnItemOwned;
            ItemManager.Instance.onItemOwned += OnItemOwned;
        }
        /// <summary>
        /// Ignores every other item. A matching event recomputes ownership against the snapshot
        /// rather than assuming completion, because owning one copy may not reach requiredCount.
        /// </summary>
        void OnItemOwned(ShopItem item)
        {
            if (item.ItemId == furnitureID)
            {
                //item found
                owned = HasBeenAcquired();
                DataChanged();
            }
        }

        /// <summary>
        /// Exposes the target item ID as the quest's only conditional string.
        /// </summary>
        public override string[] GetConditionalStrings()
        {
            return new string[]
            {
                furnitureID
            };
        }
    }
}
