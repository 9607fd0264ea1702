/*
 * A reusable cat picker. SelectCats sets the title, a validation filter, a selection limit and the
 * callbacks, then shows the panel. FillItems walks the collection, keeps the cats that pass
 * validation and builds one page of cells; the scroll pagination calls it again on page change.
 * Clicking cells updates selectedKitties and a running count, locks unselected cells at the limit,
 * and turns Select on once the rule is met. OnSelectPressed passes the selection to the callback,
 * while any other hide passes null. A coroutine on HouseController polls the cells' sprites while
 * the list is up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class CatSelectionPanel : Panel
{
    [SerializeField]
    private TMPro.TextMeshProUGUI titleText;
    [SerializeField]
    private TMPro.TextMeshProUGUI titleFront;
    [SerializeField]
    private CatSelectCell cellPrefab;
    [SerializeField]
    private Transform catListScrollParent;
    [SerializeField]
    private GameObject noCats;
    [SerializeField]
    private TMPro.TextMeshProUGUI count;
    [SerializeField]
    private KittyButton closeButton;
    [SerializeField]
    private KittyButton selectButton;
    [SerializeField]
    private TMPro.TextMeshProUGUI selectText;
    [SerializeField]
    private ScrollViewPagination scrollViewPagination;

    private List<CatSelectCell> cells;
    /// <summary>
    /// Decides which cats appear. It must be set before Show, since GetValidatedCats and FillItems
    /// call it with no null check.
    /// </summary>
    private SelectionValidDelegate validationDelegate;
    /// <summary>
    /// Called at most once per show: with the array from OnSelectPressed, or with null from OnHide;
    /// it is set to null after either.
    /// </summary>
    private CatSelectionDelegate selectionDelegate;
    /// <summary>
    /// Optional hook run on the built cells after each FillItems, such as CatSelectionConfigure.
    /// </summary>
    private PostPopulationConfigureDelegate configureDelegate;
    /// <summary>
    /// Number of picks so far, kept across pages; it is reset only in OnShow.
    /// </summary>
    private int selectedCount;
    /// <summary>
    /// Largest number of picks allowed; reaching it locks every unselected cell.
    /// </summary>
    private int maxSelect;
    /// <summary>
    /// When true, Select turns on only at exactly maxSelect picks; otherwise any pick turns it on.
    /// </summary>
    private bool requireMax;
    private TutorialHand tutorialHand;
    /// <summary>
    /// Handle to the sprite-polling coroutine, kept so a new start can stop the old one.
    /// </summary>
    private Coroutine onScreenRoutine;
    /// <summary>
    /// Kept across page refreshes so cells rebuilt by FillItems can be ticked again by catId.
    /// </summary>
    private List<CustomKittyAttributes> selectedKitties;
    public delegate void CatSelectionDelegate(CustomKittyAttributes[] selected);
    public delegate void PostPopulationConfigureDelegate(List<CatSelectCell> cells);
    public delegate bool SelectionValidDelegate(CustomKittyAttributes kitty);
    public delegate void CellSelectedDelegate(CatSelectCell cell);
    /// <summary>
    /// Does nothing if the panel cannot be found. OnShow resets the count and the selection, so
    /// nothing carries over from an earlier use.
    /// </summary>
    public static void SelectCats(string title, int maxSelect, bool requireMax, SelectionValidDelegate validationDelegate, PostPopulationConfigureDelegate configure, CatSelectionDelegate onSelect)
    {
        CatSelectionPanel panel = PanelManager.Instance.GetPanel<CatSelectionPanel>();
        if (panel != null)
        {
            panel.titleText.text = panel.titleFront.text = title;
            panel.validationDelegate = validationDelegate;
            panel.selectionDelegate = onSelect;
            panel.configureDelegate = configure;
            panel.maxSelect = maxSelect;
            panel.requireMax = requireMax;

            panel.Show();
        }
    }
    /// <summary>
    /// Returns a new list on each call; its count drives paging and the page cap in FillItems.
    /// </summary>
    public List<CustomKittyAttributes> GetValidatedCats()
    {
        List<CustomKittyAttributes> cats = new List<CustomKittyAttributes>();
        foreach(CustomKittyAttributes cat in BetterSingleton<PlayerKitties>.Instance.CatCollection)
        {
            if (validationDelegate.Invoke(cat))
            {
                cats.Add(cat);
            }
        }
        return cats;
    }
    protected override void OnShow()
    {
        base.OnShow();
        // Select starts disabled; OnMutliSelectCellCallback enables it once the selection rule
        // holds.
        selectButton.Interactable = false;
        selectedCount = 0;
        if (requireMax)
        {
            selectText.text = SelectButtonText(selectedCount, maxSelect);
        }
        else
        {
            selectText.text = SelectButtonText(0);
        }

        //hack for the pagination in this screen the panel cat count cannot change, 
        scrollViewPagination.RefreshCellsDelegate = delegate
        {
            // On a page change, cells are rebuilt from the new PanelCatStart, the view returns to
            // the top, and polling restarts because ClearItems stopped it.
            FillItems();

            //scroll view go to top.
            ScrollRect scrollRect = catListScrollParent.parent.parent.GetComponent<ScrollRect>();
            scrollRect.verticalNormalizedPosition = 1;

            StartCatSelectCellOnScreenCheck();
        };
        //small hack so that theres right or left more in the cells, pagination doesnt work so good in cat select cell panel because it has a fixed cell amount most likely the max
        
        //thisi s a panel cat start count
        scrollViewPagination.PanelCatStart = 0;
        scrollViewPagination.PanelCatCount = scrollViewPagination.CellsPerPage;
        scrollViewPagination.PanelCurrentPage = 1;
        // CollectionCount is the number of cats that pass validation, not the size of the whole
        // collection.
        scrollViewPagination.CollectionCount = GetValidatedCats().Count;
        scrollViewPagination.UpdatePageProgress();

        //clear the selected.
        if (selectedKitties == null)
        {
            selectedKitties = new List<CustomKittyAttributes>();
        }
        selectedKitties.Clear();
        FillItems();

        //scroll view go to top.
        ScrollRect scrollRect = catListScrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1;


        // When SirHerbertSherbet is null, close and select are disabled and a tutorial hand points
        // at cells[0], which needs at least one valid cat to exist.
        if (BetterSingleton<PlayerKitties>.Instance.SirHerbertSherbet == null)
        {
            closeButton.Interactable = false;
            selectButton.Interactable = false;
            //tutoralHand
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)cells[0].transform);
            tutorialHand.LoopDelay = 1.5f;
        }
        else
        {
            closeButton.Interactable = true;
        }
        // Polling starts only after the list is built.
        StartCatSelectCellOnScreenCheck();
    }
    /// <summary>
    /// Builds labels such as "Select (2/3)" when requireMax is set, or "Select (2)" otherwise; the
    /// word comes from translation.
    /// </summary>
    private string SelectButtonText(string count)
    {
        return string.Format("{0} ({1})", Translation.Get("Panels/Common/Term/Select"), count);
    }
    private string SelectButtonText(int count)
    {
        return SelectButtonText(count.ToString());
    }
    private string SelectButtonText(int count, int max)
    {
        return SelectButtonText(string.Format("{0}/{1}", count, max));
    }
    protected override void OnHide()
    {
        ClearItems();
        //ensure we have no more ongoing delegate action.
        scrollViewPagination.RefreshCellsDelegate = null;
        // A callback still set here means Select was not pressed, so the caller receives null as a
        // cancel.
        if (selectionDelegate != null)
        {
            selectionDelegate.Invoke(null);
            selectionDelegate = null;
        }
        KillHand();
        base.OnHide();
    }
    /// <summary>
    /// Stops polling and drops the selection before the base hide runs.
    /// </summary>
    public override void Hide()
    {
        StopCatSelectCellOnScreenCheck();
        selectedKitties.Clear();
        base.Hide();
    }
    public override void OnBackPressed()
    {
        // Back follows the close button's state, so it is ignored while the tutorial has the
        // button disabled.
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }
    /// <summary>
    /// Stops polling before the cells are cleared and destroyed, so the coroutine does not walk
    /// them meanwhile.
    /// </summary>
    private void ClearItems()
    {
        StopCatSelectCellOnScreenCheck();
        cells.Clear();

        foreach (Transform child in catListScrollParent)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }
    }
    /// <summary>
    /// Any running poll is stopped first, so only one runs at a time.
    /// </summary>
    private void StartCatSelectCellOnScreenCheck()
    {
        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
        }
        MKLog.Log("STARTING ON SCREEN CHECK", "green");
        onScreenRoutine = HouseController.Instance.StartCoroutine(OnScreenCheckIE());
    }
    private void StopCatSelectCellOnScreenCheck()
    {
        if (onScreenRoutine != null)
        {
            MKLog.Log("STOPPING ON SCREEN CHECK", "green");
            HouseController.Instance.StopCoroutine(onScreenRoutine);
            onScreenRoutine = null;
        }
    }
    /// <summary>
    /// Every 0.1 s of real time, until stopped, calls CheckSprite on each cell; destroyed cells
    /// compare equal to null in Unity and are skipped.
    /// </summary>
    private IEnumerator OnScreenCheckIE(float delay = 0.1f)
    {
        MKLog.Log("STARTING ON SCREEN CHECK", "green");
        yield return new WaitForSecondsRealtime(delay);
        while (true)
        {
            if (cells != null && cells.Count > 0)
            {
                foreach (CatSelectCell cell in cells)
                {
                    if (cell != null)
                    {
                        cell.CheckSprite();
                    }
                }
            }
            yield return new WaitForSecondsRealtime(delay);
        }
    }

    /// <summary>
    /// Builds the current page. index counts only cats that pass validation and is checked against
    /// maxLength as an absolute position. With PanelCatStart 0, 8 cells per page and 20 valid cats,
    /// maxLength is 8, so valid cats 0 to 7 get cells and the rest are skipped.
    /// </summary>
    private void FillItems()
    {
        if(cells == null)
        {
            cells = new List<CatSelectCell>();
        }

        ClearItems();

        CatSelectCell cell;

        int skipStep = scrollViewPagination.PanelCatStart;
        int maxLength = Mathf.Min(scrollViewPagination.PanelCatCount, GetValidatedCats().Count);

        int index = 0;
        foreach (CustomKittyAttributes kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
        {
            if (!validationDelegate.Invoke(kitty))
            {
                continue;
            }

            //store here a populate count.
            if (index < skipStep)
            {
                index++;
                continue;
            }
            if (index >= maxLength)
            {
                index++;
                continue;
            }
            cell = Instantiate(cellPrefab, catListScrollParent);
            if (cell != null)
            {
                cell.Configure(kitty, Translation.Get("Panels/Common/Term/Select"), new CellSelectedDelegate(OnMutliSelectCellCallback));
                //If we have this on the screen select it
                if (selectedKitties.FirstOrDefault(x => x.catId == cell.Kitty.catId) != null)
                {
                    cell.Selected = true;
                    cell.Tick.SetActive(true);
                }
                // If the limit is already reached, new unselected cells are created locked.
                cell.Locked = (selectedCount >= maxSelect && !cell.Selected);
                cells.Add(cell);
            }

            //increase the index.
            index++;
        }
        if (configureDelegate != null)
        {
            configureDelegate.Invoke(cells);
        }
        // The count label shows the cells on this page over the whole collection size, not over
        // the valid cats.
        noCats.SetActive(cells.Count == 0);
        selectButton.gameObject.SetActive(cells.Count > 0);
        count.text = string.Format("{0} / {1}", cells.Count, BetterSingleton<PlayerKitties>.Instance.CatCollection.Count);
    }
    public void OnSelectPressed()
    {
        if (selectionDelegate != null)
        {
            List<CustomKittyAttributes> args = new List<CustomKittyAttributes>();
            // The selection is copied, then cleared before the callback runs. The callback is then
            // set to null, so OnHide will not also send null.
            foreach (CustomKittyAttributes kitty in selectedKitties)
            {
                args.Add(kitty);
            }
            selectedKitties.Clear();
            selectionDelegate.Invoke(args.ToArray());
            //callback cleared now.
            selectionDelegate = null;
        }
        Hide();
    }

    /// <summary>
    /// Reads cell.Selected as the cell's new state: it adds the kitty and raises the count, or
    /// removes the kitty and lowers the count.
    /// </summary>
    private void OnMutliSelectCellCallback(CatSelectCell cell)
    {
        //we have clicked on a cell, check how many have been selected so far.
        if (cell.Selected)
        {
            selectedCount++;
            selectedKitties.Add(cell.Kitty);
        }
        else
        {
            selectedCount--;
            selectedKitties.Remove(cell.Kitty);
        }
        //go over stuff and lock all the kitties which arent selected.
        foreach (CatSelectCell catSelectCell in cells)
        {
            // With maxSelect 3 and three picks, every unselected cell locks; dropping one pick to
            // 2 unlocks them all.
            catSelectCell.Locked = (selectedCount >= maxSelect && !catSelectCell.Selected);
        }

        if (requireMax)
        {
            selectText.text = SelectButtonText(selectedCount, maxSelect);
        }
        else
        {
            selectText.text = SelectButtonText(selectedCount);
        }

        // With requireMax and a max of 3, only exactly 3 picks enable Select; without requireMax,
        // any count above zero does.
        if ((requireMax && selectedCount == maxSelect)
            || (!requireMax && selectedCount > 0))
        {
            selectButton.Interactable = true;
            // If the tutorial hand is showing, it moves from the first cell to the Select button.
            if (tutorialHand != null)
            {
                //rebuild tutorialHand
                KillHand();
                tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)selectButton.transform);
                tutorialHand.LoopDelay = 1.5f;
            }
        }
        else
        {
            selectButton.Interactable = false;
        }
    }
    /// <summary>
    /// Editor menu entry that opens the picker for up to 3 cats, with every cat valid, and logs the
    /// chosen names.
    /// </summary>
    [ContextMenu("Multi-Cat")]
    private void TestDisplay()
    {
        SelectCats("Multi-Cat", 3, false, SelectionValidationTest, null, SelectionCallbackTest);
    }

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }
    private bool SelectionValidationTest(CustomKittyAttributes kitty)
    {
        return true;
    }
    private void SelectionCallbackTest(CustomKittyAttributes[] selected)
    {
        if (selected != null)
        {
            foreach (CustomKittyAttributes kitty in selected)
            {
                TorvaRa.MKLog.Log("Selected: " + kitty.GeneratedOrUserDefinedName, null);
            }
        }
    }

    /// <summary>
    /// Post-population hook for one location. When the character quest slot holds an exploration
    /// quest at this location with a trait or an interest, it tags matching cats with the quest
    /// giver and moves quest cells to the front. If anything is missing or does not match, it
    /// returns without changing the cells.
    /// </summary>
    public static void CatSelectionConfigure(List<CatSelectCell> catSelectCells, LocationItem locationItem)
    {
        if (locationItem == null || catSelectCells == null || catSelectCells.Count < 1)
        {
            return;
        }
        if (BetterSingleton<KittyQuestManager>.Instance == null || CharacterManager.Instance == null)
        {
            return;
        }
        if (BetterSingleton<KittyQuestManager>.Instance.Quests == null)
        {
            return;
        }
        ExplorationQuestFactory.ExplorationQuest quest = BetterSingleton<KittyQuestManager>.Instance.Quests.GetQuest(KittyQuestManager.CHARACTER_QUEST_SLOT) as ExplorationQuestFactory.ExplorationQuest;
        if (quest == null)
        {
            return;
        }
        if(string.IsNullOrEmpty(quest.PersonalityTrait) && string.IsNullOrEmpty(quest.CatInterest))
        {
            return;
        }
        if (string.IsNullOrEmpty(quest.LocationID) || quest.LocationID != locationItem.Id)
        {
            return;
        }
        CharacterItem questGiver = CharacterManager.GetCharacter(quest.QuestGiver.identifier);
        if (questGiver == null)
        {
            return;
        }
        foreach(CatSelectCell cell in catSelectCells)
        {
            //set if this cat is showing a valid quests, because we think this will make a correct reward.
            if(cell == null || cell.Kitty == null)
            {
                continue;
            }
            // A cat matches when the quest's trait is non-empty and found in its personalities, or
            // the quest's interest is non-empty and found in its interests.
            bool showsQuest = Utils.StringHelpers.IsNotNullOrEmptyAndMatches(quest.PersonalityTrait, cell.Kitty.personalities) || Utils.StringHelpers.IsNotNullOrEmptyAndMatches(quest.CatInterest, cell.Kitty.interests);
            cell.SetQuestCharacter(showsQuest ? questGiver : null);
        }

        //move cells to the top. we want to order the list to top
        catSelectCells.Sort(delegate (CatSelectCell a, CatSelectCell b) 
        {
            // Null cells go last. Comparing b to a puts cells showing a quest before the others.
            // List.Sort is not stable, so order within each group can change.
            if(a == null) {
                return 1;
            }
            if(b == null) {
                return -1;
            }
            return b.ShowingQuest.CompareTo(a.ShowingQuest);
        });
        //actually move the cards
        for (int i = 0; i < catSelectCells.Count; i++)
        {
            // Sets the sibling index so the on-screen order matches the sorted list; the list is
            // the panel's own cells list when FillItems passes it.
            CatSelectCell cell = catSelectCells[i];
            if(cell != null)
            {
                cell.transform.SetSiblingIndex(i);
            }
        }
    }
}
