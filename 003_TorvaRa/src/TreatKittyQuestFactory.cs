/*
 * Factory asset that builds TreatKittyQuest, which counts treats given to a kitty until
 * NumberRequired is reached. Configure draws a random target from the tier range and takes an
 * optional Cat condition. The quest listens to either onTreatGiven or onTreatAnimationComplete,
 * chosen by the completeTreatAnim flag copied from the factory. It subscribes on start or load and
 * unsubscribes on end. CanGenerateQuest also refuses when a Cat condition names a kitty the player
 * doesn't have.
 */
using System.Collections.Generic;
using TorvaRa.Quests;
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/TreatFeed", fileName = "TreatKittyQuestFactory.asset")]
public class TreatKittyQuestFactory : KittyQuestFactory
{
    [System.Serializable]
    public class TreatKittyQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        private int treatsFed;

        /// <summary>
        /// Written on each counted treat, and copied into assignedCat on load when assignedCat is
        /// empty.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private string catID;

        /// <summary>
        /// Saved with the quest so that, after a load, both subscribe and unsubscribe pick the same
        /// event.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private bool completeTreatAnim;

        public TreatKittyQuest() : base() { }

        public void Configure(bool completeTreatAnim, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions) {
            this.completeTreatAnim = completeTreatAnim;

            // Drawn once here; the saved quest keeps the chosen count.
            NumberRequired = Random.Range(tier.RequiredMin, tier.RequiredMax);
            treatsFed = 0;

            for (int i = 0; i < conditions.Length; ++i) {
                switch (conditions[i].Type) {
                    case KittyQuestCondition.ConditionType.Cat:
                        // The condition passes through ProcessCondition first; with several Cat
                        // conditions, the last one wins.
                        assignedCat = ProcessCondition(conditions[i]).Value;
                        break;
                }  
            }

            GenerateRequirementTerm(questRequirements);
        }

        [JsonIgnore]
        public override float Progress {
            get {
                if (forceComplete)
                    return 1f;
                // For example, 2 treats of 5 required gives 0.4; extra treats are clamped to 1.
                return Mathf.Clamp01(((float)treatsFed / (float)NumberRequired));
            }
        }

        [JsonIgnore]
        public override string QuestName => ClassQuestName(GetType().Name);

        [JsonIgnore]
        public override string QuestHelperInfo => ClassQuestHelperInfo(GetType().Name);

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters) {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();

            // GetKitty must find the assigned cat, since its Name fills the {cat} tag.
            if (!string.IsNullOrEmpty(assignedCat))
                ReplaceRequirementStringTag("{cat}", PlayerKitties.Instance.GetKitty(assignedCat).Name);
        }

        public override void OnStartQuest() {
            base.OnStartQuest();
            SubscribeToPhotoEvents();
        }

        public override void OnQuestLoaded() {
            base.OnQuestLoaded();

            // Backwards compatibility for quests saved before we used 'assignedCat'
            if (string.IsNullOrEmpty(assignedCat) && !string.IsNullOrEmpty(catID))
                assignedCat = catID;

            SubscribeToPhotoEvents();
        }

        /// <summary>
        /// Unsubscribes from whichever event completeTreatAnim selected at subscription time.
        /// </summary>
        public override void OnEndQuest(bool wasCompleted) {
            if (completeTreatAnim)
                KittyController.onTreatAnimationComplete -= TreatTrigger;
            else
                KittyController.onTreatGiven -= TreatTrigger;
            base.OnEndQuest(wasCompleted);
        }

        /// <summary>
        /// Removing before adding keeps one subscription even if both start and load run.
        /// </summary>
        private void SubscribeToPhotoEvents() {
            if (completeTreatAnim) {
                KittyController.onTreatAnimationComplete -= TreatTrigger;
                KittyController.onTreatAnimationComplete += TreatTrigger;
            }
            else {
                KittyController.onTreatGiven -= TreatTrigger;
                KittyController.onTreatGiven += TreatTrigger;
            }
        }

        private void TreatTrigger(KittyController kitty) {
            if (kitty == null)
                return;
            // An empty assignedCat accepts treats to any cat; otherwise only the matching catId
            // counts.
            if (string.IsNullOrEmpty(assignedCat) || kitty.Attributes.catId == assignedCat) {
                // Record our catId afterwards, in case we had a random requirement and needed to replace the assignedCat
                catID = assignedCat;

                ++treatsFed;
                DataChanged();
            }
        }

        /// <summary>
        /// Returns the assigned cat's ID, or an empty array when there is none.
        /// </summary>
        public override string[] GetConditionalStrings() {
            List<string> conditionalStrings = new List<string>();
            
            if (!string.IsNullOrEmpty(assignedCat))
                conditionalStrings.Add(assignedCat);

            return conditionalStrings.ToArray();
        }
    }



    /// <summary>
    /// Copied into each generated quest to choose its trigger event.
    /// </summary>
    [SerializeField] private bool completeTreatAnim;

    public override KittyQuest GenerateQuest() {
        // Check if we're allowed to generate a quest
        if (!CanGenerateQuest())
            return null;

        TreatKittyQuest treatQuest = new TreatKittyQuest();

        CommonConfigure(treatQuest);
        treatQuest.Configure(completeTreatAnim, QuestRequirements, conditions);

        return treatQuest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest) {
        return quest is TreatKittyQuest;
    }

    public override bool CanGenerateQuest(int playerLevel = -1) {
        if (!base.CanGenerateQuest(playerLevel))
            return false;

        for (int i = 0; i < conditions.Length; ++i) {
            switch(conditions[i].Type) {
                case KittyQuest.KittyQuestCondition.ConditionType.Cat:
                    // A Cat condition with an empty value passes; a named cat must exist in the
                    // player's kitties.
                    if (!string.IsNullOrEmpty(conditions[i].Value) && PlayerKitties.Instance.GetKitty(conditions[i].Value) == null)
                        return false;
                    break;
            }
        }
        return true;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes() {
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.Cat };
    }
}
