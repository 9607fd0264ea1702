/*
 * Drives a map icon for one exploring cat, or a counter for a list of cats. SetIcon binds a single
 * cat, and then each Update recomputes the time left, the progress slider, the gem price to hurry
 * the return and whether the watch-ad button shows. Rushing spends gems after a one-frame delay
 * and rewinds the cat's return time to its start. Watching an ad pulls the return 30 minutes
 * earlier. Both paths save the cats and ask ExplorationManager to process returns. PulseRush can
 * queue a tutorial hand, which appears when the icon is active or the next time it is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using TorvaRa.Quests;
using Singletons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.PawMessaging;

public class MapKittyIcon : MonoBehaviour
{
    [SerializeField] private ManagedImage kittyImage;
    [SerializeField] private TextMeshProUGUI countText;
    [SerializeField] private Slider progressSlider;
    [SerializeField] private TextMeshProUGUI timer;
    [SerializeField] private KittyButton rushButton;
    [SerializeField] private TextMeshProUGUI gemCost;
    [SerializeField] private KittyButton watchButton;
    [SerializeField] private GameObject storyIcon;
    [SerializeField] private ManagedImage storyCharacter;
    [SerializeField] private QuestTypeSprite barBackground;

    /// <summary>
    /// The cat this icon tracks, set by SetIcon or to the first cat of a counter list; Update and
    /// the rush paths do nothing while it is null.
    /// </summary>
    private CustomKittyAttributes kitty;

    private TutorialHand tutorialHand;
    /// <summary>
    /// Pending target for the tutorial hand; TryShowHand uses it once and then clears it.
    /// </summary>
    private RectTransform showHandTarget;

    /// <summary>
    /// The gem price last computed by RushGemDisplay; DelayRushIE charges exactly this value.
    /// </summary>
    private int rushGemRequirement = 0;
    private bool showAdButtons = false;

    public int RushGemRequirement
    {
        get
        {
            return rushGemRequirement;
        }
    }

    /// <summary>
    /// When true, the progress bar background is hidden by both SetIcon and CheckForQuest.
    /// </summary>
    private bool canHideProgressBar;
    /// <summary>
    /// The quest giver found by CheckForQuest; it keeps its last value when a later check finds no
    /// quest, and OnQuestPressed acts only while it is set.
    /// </summary>
    private CharacterItem questCharacter;

    #region MonoBehaviour 

    private void OnEnable()
    {
        TryShowHand();
    }
    #endregion

    public void SetIconAsCounter(List<CustomKittyAttributes> kitties)
    {
        // A null or empty list hides the whole icon and resets the counter text to 0.
        if (kitties == null || kitties.Count == 0)
        {
            kittyImage.SetSpriteAsTransparent();
            gameObject.SetActive(false);

            if (countText != null)
            {
                countText.text = "0";
            }

            return;
        }

        // The first cat's portrait stands for the group, and the counter shows the list size, so
        // three cats show 3.
        kitty = kitties[0];

        gameObject.SetActive(true);

        bool portrait = true;

        kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kitties[0], portrait, SpriteManager.TransparentSprite));

        if (countText != null)
        {
            countText.text = kitties.Count.ToString();
        }
    }

    public void SetIcon(CustomKittyAttributes kitty, bool canHideProgressBar = false, bool forceFree = false)
    {
        this.kitty = kitty;
        this.canHideProgressBar = canHideProgressBar;

        gameObject.SetActive(true);
        kittyImage.gameObject.SetActive(true);
        
        if(countText != null)
            countText.gameObject.SetActive(false);

        kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
        // Hidden when canHideProgressBar is true; CheckForQuest applies the same hide again after
        // it sets the bar type.
        barBackground.gameObject.SetActive(!canHideProgressBar);

        // The price comes from this cat's return time and is set before the quest check.
        RushGemDisplay(forceFree);
        CheckForQuest();
    }

    public void OnRush()
    {
        if (kitty == null)
        {
            return;
        }

        // The purchase waits until the end of the frame in a coroutine, so this GameObject must be
        // active for the coroutine to run.
        StartCoroutine(DelayRushIE());
    }

    private IEnumerator DelayRushIE()
    {
        yield return new WaitForEndOfFrame();

        // Charges the price Update recomputed most recently, not a price fixed when the button was
        // pressed.
        if (BetterSingleton<PlayerCurrency>.Instance.CanSpendGems(rushGemRequirement))
        {
            BetterSingleton<PlayerCurrency>.Instance.SpendGems(rushGemRequirement, string.Empty, "hurryExploringKitty");

            // A forced check with no reduction sets the return time to the exploration start, so
            // the cat counts as already returned.
            ProcessReturningKitty(true);

            MapZoomedView zoomedLocation = MapManager.Instance.ZoomedLocation;

            // After a rush, the zoomed panel's icons are cleared and the panel is closed, and its
            // location is reconfigured so its counter drops the returned cat.
            if (zoomedLocation != null)
            {
                zoomedLocation.ClearIcons();
                zoomedLocation.ClosePanel();

                if (zoomedLocation.CurrentLocation != null)
                {
                    zoomedLocation.CurrentLocation.ConfigureLocation();
                }
            }
        }
        else
        {
            // Passes the gem type and the unmet amount to the shared cannot-afford handler.
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, rushGemRequirement);

            // When the player can't afford to rush, reset this so they don't get stuck
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().FtuZoomedViewUpdate = true;
        }
    }

    private void ProcessReturningKitty(bool forceDurationCheck = false)
    {
        if (kitty == null)
        {
            return;
        }

        SendKittyHome(forceDurationCheck);
    }

    private void RushGemDisplay(bool forceFree = false)
    {
        // Free mode sets the price to 0 and shows a translated label instead of a number.
        if (forceFree)
        {
            rushGemRequirement = 0;
            gemCost.text = Translation.Get("Panels/Common/Status/Free");
        }
        else
        {
            // Calculate how many hours till return
            TimeSpan timeTillReturn = kitty.explorationReturn - DateTime.Now;
            // The time left is converted to hours before pricing, so 90 minutes left passes 1.5. A
            // computed cost of 0 is raised to 1.
            rushGemRequirement = Utils.Currency.CalculateGemCost((float)timeTillReturn.TotalSeconds / 3600f);
            if (rushGemRequirement == 0) {
                rushGemRequirement = 1;
            }

            if (gemCost != null)
            {
                gemCost.text = rushGemRequirement.ToString();
            }
        }
    }

    private void SendKittyHome(bool forceDurationCheck, int reduceDuration = -1)
    {
        if (kitty == null)
        {
            return;
        }

        // This actually forces the timer to go down
        // Only used when the rush or ad functionality overrides the timer
        if (forceDurationCheck)
        {
            // Back in time
            DateTime nextReturn = kitty.explorationReturn;
            // With reduceDuration at 0 or above, the return moves that many minutes earlier, so an
            // ad's 30 turns a return 45 minutes away into one 15 minutes away. The default of -1
            // moves the return to the exploration start.
            nextReturn = reduceDuration >= 0 ? nextReturn.AddMinutes(-reduceDuration) : (DateTime)kitty.explorationStart;
            kitty.explorationReturn = nextReturn;

            // Save the cats
            PlayerKitties.Instance.SaveCats();
        }

        // Runs whether or not the return time was changed, so ExplorationManager can bring home
        // any cat whose return has passed.
        ExplorationManager.Instance.ProcessReturningCats();
    }

    public void OnWatch()
    {
        // On success, it takes 30 minutes off the return, reprices the rush and stores the watch
        // time that CheckAdAvailability uses for its 15-minute cooldown. On failure, it logs the
        // error and shows a translated message.
        MKAdManager.ShowAd(Utils.AdPlacementIds.Default, delegate
        {
            SendKittyHome(true, 30);
            RushGemDisplay();

            DataController.Instance.lastWatchAdMapDate.Value = DateTime.Now;
        }, (obj) =>
        {
            Debug.LogError(string.Format("[MapKittyIcon] OnWatch(): Ad failed: {0}", obj));

            MessagePanel.ShowMessage(MessagePanel.MessageType.Generic,
                Translation.Get("Panels/MapPanel/MapKittyIcon/AdWatchIncomplete"));
        });
    }

    private void Update()
    {
        // Update the kitty icon progress
        // We can't simply have the map update periodically because all kitties have different return times
        if (kitty != null)
        {
            UpdateExplorationProgress();
            RushGemDisplay();
        }

        // Check if the watch ad option should be present
        if (watchButton != null)
        {
            // FTU: Make sure the watch ad button only comes up after all tutorials have been completed
            if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                // Until every tutorial group is done, this call is skipped and the button keeps
                // its current state.
                CheckAdAvailability(MKAdManager.AdsEnabled && MKAdManager.AdAvailable());
            }

            // LockWatchAd is checked after the availability logic, so it always wins and hides the
            // button.
            if (MapManager.Instance.LockWatchAd)
            {
                watchButton.gameObject.SetActive(false);
            }
        }
    }

    private void CheckAdAvailability(bool available)
    {
        // Hide the ad buttons if it's been less than 15 minutes since the ad was viewed.
        TimeSpan durationSinceAdView = DateTime.Now - DataController.Instance.lastWatchAdMapDate.Value;
        // An ad watched 10 minutes ago keeps the button hidden, and from 15 minutes on it may show
        // again.
        showAdButtons = durationSinceAdView.TotalMinutes >= 15;

        // Display the ad button if the kitty returns within the next 30 minutes and we haven't just watched an ad
        watchButton.gameObject.SetActive(kitty.explorationReturn - DateTime.Now <= TimeSpan.FromMinutes(30) && showAdButtons);
        
        // Interactable is changed only once the cooldown has passed; available means ads are
        // enabled and one can be shown.
        if (showAdButtons)
        {
            watchButton.Interactable = available;
        }
    }

    private void UpdateExplorationProgress()
    {
        if (kitty == null) return;
        
        // The slider shows time left over total time, so it falls from 1 toward 0: a 60-minute
        // trip with 15 minutes left shows 0.25.
        TimeSpan totalTravelTime = kitty.explorationReturn - kitty.explorationStart;
        TimeSpan timeTillReturn = kitty.explorationReturn - DateTime.Now;

        // Once the return time has passed, the display stops updating and the cat is processed
        // without changing its return time.
        if (timeTillReturn.TotalSeconds < 0)
        {
            ProcessReturningKitty();
        }
        else
        {
            if (timer != null)
            {
                timer.text = Utils.Date.TimeFormat(timeTillReturn);
            }

            if (progressSlider != null)
            {
                progressSlider.value = (float)timeTillReturn.TotalSeconds / (float)totalTravelTime.TotalSeconds;
            }
        }
    }

    public void PulseRush(bool pulse = true)
    {
        // Turning the pulse on also queues the rush button as the hand target. TryShowHand shows
        // the hand now if the icon is active, or else on the next OnEnable.
        rushButton.Pulsing = pulse;

        if (pulse)
        {
            showHandTarget = (RectTransform)rushButton.transform;
            TryShowHand();
        }
    }

    public void CheckForQuest()
    {
        bool resetIcon = true;

        // The story look applies only when a story chain is active, its quest is an exploration
        // quest given by a character, this cat is tracked by it and the character can be found.
        // Otherwise the icon is hidden and the bar goes back to the normal type.
        if (BetterSingleton<StoryChainController>.Instance.StoryChainActive)
        {
            IQuest quest = KittyQuestManager.Instance.Quests.GetQuest(StoryChainController.QUEST_ID);

            if (quest != null)
            {
                ExplorationQuestFactory.ExplorationQuest explorationQuest = quest as ExplorationQuestFactory.ExplorationQuest;

                if (explorationQuest != null)
                {
                    if (explorationQuest.QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.Character &&
                        explorationQuest.IsCatTracked(kitty.catId))
                    {
                        questCharacter = CharacterManager.GetCharacter(explorationQuest.QuestGiver.identifier);
                        if (questCharacter != null)
                        {
                            storyIcon.SetActive(true);
                            barBackground.SetType(QuestTypeSensitive.Type.Story);
                            resetIcon = false;

                            if (storyCharacter != null)
                            {
                                storyCharacter.SetSprite(ManagedSprite.GetParameterWrapper(questCharacter, true, SpriteManager.TransparentSprite));
                            }
                        }
                    }
                }
            }
        }

        if (resetIcon)
        {
            storyIcon.SetActive(false);
            barBackground.SetType(QuestTypeSensitive.Type.Normal);
        }

        // Applied last so the hide overrides the bar object's state left by SetType.
        if (canHideProgressBar)
        {
            barBackground.gameObject.SetActive(false);
        }
    }

    public void OnQuestPressed()
    {
        if (questCharacter != null)
        {
            // The description format receives the cat's name first and then the character's name.
            CharacterMessagePanel.ShowMessage(ManagedSprite.GetParameterWrapper(questCharacter),
                                              Translation.Get("Panels/MapPanel/MapKittyIcon/CharacterOnAQuest/Title"),
                                              string.Format(Translation.Get("Panels/MapPanel/MapKittyIcon/CharacterOnAQuest/Description"), kitty.Name, questCharacter.Name),
                                              Translation.Get("Panels/Common/Term/Okay"));
        }
    }

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void TryShowHand()
    {
        // When the icon is inactive, the target stays queued so OnEnable can show the hand later.
        if (showHandTarget != null && gameObject.activeInHierarchy)
        {
            KillHand();

            tutorialHand = PawManager.Instance.PlayTapHandOnUI(showHandTarget);
            tutorialHand.LoopDelay = 1.5f;

            // We only play this once inside OnEnable, so setting this null will prevent us
            // from playing it in other situations (ie. when the timer updates)
            showHandTarget = null;
        }
    }
}
