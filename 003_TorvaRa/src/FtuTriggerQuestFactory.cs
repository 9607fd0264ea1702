/*
 * Builds tutorial quests that count reports of one trigger. The factory's GenerateQuest returns
 * null when CanGenerateQuest refuses; otherwise it sets up the common fields, then the trigger and
 * a required count. Game code reports events through the static TriggerFTUQuestProgress, which
 * walks the active FtuTriggerQuests and adds one to each quest whose trigger matches. Reach-level
 * quests also check the player's current level on start and on load, so a level already reached
 * still counts.
 */
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Creates tutorial quests that complete when the game reports their trigger (a cat moved in, a
/// seat bought, a level reached, ...).
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/FtuTrigger", fileName = "FtuTriggerQuestFactory.asset")]
public class FtuTriggerQuestFactory : KittyQuestFactory
{
    public enum FTUQuestTrigger
    {
        MovedCatIntoHouse,
        BuySeat,
        GiveCatTreat,
        GiveBootsTreat,
        KeepsakeFound,
        HerbertFound,
        ReachLevelTwo,
        ReachLevelThree,
        ReachLevelFour
    }

    [SerializeField]
    FTUQuestTrigger trigger;

    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new FtuTriggerQuest();
        CommonConfigure(quest);
        quest.Configure(trigger, QuestRequirements, conditions);
        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is FtuTriggerQuest;
    }

    [System.Serializable]
    public class FtuTriggerQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        private FTUQuestTrigger trigger;
        [SerializeField]
        [JsonProperty]
        private int triggerCount;

        [JsonIgnore]
        public FTUQuestTrigger Trigger { get { return trigger; } }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1.0f;
                }
                // NumberRequired is at least 1, so this never divides by zero. For example, 1
                // report out of 3 required gives about 0.33.
                return Mathf.Clamp01((float)triggerCount / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName { get { return ClassQuestName(GetType().Name); } }

        [JsonIgnore]
        public override string QuestHelperInfo { get { return ClassQuestHelperInfo(GetType().Name); } }

        public void Configure(FTUQuestTrigger trigger, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            this.trigger = trigger;
            // Unity's integer Random.Range leaves out the maximum, so min 2 and max 4 give 2 or 3.
            // Max(1, ...) keeps the count from being zero.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            triggerCount = 0;
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // The term is picked by the required count and the call's extra parameters are
            // ignored; tags for count and character are then filled in.
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
        }

        public bool IsReachLevelQuest()
        {
            return trigger == FTUQuestTrigger.ReachLevelTwo || trigger == FTUQuestTrigger.ReachLevelThree || trigger == FTUQuestTrigger.ReachLevelFour;
        }

        /// <summary>
        /// A level quest started at or above its level is done at once, since the level-up that
        /// reports it has already happened.
        /// </summary>
        public override void OnStartQuest()
        {
            base.OnStartQuest();
            // If the level is already reached, triggerCount is set to NumberRequired and Progress
            // reads 1.
            CheckLevelReached();
        }

        public override void OnQuestLoaded()
        {
            base.OnQuestLoaded();
            CheckLevelReached();
        }

        void CheckLevelReached()
        {
            // Example: a ReachLevelThree quest started at level 4 passes the check and is filled
            // at once.
            int level = PlayerLevel.Instance.Level.Value;
            if ((trigger == FTUQuestTrigger.ReachLevelTwo && level >= 2) ||
                (trigger == FTUQuestTrigger.ReachLevelThree && level >= 3) ||
                (trigger == FTUQuestTrigger.ReachLevelFour && level >= 4))
            {
                // Unlike OnTrigger, this sets the count directly and does not call DataChanged.
                triggerCount = NumberRequired;
            }
        }

        void OnTrigger(FTUQuestTrigger reported)
        {
            // Reports for other triggers are ignored, and so are reports after the count reaches
            // NumberRequired, so triggerCount never goes over it.
            if (reported == trigger && triggerCount < NumberRequired)
            {
                triggerCount++;
                DataChanged();
            }
        }

        /// <summary>
        /// Counts the trigger on every active tutorial quest waiting for it.
        /// </summary>
        public static void TriggerFTUQuestProgress(FTUQuestTrigger trigger)
        {
            // With no quest manager, reports are dropped without being counted.
            if (KittyQuestManager.Instance == null)
            {
                return;
            }
            foreach (var quest in KittyQuestManager.Instance.GetAllActiveQuestsOfType<FtuTriggerQuest>())
            {
                quest.OnTrigger(trigger);
            }
        }

        public override string[] GetConditionalStrings()
        {
            // These quests have no conditional strings to report.
            return null;
        }
    }
}
