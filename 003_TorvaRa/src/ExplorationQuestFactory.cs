/*
 * Generates and tracks quests that require cats to complete explorations. A quest may be
 * restricted to one assigned cat, one location, a personality trait or an interest. Configure
 * resolves those conditions, filling an empty location from the quest giver's home or from a
 * random non-island location. It may also reassign the quest giver to the assigned cat or to the
 * character found at the location. Counting has two phases: ExplorationManager's start event adds
 * a matching cat to trackedCats, and its end event counts a return only for a tracked cat, then
 * removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/ExplorationQuest", fileName = "ExplorationQuestFactory.asset")]
public class ExplorationQuestFactory : KittyQuestFactory
{
    [SerializeField]
    bool allowCharacterFlavour = true;
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }
        var q = new ExplorationQuest();
        CommonConfigure(q);
        q.Configure(QuestRequirements, allowCharacterFlavour, conditions);
        return q;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is ExplorationQuest;
    }

    /// <summary>
    /// A Character-class quest is refused when the player owns exactly one cat, because that cat
    /// would have to leave on the exploration.
    /// </summary>
    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if (base.CanGenerateQuest(playerLevel) == false)
            return false;
        if(BetterSingleton<PlayerKitties>.Instance.CatCollection.Count == 1 && QuestClass == KittyQuest.QuestClasses.Character)
        {
            //this kitty is the only one, can't send it on an exploration quest if given by a character.
            return false;
        }
        return true;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Cat,
            KittyQuest.KittyQuestCondition.ConditionType.Location,
            KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait,
            KittyQuest.KittyQuestCondition.ConditionType.CatInterests
        };
    }

    [System.Serializable]
    public class ExplorationQuest : KittyQuest, KittyQuest.IPersonalityConditioned, KittyQuest.ICatInterestConditioned
    {
        [SerializeField]
        [JsonProperty]
        string locationID;//will be skipped if blank. Must match a LocationItem ID
        [SerializeField]
        [JsonProperty]
        string personalityTrait;
        [SerializeField]
        [JsonProperty]
        string catInterest;
        [SerializeField]
        [JsonProperty]
        int exploreCount;
        /// <summary>
        /// Cats that left on a matching exploration and have not yet returned. It is saved, so
        /// trips already under way still count after a load.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        List<string> trackedCats;
        /// <summary>
        /// Last cat whose return was counted. OnEndQuest writes it to the blackboard.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        string completingCat;

        [JsonIgnore]
        public string LocationID
        {
            get
            {
                return locationID;
            }
        }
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
                return Mathf.Clamp01((float)exploreCount / NumberRequired);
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
            // Picks the helper text key by precedence: personality first, then interest, then the
            // default. A quest with both filters shows only the personality hint.
            get
            {
                if (string.IsNullOrEmpty(personalityTrait) == false)
                {
                    return ClassQuestHelperInfo(GetType().Name + "/Personality", KittyManager.Instance.TranslateTrait(personalityTrait));
                }
                if (string.IsNullOrEmpty(catInterest) == false)
                {
                    return ClassQuestHelperInfo(GetType().Name + "/Interest", KittyManager.Instance.TranslateTrait(catInterest));
                }
                return ClassQuestHelperInfo(GetType().Name + "/Default");
            }
        }



        public void Configure(PluralStringTerm questRequirements, bool allowCharacterFlavour, params KittyQuestCondition[] conditions)
        {
            // Forces at least one exploration. With RequiredMin 0 and RequiredMax 1, Random.Range
            // returns 0, which is raised to 1.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            // Resets tracking so a newly configured quest starts with no cats in flight.
            trackedCats = new List<string>();
            exploreCount = 0;
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuest.KittyQuestCondition.ConditionType.Cat:
                        assignedCat = ProcessCondition(conditions[i], false).Value;
                        break;
                    case KittyQuest.KittyQuestCondition.ConditionType.Location:
                        locationID = conditions[i].Value;
                        // An empty location condition is resolved here rather than meaning "any
                        // location". This reads QuestGiver as it stands when Configure is entered,
                        // before the reassignment further down.
                        if (string.IsNullOrEmpty(locationID))
                        {
                            if (QuestGiver.type == QuestGiverItem.QuestGiverType.Character)
                            {
                                var character = CharacterManager.GetCharacter(QuestGiver.identifier);
                                if (character != null)
                                {
                                    //if given by a character, select an island that the character is on.
                                    locationID = character.Location;
                                }
                                else
                                {
                                    Debug.LogError($"Unable to find character with quest giver name: {QuestGiver.identifier}");
                                }
                            }
                            else
                            {
                                //if not given by a character, don't select an Island as the mandated explore location.
                                var locationStrings = new List<string>();
                                // Keeps only inventory locations that are not IslandLocationItem,
                                // so quests without a character giver never require an island.
                                foreach (var locationString in LocationInventory.Instance.GetItems())
                                {
                                    var bodyOfWater = LocationManager.Instance.GetLocationWithName(locationString) as IslandLocationItem;
                                    if (bodyOfWater == null)
                                    {
                                        locationStrings.Add(locationString);
                                    }
                                }
                                locationID = locationStrings.RandomItem();
                            }
                        }
                        break;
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

            // For Character-class quests, an assigned cat becomes the giver. Otherwise the
            // character found at locationID becomes the giver, and the giver is left unchanged if
            // none is found.
            if (questClass == QuestClasses.Character)
            {
                if(string.IsNullOrEmpty(assignedCat) == false)
                {
                    QuestGiver = new QuestGiverItem()
                    {
                        identifier = assignedCat,
                        type = QuestGiverItem.QuestGiverType.Cat
                    };
                }
                else
                {
                    if (string.IsNullOrEmpty(locationID) == false)
                    {
                        var actualCharacter = CharacterManager.GetCharacterWithLocationID(locationID);
                        if (actualCharacter != null)
                        {
                            //actual character was on the location
                            QuestGiver = new QuestGiverItem()
                            {
                                identifier = actualCharacter.ID,
                                type = QuestGiverItem.QuestGiverType.Character
                            };

                        }
                        else
                        {
                            Debug.LogError("Unable to Character");

                        }
                    }
                }
                
            }
            // An assigned cat overrides the tier count, so a single return completes the quest.
            if(string.IsNullOrEmpty(assignedCat) == false)
            {
                NumberRequired = 1; //only need to explore one
            }

            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // Configure calls this with no extra parameters. Any call with parameters only logs
            // and leaves requirementString unchanged.
            if (parameters == null || parameters.Length == 0)
            {
                requirementString = pluralStringTerm.GetTerm(NumberRequired);
                ReplaceCountAndCharacterTags();
                if (string.IsNullOrEmpty(assignedCat) == false)
                {
                    var kitty = BetterSingleton<PlayerKitties>.Instance.GetKitty(assignedCat);
                    if (kitty != null)
                    {
                        ReplaceRequirementStringTag("{cat}", kitty.Name);
                    }
                    else
                    {
                        // If the assigned cat is not in the collection, its raw ID fills the tag
                        // so the text still renders.
                        ReplaceRequirementStringTag("{cat}", assignedCat);
                        Debug.LogError($"Unable to locate cat:'{assignedCat}' cat count: {BetterSingleton<PlayerKitties>.Instance.CatCollection.Count}");
                    }
                }
                if (string.IsNullOrEmpty(locationID) == false)
                {
                    // The location tag receives the raw locationID, not a translated name.
                    ReplaceRequirementStringTag("{location}", locationID);
                }
                if (string.IsNullOrEmpty(personalityTrait) == false)
                {
                    ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
                }
                if (string.IsNullOrEmpty(catInterest) == false)
                {
                    ReplaceRequirementStringTag("{interest}", KittyManager.Instance.TranslateTrait(catInterest));
                }
            }
            else
            {
                TorvaRa.MKLog.LogError("Requirement String Not Set", "purple");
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
        /// Writes the completing cat before detaching and before the base end logic. Unlike the
        /// other quests here, it reaches the quest manager through BetterSingleton.
        /// </summary>
        public override void OnEndQuest(bool wasCompleted)
        {
            BetterSingleton<KittyQuestManager>.Instance.QuestBlackboard.WriteToBlackboard(BLACKBOARD_LAST_CAT_KEY, completingCat);
            ExplorationManager.Instance.onCatExplorationStart -= OnCatExplore;
            ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
            base.OnEndQuest(wasCompleted);
        }

        /// <summary>
        /// Detaching before attaching keeps one handler per event when both OnStartQuest and
        /// OnQuestLoaded run.
        /// </summary>
        void SubscribeToEvents()
        {
            ExplorationManager.Instance.onCatExplorationStart -= OnCatExplore;
            ExplorationManager.Instance.onCatExplorationStart += OnCatExplore;

            ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
            ExplorationManager.Instance.onCatExplorationEnd += OnCatReturn;
        }

        /// <summary>
        /// Only cats recorded by OnCatExplore count. A cat that left before the quest started is
        /// never tracked, so its return is ignored. The location is not rechecked on return.
        /// </summary>
        void OnCatReturn(CustomKittyAttributes kitty, LocationItem location)
        {
            if(trackedCats != null && IsCatTracked(kitty.catId))
            {
                completingCat = kitty.catId;
                trackedCats.Remove(kitty.catId);
                exploreCount++;
                DataChanged();
            }
        }
        /// <summary>
        /// Null arguments are logged and ignored. A cat that passes every filter is tracked, and
        /// the change is saved through DataChanged.
        /// </summary>
        void OnCatExplore(CustomKittyAttributes kitty, LocationItem location)
        {
            if (location == null)
            {
                Debug.LogError("OnCatExplore call made with null location.");
                return;
            }

            if(kitty == null)
            {
                Debug.LogError("OnCatExplore call made with null kitty.");
                return;
            }
            if (CheckLocationAndCat(kitty, location))
            {
                AddTrackedCat(kitty.catId);
                DataChanged();
            }
        }

        /// <summary>
        /// An empty assignedCat or locationID means no restriction. Example: locationID "A" with no
        /// cat or trait filters accepts any owned cat leaving for location A.
        /// </summary>
        bool CheckLocationAndCat(CustomKittyAttributes kitty, LocationItem location)
        {
            bool catValid = string.IsNullOrEmpty(assignedCat) || kitty.catId == assignedCat;
            bool traitsValid = IsCatValid(kitty);
            bool locationsValid = string.IsNullOrEmpty(locationID) || location.Id == locationID;
            return catValid && locationsValid && traitsValid;
        }

        /// <summary>
        /// Returns the assigned cat and location when a cat is assigned, otherwise the location
        /// alone, which may be null or empty.
        /// </summary>
        public override string[] GetConditionalStrings()
        {
            if (string.IsNullOrEmpty(assignedCat) == false)
            {
                return new string[]
            {
                assignedCat,
                locationID
            };
            }
            else
            {
                return new string[]
            {
                locationID
            };
            }
        }

        /// <summary>
        /// Creates the list on demand, in case it is null, for example when loaded data lacked it.
        /// </summary>
        void AddTrackedCat(string catId)
        {
            if (trackedCats == null)
            {
                trackedCats = new List<string>();
            }
            trackedCats.Add(catId);
            
        }

        public bool IsCatTracked(string catId)
        {
            if (trackedCats != null)
            {
                return trackedCats.Contains(catId);
            }
            return false;
        }
        /// <summary>
        /// Besides the filters, the cat must be owned. The assigned cat, trait and interest each
        /// use exact string equality and are skipped when empty.
        /// </summary>
        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            if (kitty == null || kitty.owned == false)
            {
                return false;
            }
            //if specific cat required, validate against cat
            if (string.IsNullOrEmpty(assignedCat) == false)
            {
                if (kitty.catId != assignedCat)
                {
                    return false;
                }
            }

            //if personality valid
            if (string.IsNullOrEmpty(personalityTrait) == false)
            {
                if(kitty.personalities != personalityTrait)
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
