using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A story told as a chain of character quests: each link's quest runs in the story quest slot
/// after its dialogue, and finishing the last link grants the chain's reward.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/StoryChain", fileName = "StoryChain.asset")]
public class StoryChain : ScriptableObject
{
    [Serializable]
    public class StoryLink
    {
        public KittyQuestFactory quest;
        public DialoguePanel.DialogueCharacters character;
        public DialogueComponent[] dialogue;
        [Tooltip("Term of the line that sums up this link in the story overview.")]
        public string summaryTerm;
    }

    [Serializable]
    public class StoryChainReward
    {
        public ShopFurnitureItem furniture;
    }

    [SerializeField]
    private string id;
    [SerializeField]
    private string displayName;
    [SerializeField]
    private int minLevel;
    [SerializeField]
    [Tooltip("Off for stories that only start when something starts them explicitly.")]
    private bool canTriggerNaturally = true;
    [SerializeField]
    private List<StoryLink> storyLinks = new List<StoryLink>();
    [SerializeField]
    private StoryChainReward reward = new StoryChainReward();

    public string ID { get { return id; } }
    public string DisplayName { get { return Translation.Get(displayName); } }
    public int MinLevel { get { return minLevel; } }
    public bool CanTriggerNaturally { get { return canTriggerNaturally; } }
    public List<StoryLink> StoryLinks { get { return storyLinks; } }
    public int ChainLength { get { return storyLinks.Count; } }
    public StoryChainReward Reward { get { return reward; } }

    /// <summary>
    /// A chain runs once the player reaches its level and every link has a quest.
    /// </summary>
    public bool CanRunStoryChain()
    {
        if (PlayerLevel.Instance.Level.Value < minLevel || storyLinks.Count == 0)
        {
            return false;
        }
        foreach (var link in storyLinks)
        {
            if (link == null || link.quest == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the quest of the given link in the story quest slot; false when there is no such
    /// link or its factory gives no quest.
    /// </summary>
    public bool StartStoryStage(int stage)
    {
        if (stage < 0 || stage >= storyLinks.Count || storyLinks[stage].quest == null)
        {
            return false;
        }
        KittyQuest quest = storyLinks[stage].quest.GenerateQuest();
        if (quest == null)
        {
            return false;
        }
        return KittyQuestManager.Instance.Quests.StartQuest(quest, StoryChainController.QUEST_ID) != -1;
    }

    public void TriggerDialogue(int stage, DialoguePanel.DialogueCompleteDelegate onComplete)
    {
        if (stage < 0 || stage >= storyLinks.Count || storyLinks[stage].dialogue == null || storyLinks[stage].dialogue.Length == 0)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(storyLinks[stage].character, storyLinks[stage].dialogue, onComplete);
    }

    /// <summary>
    /// Silently the furniture is just owned; otherwise the unlock panel shows it and records it.
    /// </summary>
    public void RewardForCompletion(bool silently)
    {
        if (reward.furniture == null)
        {
            return;
        }
        if (silently)
        {
            if (!ItemManager.Instance.GetItemOwned(reward.furniture))
            {
                ItemManager.Instance.SetItemOwned(reward.furniture, 1, false);
            }
            return;
        }
        UnlockSpecialPanel unlockSpecialPanel = Instantiate<UnlockSpecialPanel>(PanelManager.Instance.GetPanel<UnlockSpecialPanel>(), PanelManager.Instance.ScalarParent);
        if (unlockSpecialPanel != null)
        {
            unlockSpecialPanel.ConfigureShopItem(reward.furniture, StoryMomentManager.Instance.AllTutorialGroupsCompleted(), questReward: true);
            unlockSpecialPanel.Show();
        }
    }

    /// <summary>
    /// True when a link's quest asks for the findable furniture.
    /// </summary>
    public bool ChainContainsFindable(ShopFurnitureItem findable)
    {
        foreach (var link in storyLinks)
        {
            AcquireFurnitureQuestFactory factory = link.quest as AcquireFurnitureQuestFactory;
            if (factory != null && factory.HasFurnitureCondition(findable.ItemId))
            {
                return true;
            }
        }
        return false;
    }
}
