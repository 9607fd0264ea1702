/*
 * Builds give-away quests and tracks them. GenerateQuest checks the player's level against the
 * factory tiers, applies the shared setup, and then lets the quest roll its target count and read
 * its personality and interest conditions. The quest counts the cats passed to GiveawayKitty.
 * GiveawayKitty accepts only owned, common, non-exploring cats that match those conditions, moves
 * each one onto the visiting-quest list and saves that list. Progress is the given count over the
 * target. The requirement text is the plural term with its count, character, personality and
 * interest tags filled in.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Creates quests asking the player to send cats away to a character for a while; a cat given
/// away leaves the collection and comes back when the giveaway time is up.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/KittyGiveaway", fileName = "KittyGiveawayQuestFactory.asset")]
public class KittyGiveawayQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        // Returns null when no tier covers the current level; KittyQuestManager.GenerateQuest then
        // drops this factory and tries another.
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new KittyGiveawayQuest();
        // This must run before Configure, because it sets the tier that Configure draws the target
        // from. It also sets the factory's quest giver, which Configure replaces only when its
        // type is None.
        CommonConfigure(quest);
        quest.Configure(QuestRequirements, conditions);
        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        // FindFactory pairs this type check with the id match when it looks up a saved quest's
        // factory.
        return quest is KittyGiveawayQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        // These are exactly the two condition types Configure reads; it ignores any other type.
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait,
            KittyQuest.KittyQuestCondition.ConditionType.CatInterests
        };
    }

    [System.Serializable]
    public class KittyGiveawayQuest : KittyQuest, KittyQuest.IPersonalityConditioned, KittyQuest.ICatInterestConditioned
    {
        /// <summary>
        /// Saved through Newtonsoft with the quest; Progress is computed from it.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private int catsGiven;
        /// <summary>
        /// Null or empty means no personality restriction in IsCatValid and no {personality}
        /// replacement.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private string personalityTrait;
        [SerializeField]
        [JsonProperty]
        private string catInterest;

        [JsonIgnore]
        public string PersonalityTrait { get { return personalityTrait; } }

        [JsonIgnore]
        public string CatInterest { get { return catInterest; } }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1.0f;
                }
                // Example: 3 cats given of 4 gives 0.75, and a fifth gift still shows 1.
                return Mathf.Clamp01((float)catsGiven / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName { get { return ClassQuestName(GetType().Name); } }

        [JsonIgnore]
        public override string QuestHelperInfo { get { return ClassQuestHelperInfo(GetType().Name); } }

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Random.Range with ints excludes the max, so RequiredMin 2 and RequiredMax 5 give 2
            // to 4. The Max keeps the target at least 1, so Progress has a nonzero divisor.
            NumberRequired = Mathf.Max(1, UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax));
            catsGiven = 0;
            // A later condition of the same type overwrites an earlier one.
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuestCondition.ConditionType.PersonalityTrait:
                        personalityTrait = ProcessCondition(conditions[i]).Value;
                        break;
                    case KittyQuestCondition.ConditionType.CatInterests:
                        catInterest = ProcessCondition(conditions[i]).Value;
                        break;
                }
            }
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
            // Skipped when the condition is unset, so the tag is left as the term wrote it.
            if (!string.IsNullOrEmpty(personalityTrait))
            {
                ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
            }
            if (!string.IsNullOrEmpty(catInterest))
            {
                ReplaceRequirementStringTag("{interest}", KittyManager.Instance.TranslateTrait(catInterest));
            }
        }

        /// <summary>
        /// Only common cats the player owns and that are not away exploring can be given away.
        /// </summary>
        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            if (kitty == null || !kitty.owned || kitty.exploring || kitty.rarity != KittyController.Rarity.Common)
            {
                return false;
            }
            // Compared by exact string equality with the cat's personalities field.
            if (!string.IsNullOrEmpty(personalityTrait) && kitty.personalities != personalityTrait)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(catInterest) && kitty.interests != catInterest)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The cat leaves the collection onto the visiting-quest list with its start time; the house
        /// returns it once the giveaway duration has passed.
        /// </summary>
        public void GiveawayKitty(CustomKittyAttributes kitty)
        {
            // An invalid cat is ignored and the count does not change.
            if (!IsCatValid(kitty))
            {
                return;
            }
            // The start time is what the return timing is measured from. The save runs after both
            // the list add and the removal, so the stored visiting list includes this cat.
            kitty.giveawayStart = DateTime.Now;
            PlayerKitties.Instance.KittiesOnVisitingQuests.Add(kitty);
            PlayerKitties.Instance.RemoveCatFromCollection(kitty);
            PlayerKitties.Instance.SaveVisitingQuestCats();
            catsGiven++;
            // Runs after the count is raised, so progress listeners see the new value.
            DataChanged();
        }

        public override string[] GetConditionalStrings()
        {
            return null;
        }
    }
}
