using System;
using UnityEngine;
using System.Collections.Generic;

namespace TorvaRa.Quests
{
    /// <summary>
    /// Provides start/stop/data abstraction for simple longterm quests. 
    /// </summary>
    public class QuestSystem
    {
        /// <summary>
        /// Callback when a quest is started
        /// </summary>
        /// <param name="id">The ID</param>
        /// <param name="quest">The quest</param>
        public delegate void QuestStartDelegate(long id, IQuest quest);
        
        /// <summary>
        /// Callback when a quest is ended
        /// </summary>
        /// <param name="id">The ID</param>
        /// <param name="quest">The quest</param>
        public delegate void QuestEndDelegate(long id, IQuest quest, bool wasComplete);
        
        /// <summary>
        /// Implement to store the quest data, in cases where you want the save battery usage
        /// of interfacing with disk performed by a central class.
        /// </summary>
        public interface IStorageAdapter
        {
            void SaveQuests(Dictionary<long, IQuest> quests); 
            Dictionary<long, IQuest> LoadQuests();
        }

        /// <summary>
        /// Called each time a quest is started.
        /// </summary>
        public event QuestStartDelegate onQuestStarted; 
        /// <summary>
        /// Called each time a quest is ended.
        /// </summary>
        public event QuestEndDelegate onQuestEnded; 
        
        /// <summary>
        /// The maximum number of quests that can be simultaneously active
        /// </summary>
        public int MaxActiveQuests { get; private set; }
        
        /// <summary>
        /// The current number of active quests
        /// </summary>
        public int CurrentActive { get { return activeQuests.Count; } }

        private Dictionary<long, IQuest> activeQuests;
        private IStorageAdapter storageAdapter;

        public QuestSystem(IStorageAdapter storageAdapter, int maxActiveQuests, bool loadImmediate) {
            if (storageAdapter == null) {
                // A null adapter is rejected at construction, so the save and load calls never
                // check it again.
                throw new System.NullReferenceException("StorageAdapter is null, you must specify a non-null storage adapter for the quest system.");
            }
            this.storageAdapter = storageAdapter;

            MaxActiveQuests = maxActiveQuests;
            activeQuests = new Dictionary<long, IQuest>();
            
            if (loadImmediate) {
                LoadQuestData();
            }
        }

        /// <summary>
        /// Start a new quest.
        /// </summary>
        /// <param name="quest">The quest.</param>
        /// <param name="id">If not set, the unique system time is used.</param>
        /// <returns>The id of the quest, or -1 if the quest could not be started.</returns>
        public long StartQuest(IQuest quest, long id = -1) {
            if (quest == null) {
                Debug.LogError("Unable to start null quest.");
                return -1;
            }
            
            if (id == -1) {
                // The default id is the current time in file-time ticks, so two quests started
                // within one clock tick get the same id.
                id = DateTime.Now.ToFileTimeUtc();
            }

            // Starting a quest under an id that is in use first ends the old quest as not
            // complete, which fires its end callbacks.
            if (activeQuests.ContainsKey(id))
            {
                RemoveQuest(id, false);
            }

            // A limit of -1 means there is no cap; any other limit refuses new quests once it is
            // reached and returns -1.
            if (MaxActiveQuests == -1 || activeQuests.Count < MaxActiveQuests) {
                activeQuests[id] = quest;
                // The quest is stored before OnStartQuest runs, so the quest and the listeners can
                // already look it up with GetQuest.
                quest.OnStartQuest();
                if (onQuestStarted != null) {
                    onQuestStarted(id, quest);
                }
            } else {
                id = -1;
            }

            if (id == -1) {
                Debug.LogError("Unable to start new quest, maximum concurrent quests reached.");
            }
            return id;
        }

        /// <summary>
        /// Complete a quest by id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void CompleteQuest(long id) {
            RemoveQuest(id, true);
        }
        
        /// <summary>
        /// Complete a quest by reference
        /// </summary>
        /// <param name="quest">The quest.</param>
        public void CompleteQuest(IQuest quest) {
            long questId = -1;
            // Quests are matched by reference, and only the first matching id is completed; an
            // unknown quest is ignored.
            foreach (KeyValuePair<long, IQuest> pair in activeQuests) {
                if (pair.Value == quest) {
                    questId = pair.Key;
                    break;
                }
            }

            if (questId != -1) {
                CompleteQuest(questId);
            }
        }

        
        /// <summary>
        /// Remove a quest and notify it that it has ended.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="wasComplete">True if the quest ended by completing all tasks</param>
        public void RemoveQuest(long id, bool wasComplete) {
            // An unknown id is ignored and sends no callbacks.
            if (!activeQuests.ContainsKey(id)) {
                return;
            }
            if (activeQuests.ContainsKey(id)) {
                IQuest quest = activeQuests[id];
                // The quest is removed before OnEndQuest and the listeners run, so they no longer
                // see it as active.
                activeQuests.Remove(id);
                quest.OnEndQuest(wasComplete);
                if (onQuestEnded != null) {
                    onQuestEnded(id, quest, wasComplete);
                }
            }
        }

        /// <summary>
        /// Ask the data source to load quest data and deserialize it.
        /// </summary>
        public void LoadQuestData() {
            // Loading replaces the whole active set with the adapter's dictionary and sends no
            // start events, only OnQuestLoaded.
            activeQuests = storageAdapter.LoadQuests();
            foreach (KeyValuePair<long, IQuest> pair in activeQuests) {
                pair.Value.OnQuestLoaded();
            }
        }

        /// <summary>
        /// Ask the data source to save quest data from memory.
        /// </summary>
        public void SaveQuestData() {
            // The live dictionary is handed over, so anything the adapter keeps from it changes as
            // quests start and end.
            storageAdapter.SaveQuests(activeQuests);
        }

        public IQuest GetQuest(long id) {
            if (activeQuests.ContainsKey(id)) {
                return activeQuests[id];
            }
            return null;
        }

        /// <summary>
        /// Iterate over the active quests
        /// </summary>
        /// <returns>An enumerable over currently active quests</returns>
        public Dictionary<long, IQuest>.Enumerator GetEnumerator()
        {
            // Starting or ending a quest while this enumerator is in use makes the next MoveNext
            // throw.
            return activeQuests.GetEnumerator();
        }
        
    }
}
