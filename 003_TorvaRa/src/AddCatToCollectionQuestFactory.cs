/*
 * Generates and tracks quests that require adding a number of cats to the collection. A quest may
 * accept only cats with a given personality trait or interest. The factory runs CommonConfigure
 * and then the quest's Configure, which picks the required count from the tier and reads the trait
 * and interest conditions. While active, the quest listens to the static onCatAddedToCollection
 * events of four UI sources and counts each cat that passes IsCatValid. It records the last such
 * cat so OnEndQuest can write it to the quest blackboard.
 */
using UnityEngine;
using Newtonsoft.Json;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/AddCatToCollection", fileName = "AddCatToCollectionQuestFactory.asset")]
public class AddCatToCollectionQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }
        var q = new AddCatToCollectionQuest();
        CommonConfigure(q);
        q.Configure(QuestRequirements, conditions);
        return q;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is AddCatToCollectionQuest;
    }

    /// <summary>
    /// Only these two condition types are read by Configure; others are ignored there.
    /// </summary>
    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait,
            KittyQuest.KittyQuestCondition.ConditionType.CatInterests
        };
    }

    [System.Serializable]
    public class AddCatToCollectionQuest : KittyQuest, KittyQuest.IPersonalityConditioned, KittyQuest.ICatInterestConditioned
    {
        /// <summary>
        /// Saved count of qualifying cats. It can exceed numberRequired, since Progress clamps the
        /// ratio.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private int catsAdded;
        [SerializeField]
        [JsonProperty]
        private string personalityTrait;
        [SerializeField]
        [JsonProperty]
        private string catInterest;
        /// <summary>
        /// ID of the most recent qualifying cat. OnEndQuest writes it to the blackboard even if it
        /// is still null.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private string completingCat;

        [JsonIgnore]
        public string PersonalityTrait
        {
            get
            {
                return personalityTrait;
            }
        }
        [JsonIgnore]
        public string CatInterest
        {
            get
            {
                return catInterest;
            }
        }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete == true)
                {
                    return 1.0f;
                }
                // Example: 2 of 3 cats added gives 0.667. A fourth addition still reports 1.0
                // because of the clamp.
                return Mathf.Clamp01((float)catsAdded / numberRequired);
            }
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


        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Unity's integer Random.Range excludes the maximum. With RequiredMin 2 and
            // RequiredMax 5 the count is 2, 3 or 4, and equal bounds yield that bound.
            NumberRequired = Random.Range(tier.RequiredMin, tier.RequiredMax);

            for (int i = 0; i < conditions.Length; i++)
            {
                // When a type repeats, the last condition of that type wins. An unset trait or
                // interest stays null and means no filter.
                switch (conditions[i].Type)
                {
                    case KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait:
                        personalityTrait = ProcessCondition(conditions[i], false).Value;
                        break;
                    case KittyQuest.KittyQuestCondition.ConditionType.CatInterests:
                        catInterest = ProcessCondition(conditions[i], false).Value;
                        break;
                    default:
                        break;
                }
            }
            GenerateRequirementTerm(questRequirements);

        }

        /// <summary>
        /// Both the personality and the interest are translated through TranslateTrait before
        /// replacing their tags. A tag whose filter is empty is left untouched.
        /// </summary>
        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
            if (string.IsNullOrEmpty(personalityTrait) == false)
            {
                ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
            }
            if (string.IsNullOrEmpty(catInterest) == false)
            {
                ReplaceRequirementStringTag("{interest}", KittyManager.Instance.TranslateTrait(catInterest));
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
        /// Runs the base end logic first, then stores the completing cat. It then detaches from all
        /// four event sources that SubscribeToEvents attached to.
        /// </summary>
        public override void OnEndQuest(bool wasCompleted)
        {
            base.OnEndQuest(wasCompleted);
            KittyQuestManager.Instance.QuestBlackboard.WriteToBlackboard(BLACKBOARD_LAST_CAT_KEY, completingCat);
            //unsubscribe from all cat adding events.
            ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
            UnlockSpecialPanel.onCatAddedToCollection -= OnCatAddedToCollection;
            NewCatPanel.onCatAddedToCollection -= OnCatAddedToCollection;
            RoomCountPopup.onCatAddedToCollection -= OnCatAddedToCollection;
        }

        /// <summary>
        /// Each source is first detached and then attached. A quest that is started and later
        /// loaded, or loaded twice, therefore still receives each event once.
        /// </summary>
        void SubscribeToEvents()
        {
            ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
            ProfilePanel.onCatAddedToCollection += OnCatAddedToCollection;
            UnlockSpecialPanel.onCatAddedToCollection -= OnCatAddedToCollection;
            UnlockSpecialPanel.onCatAddedToCollection += OnCatAddedToCollection;
            NewCatPanel.onCatAddedToCollection -= OnCatAddedToCollection;
            NewCatPanel.onCatAddedToCollection += OnCatAddedToCollection;
            RoomCountPopup.onCatAddedToCollection -= OnCatAddedToCollection;
            RoomCountPopup.onCatAddedToCollection += OnCatAddedToCollection;
        }

        /// <summary>
        /// The event may come from any of the four panels. Each qualifying cat increments the count
        /// once per event and becomes the completing cat.
        /// </summary>
        void OnCatAddedToCollection(CustomKittyAttributes kitty)
        {
            if (IsCatValid(kitty))
            {
                completingCat = kitty.catId;
                catsAdded++;
                DataChanged();
            }
        }

        public override string[] GetConditionalStrings()
        {
            return null;
        }

        /// <summary>
        /// Returns false for null. An empty trait or interest accepts any value. A set one must
        /// equal the cat's field exactly, using ordinal, case-sensitive string comparison. Example:
        /// trait set and interest empty, so only the trait is checked.
        /// </summary>
        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            if (kitty == null)
            {
                return false;
            }
            //if personality valid
            if (string.IsNullOrEmpty(personalityTrait) == false)
            {
                if (kitty.personalities != personalityTrait)
                {
                    return false;
                }
            }
            //if interest is valid
            if (string.IsNullOrEmpty(catInterest) == false)
            {
                if (kitty.interests != catInterest)
                {
                    return false;
                }
            }
            return true;//if valid, then true
        }
    }
}
