/*
 * Runs the end-of-event screen for a special event. Configure must come before Show; it stores the
 * event and sets the title prefab, candy conversion image and description. OnShow applies the
 * theme, closes the candy store, switches the camera to pan and builds one cell per cat, furniture
 * and hat reward. The Go button works in two steps: the first press reveals the collected rewards
 * one at a time with the button locked, and the second press plays the candy conversion, may open
 * a hats-unlocked dialogue and then hides the panel. OnHide destroys the cells and marks the event
 * complete, and it does so whichever button closed the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventEndedPanel : Panel
{
    [Header("Event Ended Panel")]
    [SerializeField]
    private KittyButton goButton;
    private Animator animator;
    [SerializeField]
    private GameObject framePanel;
    [SerializeField]
    private Transform contentParent;
    [SerializeField]
    private EventEndedItemsCell itemsCellPrefab;
    [SerializeField]
    private Transform candyConversion;

    [SerializeField]
    [Header("Special Event Theme")]
    private Image panelBackground;
    [SerializeField]
    private Transform titleTransform;
    [SerializeField]
    private Image candyConversionImage; 
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private List<ThemeUIGroup> themesUIGroups;

    /// <summary>
    /// Set once the reveal coroutine has finished; OnGo reads it to choose between revealing and
    /// leaving, and OnClose and the second Go reset it.
    /// </summary>
    private bool finishedReveal = false;
    private SpecialEvent specialEvent;
    private List<EventEndedItemsCell> specialEventRewardCells;
    private List<SpecialEventReward> rewards; 

    private List<ThemeUIGroup> ThemesUIGroups 
    {
        get
        {
            if (themesUIGroups == null)
            {
                themesUIGroups = new List<ThemeUIGroup>();
            }
            return themesUIGroups;
        }
    }

    #region Show sprites
    private List<EventEndedItemsCell> SpecialEventRewardCells
    {
        get
        {
            if (specialEventRewardCells == null)
            {
                specialEventRewardCells = new List<EventEndedItemsCell>();
            }
            return specialEventRewardCells;
        }
    }

    private List<SpecialEventReward> Rewards
    {
        get
        {
            if (rewards == null) 
            {
                rewards = new List<SpecialEventReward>();
            }
            return rewards;
        }
    }

    private void PopulateSpecialEventRewards()
    {
        // The reward list is rebuilt on each show from the current event.
        Rewards.Clear();
        if (specialEvent == null)
        {
            return;
        }
        // The order cats, then furniture, then hats sets both the cell order and the reveal order.
        Rewards.AddRange(specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat));
        Rewards.AddRange(specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture));
        Rewards.AddRange(specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat));

        EventEndedItemsCell cell = null;
        foreach (var reward in Rewards)
        {
            cell = Instantiate(itemsCellPrefab, contentParent);
            if (cell == null) 
            {
                continue;
            }
            // A cell whose ConfigureCell fails is destroyed and not tracked, so there may be fewer
            // cells than rewards.
            if (cell.ConfigureCell(reward))
            {
                SpecialEventRewardCells.Add(cell);
            }
            else 
            {
                Debug.LogError("Unable to load Sprite for cell. Removing cell");
                Destroy(cell.gameObject);
            }
        }
    }

    private void ClearSpecialEventRewards()
    {
        EventEndedItemsCell cell = null;
        // Walks from the end so that removing entries never shifts an element that has not been
        // visited yet.
        for (int i = SpecialEventRewardCells.Count - 1; i >= 0; --i)
        {
            cell = SpecialEventRewardCells[i];
            SpecialEventRewardCells.Remove(cell);
            Destroy(cell.gameObject);
        }
    }
    #endregion

    private IEnumerator RevealCollectedSpecialEventRewardsIE(float delay)
    {
        foreach (var item in SpecialEventRewardCells)
        {
            // The wait applies only after a reward that reveals; uncollected cells pass with no
            // pause, e.g. four cells with two collected and a delay of 1 take about two seconds.
            if (item.RevealIfCollected())
            {
                yield return new WaitForSecondsRealtime(delay);
            }
        }
        finishedReveal = true;
    }

    protected override void OnShow()
    {
        // The theme is applied before base.OnShow runs.
        UpdateThemeUI(specialEvent);
        base.OnShow();

        //hide IAP panel
        Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().Hide();

        if (MasterCamera.Instance != null) 
        {
            MasterCamera.Instance.EnterPanCam();
        }
        PopulateSpecialEventRewards();
    }   

    protected override void OnHide()
    {
        ClearSpecialEventRewards();

        // completing the event that just ended
        SpecialEventManager.CompleteSpecialEvent(specialEvent);

        candyConversion.gameObject.SetActive(false);

        base.OnHide();
    }

    private IEnumerator CheckRewards(float delay) 
    {
        // The button stays locked during the reveal, so repeated presses cannot start overlapping
        // reveals.
        goButton.Interactable = false;
        yield return StartCoroutine(RevealCollectedSpecialEventRewardsIE(delay));
        goButton.Interactable = true;
    }

    /// <summary>
    /// Back presses are ignored, so the panel closes only through its own buttons.
    /// </summary>
    public override void OnBackPressed() { }

    #region Buttons
    public void OnClose()
    {
        finishedReveal = false;
        Hide();
    }

    public void OnGo()
    {
        if (!finishedReveal)
        {
            // First press: reveal the collected rewards; finishedReveal becomes true when the
            // coroutine ends.
            StartCoroutine(CheckRewards(1f));
        }
        else if (finishedReveal) 
        {
            finishedReveal = false;
            // returning to house, the house controller should check if there is a new event to show and show it
            StartCoroutine(OnGoIE());
        }
    }
    #endregion

    private IEnumerator CandyConversionIE(float delay) 
    {
        framePanel.gameObject.SetActive(false);
        // The frame is hidden and the conversion view is configured with the event and shown, then
        // the coroutine waits for the given real-time seconds.
        candyConversion.gameObject.GetComponent<CandyConversion>().Configure(specialEvent);
        candyConversion.gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(delay);
    }

    private bool HasUnlockedHats() 
    {
        // Only hat rewards that the manager reports as collected count as unlocked.
        foreach (var reward in Rewards.Where(x => x.GetReward().type == PlayerReward.Reward.Hat))
        {
            if (SpecialEventManager.SpecialEventRewardWasCollected(reward))
            {
                return true;
            }
        }
        return false;
    }
 
    private IEnumerator OnGoIE() 
    {
        yield return new WaitForSecondsRealtime(0.25f);
        // The conversion runs as a coroutine on HouseController, and OnGoIE waits for it, so about
        // 2.75 real seconds pass before the hat check.
        yield return HouseController.Instance.StartCoroutine(CandyConversionIE(2.5f));
        if (HasUnlockedHats())
        {
            HatsUnlockedDialogue();
        }
        // Hiding triggers OnHide, which destroys the cells and completes the event.
        Hide();
    }

    private void HatsUnlockedDialogue() 
    {
        //update Jude dialogue for new event here
        var dialogueComponent = new DialogueComponent
        {
            expression = DialoguePanel.Expressions.Happy,
            text = Translation.Get("SpecialEvents/EventEndedDialogue/DialogueComponent/Index0/Text")
        };

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent, () =>
        {
            // The store is opened through HouseController, because this panel has already been
            // hidden by the time the dialogue closes.
            HouseController.Instance.StartCoroutine(ShowHatStoreAfterDelay(0.1f));
        }, false);
    }

    private IEnumerator ShowHatStoreAfterDelay(float delay) 
    {
        yield return new WaitForSecondsRealtime(delay);

        var hatRewards = specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat);
        // Only the first hat reward is opened in the store, and its RewardItem is cast to
        // ShopHatItem.
        if (hatRewards.Count > 0)
        {
            //dialogue set, show HatStore
            var item = hatRewards[0];
            ShopHatItem hatItem = (ShopHatItem)item.RewardItem;
            Singleton<PanelManager>.Instance.GetPanel<StorePanel>().ShowWithSelectedItem(hatItem);
        }        
    }

    #region Theming

    private void UpdateThemeUI(SpecialEvent specialEvent)
    {
        SpecialEventTheme.SetImageMaterial(this.panelBackground, specialEvent);
        ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
    }

    public void Configure(SpecialEvent specialEvent)
    {
        this.specialEvent = specialEvent;

        // A null event is still stored, so OnShow and OnHide will receive null.
        if (specialEvent == null) 
        {
            Debug.LogError("no event");
            return;
        }

        var specialEventTheme = SpecialEventManager.GetTheme(specialEvent);
        if (specialEventTheme != null) 
        {
            // The theme's title prefab replaces any title objects already under titleTransform.
            this.SetTitle(specialEventTheme.EndEventPanel.TitlePrefab);
            if (candyConversionImage != null) 
            {
                candyConversionImage.sprite = specialEventTheme.EndEventPanel.CandyConversionImage;
            }
        }

        // The description key contains the event name, as with the title keys.
        description.text = Translation.Get("SpecialEvents/{0}/EventEndedPanel/Text", this.specialEvent.name);
    }
    private bool SetTitle(GameObject prefab) 
    {
        if (titleTransform == null || prefab == null) 
        {
            return false;
            
        }
        ClearTitle();
        Instantiate(prefab, titleTransform);                
        return true;
    }
    private void ClearTitle() 
    {
        if (titleTransform == null)
        {
            return;
        }
        // Destroy takes effect at the end of the frame, so the old title objects remain until
        // then.
        foreach (Transform item in titleTransform.transform)
        {
            Destroy(item.gameObject);
        }
    }
    #endregion
}
