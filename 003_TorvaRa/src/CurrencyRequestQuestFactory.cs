/*
 * Generates quests in which a quest giver asks the player to hand over a set amount of gems or
 * coins, chosen by the factory's useGems flag. Nothing is tracked through events. Progress moves
 * only when TryDonate is called and the donation panel it opens runs its delegate, which deducts
 * the currency and marks the full amount donated.
 */
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/Currency Request", fileName = "CurrencyRequestQuestFactory.asset")]
public class CurrencyRequestQuestFactory : KittyQuestFactory
{
    /// <summary>
    /// Copied into each generated quest, where it picks gems over coins for the amount, icons, text
    /// and deduction.
    /// </summary>
    [SerializeField]
    bool useGems;

    public override KittyQuest GenerateQuest()
    {
        var q = new CurrencyRequestQuest();
        CommonConfigure(q);
        q.Configure(useGems, QuestRequirements, conditions);
        return q;
    }



    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is CurrencyRequestQuest;
    }

    [System.Serializable]
    public class CurrencyRequestQuest : KittyQuest
    {
        [SerializeField]
        [JsonProperty]
        bool useGems;
        /// <summary>
        /// Either 0 or NumberRequired, since the donation delegate sets it to the full amount in
        /// one step.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        int donated;

        [JsonIgnore]
        bool UseGems
        {
            get
            {
                return useGems;
            }
        }

        public override float Progress
        {
            get
            {
                if (forceComplete == true)
                {
                    return 1.0f;
                }
                // Yields 0 before the donation and 1 after it.
                return Mathf.Clamp01((float)donated / NumberRequired);
            }
        }

        public override string QuestName
        {
            get
            {
                return ClassQuestName(GetType().Name);
            }
        }
        public override string QuestHelperInfo
        {
            get
            {
                return ClassQuestHelperInfo(GetType().Name);
            }
        }

        public void Configure(bool useGems, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // The amount comes from the tier, with the maximum excluded by Unity's integer
            // Random.Range.
            NumberRequired = Random.Range(tier.RequiredMin, tier.RequiredMax);
            this.useGems = useGems;

            // Unlike the other quests here, a random giver is assigned whenever none is set,
            // whatever the quest class. TryDonate later looks up this giver as a character.
            if (QuestGiver.type == QuestGiverItem.QuestGiverType.None)
            {
                QuestGiver = GetRandomQuestGiver(false, true);
            }
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();
            // The plural form of the currency text is chosen when the amount is above one.
            ReplaceRequirementStringTag("{currency}", Utils.IconAndText.CurrencyText(useGems, NumberRequired > 1, false));
        }

        public void TryDonate()
        {
            // Example: 50 required with 30 in the chosen currency gives a deficit of 20. That
            // number is shown in the error message, and nothing is deducted.
            int deficit = numberRequired - (useGems ? BetterSingleton<PlayerCurrency>.Instance.Gems.Value : BetterSingleton<PlayerCurrency>.Instance.Coins.Value);
            if (deficit > 0)
            {
                //show error saying player doesn't have enough to donate.
                var singleButtonPanel = MessagePanel.ShowMessage(
                        MessagePanel.MessageType.TitleAndMessage,
                        Translation.Get("Panels/Common/Term/OhNo!"),
                        (string.Format(Translation.Get(GetDeficitMessageTerm(GetType().Name)), deficit, Utils.IconAndText.CurrencyText(useGems, NumberRequired > 1, true))));
                singleButtonPanel.Show();

                return;
            }
            // With enough currency, a donation panel opens showing the giver's sprite, a formatted
            // message and the coin or gem sprite.
            var character = CharacterManager.GetCharacter(QuestGiver.identifier);
            ManagedSprite.ParameterWrapper characterSpriteWrapper =
                ManagedSprite.GetParameterWrapper(
                    character, false);
            string message = string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)), character.Name, NumberRequired, Utils.IconAndText.CurrencyText(useGems, NumberRequired > 1, false));

            var characterPanel = CharacterMessagePanel.ShowDonationMessage(
                characterSpriteWrapper, message,
                    new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite(useGems ? "MainGem" : "MainCoin")
                    , ManagedSprite.LoadOrigins.Preloaded,
                    SpriteManager.TransparentSprite), numberRequired);
            // The deduction and the donated update happen only when the panel invokes this
            // delegate, not during TryDonate itself. DataChanged then reports the new progress.
            characterPanel.SetMessageDelegate(() =>
            {
                if (useGems)
                {
                    BetterSingleton<PlayerCurrency>.Instance.Gems.Value -= NumberRequired;
                }
                else
                {
                    BetterSingleton<PlayerCurrency>.Instance.Coins.Value -= NumberRequired;
                }
                donated = NumberRequired;
                DataChanged();
            });
        }

        public override string[] GetConditionalStrings()
        {
            return null;
        }
    }
}
