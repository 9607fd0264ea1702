using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TorvaRa;
using TorvaRa.Quests;
using UnityEngine;

/// <summary>
/// Runs the player's quest slots: slot 0 holds tutorial and quick quests, slot 1 character and story
/// quests. Quests, pending quests and the blackboard are saved in prefs; after the tutorial an empty
/// slot is refilled once its timer has run out.
/// </summary>
public class KittyQuestManager : BetterSingleton<KittyQuestManager>, QuestSystem.IStorageAdapter
{
    private const string questsPrefsKey = "KittyQuestManager_Quests";
    private const string pendingQuestsPrefsKey = "KittyQuestManager_PendingQuests";
    private const string blackboardPrefsKey = "KittyQuestManager_Blackboard";
    private const string nextQuestTimePrefsKey = "KittyQuestManager_NextQuestTime_";
    private const string postFtuQuestsEnabledPrefsKey = "KittyQuestManager_PostFtuQuestsEnabled";
    private const string totalQuestsCompletedPrefsKey = "KittyQuestManager_TotalQuestsCompleted";

    public const long QUICK_QUEST_SLOT = 0;
    public const long CHARACTER_QUEST_SLOT = 1;

    [SerializeField]
    private List<KittyQuestFactory> quickQuestFactories = new List<KittyQuestFactory>();
    [SerializeField]
    private List<KittyQuestFactory> characterQuestFactories = new List<KittyQuestFactory>();
    [SerializeField]
    [Tooltip("Minutes an empty slot waits after a claim before a new quest is given.")]
    private float minutesBetweenQuests = 5f;

    private QuestSystem quests;
    private ObservablePrefBool postFtuQuestsEnabled;
    private ObservablePrefInt totalQuestsCompleted;
    private readonly ObservablePrefDictionary<ObservablePrefDateTime, DateTime> nextQuestTimes =
        new ObservablePrefDictionary<ObservablePrefDateTime, DateTime>(nextQuestTimePrefsKey);
    private Dictionary<long, KittyQuest> pendingQuests = new Dictionary<long, KittyQuest>();
    private Blackboard questBlackboard;
    private StoryChainController storyChains;

    public QuestSystem Quests { get { return quests; } }
    public ObservablePrefInt TotalQuestsCompleted { get { return totalQuestsCompleted; } }
    public Blackboard QuestBlackboard { get { return questBlackboard; } }

    public bool PostFtuQuestsEnabled
    {
        get { return postFtuQuestsEnabled.Value; }
        set { postFtuQuestsEnabled.Value = value; }
    }

    /// <summary>
    /// Character quests (and so story quests) live in slot 1, every other class in slot 0.
    /// </summary>
    public static long GetQuestSlotID(KittyQuest.QuestClasses questClass)
    {
        return questClass == KittyQuest.QuestClasses.Character ? CHARACTER_QUEST_SLOT : QUICK_QUEST_SLOT;
    }

    protected override void Initialize()
    {
        base.Initialize();
        postFtuQuestsEnabled = new ObservablePrefBool(postFtuQuestsEnabledPrefsKey, false);
        totalQuestsCompleted = new ObservablePrefInt(totalQuestsCompletedPrefsKey, 0);
        questBlackboard = new Blackboard(blackboardPrefsKey);
        quests = new QuestSystem(this, -1, false);
        pendingQuests = LoadSavedQuests(pendingQuestsPrefsKey);
    }

    /// <summary>
    /// Saved quests are loaded once every manager has registered, since loading hooks them to the
    /// house, items and exploration.
    /// </summary>
    private void Start()
    {
        quests.LoadQuestData();
    }

    private void Update()
    {
        FillSlot(QUICK_QUEST_SLOT, quickQuestFactories);
        FillSlot(CHARACTER_QUEST_SLOT, characterQuestFactories);
    }

    /// <summary>
    /// An empty slot takes its pending quest first; otherwise, once its timer is up, the next story
    /// link, and after the tutorial a new quest from the slot's factories.
    /// </summary>
    private void FillSlot(long slot, List<KittyQuestFactory> factories)
    {
        if (quests.GetQuest(slot) != null)
        {
            return;
        }
        KittyQuest pending;
        if (pendingQuests.TryGetValue(slot, out pending))
        {
            pendingQuests.Remove(slot);
            SavePendingQuests();
            quests.StartQuest(pending, slot);
            quests.SaveQuestData();
            return;
        }
        if (DateTime.Now < nextQuestTimes[slot.ToString()].Value)
        {
            return;
        }
        if (slot == StoryChainController.QUEST_ID && storyChains == null)
        {
            storyChains = FindObjectOfType<StoryChainController>();
        }
        StoryChainController chains = slot == StoryChainController.QUEST_ID ? storyChains : null;
        bool storyChainActive = chains != null && chains.Initialized && chains.StoryChainActive;
        if (!PostFtuQuestsEnabled && !storyChainActive)
        {
            return;
        }
        SetNextQuestTime(slot);
        if (chains != null && chains.Initialized && chains.TryStartNextStoryChain())
        {
            chains.TriggerMessage(() => { });
            quests.SaveQuestData();
            return;
        }
        if (storyChainActive)
        {
            return;
        }
        KittyQuest quest = GenerateQuest(factories);
        if (quest != null)
        {
            quests.StartQuest(quest, slot);
            quests.SaveQuestData();
        }
    }

    private KittyQuest GenerateQuest(List<KittyQuestFactory> factories)
    {
        List<KittyQuestFactory> available = new List<KittyQuestFactory>();
        foreach (var factory in factories)
        {
            if (factory != null && factory.CanGenerateQuest())
            {
                available.Add(factory);
            }
        }
        while (available.Count > 0)
        {
            KittyQuestFactory factory = available.RandomItem();
            KittyQuest quest = factory.GenerateQuest();
            if (quest != null)
            {
                return quest;
            }
            available.Remove(factory);
        }
        return null;
    }

    private void SetNextQuestTime(long slot)
    {
        nextQuestTimes[slot.ToString()].Value = DateTime.Now.AddMinutes(minutesBetweenQuests);
    }

    public string TimeUntilNextQuest(int slot)
    {
        TimeSpan remaining = nextQuestTimes[slot.ToString()].Value - DateTime.Now;
        if (remaining < TimeSpan.Zero)
        {
            remaining = TimeSpan.Zero;
        }
        return Utils.Date.TimeFormat(remaining);
    }

    public void TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger trigger)
    {
        FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(trigger);
    }

    public T GetFirstActiveQuestOfType<T>() where T : class
    {
        foreach (var pair in quests)
        {
            T quest = pair.Value as T;
            if (quest != null)
            {
                return quest;
            }
        }
        return null;
    }

    public List<T> GetAllActiveQuestsOfType<T>() where T : class
    {
        List<T> result = new List<T>();
        foreach (var pair in quests)
        {
            T quest = pair.Value as T;
            if (quest != null)
            {
                result.Add(quest);
            }
        }
        return result;
    }

    public bool AnyQuestsReadyToClaim()
    {
        foreach (var pair in quests)
        {
            if (pair.Value != null && pair.Value.IsComplete)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Claims a complete quest: the quest's pre-claim step and reward dialogue run first, then the
    /// quest ends as complete, which grants its rewards from the given screen position.
    /// </summary>
    public void ClaimQuest(long slot, Vector3 screenPosition)
    {
        KittyQuest quest = quests.GetQuest(slot) as KittyQuest;
        if (quest == null || !quest.IsComplete)
        {
            return;
        }
        quest.ProcessPreClaim(completeClaim =>
        {
            if (!completeClaim)
            {
                return;
            }
            quest.ProcessClaimMessage(() =>
            {
                if (quests.GetQuest(slot) != quest)
                {
                    return;
                }
                KittyQuest.particleStormOrigin = screenPosition;
                totalQuestsCompleted.Value++;
                SetNextQuestTime(slot);
                quests.CompleteQuest(slot);
                quests.SaveQuestData();
            });
        });
    }

    /// <summary>
    /// Pays the quest's skip cost and drops it without rewards; the slot may be refilled at once.
    /// </summary>
    public void SkipQuest(long slot)
    {
        KittyQuest quest = quests.GetQuest(slot) as KittyQuest;
        if (quest == null)
        {
            return;
        }
        // Skips are paid in gems, as the details popup checks before calling this.
        if (!PlayerCurrency.Instance.SpendGems(quest.Tier.SkipCost.amount, "QuestSkip_" + quest.QuestTitle, quest.QuestClass.ToString()))
        {
            return;
        }
        quest.SendSkipAnalytics();
        nextQuestTimes[slot.ToString()].Value = DateTime.Now;
        quests.RemoveQuest(slot, false);
        quests.SaveQuestData();
    }

    /// <summary>
    /// Ends the quest in the slot as not complete, with no cost and no skip report.
    /// </summary>
    public void CancelWithoutSkipping(long slot = QUICK_QUEST_SLOT)
    {
        quests.RemoveQuest(slot, false);
        quests.SaveQuestData();
    }

    /// <summary>
    /// The quest starts in its own slot as soon as that slot is empty.
    /// </summary>
    public void SetPendingQuest(KittyQuest quest)
    {
        if (quest == null)
        {
            return;
        }
        pendingQuests[quest.QuestSlotID] = quest;
        SavePendingQuests();
    }

    /// <summary>
    /// -1 clears the pending quests of every slot.
    /// </summary>
    public void ClearPending(long slot = -1)
    {
        if (slot == -1)
        {
            pendingQuests.Clear();
        }
        else
        {
            pendingQuests.Remove(slot);
        }
        SavePendingQuests();
    }

    /// <summary>
    /// Called by a quest whenever its progress or data changes.
    /// </summary>
    public void OnQuestDataChanged(bool requiresSave)
    {
        if (requiresSave)
        {
            quests.SaveQuestData();
        }
        if (AnyQuestsReadyToClaim() && StoryMomentManager.Instance != null)
        {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.QuestComplete);
        }
        QuestPopupPanel panel = PanelManager.Instance != null ? PanelManager.Instance.GetPanel<QuestPopupPanel>() : null;
        if (panel != null && panel.QuestPopupCells != null)
        {
            panel.RefreshProgress();
        }
    }

    #region Storage
    [Serializable]
    private class SavedQuest
    {
        public long id;
        public string type;
        public string data;
    }

    public void SaveQuests(Dictionary<long, IQuest> activeQuests)
    {
        MKPlayerPrefs.SetString(questsPrefsKey, SerializeQuests(activeQuests));
    }

    public Dictionary<long, IQuest> LoadQuests()
    {
        Dictionary<long, IQuest> result = new Dictionary<long, IQuest>();
        foreach (var pair in LoadSavedQuests(questsPrefsKey))
        {
            result.Add(pair.Key, pair.Value);
        }
        return result;
    }

    private void SavePendingQuests()
    {
        Dictionary<long, IQuest> pending = new Dictionary<long, IQuest>();
        foreach (var pair in pendingQuests)
        {
            pending.Add(pair.Key, pair.Value);
        }
        MKPlayerPrefs.SetString(pendingQuestsPrefsKey, SerializeQuests(pending));
    }

    private static string SerializeQuests(Dictionary<long, IQuest> questsToSave)
    {
        List<SavedQuest> saved = new List<SavedQuest>();
        foreach (var pair in questsToSave)
        {
            if (pair.Value == null)
            {
                continue;
            }
            saved.Add(new SavedQuest()
            {
                id = pair.Key,
                type = pair.Value.GetType().FullName,
                data = JsonConvert.SerializeObject(pair.Value)
            });
        }
        return JsonConvert.SerializeObject(saved);
    }

    /// <summary>
    /// Only quest classes of the game are read back; an entry naming any other type is skipped.
    /// </summary>
    private static Dictionary<long, KittyQuest> LoadSavedQuests(string prefsKey)
    {
        Dictionary<long, KittyQuest> result = new Dictionary<long, KittyQuest>();
        string json = MKPlayerPrefs.GetString(prefsKey, string.Empty);
        if (string.IsNullOrEmpty(json))
        {
            return result;
        }
        List<SavedQuest> saved = JsonConvert.DeserializeObject<List<SavedQuest>>(json);
        if (saved == null)
        {
            return result;
        }
        foreach (var entry in saved)
        {
            Type type = typeof(KittyQuest).Assembly.GetType(entry.type);
            if (type == null || !typeof(KittyQuest).IsAssignableFrom(type))
            {
                MKLog.LogError("Unknown quest type in save: " + entry.type);
                continue;
            }
            KittyQuest quest = JsonConvert.DeserializeObject(entry.data, type) as KittyQuest;
            if (quest != null)
            {
                result[entry.id] = quest;
            }
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Small saved key/value store quests use to pass values on, such as the last cat that
    /// completed one.
    /// </summary>
    public class Blackboard
    {
        private readonly string prefsKey;
        private Dictionary<string, string> values;

        public Blackboard(string prefsKey)
        {
            this.prefsKey = prefsKey;
            string json = MKPlayerPrefs.GetString(prefsKey, string.Empty);
            values = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            if (values == null)
            {
                values = new Dictionary<string, string>();
            }
        }

        public string TryReadFromBlackboard(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public void WriteToBlackboard(string key, string value)
        {
            values[key] = value;
            MKPlayerPrefs.SetString(prefsKey, JsonConvert.SerializeObject(values));
        }
    }
}
