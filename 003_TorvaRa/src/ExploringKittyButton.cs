/*
 * Drives one map cell for an exploration slot, which either tracks a kitty that is out exploring
 * or offers to add one. ConfigureKitty sets the kitty, a tick and an orange or green background,
 * and checks whether the kitty belongs to the active story quest. Update then counts down to the
 * return time each frame; once that time passes, it marks the cell returned and fires the return
 * callback a single time. ConfigureAddKitty clears the kitty, which stops the countdown. Selecting
 * a kitty cell shows its quest message, and selecting an add cell opens cat selection for one cat
 * and hands that cat to the lures panel.
 */
using UnityEngine;
using TMPro;
using System;
using TorvaRa;

public class ExploringKittyButton : KittyButton
{
    [SerializeField]
    private ManagedImage itemImage;

    [SerializeField]
    private TextMeshProUGUI timer;

    [SerializeField]
    private GameObject storyIcon;

    [SerializeField]
    private ManagedImage storyCharacter;


    [SerializeField]
    private ManagedImage cellBackground;

    [SerializeField]
    private UnityEngine.UI.Image tickImage;

    /// <summary>
    /// Null for an add-kitty cell; Update and OnSelect branch on this.
    /// </summary>
    private CustomKittyAttributes kitty;

    public enum CellState
    {
        Exploring,
        Returned,
        AddKitty
    }

    public delegate void ExplorationReturnDelegate(ExploringKittyButton exploringKittyButton, CustomKittyAttributes kitty);

    private LocationItem location;

    /// <summary>
    /// Set by CheckForQuest when a character's story quest tracks the kitty; OnQuestPressed does
    /// nothing while it is null.
    /// </summary>
    private CharacterItem questCharacter;

    /// <summary>
    /// Cleared after its first call, so the return is reported only once.
    /// </summary>
    public ExplorationReturnDelegate explorationReturnDelegate;

    public void ConfigureKitty(CustomKittyAttributes kitty, LocationItem location, ExplorationReturnDelegate explorationReturnDelegate = null)
    {
        this.kitty = kitty;
        this.location = location;
        this.explorationReturnDelegate = explorationReturnDelegate;

        bool hasFinishedExploring = kitty.HasFinishedExploring();
        tickImage.gameObject.SetActive(hasFinishedExploring);

        // Finished kitties get the green returned background, and the others get the orange
        // exploring one.
        SetCellBackground(hasFinishedExploring ? CellState.Returned : CellState.Exploring, "Cells/");

        itemImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));

        CheckForQuest();
    }

    /// <summary>
    /// The tick follows the kitty's own finished state, whatever cellState is passed in, so a
    /// non-null kitty is required.
    /// </summary>
    public void UpdateCell(CellState cellState)
    {
        tickImage.gameObject.SetActive(kitty.HasFinishedExploring());
        SetCellBackground(cellState, "Cells/");
    }

    public void ConfigureAddKitty(LocationItem location)
    {
        this.location = location;
        this.kitty = null;

        tickImage.gameObject.SetActive(false);
        SetCellBackground(CellState.AddKitty, "Cells/");

        itemImage.SetSprite(ManagedSprite.GetParameterWrapper("Cells/icon_plus", SpriteManager.TransparentSprite));
        timer.text = Translation.Get("Panels/Common/Term/AddExploringKitty");
    }

    /// <summary>
    /// AddKitty shares the light brown default with any unlisted value.
    /// </summary>
    private string CellBackgroundColour(CellState cellState)
    {
        switch (cellState)
        {
            case CellState.Exploring:
                return "cell_orange";
            case CellState.Returned:
                return "cell_green";
            case CellState.AddKitty:
            default:
                return "cell_lightbrown";
        }
    }

    private void SetCellBackground(CellState cellState, string prefix = "Cells/")
    {
        cellBackground.SetSprite(ManagedSprite.GetParameterWrapper(prefix + CellBackgroundColour(cellState), SpriteManager.TransparentSprite));
    }

    void Update()
    {
        if (kitty == null)
        {
            return;
        }

        UpdateProgress();
    }

    private void UpdateProgress()
    {
        TimeSpan totalTime = ((DateTime)kitty.explorationReturn - (DateTime)kitty.explorationStart);
        // Compares against local time; a return at 12:00:00 checked at 11:58:30 leaves 90 seconds
        // for the timer text.
        TimeSpan timeRemaining = ((DateTime)kitty.explorationReturn - DateTime.Now);

        // Once the return time has passed, this branch runs every frame and reapplies the returned
        // state; only the callback is limited to a single call.
        if (timeRemaining.TotalSeconds < 0)
        {
            UpdateCell(CellState.Returned);
            if (explorationReturnDelegate != null)
            {
                explorationReturnDelegate(this, kitty);
            }

            explorationReturnDelegate = null;
        }
        else
        {
            timer.text = Utils.Date.TimeFormat(timeRemaining);
        }
    }

    private bool ValidExplorationQuest(ExplorationQuestFactory.ExplorationQuest quest, string kittyId)
    {
        // Requires a quest whose giver is a character and which tracks this kitty; a failed cast
        // to the exploration quest type gives null and fails here.
        return quest != null && quest.QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.Character && quest.IsCatTracked(kittyId);
    }

    public void CheckForQuest()
    {
        // The story icon is hidden unless every check below succeeds, so reconfiguring the cell
        // clears a stale icon.
        bool shouldReset = true;
        if (StoryChainController.Instance.StoryChainActive)
        {
            TorvaRa.Quests.IQuest quest = KittyQuestManager.Instance.Quests.GetQuest(StoryChainController.QUEST_ID);
            if (quest != null)
            {
                ExplorationQuestFactory.ExplorationQuest explorationQuest = quest as ExplorationQuestFactory.ExplorationQuest;
                if (ValidExplorationQuest(explorationQuest, kitty.catId))
                {
                    questCharacter = CharacterManager.GetCharacter(explorationQuest.QuestGiver.identifier);
                    if (questCharacter != null)
                    {
                        storyIcon.SetActive(true);
                        shouldReset = false;

                        if (storyCharacter != null)
                        {
                            storyCharacter.SetSprite(ManagedSprite.GetParameterWrapper(questCharacter, true, SpriteManager.TransparentSprite));
                        }
                    }
                }
            }
        }

        if (shouldReset)
        {
            storyIcon.SetActive(false);
        }
    }

    public void OnQuestPressed()
    {
        if (questCharacter == null)
        {
            return;
        }

        string title = Translation.Get("Panels/MapPanel/MapKittyIcon/CharacterOnAQuest/Title");
        // The description format takes the kitty name as {0} and the character name as {1}.
        string message = string.Format(Translation.Get("Panels/MapPanel/MapKittyIcon/CharacterOnAQuest/Description"), kitty.Name, questCharacter.Name);

        CharacterMessagePanel.ShowMessage(ManagedSprite.GetParameterWrapper(questCharacter, false, null), title, message, Translation.Get("Panels/Common/Term/Okay"));
    }

    private bool SelectionValidation(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return false;
        }

        // Only kitties that are placed and not already exploring can be picked.
        return !BetterSingleton<PlayerKitties>.Instance.IsExploring(kitty) && BetterSingleton<PlayerKitties>.Instance.IsPlaced(kitty);
    }

    private void CatSelectionConfigure(System.Collections.Generic.List<CatSelectCell> cells)
    {
        CatSelectionPanel.CatSelectionConfigure(cells, location);
    }

    private void CatSelection(CustomKittyAttributes[] selected)
    {
        // Acts only when exactly one kitty was chosen, which matches the limit of 1 passed to
        // SelectCats.
        if (selected != null && selected.Length == 1)
        {
            CustomKittyAttributes selectedKitty = selected[0];

            if (selectedKitty != null)
            {
                LuresPanel lurePanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
                if (lurePanel != null)
                {
                    lurePanel.Configure(new CustomKittyAttributes[] { selectedKitty }, location, LuresPanel.PanelSource.ExplorationPanel);
                    // The explore callback refreshes the returning-cats panel and the kitties
                    // shown at this location's map marker.
                    lurePanel.SetLurePanelExploreDelegate(() =>
                    {
                        ReturningExplorationCatsPanel returningCatsPanel = Singleton<PanelManager>.Instance.GetPanel<ReturningExplorationCatsPanel>();
                        if (returningCatsPanel != null)
                        {
                            returningCatsPanel.RefreshLocations();
                        }


                        MapLocation mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(location);
                        if (mapLocation != null)
                        {
                            mapLocation.SetLocationKitties();
                        }
                    });
                }
            }
        }
    }

    public void OnSelect()
    {
        // Selection is ignored while the returning-cats panel is off; that panel must exist,
        // because its state is read without a null check.
        if (((Panel)Singleton<PanelManager>.Instance.GetPanel<ReturningExplorationCatsPanel>()).PanelState == PanelManager.PanelState.OFF)
        {
            return;
        }

        // A kitty cell only shows the quest message, and that message does nothing without a quest
        // character.
        if (kitty != null)
        {
            OnQuestPressed();
            return;
        }

        CatSelectionPanel.SelectCats(
            Translation.Get("Panels/Common/Term/Select"),
            1,
            true,
            SelectionValidation,
            CatSelectionConfigure,
            CatSelection
        );
    }
}
