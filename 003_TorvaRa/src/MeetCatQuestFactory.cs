/*
 * Builds quests that count the cats the player meets, either any cat or one named cat.
 * GenerateQuest creates a MeetCatQuest, applies the shared factory setup and then Configure, which
 * picks the target count and any named cat. At run time the static NewCatMet passes each met cat
 * to every active quest of this type, and CatMet counts it only when no cat is named or the ids
 * match. Progress is then the count divided by the target.
 */
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Creates quests that count new cats the player meets and takes in, optionally one named cat.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/MeetCat", fileName = "MeetCatQuestFactory.asset")]
public class MeetCatQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        // When the factory cannot make a quest it returns null, so callers must handle a null
        // quest.
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new MeetCatQuest();
        // The shared setup runs before Configure, because Configure reads tier to roll the target.
        CommonConfigure(quest);
        quest.Configure(QuestRequirements, conditions);
        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is MeetCatQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Cat
        };
    }

    [System.Serializable]
    public class MeetCatQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        private int catsMet;

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1.0f;
                }
                // The ratio is clamped, so extra cats still read as done: 2 of 3 gives about 0.67,
                // and 4 of 3 gives 1.
                return Mathf.Clamp01((float)catsMet / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName { get { return ClassQuestName(GetType().Name); } }

        [JsonIgnore]
        public override string QuestHelperInfo { get { return ClassQuestHelperInfo(GetType().Name); } }

        /// <summary>
        /// A named cat is met once, so the target drops to 1 for it.
        /// </summary>
        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // The rolled target is kept at 1 or more, so Progress never divides by zero.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            catsMet = 0;
            // Each Cat condition with a value overwrites the previous one, so the last such
            // condition names the cat.
            for (int i = 0; i < conditions.Length; i++)
            {
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Cat && !string.IsNullOrEmpty(conditions[i].Value))
                {
                    assignedCat = conditions[i].Value;
                    NumberRequired = 1;
                }
            }
            // The requirement text is built last, so the plural form matches the final
            // NumberRequired.
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // The plural form is chosen by count, for example the singular form when a named cat
            // sets the target to 1.
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
            if (!string.IsNullOrEmpty(assignedCat))
            {
                var kitty = KittyManager.Instance.GetKittyAttributesWithId(assignedCat);
                // The cat's display name goes in when KittyManager knows the id; otherwise the raw
                // id is shown.
                ReplaceRequirementStringTag("{cat}", kitty != null ? kitty.Name : assignedCat);
            }
        }

        void CatMet(CustomKittyAttributes kitty)
        {
            // A named-cat quest ignores every other cat. A quest with no named cat counts each cat
            // passed in.
            if (!string.IsNullOrEmpty(assignedCat) && kitty.catId != assignedCat)
            {
                return;
            }
            catsMet++;
            // DataChanged runs only after the count has changed.
            DataChanged();
        }

        /// <summary>
        /// Counts the cat on every active meet-cat quest.
        /// </summary>
        public static void NewCatMet(CustomKittyAttributes kitty)
        {
            // Without a cat or a quest manager there is nothing to count, so the call does
            // nothing.
            if (kitty == null || KittyQuestManager.Instance == null)
            {
                return;
            }
            foreach (var quest in KittyQuestManager.Instance.GetAllActiveQuestsOfType<MeetCatQuest>())
            {
                quest.CatMet(kitty);
            }
        }

        public override string[] GetConditionalStrings()
        {
            // Returns null, not an empty array, when no cat is named.
            if (string.IsNullOrEmpty(assignedCat))
            {
                return null;
            }
            return new string[] { assignedCat };
        }
    }
}
