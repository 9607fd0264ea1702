/*
 * Builds hardware donation quests. GenerateQuest runs the shared setup and then Configure, which
 * fixes the required count and takes the hardware name from the last Hardware condition or a
 * random Normal material. Configure also picks a giver if none is set and builds the requirement
 * text. The quest keeps only the hardware's asset name and the amount donated, and resolves the
 * MaterialItem through HardwareManager whenever it needs it. TryDonate spends the hardware only
 * from the confirmation callback of the character panel, and completes the quest by setting
 * donated to the full requirement.
 */
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Creates quests asking the player to donate hardware to a character; the hardware is named by a
/// Hardware condition or picked at random from the normal materials.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/HardwareRequest", fileName = "HardwareRequestQuestFactory.asset")]
public class HardwareRequestQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        // Returns null rather than a quest when the factory may not generate one now.
        if (!CanGenerateQuest())
        {
            return null;
        }
        var quest = new HardwareRequestQuest();
        CommonConfigure(quest);
        // Runs after CommonConfigure, so Configure works on the quest after the shared setup; a
        // giver is chosen there only when the giver type is still None.
        quest.Configure(QuestRequirements, conditions);
        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is HardwareRequestQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Hardware
        };
    }

    [System.Serializable]
    public class HardwareRequestQuest : KittyQuest
    {
        /// <summary>
        /// Both fields carry SerializeField and JsonProperty, so the chosen hardware and the
        /// donated amount are saved with the quest.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private string hardwareName;
        [SerializeField]
        [JsonProperty]
        private int donated;

        [JsonIgnore]
        public string HardwareName { get { return hardwareName; } }

        /// <summary>
        /// Resolved by name on every read; it is null when no listed hardware has that name, and
        /// callers then skip their text or return.
        /// </summary>
        [JsonIgnore]
        MaterialItem Hardware { get { return HardwareManager.Instance.GetHardwareItemWithName(hardwareName); } }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1.0f;
                }
                // NumberRequired is at least 1 after Configure. For example, 0 donated of 4 gives
                // 0, and after a donation donated equals 4, giving 1.
                return Mathf.Clamp01((float)donated / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName { get { return ClassQuestName(GetType().Name); } }

        [JsonIgnore]
        public override string QuestHelperInfo { get { return ClassQuestHelperInfo(GetType().Name); } }

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Unity's integer Random.Range excludes its maximum, so RequiredMin 3 and RequiredMax
            // 6 give 3, 4 or 5. If both are 0, the result 0 is raised to 1.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            donated = 0;
            // When there are several Hardware conditions, the last one's value wins.
            for (int i = 0; i < conditions.Length; i++)
            {
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Hardware)
                {
                    hardwareName = conditions[i].Value;
                }
            }
            // Picks a random material of the Normal category when no condition named one.
            if (string.IsNullOrEmpty(hardwareName))
            {
                hardwareName = HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Normal).RandomItem().name;
            }
            if (QuestGiver.type == QuestGiverItem.QuestGiverType.None)
            {
                QuestGiver = GetRandomQuestGiver(false, true);
            }
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // The plural form is chosen by NumberRequired; the extra parameters are not used.
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
            MaterialItem hardware = Hardware;
            // If the hardware can't be resolved, the {hardware} tag stays in the string.
            if (hardware != null)
            {
                ReplaceRequirementStringTag("{hardware}", hardware.QuestRequirementForCount(NumberRequired));
            }
        }

        /// <summary>
        /// Shows the shortfall when the player holds too little; otherwise asks the character panel
        /// to confirm, and only then takes the hardware.
        /// </summary>
        public void TryDonate()
        {
            MaterialItem hardware = Hardware;
            if (hardware == null)
            {
                return;
            }
            // E.g. 5 required with 2 held gives a deficit of 3, and the message names 3 of the
            // hardware.
            int deficit = NumberRequired - HardwareManager.Instance.GetHardwareCount(hardware);
            if (deficit > 0)
            {
                var singleButtonPanel = MessagePanel.ShowMessage(
                    MessagePanel.MessageType.TitleAndMessage,
                    Translation.Get("Panels/Common/Term/OhNo!"),
                    string.Format(Translation.Get(GetDeficitMessageTerm(GetType().Name)), deficit, hardware.QuestRequirementForCount(deficit)));
                singleButtonPanel.Show();
                return;
            }
            var character = CharacterManager.GetCharacter(QuestGiver.identifier);
            string message = string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)), character.Name, NumberRequired, hardware.QuestRequirementForCount(NumberRequired));
            var characterPanel = CharacterMessagePanel.ShowDonationMessage(
                ManagedSprite.GetParameterWrapper(character, false), message,
                ManagedSprite.GetParameterWrapper(hardware), NumberRequired);
            // The count is checked again when the player confirms, since it may have changed while
            // the panel was open. donated jumps straight to NumberRequired so Progress reads 1,
            // and DataChanged runs only after a donation.
            characterPanel.SetMessageDelegate(() =>
            {
                if (HardwareManager.Instance.CanRemoveHardware(hardware, NumberRequired))
                {
                    HardwareManager.Instance.SpendHardware(hardware, NumberRequired);
                    donated = NumberRequired;
                    DataChanged();
                }
            });
        }

        public override string[] GetConditionalStrings()
        {
            // The saved hardware name is the one conditional string of this quest.
            return new string[] { hardwareName };
        }
    }
}
