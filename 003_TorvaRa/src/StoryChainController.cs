/*
 * Tracks which story chain the player is on and how far through its stages. That progress is saved
 * as JSON in player prefs, and each quest stage is started in turn. Start loads the saved record,
 * sorts the chains by minimum level, restores the active chain by ID and subscribes to quest
 * endings. TryStartNextStoryChain either moves the active chain on one stage or, once the cooldown
 * since the last finished chain has passed, starts the first eligible chain in sorted order.
 * OnQuestEnded closes a chain when the story quest ends on its last stage, granting rewards and
 * stamping the cooldown time. Start must run before the members that read progress, since it stays
 * null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoryChainController : BetterSingleton<StoryChainController>
{
	/// <summary>
	/// Saved whole by JsonUtility, so only its public fields persist between sessions: the active
	/// story ID, the stage index and the completed IDs.
	/// </summary>
	[Serializable]
	public class StoryChainRecord
	{
		public const string PROGRESS_PREFS_KEY = "StoryChainController_Progress";
		public string storyID;
		public int storyStageProgress;

		public List<string> completedStories;

		/// <summary>
		/// Starts from a record with no active story and stage -1. If prefs hold non-empty JSON,
		/// the loaded record replaces that default entirely.
		/// </summary>
		public static StoryChainRecord CreateOrLoad()
		{
			StoryChainRecord record = new StoryChainRecord()
			{
				storyID = null,
				storyStageProgress = -1
			};
			string dataJson = TorvaRa.MKPlayerPrefs.GetString(PROGRESS_PREFS_KEY, string.Empty);
			if (!string.IsNullOrEmpty(dataJson))
			{
				record = JsonUtility.FromJson<StoryChainRecord>(dataJson);
			}
			return record;
		}

		/// <summary>
		/// A null story stores an empty ID, which Start reads as no chain in progress. The stage
		/// defaults to -1, and StartChain passes 0 for the first stage.
		/// </summary>
		public void SetActiveStory(StoryChain story, int forceStage = -1)
		{
			storyID = story == null ? string.Empty : story.ID;
			storyStageProgress = forceStage;
		}

		/// <summary>
		/// Creates the list on first use and adds each ID at most once, so completing a story twice
		/// leaves one entry.
		/// </summary>
		public void SetStoryComplete(StoryChain story)
		{
			if (completedStories == null)
			{
				completedStories = new List<string>();
			}
			if (!completedStories.Contains(story.ID))
			{
				completedStories.Add(story.ID);
			}
		}
		public bool StoryAlreadyCompleted(StoryChain story)
		{
			// Older saves may not have a completed stories list.
			if (completedStories == null)
			{
				return false;
			}
			return completedStories.Contains(story.ID);
		}
		/// <summary>
		/// Serializes the whole record and overwrites the previous save under the same key, so
		/// callers must save after each change they want kept.
		/// </summary>
		public void SaveToPrefs()
		{
			TorvaRa.MKPlayerPrefs.SetString(PROGRESS_PREFS_KEY, JsonUtility.ToJson(this));
		}
	}

	/// <summary>
	/// OnQuestEnded reacts only to quests ending with this ID, and the debug menu cancels the quest
	/// with this same ID.
	/// </summary>
	public const long QUEST_ID = 1;
	private StoryChainRecord progress;

	private bool lockChainStart = false;//hack job for this not triggering multiple times due to some trigger triggering twice

	/// <summary>
	/// Time the last chain finished, persisted under lastStoryChainTimePrefsKey. It defaults to
	/// DateTime.MinValue, so the first chain faces no cooldown.
	/// </summary>
	private ObservablePrefDateTime lastChainDateTime;

	/// <summary>
	/// Start removes null entries from this list and sorts it by MinLevel, so its order decides
	/// which chain starts next.
	/// </summary>
	[SerializeField]
	private List<StoryChain> allStoryChains;
	[SerializeField]
	private bool verbose;
	private StoryChain storyChain;

	private const string lastStoryChainTimePrefsKey = "StoryChains_LastChainDateTime";
	public ObservablePrefDateTime LastChainDateTime { get { return lastChainDateTime; } }

	public bool StoryChainActive { get { return storyChain != null; } }
	public string ActiveChainID { get { return storyChain == null ? null : storyChain.ID; } }
	public string ActiveChainDisplayName { get { return storyChain == null ? null : storyChain.DisplayName; } }
	public StoryChain ActiveChain { get { return storyChain; } }
	/// <summary>
	/// Reads progress, so it needs Start to have run first; Initialized reports whether it has.
	/// </summary>
	public int CurrentStage { get { return progress.storyStageProgress; } }
	public int TotalStages { get { return storyChain == null ? 0 : storyChain.ChainLength; } }
	public bool Initialized { get { return progress != null; } }

	public bool IsLastLinkActive
	{
		get
		{
			if(ActiveChain == null)
            {
				return false;
            }
			// True when the stage index is the chain's final index, e.g. stage 2 of a chain of
			// length 3.
			return progress.storyStageProgress == ActiveChain.ChainLength - 1;
        }
	}

	protected override bool DestroyGameObject
	{
		get
		{
			return true;
		}
	}

	protected override void Initialize()
	{
		base.Initialize();
	}

	private void Start()
	{
		// Sorting first means the ID lookup and the reward loop below work on the cleaned,
		// level-ordered list.
		SortStories();
		progress = StoryChainRecord.CreateOrLoad();
		lastChainDateTime = new ObservablePrefDateTime(lastStoryChainTimePrefsKey, DateTime.MinValue);
		// A null or empty saved ID means no chain was in progress when the record was saved.
		if (!string.IsNullOrEmpty(progress.storyID))
		{
			storyChain = allStoryChains.FirstOrDefault(x => x.ID == progress.storyID);
			if (storyChain == null)
			{
				if (verbose)
				{
					TorvaRa.MKLog.LogError("Failed to locate story chain of in progress story " + progress.storyID);
				}
				// Clears a saved ID that matches no current chain, so the next load does not hit
				// the same failure.
				progress.SetActiveStory(null);
				progress.SaveToPrefs();
			}
		}

		// Removing before adding keeps a single subscription even if this handler was already
		// attached.
		KittyQuestManager.Instance.Quests.onQuestEnded -= OnQuestEnded;
		KittyQuestManager.Instance.Quests.onQuestEnded += OnQuestEnded;

		//DEBUG ONLY
		DebugMenu.Instance.SetFunction("Story_Cooldown", "Reset Story Cooldown", () => {
			// Backdates the last-chain time by exactly the cooldown, so the elapsed check in
			// TryStartNextStoryChain passes at once.
			lastChainDateTime.Value = DateTime.Now.Subtract(TimeSpan.FromMinutes(PlayerDataManager.Instance.StoryData.StoryCooldownMinutes));
		});
		DebugMenu.Instance.SetFunction("Story_TryStart", "Try Start Story", () =>
		{
			TryStartNextStoryChain();
		});
		DebugMenu.Instance.SetFunction("Story_KillActive", "End Active Story", () =>
		{
			EndCurrentStory();
			KittyQuestManager.Instance.CancelWithoutSkipping(StoryChainController.QUEST_ID);
			// To make it so there's just a single second on the cooldown.
			this.lastChainDateTime.Value = DateTime.Now.Subtract(TimeSpan.FromMinutes(PlayerDataManager.Instance.StoryData.StoryCooldownMinutes).Subtract(TimeSpan.FromSeconds(1)));
		});

		// Grant the furniture reward of any already completed story that the player doesn't own yet.
		foreach (StoryChain chain in allStoryChains) {
			if (progress.StoryAlreadyCompleted(chain)) {
				if (chain.Reward.furniture != null) {
					if (!ItemManager.Instance.GetItemOwned(chain.Reward.furniture)) {
						// Giving it just one, for the purpose of owning it.
						ItemManager.Instance.SetItemOwned(chain.Reward.furniture, 1, false);
					}
				}
            }
        }
    }

    /// <summary>
    /// Plays the dialogue for the current stage of the active chain. With no active chain,
    /// onComplete is never called.
    /// </summary>
    public void TriggerMessage(DialoguePanel.DialogueCompleteDelegate onComplete)
	{
		if (storyChain != null)
		{
			storyChain.TriggerDialogue(progress.storyStageProgress, onComplete);
		}
	}

	/// <summary>
	/// Acts only on the story quest ID while a chain is active. A non-final stage that ends without
	/// completion does nothing, and the next stage waits for TryStartNextStoryChain. On the final
	/// stage the chain finishes even when wasComplete is false, because IsLastLinkActive alone
	/// passes the check.
	/// </summary>
	private void OnQuestEnded(long id, TorvaRa.Quests.IQuest quest, bool wasComplete)
	{
		if (StoryChainActive && id == QUEST_ID)
		{
			if (wasComplete || IsLastLinkActive)
			{
				if (IsLastLinkActive)
				{
					progress.SetStoryComplete(storyChain);
					storyChain.RewardForCompletion(false);

					progress.SetActiveStory(null);
					storyChain = null;
					// Stamping now starts the cooldown that TryStartNextStoryChain checks before
					// any new chain may begin.
					lastChainDateTime.Value = DateTime.Now;
					if (verbose)
					{
						TorvaRa.MKLog.Log("All story chain quests complete.", "green");
					}
					progress.SaveToPrefs();
				}
				else
				{
					if (verbose)
					{
						TorvaRa.MKLog.Log("Quest complete from story chain, but more chain links to come.", "green");
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false while the one-second lock from a fresh start holds. With a chain active, it
	/// increments the stage before starting it, and the new index is saved to prefs only when that
	/// stage starts.
	/// </summary>
	public bool TryStartNextStoryChain()
	{
		if (lockChainStart)
		{
			return false;
		}
		if (StoryChainActive)
		{
			if (verbose)
			{
				TorvaRa.MKLog.Log("Attempting to start next stage of story chain.", "green");
			}
			progress.storyStageProgress++;
			bool result = storyChain.StartStoryStage(progress.storyStageProgress);
			if (!result)
			{
				if (verbose)
				{
					TorvaRa.MKLog.LogError("Failed to start next stage of story chain.");
				}
				return false;
			}
			else
			{
				if (verbose)
				{
					TorvaRa.MKLog.Log("Started next story in chain.");
				}
				progress.SaveToPrefs();
				return true;
			}
		}
		else
		{
			// Example: with a 60-minute cooldown, a chain finished 59 minutes ago gives 59 < 60,
			// so nothing starts.
			if ((DateTime.Now - LastChainDateTime).TotalMinutes >= PlayerDataManager.Instance.StoryData.StoryCooldownMinutes)
			{
				// Scans in MinLevel order and tries only the first eligible chain. Its StartChain
				// result is returned as is, and later chains are not tried.
				for (int i = 0; i < allStoryChains.Count; i++)
				{
					//don't start stories that are currently locked (e.g. by a moment)
					//also don't start stories that are set to "MissableStory", they'll be explicitly told to start. 
					if (!progress.StoryAlreadyCompleted(allStoryChains[i]) && allStoryChains[i].CanRunStoryChain() && allStoryChains[i].CanTriggerNaturally)
					{
						bool result = StartChain(allStoryChains[i]);
						if (result)
						{
							// Blocks further calls for one real-time second after a successful
							// fresh start.
							StartCoroutine(LockChainStarting());
						}
						return result;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// WaitForSecondsRealtime times the lock in real seconds, regardless of Time.timeScale.
	/// </summary>
	private IEnumerator LockChainStarting()
	{
		lockChainStart = true;
		yield return new WaitForSecondsRealtime(1f);
		lockChainStart = false;
	}

	/// <summary>
	/// Rejects null and already completed chains. Otherwise it saves the chain as active at stage 0
	/// before starting that stage, and on failure only the in-memory reference is cleared.
	/// </summary>
	public bool StartChain(StoryChain chain)
	{
		if (chain == null)
		{
			Debug.LogError("Unable to start null story chain.");
			return false;
		}
		if (progress.StoryAlreadyCompleted(chain))
		{
			Debug.LogError("Unable to start story, story chain already complete.");
			return false;
		}
		storyChain = chain;
		progress.SetActiveStory(storyChain, 0);
		progress.SaveToPrefs();
		TorvaRa.MKLog.Log("Starting new story chain: " + storyChain.DisplayName);
		bool result = storyChain.StartStoryStage(progress.storyStageProgress);
		if (!result)
		{
			Debug.LogError("Failed to start quest for story chain.");
			storyChain = null;
		}
		return result;
	}

	/// <summary>
	/// Returns the first chain in sorted order that contains the item. It returns null unless the
	/// item is flagged both as a story quest findable and as findable.
	/// </summary>
	public StoryChain FindChainForFindable(ShopFurnitureItem findable)
	{
		if(findable.StoryQuestFindable && findable.IsFindable)
		{
			foreach(var chain in allStoryChains)
			{
				if (chain.ChainContainsFindable(findable))
				{
					return chain;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Clears the active chain in memory and in prefs without marking it complete or touching the
	/// cooldown time.
	/// </summary>
	private void EndCurrentStory()
	{
		storyChain = null;
		progress.SetActiveStory(null);
		progress.SaveToPrefs();
	}

	private void SortStories()
	{
		//removed missing stories
		for (int i = allStoryChains.Count - 1; i >= 0; i--)
		{
			// Walking from the end keeps the remaining indexes valid after each RemoveAt.
			if (allStoryChains[i] == null)
			{
				allStoryChains.RemoveAt(i);
			}
		}
		//sort by level, required when choosing the next story in the chain
		allStoryChains.Sort(delegate (StoryChain a, StoryChain b)
		{
			// List.Sort is not stable, so chains with equal MinLevel may not keep their inspector
			// order.
			return a.MinLevel.CompareTo(b.MinLevel);
		});
	}

	public bool StoryComplete(StoryChain chain)
	{
		return progress.StoryAlreadyCompleted(chain);
	}

	/// <summary>
	/// Marks the given chain complete and passes true to RewardForCompletion, then ends whichever
	/// chain is active, even if that is a different one. Unlike OnQuestEnded, it does not set the
	/// cooldown time.
	/// </summary>
	public void SilentlyComplete(StoryChain chain)
    {
		progress.SetStoryComplete(chain);
		chain.RewardForCompletion(true);
		EndCurrentStory();
    }

	/// <summary>
	/// Searches every stage of every chain and returns the first quest factory whose ID of the
	/// chosen type matches. Any other ID type matches nothing and gives null.
	/// </summary>
	public KittyQuestFactory FindQuestFactoryByID(string id, KittyQuestFactory.KittyQuestFactoryIDType idType = KittyQuestFactory.KittyQuestFactoryIDType.QuestFactoryID)
	{
		foreach (var chain in allStoryChains)
		{
			foreach (var link in chain.StoryLinks)
			{
				switch (idType)
				{
					case KittyQuestFactory.KittyQuestFactoryIDType.QuestFactoryID:
						if (link.quest.QuestFactoryID == id)
						{
							return link.quest;
						}
						break;
					case KittyQuestFactory.KittyQuestFactoryIDType.GeneratedQuestID:
						if (link.quest.GeneratedQuestID == id)
						{
							return link.quest;
						}
						break;
				}
			}
		}
		return null;
	}
}
