/*
 * Drives one quest row in the quest popup, which shows either a quest or a countdown. SetQuest
 * stores the quest, resets the timer to the -1 sentinel, loads the quest giver portrait and
 * switches each QuestTypeSensitive child between normal and story styling. SetProgress then fills
 * the bar, texts, tick and button pulse, and punches the bar and plays particles when the value
 * changed. SetTimer instead clears the quest and shows a faded row whose text Update refreshes
 * each frame from KittyQuestManager. timerID is the shared switch: while it is not -1, SetProgress
 * and OnSelect do nothing beyond stopping the pulse.
 */
using DG.Tweening;
using TorvaRa;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestPopupCell : MonoBehaviour
{

    [SerializeField]
    private Slider progressSlider;
    [SerializeField]
    private TextMeshProUGUI progressBack;

    [SerializeField]
    private TextMeshProUGUI progress;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image tick;
    [SerializeField]
    private ManagedImage questGiver;
    [SerializeField]
    private TextMeshProUGUI timerText;
    [SerializeField]
    private GameObject completeExtras;
    [SerializeField]
    private KittyButton button;
    /// <summary>
    /// Feeds DOPunchScale in Punch; scale is multiplied by Vector3.one, so 0.2 punches every axis
    /// by 0.2.
    /// </summary>
    [SerializeField]
    private PunchSettings progressBounce;
    [SerializeField]
    private GameObject newBadge;
    [SerializeField]
    private Transform particleNode;


    /// <summary>
    /// Row tint while a countdown is shown; SetQuest restores opaque white.
    /// </summary>
    private static readonly Color fadedWhite = new Color(1, 1, 1, 0.5f);
    /// <summary>
    /// -1 means no countdown; any other value makes Update pass it, cast to int, to
    /// TimeUntilNextQuest and makes SetProgress and OnSelect skip their quest work.
    /// </summary>
    private long timerID = -1;
    private bool canDestroyTexture = false;

    private KittyQuest quest;

    [Serializable]
    private struct PunchSettings
    {
        public float scale;
        public float duration;
        public int vibration;
        [Range(0, 1)]
        public float elasticity;
    }

    public delegate void SelectionDelegate(QuestPopupCell cell);

    private long questID;

    /// <summary>
    /// Invoked by OnSelect with this cell, and only while the row shows a quest rather than a
    /// countdown.
    /// </summary>
    public SelectionDelegate selectionDelegate = null;
    public KittyButton Button { get { return button; } }

    public KittyQuest Quest { get { return quest; } }
    public long QuestID { get { return questID; } }


    public long TimerID { get { return timerID; } }

    private bool activeDetailsPopup = false;
    private QuestPopupPanel questPopupPanel = null;

    /// <summary>
    /// Fetched from PanelManager on first use and cached; Unity's overloaded null check also
    /// refetches if the cached panel was destroyed.
    /// </summary>
    private QuestPopupPanel QuestPopupPanelRef
    {
        get
        {
            if (questPopupPanel == null)
            {
                questPopupPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
            }

            return questPopupPanel;
        }
    }

    public void Configure(SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;

    }
    /// <summary>
    /// Marking the quest seen keeps the badge hidden the next time SetQuest shows it.
    /// </summary>
    public void Clicked()
    {
        if (Quest != null)
        {
            Quest.Seen = true;
        }

        newBadge.SetActive(false);
    }

    public void SetQuestDetailsActive(bool active)
    {
        activeDetailsPopup = active;
    }

    public bool GetQuestDetailsActive()
    {
        return activeDetailsPopup;
    }

    /// <summary>
    /// True only for Character-class quests while a StoryChainController exists and reports an
    /// active chain; a null quest or any other class counts as normal.
    /// </summary>
    private bool IsStoryChain(KittyQuest quest)
    {
        if (quest == null || quest.QuestClass != KittyQuest.QuestClasses.Character)
        {
            return false;
        }

        return BetterSingleton<StoryChainController>.Instance != null &&
          BetterSingleton<StoryChainController>.Instance.StoryChainActive;
    }


    public void SetQuest(KittyQuest quest, long questID)
    {
        this.quest = quest;
        this.questID = questID;
        // Clearing the timer here turns a row that was showing a countdown back into a quest row.
        this.timerID = -1;

        // A null quest leaves the rest of the row as it was.
        if (quest == null)
        {
            return;
        }

        newBadge.SetActive(!quest.Seen);
        AssignQuestGiver();

        timerText.gameObject.SetActive(false);
        background.color = Color.white;

        bool storyChain = IsStoryChain(quest);
        // Passing true includes inactive children, so a QuestTypeSprite that deactivated itself
        // for a null sprite is still found and can come back.
        QuestTypeSensitive[] questTypeSensitives = GetComponentsInChildren<QuestTypeSensitive>(true);

        if (questTypeSensitives != null)
        {
            foreach (var sensitive in questTypeSensitives)
            {
                if (sensitive != null)
                {
                    sensitive.SetType(storyChain ? QuestTypeSensitive.Type.Story : QuestTypeSensitive.Type.Normal);
                }
            }
        }

        ProgressSliderVisibility();
    }

    private void ProgressSliderVisibility()
    {
        progressSlider.gameObject.SetActive(true);

        // Reach-level FTU trigger quests get no bar; every other quest keeps it visible.
        if (quest is FtuTriggerQuestFactory.FtuTriggerQuest)
        {
            FtuTriggerQuestFactory.FtuTriggerQuest ftuTrigger = quest as FtuTriggerQuestFactory.FtuTriggerQuest;

            if (ftuTrigger != null)
            {
                progressSlider.gameObject.SetActive(!ftuTrigger.IsReachLevelQuest());
            }
        }
    }

    /// <summary>
    /// Turns the row into a countdown for timerId. Clearing quest and questID makes later
    /// SetProgress, OnSelect and UpdateCatNameInQuest calls skip this row until SetQuest runs
    /// again.
    /// </summary>
    public void SetTimer(long timerId)
    {
        this.timerID = timerId;

        completeExtras.SetActive(false);

        DisableQuestGiver();

        timerText.gameObject.SetActive(true);

        tick.gameObject.SetActive(false);
        Button.Pulsing = false;

        SetProgressVisible(false);

        background.color = fadedWhite;

        quest = null;
        questID = -1;
    }

    /// <summary>
    /// Toggling the button off and on makes Unity run its components' OnDisable and OnEnable again.
    /// </summary>
    public void TriggerReveal()
    {
        if (Button != null)
        {
            Button.gameObject.SetActive(false);
            Button.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs on CoroutineHelper rather than on this cell, so it keeps going when the cell is
    /// disabled; AssignQuestGiver and DisableQuestGiver stop the previous one so each cell has at
    /// most one retry loop.
    /// </summary>
    private Coroutine questGiverLoader = null;


    private void AssignQuestGiver()
    {
        if (questGiverLoader != null)
        {
            CoroutineHelper.Instance.StopCoroutine(questGiverLoader);
            questGiverLoader = null;
        }

        if (questGiver == null)
        {
            return;
        }

        questGiver.gameObject.SetActive(true);

        questGiver.preserveAspect = true;

        questGiver.SetSprite(ManagedSprite.GetParameterWrapper(quest, true, null));

        // With the default false arguments, QuestRequiresSpriteReload only returns true for a Cat
        // quest giver whose custom kitty sprite was built from a texture, so only those portraits
        // that are still transparent get a retry loop.
        if (ShouldAttemptSpriteReload())
        {
            questGiverLoader = CoroutineHelper.Instance.StartCoroutine(AttemptSpriteReloadIE(false, false, 0.3f));
        }
    }

    private void DisableQuestGiver()
    {
        questGiver.gameObject.SetActive(false);

        if (questGiverLoader != null)
        {
            CoroutineHelper.Instance.StopCoroutine(questGiverLoader);
            questGiverLoader = null;
        }
    }

    private bool ShouldAttemptSpriteReload(bool hasFallback = false, bool reloadResourceSprite = false)
    {
        if (quest == null || questGiver == null)
        {
            return false;
        }

        return QuestRequiresSpriteReload(quest, hasFallback, reloadResourceSprite) &&
                        SpriteManager.IsTransparent(questGiver.sprite);
    }

    /// <summary>
    /// Returns reloadResourceSprites in every case except a Cat giver with a texture-built sprite,
    /// which always returns true; the final false is reached only when hasFallback is set or
    /// PlayerKitties is absent.
    /// </summary>
    private bool QuestRequiresSpriteReload(KittyQuest quest, bool hasFallback = false, bool reloadResourceSprites = false)
    {
        if (quest != null)
        {
            if (quest.QuestClass == KittyQuest.QuestClasses.Quick)
            {
                if (BetterSingleton<PlayerKitties>.Instance != null)
                {
                    return reloadResourceSprites;
                }
            }
            else if (quest.QuestClass == KittyQuest.QuestClasses.Daily)
            {
                return reloadResourceSprites;
            }

            switch (quest.QuestGiver.type)
            {
                case KittyQuest.QuestGiverItem.QuestGiverType.Character:

                    var character = CharacterManager.GetCharacter(quest.QuestGiver.identifier);

                    if (character != null)
                    {
                        return reloadResourceSprites;
                    }
                    break;
                case KittyQuest.QuestGiverItem.QuestGiverType.Cat:

                    if (BetterSingleton<PlayerKitties>.Instance != null)
                    {
                        if (quest.QuestClass == KittyQuest.QuestClasses.Quick)
                        {
                            return reloadResourceSprites;
                        }

                        var kitty = PlayerKitties.GetCustomKittyAttributes(quest.QuestGiver.identifier);

                        if (kitty != null)
                        {
                            if (KittyManager.IsSpriteCreatedFromTexture(kitty))
                            {
                                return true;
                            }
                            else
                            {
                                return reloadResourceSprites;
                            }
                        }

                    }

                    break;
            }
        }

        if (!hasFallback && BetterSingleton<PlayerKitties>.Instance != null)
        {
            return reloadResourceSprites;
        }

        return false;
    }

    /// <summary>
    /// Requests the sprite again every delay seconds of real time until it is no longer
    /// transparent, the quest stops needing a reload or questGiver is gone; with 0.3 that is about
    /// three tries a second.
    /// </summary>
    private IEnumerator AttemptSpriteReloadIE(bool hasFallback = false, bool reloadResourceSprite = false, float delay = 0.3f)
    {
        while (questGiver != null && ShouldAttemptSpriteReload(hasFallback, reloadResourceSprite))
        {
            yield return new WaitForSecondsRealtime(delay);

            questGiver.SetSprite(ManagedSprite.GetParameterWrapper(quest, true, null));
        }
    }



    public void SetProgress()
    {
        if (timerID == -1 && quest != null)
        {
            // Compared before the slider is updated, so the punch only plays when the shown value
            // changes.
            if (quest.Progress != progressSlider.value)
            {
                Punch();
            }

            SetProgressVisible(true);

            TextMeshProUGUI text = progressBack;

            // Progress 0.374 shows "37%", as the :0 format rounds to a whole number; a complete
            // quest shows the translated Completed term instead.
            string progressText = quest.IsComplete
                ? Translation.Get("Panels/Common/Term/Completed")
                : string.Format("{0:0}%", quest.Progress * 100);

            progress.text = progressText;
            text.text = progressText;
            progressSlider.value = quest.Progress;
            tick.gameObject.SetActive(quest.IsComplete);
            Button.Pulsing = quest.IsComplete;

            completeExtras.SetActive(quest.IsComplete);

            ShowProgressAnimation();

            // Runs last because SetProgressVisible(true) has just shown the slider; this hides it
            // again for reach-level FTU quests.
            ProgressSliderVisibility();

        }
        else
        {
            Button.Pulsing = false;
        }
    }

    /// <summary>
    /// At most one particle burst exists at a time: a new one is skipped while the previous
    /// instance is alive, and also when the slider is inactive, since the burst is placed along it.
    /// </summary>
    private void ShowProgressAnimation()
    {
        if (QuestPopupPanelRef.ProgressParticles == null)
        {
            return;
        }

        if (progressParticles != null)
        {
            return;
        }

        if (progressSlider.gameObject.activeInHierarchy)
        {
            if (animateParticles != null)
            {
                StopCoroutine(animateParticles);
            }

            animateParticles = StartCoroutine(AnimateParticles());
        }


    }

    private Coroutine animateParticles = null;

    private ParticleSystem progressParticles = null;

    /// <summary>
    /// Waits for the end of the frame, spawns the panel's particle prefab under particleNode, moves
    /// it right by the slider value in world units (0.5 progress moves it 0.5 units), and destroys
    /// it after duration seconds of real time.
    /// </summary>
    private IEnumerator AnimateParticles(float duration = 1f)
    {
        yield return new WaitForEndOfFrame();

        progressParticles = Instantiate(QuestPopupPanelRef.ProgressParticles, particleNode.transform);

        if (progressParticles != null)
        {
            progressParticles.transform.position = particleNode.transform.position + new Vector3(progressSlider.value, 0, 0);
        }

        yield return new WaitForSecondsRealtime(duration);

        if (progressParticles != null)
        {
            Destroy(progressParticles.gameObject);
        }

        // Clearing the reference lets ShowProgressAnimation start the next burst.
        progressParticles = null;
    }

    [ContextMenu("Punch")]
    private void Punch()
    {
        if (progressSlider == null)
        {
            return;
        }

        // Resetting the scale first keeps a punch that starts during another from building on its
        // offset scale.
        progressSlider.transform.localScale = Vector3.one;

        progressSlider.transform.DOPunchScale(Vector3.one * progressBounce.scale, progressBounce.duration, progressBounce.vibration, progressBounce.elasticity);
    }

    public void OnSelect()
    {
        if (timerID == -1 && selectionDelegate != null)
        {
            selectionDelegate.Invoke(this);
        }
    }

    private void SetProgressVisible(bool visible)
    {
        if (progressSlider != null)
        {
            progressSlider.gameObject.SetActive(visible);
        }

        if (progressBack != null)
        {
            progressBack.gameObject.SetActive(visible);
        }

        if (progress != null)
        {
            progress.gameObject.SetActive(visible);
        }

        // A hidden bar must not leave the button pulsing for a completed quest.
        if (!visible)
        {
            Button.Pulsing = false;
        }
    }


    void Update()
    {
        // Runs every frame while a countdown is set, so the text keeps ticking down.
        if (timerID != -1 && timerText != null)
        {
            timerText.text = BetterSingleton<KittyQuestManager>.Instance.TimeUntilNextQuest((int)timerID);
        }
    }

    /// <summary>
    /// Rewrites the quest's count and character tags after a cat changes; oldName is passed on for
    /// the replacement.
    /// </summary>
    public void UpdateCatNameInQuest(CustomKittyAttributes attributes, string oldName = null)
    {
        if (quest == null || attributes == null)
        {
            return;
        }

        quest.ReplaceCountAndCharacterTags(attributes, true, oldName);
    }

    private void OnDestroy()
    {
        timerID = -1;
    }

    /// <summary>
    /// Resets the bar scale so an interrupted punch does not leave it enlarged. It also destroys
    /// any live burst and clears the reference, since a stopped coroutine skips its own cleanup and
    /// a stale reference would block later bursts.
    /// </summary>
    private void OnDisable()
    {
        if (progressSlider == null)
        {
            return;
        }

        DOTween.Kill(progressSlider, false);
        progressSlider.transform.localScale = Vector3.one;

        if (animateParticles != null)
        {
            StopCoroutine(animateParticles);
            animateParticles = null;

            if (progressParticles != null)
            {
                Destroy(progressParticles.gameObject);
            }

            progressParticles = null;
        }
    }
}
