using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base asset of the quest factories: holds the quest's class, title, tiers, requirement strings
/// and conditions, and builds quests from them.
/// </summary>
public abstract class KittyQuestFactory : ScriptableObject
{
    public enum KittyQuestFactoryIDType
    {
        QuestFactoryID,
        GeneratedQuestID
    }

    /// <summary>
    /// Every factory asset that is loaded, so saved quests can find the factory they came from.
    /// </summary>
    private static readonly List<KittyQuestFactory> loadedFactories = new List<KittyQuestFactory>();

    [SerializeField]
    protected string questFactoryID;
    [SerializeField]
    protected KittyQuest.QuestClasses questClass;
    [SerializeField]
    protected string questTitle;
    [SerializeField]
    protected KittyQuest.QuestGiverItem questGiver;
    [SerializeField]
    protected KittyQuest.KittyQuestSkippable.Skippable canSkipOnClaim;
    [SerializeField]
    protected QuestStrings questStrings;
    [SerializeField]
    protected KittyQuest.KittyQuestTier[] tiers;
    [SerializeField]
    protected KittyQuest.KittyQuestCondition[] conditions = new KittyQuest.KittyQuestCondition[0];

    public string QuestFactoryID { get { return questFactoryID; } }
    public string GeneratedQuestID { get { return questClass.ToString() + questTitle; } }
    public KittyQuest.QuestClasses QuestClass { get { return questClass; } }
    public KittyQuest.KittyQuestCondition[] Conditions { get { return conditions; } }

    public PluralStringTerm QuestRequirements
    {
        get
        {
            if (questStrings == null)
            {
                return new PluralStringTerm();
            }
            return questStrings.GetQuestString();
        }
    }

    public virtual object[] GetCustomConfigurationParameters { get { return new object[0]; } }

    protected virtual void OnEnable()
    {
        if (!loadedFactories.Contains(this))
        {
            loadedFactories.Add(this);
        }
    }

    protected virtual void OnDisable()
    {
        loadedFactories.Remove(this);
    }

    public abstract KittyQuest GenerateQuest();

    public abstract bool IsQuestFromFactory(KittyQuest quest);

    public virtual KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[0];
    }

    /// <summary>
    /// A factory can generate while the player's level falls inside one of its tiers.
    /// </summary>
    public virtual bool CanGenerateQuest(int playerLevel = -1)
    {
        if (playerLevel < 0)
        {
            playerLevel = PlayerLevel.Instance.Level.Value;
        }
        if (tiers == null)
        {
            return false;
        }
        foreach (var tier in tiers)
        {
            if (playerLevel >= tier.MinLevel && playerLevel <= tier.MaxLevel)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the tier covering the level; below every tier the first one, above every tier the
    /// last one.
    /// </summary>
    public KittyQuest.KittyQuestTier GetTier(int level)
    {
        if (tiers == null || tiers.Length == 0)
        {
            return new KittyQuest.KittyQuestTier();
        }
        KittyQuest.KittyQuestTier result = tiers[0];
        foreach (var tier in tiers)
        {
            if (level >= tier.MinLevel)
            {
                result = tier;
                if (level <= tier.MaxLevel)
                {
                    break;
                }
            }
        }
        return result;
    }

    public void AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType type, string value)
    {
        for (int i = 0; i < conditions.Length; i++)
        {
            if (conditions[i].Type == type)
            {
                conditions[i].Value = value;
                return;
            }
        }
        var condition = new KittyQuest.KittyQuestCondition();
        condition.Type = type;
        condition.Value = value;
        var list = new List<KittyQuest.KittyQuestCondition>(conditions);
        list.Add(condition);
        conditions = list.ToArray();
    }

    /// <summary>
    /// Sets what every quest shares: class, title, tier for the current level, skip rule, id and
    /// the factory's quest giver.
    /// </summary>
    protected void CommonConfigure(KittyQuest quest)
    {
        int level = PlayerLevel.Instance.Level.Value;
        quest.CommonConfigure(questClass, questTitle, GetTier(level), canSkipOnClaim, questFactoryID, level);
        quest.QuestGiver = questGiver;
    }

    /// <summary>
    /// Finds the factory a quest came from, by its factory id when it has one, otherwise by its
    /// generated id.
    /// </summary>
    public static KittyQuestFactory FindFactory(KittyQuest quest)
    {
        if (quest == null)
        {
            return null;
        }
        KittyQuestFactoryIDType idType = quest.HasQuestFactoryID ? KittyQuestFactoryIDType.QuestFactoryID : KittyQuestFactoryIDType.GeneratedQuestID;
        string id = quest.HasQuestFactoryID ? quest.QuestFactoryID : quest.GeneratedQuestID;
        foreach (var factory in loadedFactories)
        {
            if (factory == null)
            {
                continue;
            }
            string factoryId = idType == KittyQuestFactoryIDType.QuestFactoryID ? factory.QuestFactoryID : factory.GeneratedQuestID;
            if (factoryId == id && factory.IsQuestFromFactory(quest))
            {
                return factory;
            }
        }
        if (StoryChainController.Instance != null)
        {
            return StoryChainController.Instance.FindQuestFactoryByID(id, idType);
        }
        return null;
    }
}
