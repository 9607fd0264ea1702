using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using TorvaRa;
using TorvaRa.Quests;
using Newtonsoft.Json;

[Serializable]
public abstract class KittyQuest : IQuest
{
    public static Vector3? particleStormOrigin;

    public enum QuestClasses
    {
        FTU,
        Quick,
        Character,
        Daily
    }

    [JsonProperty] [SerializeField] protected QuestClasses questClass;
    [SerializeField] [JsonProperty] protected string questTitle;
    [SerializeField] [JsonProperty] protected QuestGiverItem questGiver;
    [SerializeField] [JsonProperty] protected int numberRequired;

    [JsonProperty] [Tooltip("This stores Terms for later translation")] [SerializeField] protected string requirementString;

    [JsonProperty]
    private string questFactoryID;

    [SerializeField] [JsonProperty] protected string assignedCat;
    [SerializeField] [JsonProperty] protected KittyQuestTier tier;

    private Dictionary<string, string> requirementStringKeywordReplacements;

    public KittyQuestSkippable.Skippable CanSkipOnClaim;

    [JsonIgnore]
    public string QuestFactoryID { get { return questFactoryID; } }
    [JsonIgnore]
    public bool HasQuestFactoryID { get { return !string.IsNullOrEmpty(questFactoryID); } }

    [JsonIgnore]
    public string GeneratedQuestID { get { return questClass.ToString () + questTitle; } }

    [JsonProperty]
    [SerializeField]
    protected int levelQuestAcquired = -1;

    [JsonProperty]
    [SerializeField] 
    protected int questPlayerAgeOnStart;

    [JsonProperty] [SerializeField] protected int questPlayerSessionCountOnStart;

    [JsonProperty]
    [SerializeField]
    protected bool forceComplete;

    [SerializeField] [JsonProperty] private bool seen;

    #region Properties
    [JsonIgnore]
    KittyQuestFactory originalFactory;
    protected KittyQuestFactory OriginalFactory { get { return originalFactory; } }

    [JsonIgnore]
    public QuestClasses QuestClass { get { return questClass; } set { questClass = value; } }

    [JsonIgnore]
    public string QuestTitle { get { return questTitle; } }

    [JsonIgnore]
    public QuestGiverItem QuestGiver { get { return questGiver; } set { questGiver = value; } }

    [JsonIgnore]
    public int NumberRequired { get { return numberRequired; } set { numberRequired = value; } }

    [JsonIgnore]
    public string RequirementString { get { return PostTranslationFixes (DoKeywordReplacement (Translation.Get (requirementString))); } }

    Dictionary<string, string> RequirementStringKeywordReplacements
    {
        get
        {
            if (requirementStringKeywordReplacements == null)
            {
                requirementStringKeywordReplacements = new Dictionary<string, string> ();
            }
            return requirementStringKeywordReplacements;
        }
    }

    [JsonIgnore]
    public DialogueComponent GetDialogueFromRequirementString
    {
        get
        {
            var result = new DialogueComponent ();
            result.text = RequirementString;
            result.term = RequirementTerm;
            if (RequirementStringKeywordReplacements.Count > 0)
            {
                var replacements = new List<Translation.KeyWordReplacement> ();
                foreach (var replacement in RequirementStringKeywordReplacements)
                {
                    replacements.Add (new Translation.KeyWordReplacement ()
                    {
                        key = replacement.Key,
                        value = replacement.Value
                    }
                    );
                }
                if (replacements != null && replacements.Count > 0)
                {
                    result.AddKeywords (replacements.ToArray ());
                }
            }
            else
            {
                Debug.LogError ("No keyword replacements");
            }
            return result;
        }
    }

    // all overidden quests can have extra app keywords {HERE} which can be translated after the fact
    protected void AddKeywordReplacement(string key, string value)
    {
        if (!RequirementStringKeywordReplacements.ContainsKey(key))
            RequirementStringKeywordReplacements.Add (key, value);
    }

    protected string DoKeywordReplacement(string stringToModify)
    {
        string result = stringToModify;
        foreach (var pair in RequirementStringKeywordReplacements)
        {
            if (!string.IsNullOrEmpty (pair.Value))
            {
                result = result.Replace (pair.Key, pair.Value);
            }
        }
        return result;
    }

    string PostTranslationFixes(string stringToFix)
    {
        string edit = stringToFix;
        bool inStoryChain = this.questClass == QuestClasses.Character && StoryChainController.Instance != null && StoryChainController.Instance.StoryChainActive;
        if (inStoryChain)
        {
            if (this.questTitle.Equals("ParkingLotPatchUp_4") && edit.StartsWith("Donate 100"))
            {
                edit = edit.Replace("100", "10");
            }
        }
        return edit;
    }

    [JsonIgnore]
    public string RequirementTerm { get { return requirementString; } }

    [JsonIgnore]
    public string AssignedCat { get { return assignedCat; } }

    [JsonIgnore]
    public KittyQuestTier Tier { get { return tier; } }


    [JsonIgnore]
    public bool ForceComplete
    {
        get
        {
            return forceComplete;
        }
        set
        {
            forceComplete = value;
            DataChanged ();
        }
    }

    [JsonIgnore]
    public bool Seen
    {
        get
        {
            return seen;
        }
        set
        {
            if(seen != value)
            {
                seen = value;
                DataChanged();
            }
        }
    }

    [JsonIgnore]
    public long QuestSlotID { get { return KittyQuestManager.GetQuestSlotID (this.QuestClass); } }

    [JsonIgnore]
    public abstract float Progress { get; }

    [JsonIgnore]
    public abstract string QuestName { get; }

    [JsonIgnore]
    public abstract string QuestHelperInfo { get; }

    [JsonIgnore]
    public virtual bool IsComplete { get { return Progress >= 1; } }
    #endregion

    #region Structs for data and Enums
    public delegate void PreClaimDelegate(bool completeClaim);

    [Serializable]
    public struct QuestGiverItem
    {
        public enum QuestGiverType
        {
            None,
            Character,
            Cat
        }

        public QuestGiverType type;
        public string identifier;

        public QuestGiverItem (QuestGiverType type, string identifier)
        {
            this.type = type;
            this.identifier = identifier;
        }

        public static QuestGiverItem NONE = new QuestGiverItem () 
        {
            type = QuestGiverType.None,
            identifier = string.Empty
        };
    }
    [Serializable]
    public struct KittyQuestCondition
    {
        public enum ConditionType
        {
            None,
            Hardware,
            Cat,
            Colour,
            Character,
            Furniture,
            Room,
            Location,
            PersonalityTrait,
            FurnitureCategory,
            CatInterests
        }

        [SerializeField, JsonProperty] ConditionType type;
        [JsonIgnore] public ConditionType Type { get { return type; } set { type = value; } }
        [SerializeField, JsonProperty] string value;
        [JsonIgnore] public string Value { get { return value; } set { this.value = value; } }
    }
    
    public struct KittyQuestSkippable
    {
        public enum Skippable
        {
            None,
            SkipOnClaim,
            DoNotSkipOnClaim
        }

        [SerializeField, JsonProperty] Skippable type;
        [JsonIgnore] public Skippable Type { get { return type; } }
    }
    [Serializable]
    public struct KittyQuestTier
    {
        
        [Serializable]
        public struct Skip
        {
            public Reward.CurrencyTypes type;
            public string itemId;
            public int amount;
        }
        [SerializeField, JsonProperty] int minLevel;
        [JsonIgnore] public int MinLevel { get { return minLevel; } }
        [SerializeField, JsonProperty] int maxLevel;
        [JsonIgnore] public int MaxLevel { get { return maxLevel; } }
        [SerializeField, JsonProperty] int requiredMin;
        [JsonIgnore] public int RequiredMin { get { return requiredMin; } }
        [SerializeField, JsonProperty] int requiredMax;
        [JsonIgnore] public int RequiredMax { get { return requiredMax; } }
        [SerializeField, JsonProperty] Skip skipCost;
        [JsonIgnore] public Skip SkipCost { get { return skipCost; } }
        [SerializeField, JsonProperty] Reward reward;
        [JsonIgnore] public Reward Reward { get { return reward; } }

        public void PrepareRewards()
        {
            reward = reward.Clone ();
            for (int i = 0; i < reward.Rewards.Count; i++)
            {
                var quest = reward.Rewards [i];
                switch (quest.type)
                {
                    case Reward.CurrencyTypes.Hardware:
                        var item = reward.Rewards [i];
                        item.itemId = Reward.QuestReward.GetRandomHardwareItem ();
                        reward.Rewards [i] = item;
                        break;
                }
            }
        }
    }

    #endregion

    public static QuestGiverItem GetRandomQuestGiver(bool allowCats = true, bool allowCharacters = true)
    {
        List<QuestGiverItem> available = new List<QuestGiverItem> ();
        if(allowCharacters)
        {
            var characters = GetAvailableQuestCharacters ();
            foreach (var character in characters)
            {
                available.Add(new QuestGiverItem(QuestGiverItem.QuestGiverType.Character, character.ID));
            }
        }
        if(allowCats)
        {
            foreach(var cat in PlayerKitties.Instance.CatCollectionInHouse)
            {
                available.Add (new QuestGiverItem(QuestGiverItem.QuestGiverType.Cat, cat.catId));
            }
        }

        #if UNITY_EDITOR
        if (!CheatEngine.RequirementsBypassedForTesting)
        #endif
        {
            if (!MainRoomsUnlocked() && StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                return ChooseNonSpecialQuestGiver(available);
            }
        }

        return available.RandomItem ();

    }

    protected static bool MainRoomsUnlocked()
    {
        return HouseController.Instance.GetRenovatedRoom (HouseController.Instance.LivingRoomR01Identifier) &&
        HouseController.Instance.GetRenovatedRoom (HouseController.Instance.MasterBedroomR02Identifier) &&
        HouseController.Instance.GetRenovatedRoom (HouseController.Instance.TerracedGardenFY02Identifier) &&
        HouseController.Instance.GetRenovatedRoom (HouseController.Instance.BallroomR04Identifier);
    }

    protected static QuestGiverItem ChooseNonSpecialQuestGiver(List<QuestGiverItem> questGivers)
    {
        CustomKittyAttributes catToCheck = null;

        //check if any cats we're trying to get quests from are heroes, and remove them from the list. 
        for (int i = questGivers.Count -1; i >= 0 ; i--)
        {
            if (questGivers [i].type == QuestGiverItem.QuestGiverType.Cat)
            {
                catToCheck = PlayerKitties.Instance.CatCollection.SingleOrDefault (x => x.catId == questGivers [i].identifier);
                if (catToCheck == null || catToCheck.rarity == KittyController.Rarity.Hero)
                {
                    questGivers.RemoveAt (i);
                }
            }
        }

        //finally if theres any left, pick one
        if (questGivers.Count > 0)
        {
            return questGivers.RandomItem ();
        }
        else
        {
            //and if none left, just return none 
            return new QuestGiverItem ()
            {
                type = QuestGiverItem.QuestGiverType.None,
                identifier = null
            };
        }
    }

    #region All Important Configuration Stuff 
    private static List<CharacterItem> GetAvailableQuestCharacters()
    {
        List<string> locations = LocationInventory.Instance.GetItems ();
        if(locations == null)
            return null;
        
        List<CharacterItem> charactersAvailable = new List<CharacterItem> ();
        
        foreach (string location in locations)
        {
            var character = CharacterManager.GetCharacter (x => x.Location == location);
            if(character != null)
            {
                charactersAvailable.Add (character);
            }
        }
        
        return charactersAvailable;
    }

    public void CommonConfigure (QuestClasses questClass, string questTitle, 
        KittyQuestTier tier, KittyQuestSkippable.Skippable canSkipOnClaim, string questFactoryID, int levelQuestAcquired)
    {
        this.questFactoryID = questFactoryID;
        this.seen = false;
        this.levelQuestAcquired = levelQuestAcquired;
        this.tier = tier;
        this.questClass = questClass;
        this.questTitle = questTitle;
        this.requirementString = "[REQUIREMENT STRING NOT SET]";
        this.CanSkipOnClaim = canSkipOnClaim;
        this.tier.PrepareRewards ();
    }

    public virtual void OnStartQuest()
    {
        if (this.QuestClass == QuestClasses.Character)
        {
            if (this.QuestGiver.type == QuestGiverItem.QuestGiverType.None)
            {
                Debug.LogError ("Character quest not assigned a Questgiver! " + this.GetType ().Name);
            }
        }
        this.questPlayerAgeOnStart = MKAnalytics.SessionManager.DaysPlayed;
        this.questPlayerSessionCountOnStart = MKAnalytics.SessionManager.SessionCount;
    }

    public virtual void OnQuestLoaded()
    {
        GenerateQuestData ();
    }

    void GenerateQuestData()
    {
        originalFactory = KittyQuestFactory.FindFactory (this);

		if (GenerateRequirementString() && CustomConfiguration())
		{
            #if UNITY_TVOS
            if(QuestValidation(originalFactory))
            #endif
            {
				if (!LoadTierDataFromFactory())
				{
					Debug.Log ("failed to Load Tier Data From Factory. Using Quest Save Data.");
				}
            }
		}
        else
        {
            MKLog.LogError("Quest Generation Unsuccessful, consider replacing quest", "purple");
        }

    }

    public bool QuestValidation(KittyQuestFactory quest)
    {
        if (quest == null)
            return false;

		foreach (var condition in quest.Conditions)
		{
            Debug.LogErrorFormat ("{0}: {1}", condition.Type, condition.Value);
			if (condition.Type == KittyQuestCondition.ConditionType.Furniture && !string.IsNullOrEmpty (condition.Value))
			{
				var item = ItemManager.Instance.ShopItems.FirstOrDefault (x => x.ItemId == condition.Value);
                if(item != null && item.IsSpecialEventItem)
				{
					Debug.LogErrorFormat ("NEED TO RESET QUEST");
					return false;
				}
			}
		}
        return true;
    }


    protected abstract void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters);

    public abstract string[] GetConditionalStrings();


    protected virtual bool GenerateRequirementString()
    {
        if (originalFactory == null)
            return false;
            
        this.GenerateRequirementTerm (originalFactory.QuestRequirements);

        if (string.IsNullOrEmpty (requirementString))
            return false;
        
        return true;
    }

    protected bool CustomConfiguration()
    {
        if (originalFactory == null)
            return false;
            
        bool result = CustomConfigurationTerms(originalFactory.GetCustomConfigurationParameters);

        return result;
    }

    protected virtual bool CustomConfigurationTerms(params object[] parameters)
    {
        return true;
    }

    protected bool LoadTierDataFromFactory()
    {
        if (originalFactory == null)
            return false;
        if (levelQuestAcquired <= -1)
            return false;

		var oldTier = this.tier; 
		this.tier = originalFactory.GetTier (levelQuestAcquired);

		for (int i = 0; i < tier.Reward.Rewards.Count; i++)
		{
			var item = tier.Reward.Rewards [i];
			if(i < oldTier.Reward.Rewards.Count)
			{
				if (item.type == Reward.CurrencyTypes.Hardware)
					item.itemId = oldTier.Reward.Rewards [i].itemId;
			}
			else
			{
				if(item.type == Reward.CurrencyTypes.Hardware)
					item.itemId = Reward.QuestReward.GetRandomHardwareItem ();
			}
			tier.Reward.Rewards [i] = item;
		}


        return true;
    }


    public virtual void OnEndQuest (bool wasCompleted)
    {
        if(wasCompleted)
        {
            if (particleStormOrigin == null)
            {
                particleStormOrigin = new Vector3 (Screen.width, Screen.height, 0) * 0.5f;
            }
			for (int i = 0; i < this.tier.Reward.Rewards.Count; i++)
			{
				this.tier.Reward.Claim (i, particleStormOrigin.Value);
			}
            particleStormOrigin = null;
            SendCompleteAnalytics();
        }
    }

    protected KittyQuestCondition ProcessCondition(KittyQuestCondition condition, bool allowQuestGiverValue = false)
    {
        switch (condition.Type)
        {
            
            case KittyQuestCondition.ConditionType.Cat:
                if(condition.Value == BLACKBOARD_LAST_CAT_KEY)
                {
                    condition.Value = KittyQuestManager.Instance.QuestBlackboard.TryReadFromBlackboard (BLACKBOARD_LAST_CAT_KEY);
                }
                if (string.IsNullOrEmpty (condition.Value))
                {
                    if (QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.Cat)
                    {
                        condition.Value = this.QuestGiver.identifier;
                    }
                    else
                    {
                        var availableCats = PlayerKitties.Instance.GetCollectionWithRarity (KittyController.Rarity.Common, false, true);
                        if (availableCats != null && availableCats.Count > 0)
                        {
                            condition.Value = availableCats.RandomItem ().catId;
                        }
                    }
                }
                break;
            case KittyQuestCondition.ConditionType.Furniture:
                if(string.IsNullOrEmpty(condition.Value))
                {
                    List<ShopItem> availableItems = new List<ShopItem> ();
                    if (!string.IsNullOrEmpty (assignedCat))
                    {

                        var cat = PlayerKitties.Instance.CatCollectionInHouse.SingleOrDefault (x => x.catId == assignedCat);
                        if (cat != null)
                        {
                            var room = HouseController.Instance.GetRoom (cat.roomNumber);
                            if (room != null)
                            {
                                foreach (var furnitureItem in room.RoomFurniture.LoadedItems)
                                {
                                    availableItems.Add(furnitureItem.Data);
                                }
                            }
                        }
                    }

                    if (availableItems.Count == 0)
                    {
                        availableItems = ItemManager.Instance.AllPurchasableItems ();
                    }

                    if (availableItems.Count > 0)
                    {
                        condition.Value = availableItems.RandomItem ().ItemId;
                    }
                }
                break;
            case KittyQuestCondition.ConditionType.PersonalityTrait:
                if (string.IsNullOrEmpty (condition.Value))
                {
                    List<CustomKittyAttributes> availableItems = new List<CustomKittyAttributes> ();
                    foreach (var cat in PlayerKitties.Instance.CatCollectionInHouse)
                    {
                        if (cat.rarity == KittyController.Rarity.Common)
                        {
                            availableItems.Add (cat);
                        }
                    }
                    if (availableItems.Count > 0)
                    {
                        condition.Value = availableItems.RandomItem ().personalities;
                    }
                }
                break;
            case KittyQuestCondition.ConditionType.CatInterests:
                if (string.IsNullOrEmpty (condition.Value))
                {
                    List<CustomKittyAttributes> availableItems = new List<CustomKittyAttributes> ();
                    foreach (var cat in PlayerKitties.Instance.CatCollectionInHouse)
                    {
                        if (cat.rarity == KittyController.Rarity.Common)
                        {
                            availableItems.Add (cat);
                        }
                    }
                    if (availableItems.Count > 0)
                    {
                        condition.Value = availableItems.RandomItem ().interests;
                    }
                }
                break;
}
return condition;
}

public virtual void ProcessPreClaim(PreClaimDelegate onComplete)
{
    onComplete.Invoke (true);
}

public void ProcessClaimMessage(DialoguePanel.DialogueCompleteDelegate onComplete)
{
    if (QuestGiver.type == QuestGiverItem.QuestGiverType.Character && this.tier.Reward.RewardDialogue.HasText)
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel> ();
        CharacterItem item = CharacterManager.GetCharacter (questGiver.identifier);
        if (item != null)
        {
            panel.ShowDialogue (item.DialogueCharacter, tier.Reward.RewardDialogue, onComplete);
        }
    }
    else
    {
        onComplete.Invoke ();
    }
}

protected void DataChanged(bool requiresSave = true)
{
    KittyQuestManager.Instance.OnQuestDataChanged (requiresSave);
}

protected void ReplaceRequirementStringTag(string tag, string value, bool updateName = false, string oldName = null)
{
    if (!string.IsNullOrEmpty (requirementString))
    {
        this.AddKeywordReplacement (tag, value);

        if (updateName && oldName != null)
        {
            this.AddKeywordReplacement (oldName, value);
        }
    }
}

public void ReplaceCountAndCharacterTags(CustomKittyAttributes attributes = null, bool catNameUpdate = false, string oldName = null)
{
    this.ReplaceRequirementStringTag ("{count}", NumberRequired.ToString());
    if (QuestGiver.type == QuestGiverItem.QuestGiverType.Cat)
    {
        CustomKittyAttributes cat = PlayerKitties.Instance.GetKitty (this.QuestGiver.identifier);
        if (cat == null)
        {
            var kitty = KittyManager.Instance.Kitties.FirstOrDefault(x => x.Attributes.catId ==this.QuestGiver.identifier);
            if (kitty != null)
            {
                cat = kitty.Attributes;
            }
        }

        if (cat != null)
        {
            this.ReplaceRequirementStringTag ("{character}", cat.Name);
            this.ReplaceRequirementStringTag ("{characterShort}", GetQuestGiverShortName (cat.Name));
        }
        if(catNameUpdate)
        {
            this.ReplaceRequirementStringTag ("{character}", attributes.Name, true, oldName);
            this.ReplaceRequirementStringTag ("{characterShort}", GetQuestGiverShortName (attributes.Name), true, oldName);
            this.DataChanged ();
        }
    }
    else if (QuestGiver.type == QuestGiverItem.QuestGiverType.Character)
    {
        var item = CharacterManager.GetCharacter (questGiver.identifier);
        if (item != null)
        {
            this.ReplaceRequirementStringTag ("{character}", item.Name);
            this.ReplaceRequirementStringTag ("{characterShort}", GetQuestGiverShortName (item.Name));
        }
    }
}

protected string GetQuestGiverShortName(string displayName)
{
    switch (QuestGiver.type)
    {
        case QuestGiverItem.QuestGiverType.None:
        default:
            return string.Empty;
        case QuestGiverItem.QuestGiverType.Cat:
            return displayName;
        case QuestGiverItem.QuestGiverType.Character:
            if (displayName.StartsWith ("Mayor"))
                return displayName;
            else
                return displayName.Split (' ')[0];
    }
}

public const string BLACKBOARD_LAST_CAT_KEY = "LastQuestCat";

protected string ClassQuestName (string className)
{
    return Translation.Get ("QuestFactory/{0}/QuestName", className);
}

protected string ClassQuestHelperInfo(string className, params object[] parameters)
{
    if (parameters == null || parameters.Length == 0)
    {
        return Translation.Get ("QuestFactory/{0}/QuestHelperInfo", className);
    }
    else
    {
        return string.Format (Translation.Get ("QuestFactory/{0}/QuestHelperInfo", className), parameters);
    }
}


[JsonIgnore]
public bool ShowNotification
{
    get
    {
        var result = true;
        if (Seen == true)
        {
            result = this.IsComplete == result;
        }
        return result;
    }
}
protected string GetDonationMessageTerm(string className)
{
    return Translation.Get ("QuestFactory/{0}/Donate/Message", className);
}
protected string GetDeficitMessageTerm(string className)
{
    return Translation.Get ("QuestFactory/{0}/Deficit/Message", className);
}

#endregion

#region Analytics

public void SendCompleteAnalytics()
{
    int ageDays = MKAnalytics.SessionManager.DaysPlayed - this.questPlayerAgeOnStart;
    int ageSessions = MKAnalytics.SessionManager.SessionCount - this.questPlayerSessionCountOnStart;
    var properties = new Dictionary<string, object>
    {
        { "quest_age_days", ageDays },
        { "quest_age_sessions", ageSessions },
        { "quest_type", QuestClass.ToString () },
        { "quest_name", QuestTitle },
        { "total_quests_completed", KittyQuestManager.Instance.TotalQuestsCompleted.Value }
    };
    TorvaRa.MKAnalytics.ReportKittyEvent ("quest_complete", properties);
}

public void SendSkipAnalytics()
{
    int ageDays = MKAnalytics.SessionManager.DaysPlayed - this.questPlayerAgeOnStart;
    int ageSessions = MKAnalytics.SessionManager.SessionCount - this.questPlayerSessionCountOnStart;
    var properties = new Dictionary<string, object>
    {
        { "quest_type", QuestClass.ToString () },
        { "quest_name", QuestTitle },
        { "player_level", PlayerLevel.Instance.Level.Value },
        { "quest_age_days", ageDays },
        { "quest_age_sessions", ageSessions }
    };
    TorvaRa.MKAnalytics.ReportKittyEvent ("quest_skipped", properties);
}

#endregion

#region Condition Interfaces
public interface IPersonalityConditioned
{
    string PersonalityTrait { get; }
    bool IsCatValid(CustomKittyAttributes kitty);
}

public interface ICatInterestConditioned
{
    string CatInterest { get; }
    bool IsCatValid (CustomKittyAttributes kitty);
}
#endregion
}
