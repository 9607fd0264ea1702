/*
 * Factory asset that builds RenovateRoomQuest, a one-step quest tied to the room named by its Room
 * condition. GenerateQuest checks CanGenerateQuest, applies the shared configuration, and then
 * reads the room ID from the conditions. Progress is 0 or 1. It is learned either from a
 * renovation event, subscribed on start or load and removed on end, or by asking HouseController
 * when Progress is read.
 */
using TorvaRa.Quests;
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/RenovateRoomQuest", fileName = "RenovateRoomQuestFactory.asset")]
public class RenovateRoomQuestFactory : KittyQuestFactory
{
    [System.Serializable]
    public class RenovateRoomQuest : KittyQuest
    {
        /// <summary>
        /// Serialized for both Unity and JSON, so a loaded quest still knows its room.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private string roomID;

        [SerializeField]
        [JsonProperty]
        private bool renovated = false;

        public RenovateRoomQuest() : base() { }
        
        // Initialization functions

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions) {
            // Can only exist in one copy
            NumberRequired = 1;

            // We need to know which room to renovate
            for (int i = 0; i < conditions.Length; ++i) {
                // If several Room conditions are given, the last one wins.
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Room)
                    roomID = conditions[i].Value;
            }
            // An empty room ID only logs an error; the quest is still built, and
            // GenerateRequirementTerm leaves requirementString unset.
            if (string.IsNullOrEmpty(roomID))
                Debug.LogError("RenovateRoomQuest set up without valid room condition specified, " +
                               "this quest type requires a valid room configuration.");

            GenerateRequirementTerm(questRequirements);
        }



        // Overrides for Factory Products

        [JsonIgnore]
        public override float Progress {
            // Once the room reports as renovated, the flag is kept, so later reads skip
            // HouseController.
            get {
                if (forceComplete)
                    return 1.0f;
                if (!renovated)
                    renovated = HouseController.Instance.GetRenovatedRoom(roomID);
                return renovated ? 1f : 0f;
            }
        }

        [JsonIgnore]
        public override string QuestName => ClassQuestName(GetType().Name);

        [JsonIgnore]
        public override string QuestHelperInfo => ClassQuestHelperInfo(GetType().Name);

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters) {
            // The room's display name is the single format argument, with a count of 1.
            if (!string.IsNullOrEmpty(roomID))
                requirementString = pluralStringTerm.GetTerm(1, string.Empty, new object[] { HouseController.Instance.GetRoom(roomID).Name });
        }

        public override void OnStartQuest() {
            base.OnStartQuest();
            SubscribeToEvents();
        }

        public override void OnQuestLoaded() {
            base.OnQuestLoaded();
            SubscribeToEvents();
        }

        public override void OnEndQuest(bool wasCompleted) {
            // Removed before the base call, so the quest stops reacting once it ends.
            HouseController.Instance.onRoomRenovated -= OnRoomRenovated;
            base.OnEndQuest(wasCompleted);
        }

        // Event Subscribing

        private void SubscribeToEvents() {
            // Remove before adding, just in case it wasn't removed in OnEndQuest for some unknown reason
            HouseController.Instance.onRoomRenovated -= OnRoomRenovated;
            HouseController.Instance.onRoomRenovated += OnRoomRenovated;
        }

        /// <summary>
        /// The parameter shadows the field, so this.roomID is the quest's own room.
        /// </summary>
        private void OnRoomRenovated(string roomID) {
            // Ignore if this isn't our room
            if (this.roomID != roomID)
                return;
            // Mark it as done
            renovated = true;
            DataChanged();
        }

        /// <summary>
        /// Sets renovated directly, so Progress returns 1 without asking HouseController.
        /// </summary>
        public void ForceComplete() {
            renovated = true;
            DataChanged();
        }

        /// <summary>
        /// Returns null rather than an empty array.
        /// </summary>
        public override string[] GetConditionalStrings() {
            return null;
        }
    }

    /// <summary>
    /// CommonConfigure runs before Configure, and a refused generation returns null.
    /// </summary>
    public override KittyQuest GenerateQuest() {
        // Check if we're allowed to generate a quest
        if (!CanGenerateQuest())
            return null;

        RenovateRoomQuest renovateRoomQuest = new RenovateRoomQuest();
        CommonConfigure(renovateRoomQuest);
        renovateRoomQuest.Configure(QuestRequirements, conditions);

        return renovateRoomQuest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest) {
        return quest is RenovateRoomQuest;
    }

    /// <summary>
    /// Room is the only condition type this factory reads.
    /// </summary>
    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes() {
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.Room };
    }
}
