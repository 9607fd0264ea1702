/*
 * Base panel for the inventory and shop screens. Each entry in a list of category containers
 * supplies a title, button labels, sub-category buttons and cells. Showing picks a container, the
 * first one by default. It then runs CategoryButtonPressed, then CategorySelected, then
 * ConfigureForCategory, which builds sub-category buttons, presses the preferred one, fills the
 * cells and sizes the grid through the configurator. Cells go back to UIPoolManager between fills,
 * while sub-category buttons are destroyed and rebuilt. Tutorial helpers lock controls one frame
 * later and place a tap hand; OnHide clears the panel's state and unlocks the categories.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using System.Collections;
using TMPro;
using UnityEngine.Events;


public class InventoryShopBasePanel : Panel {
    public delegate void OnShowDelegate();
    public delegate void OnSubCategorySelectedDelegate(int tab);
    /// <summary>
    /// One-shot: OnShow invokes it and then clears it.
    /// </summary>
    public OnShowDelegate onShowDelegate;
    /// <summary>
    /// This delegate and ItemSelectedDelegate are cleared in Awake and OnHide, so callers must set
    /// them again for each showing.
    /// </summary>
    public OnSubCategorySelectedDelegate SubCategorySelectedDelegate;
    public delegate void OnCellSelected(InventoryShopPanelCell cell);
    public OnCellSelected ItemSelectedDelegate;

    /// <summary>
    /// CategoryButtonPressed uses one index for both this list and categoryButtons, so their orders
    /// must match.
    /// </summary>
    [SerializeField] protected List<InventoryShopPanelCategoryContainer> containers;
    /// <summary>
    /// InitialiseShopBase does not reset this, so reopening the panel returns to the last category.
    /// </summary>
    protected InventoryShopPanelCategoryContainer currentInventoryCategoryContainer;

    [SerializeField, Header("Transforms")]protected RectTransform subCategoryButtonParent;
    [SerializeField]protected RectTransform cellParent;
    protected List<InventoryShopPanelCell> cells;
    [SerializeField] protected List<InventoryShopPanelCategoryButton> categoryButtons;
    protected InventoryShopPanelCategoryButton currentCategoryButton;
    protected List<InventoryShopPanelSubCategoryButton> subCategoryButtons;
    protected InventoryShopPanelSubCategoryButton currentSubCategoryButton;
    
    [SerializeField, Header("Prefabs")]protected GameObject subCategoryButtonPrefab;

    [SerializeField, Header("Config Tools")]protected CellResizer buttonGridResizer;
    [SerializeField] protected InventoryShopPanelConfigurator configurator;
    [SerializeField] protected InventoryShopPanelPreviewCell panelPreviewCell;

    [SerializeField, Header("UI Items")]protected TextMeshProUGUI titleText;
    [SerializeField]protected KittyTextButton mainButton, secondaryButton;
    [SerializeField]protected KittyButton closeButton;

    public InventoryShopPanelCategoryContainer CurrentInventoryCategoryContainer{
        get{ return currentInventoryCategoryContainer;}
    }

    public RectTransform SubCategoryButtonParent {
        get{ return subCategoryButtonParent; }
    }

    public GameObject SubCategoryButtonPrefab {
        get{ return subCategoryButtonPrefab; }
    }

    public InventoryShopPanelPreviewCell PanelPreviewCell {
        get{ return panelPreviewCell; }
    }

    public KittyTextButton MainButton {
        get{ return mainButton; }
    }

    /// <summary>
    /// At most one tutorial hand is tracked; every helper kills the old hand before creating a new
    /// one.
    /// </summary>
    private TutorialHand tutorialHand;

    protected override void Awake()
    {
        base.Awake();
        InitialiseShopBase();
    }

    public void ShowWithCategory(int categoryIndex) {
        // An index past the end is ignored and the panel is not shown.
        if (containers.Count > categoryIndex) {
            currentInventoryCategoryContainer = containers[categoryIndex];
            Show();
        }
    }

    /// <summary>
    /// -99 means "not given" for every index argument. The category is selected at once, while the
    /// locking runs in a coroutine started on PanelManager's instance.
    /// </summary>
    public void LockDown(int categoryIndex = -99, bool lockAllCells = false, int unlockCellIndex = -99, int unlockSubCategoryIndex = -99, bool lockCategoryButtons = false, bool lockSubCategoryButtons = false, bool lockMainButton = false) {

        if (categoryIndex != -99 && containers.Count > categoryIndex) {
            CategorySelected(containers[categoryIndex]);
        }

        PanelManager.Instance.StartCoroutine(RunLockDown(lockAllCells, unlockCellIndex, unlockSubCategoryIndex, lockCategoryButtons, lockSubCategoryButtons, lockMainButton));
    }

    IEnumerator RunLockDown(bool lockAllCells = false, int unlockCellIndex = -99, int unlockSubCategoryIndex = -99, bool lockCategoryButtons = false, bool lockSubCategoryButtons = false, bool lockMainButton = false) {
        // Waiting until the end of the frame lets the cells and sub-category buttons created by
        // the selection exist before they are locked.
        yield return new WaitForEndOfFrame();
        if (lockAllCells && cells != null) {
            for (int i = 0; i < cells.Count; i++) {
                // Example: with five cells and unlockCellIndex 2, cells 0, 1, 3 and 4 are disabled
                // and cell 2 is left unchanged.
                if (i != unlockCellIndex && lockAllCells) {
                    cells[i].Interactable = false;
                }
            }
        }

        if (lockCategoryButtons && categoryButtons != null) {
            LockAllCategories();
        }

        if (lockSubCategoryButtons && subCategoryButtons != null) {
            LockAllSubCategories();
        }

        if (unlockSubCategoryIndex != -99 && subCategoryButtons != null && subCategoryButtons.Count > unlockSubCategoryIndex) {
            UnlockSubCategory(unlockSubCategoryIndex);
        }

        // Always written, so the default false re-enables a main button locked earlier.
        mainButton.Interactable = !lockMainButton;
    }

    protected override void OnShow() {
        base.OnShow();

        if (currentInventoryCategoryContainer == null) {
            currentInventoryCategoryContainer = containers[0];
        }

        // Going through the category button keeps the highlighted button in step with the
        // container.
        CategoryButtonPressed(containers.IndexOf(currentInventoryCategoryContainer));

        if (onShowDelegate != null) {
            onShowDelegate.Invoke();
            onShowDelegate = null;
        }
    }

    protected override void OnHide() {
        InitialiseShopBase();
        KillHand();
        UnlockAllCategories();
        base.OnHide();
    }

    private void InitialiseShopBase() {
        ClearSubCategories();
        subCategoryButtons = null;
        ClearCells();
        cells = null;
        ItemSelectedDelegate = null;
        SubCategorySelectedDelegate = null;
    }

    public void CategorySelected(InventoryShopPanelCategoryContainer categoryContainer) {
        // Sub-categories are rebuilt when none exist or the container changes. Selecting the same
        // category while its buttons exist keeps them.
        bool clearSubCategories = subCategoryButtonParent.childCount < 1 || currentInventoryCategoryContainer != categoryContainer || currentInventoryCategoryContainer == null;

        if (clearSubCategories) {
            ClearSubCategories();
            currentInventoryCategoryContainer = categoryContainer;
        }

        ConfigureForCategory(clearSubCategories);
        categoryContainer.CategorySelected();
    }
    
    protected void ConfigureForCategory(bool populateCategoryButtons = true) {
        titleText.text = currentInventoryCategoryContainer.ContainerTitle;
        string secondaryTitle = currentInventoryCategoryContainer.GetSecondaryButtonTitle();
        mainButton.SetText(currentInventoryCategoryContainer.GetMainButtonTitle());
        secondaryButton.SetText(secondaryTitle);

        // An empty secondary title hides the secondary button and gives the button grid one
        // column; otherwise the grid has two.
        if (string.IsNullOrEmpty(secondaryTitle)) {
            secondaryButton.gameObject.SetActive(false);
            buttonGridResizer.HorizontalCellCount = 1;
        } else {
            secondaryButton.gameObject.SetActive(true);
            buttonGridResizer.HorizontalCellCount = 2;
        }

        // With false the existing buttons are reused, unless the list is null.
        if (populateCategoryButtons || subCategoryButtons == null) {
            subCategoryButtons = currentInventoryCategoryContainer.GetSubCategoryButtons(subCategoryButtonParent);
        }

        // The preferred sub-category is pressed only when its index is in range; that press also
        // fills cells and fires SubCategorySelectedDelegate.
        if (subCategoryButtons != null && subCategoryButtons.Count > currentInventoryCategoryContainer.PreferredStartingSubCategory()) {
            SubCategoryButtonPressed(subCategoryButtons[currentInventoryCategoryContainer.PreferredStartingSubCategory()]);
        }

        // Filled again whether or not a sub-category was pressed, so categories without
        // sub-categories still get cells.
        FillCells(true);

        configurator.SetConfiguration(currentInventoryCategoryContainer.Configuration, cells.Count, currentInventoryCategoryContainer.ExpandCellsToFit, currentInventoryCategoryContainer.GridViewPadding, currentInventoryCategoryContainer.ForcedAspectRatio);
    }

    protected void FillCells(bool clear = false) {
        ClearCells(clear);
        cells = currentInventoryCategoryContainer.InitAndGetCells(cellParent);
    }

    protected void ClearCells(bool force = false) {
        // The pool is found through a PoolID on any child, and every instance under that parent id
        // is returned; without a pooled child nothing is returned.
        PoolID poolId = cellParent.GetComponentInChildren<PoolID>();
        if (poolId) {
            UIPoolManager.ReturnAllToPool(poolId.GetParentInstanceID(), force);
        }

        // Afterwards cells is an empty list rather than null.
        if (cells != null) {
            cells.Clear();
        } else {
            cells = new List<InventoryShopPanelCell>();
        }
    }

    protected void ClearSubCategories() {
        // Destroy takes effect at the end of the frame, so childCount still counts these buttons
        // until then.
        foreach (Transform child in subCategoryButtonParent) {
            Destroy(child.gameObject);
        }

        if (subCategoryButtons != null) {
            subCategoryButtons.Clear();
        } else {
            subCategoryButtons = new List<InventoryShopPanelSubCategoryButton>();
        }
    }

    public void MainButtonPressed() {
        if (currentInventoryCategoryContainer != null) {
            currentInventoryCategoryContainer.MainButtonPressed();                
        }
    }

    public void SecondaryButtonPressed() {
        if (currentInventoryCategoryContainer != null) {
            currentInventoryCategoryContainer.SecondaryButtonPressed();
        }
    }

    public void CategoryButtonPressed(int index) {
        foreach (InventoryShopPanelCategoryButton button in categoryButtons) {
            button.Select(false);
        }

        categoryButtons[index].Select(true);

        CategorySelected(containers[index]);
    }

    public void SubCategoryButtonPressed(InventoryShopPanelSubCategoryButton button) {
        if (subCategoryButtons == null || subCategoryButtons.Count == 0) {
            return;
        }

        // A button missing from the list gives -1, which is passed on to the container unchanged.
        int index = subCategoryButtons.IndexOf(button);

        foreach (InventoryShopPanelSubCategoryButton subButton in subCategoryButtons) {
            subButton.Select(false);
        }

        button.Select(true);

        // Order: the container learns the index, cells are refilled, the delegate runs, then the
        // container is told the fill is complete.
        currentInventoryCategoryContainer.SubCategorySelected(index);
        FillCells(true);

        if (SubCategorySelectedDelegate != null) {
            SubCategorySelectedDelegate(index);
        }

        currentInventoryCategoryContainer.SubCategoryFillComplete();
    }
    
    public void ConfigurePreviewCell(ManagedSprite.ParameterWrapper managedSpriteWrapper, string titleText, string mainButtonText, string secondaryButtonText, string infoText, bool found = true) {
        panelPreviewCell.ConfigureCell(managedSpriteWrapper, titleText, mainButtonText, secondaryButtonText, infoText, found);
    }

    /// <summary>
    /// Refills only the cells, without forcing, and leaves the sub-category buttons untouched.
    /// </summary>
    public void Refresh() {
        if (currentInventoryCategoryContainer != null) {
            FillCells();
        }
    }

    public void LockClose() {
        closeButton.Interactable = false;
    }

    public void HighlightClose() {
        closeButton.Interactable = true;
        closeButton.Pulsing = true;
    }

    public void SetCloseToNormal() {
        closeButton.Interactable = true;
        closeButton.Pulsing = false;
    }

    public void LockMainButton() {
        mainButton.Interactable = false;
    }

    public void UnlockMainButton() {
        mainButton.Interactable = true;
    }

    public void PulseMainButton() {
        mainButton.Pulsing = true;
    }

    public void LockAllSubCategories() {
        foreach (InventoryShopPanelSubCategoryButton button in subCategoryButtons) {
            button.Interactable = false;
        }
    }

    public void LockAllCategories() {
        foreach (InventoryShopPanelCategoryButton button in categoryButtons) {
            button.Interactable = false;
        }
    }

    private void UnlockAllCategories() {
        foreach (InventoryShopPanelCategoryButton button in categoryButtons) {
            button.Interactable = true;
        }
    }

    public void UnlockSubCategory(int unlockSubCategoryIndex) {
        // Has no range check of its own; RunLockDown checks the index before calling.
        subCategoryButtons[unlockSubCategoryIndex].Interactable = true;
    }

    public void ShowFTUHandOnMainButton() {
        MKLog.Log("PLAYING HAND ON MAIN BUTTON", "yellow");
        KillHand();
        // Replaces any current hand and repeats the tap every 1.5 seconds.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)mainButton.transform, 0.3f, 1);
        tutorialHand.LoopDelay = 1.5f;
    }

    public void ShowFTUHandOnSubCategory(int subCategoryIndex) {
        if (subCategoryButtons == null || subCategoryButtons.Count == 0) {
            return;
        }

        // The index is not range-checked; a null entry simply returns.
        KittyButton button = subCategoryButtons[subCategoryIndex];

        if (button == null) {
            return;
        }

        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)button.transform, 0.3f, 1);
        // Unlike the other hand helpers, this hand also gets an override canvas.
        PawManager.AddOverrideCanvas(tutorialHand.gameObject, 3);
        tutorialHand.LoopDelay = 1.5f;
    }

    public void ShowFTUHandOnFirstCell() {
        // Expects cells to be non-null, which holds after any fill or clear.
        if (cells.Count == 0) {
            return;
        }

        PlayTapOnCell(cells[0]);
    }

    public void PlayTapOnCell(InventoryShopPanelCell cell) {
        if (cell != null) {
            KillHand();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)cell.transform, 0.3f, 1);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    void KillHand() {
        if (tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    public void CellPressed(InventoryShopPanelCell cell) {
        if (ItemSelectedDelegate != null) {
            // Does nothing unless a caller has set ItemSelectedDelegate since the last hide.
            ItemSelectedDelegate(cell);
        }
    }

    public void ForceSubCategory(int index) {
        // Goes through the button's own press handler, so selection and refill happen as on a real
        // tap.
        subCategoryButtons[index].ButtonPressed();
    }
}
