/*
 * Drives the cat collection tab of the inventory panel as a ScriptableObject: it builds
 * sub-category buttons for each kitty rarity, turns the chosen rarity into a filtered, paged list
 * of cells, and decides the preview's main button label and action for the selected kitty.
 * SubCategorySelected stores the tab, resolves selectedRarity and resets pagination. GetCells then
 * calls FilteredKittyCollection and pools cells only for the current page, each with a selection
 * callback that sets selectedKitty and refreshes the panel. In card-assigning mode an extra All
 * Cats tab sits at index 0, so every rarity tab is shifted by one. The panel reference is looked
 * up once and shared by all members, and a polling coroutine run through HouseController keeps
 * cell sprites checked while it is started.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine.UI;
using System.Collections;

[CreateAssetMenu(fileName = "New Cat Collection Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/CatCollectionContainer")]
public class InventoryPanelCatCollectionContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Raw tab position as clicked, including the All Cats offset in assigning mode;
    /// FilteredKittyCollection reads 0 here as the All Cats tab.
    /// </summary>
    private int tabIndex = 0;
    /// <summary>
    /// Handle of the sprite polling loop, held so StartCatImageCheck and CleanupCatImageCheck can
    /// stop it on HouseController, which runs it.
    /// </summary>
    private Coroutine onScreenRoutine = null;

    private KittyController.Rarity selectedRarity;
    /// <summary>
    /// Set by the cell selection callback in GetCells and cleared on enable; null means nothing is
    /// chosen, which GetMainButtonTitle shows as View and MainButtonPressed ignores.
    /// </summary>
    private CustomKittyAttributes selectedKitty = null;

    private InventoryCatCollectionPanel inventoryCatCollectionPanel;

    public KittyController.Rarity SelectedRarity => selectedRarity;

    private InventoryCatCollectionPanel InventoryCatCollectionPanel
    {
        get
        {
            // Looked up from PanelManager on first use and cached in the field for later calls.
            if (inventoryCatCollectionPanel == null)
            {
                inventoryCatCollectionPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
            }
            return inventoryCatCollectionPanel;
        }
    }

    /// <summary>
    /// A ScriptableObject asset keeps its field values between uses, so the selection is cleared
    /// each time the asset is enabled.
    /// </summary>
    private void OnEnable()
    {
        selectedKitty = null;
    }

    // Two main places where cats get hidden which are part of InventoryCategoryContainer type are FilteredKittyCollection and RemoveUnownedCat. If the cats are not in FilteredKittyCollection they will not be on screen.
    private IEnumerator OnScreenCheckIE(float delay = 0.1f)
    {
        MKLog.Log("STARTING ON SCREEN CHECK", "green");

        // WaitForSecondsRealtime ignores Time.timeScale, so the default 0.1 second period holds
        // even while game time is paused.
        yield return new WaitForSecondsRealtime(delay);

        // Never exits by itself; CleanupCatImageCheck or a new StartCatImageCheck stops it through
        // the stored handle.
        while (true)
        {
            // since CatCollectionCell could be destroyed, need to null check container list
            if (cells != null && cells.Count > 0)
            {
                // The explicit element type casts each entry, so this loop needs cells to hold
                // only InventoryCatCollectionCell instances or nulls.
                foreach (InventoryCatCollectionCell cccell in cells)
                {
                    if (cccell != null)
                    {
                        cccell.CheckSprite();
                    }
                }
            }

            yield return new WaitForSecondsRealtime(delay);
        }
    }

    public override void CategorySelected()
    {
        // The preview's main button is only usable with a kitty selected, and choosing this
        // category stops any running sprite poll.
        InventoryCatCollectionPanel.PanelPreviewCell.MainButton.Interactable = !(selectedKitty == null);

        CleanupCatImageCheck();
    }

    public void StartCatImageCheck()
    {
        // The earlier loop is stopped first so only one poll per container runs at a time.
        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
        }

        // container is ScriptableObject, so it can't start coroutine. Hence doing it through HouseController
        onScreenRoutine = HouseController.Instance.StartCoroutine(OnScreenCheckIE());
    }

    public void CleanupCatImageCheck()
    {
        MKLog.Log("STOPPING ON SCREEN CHECK", "green");

        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
            onScreenRoutine = null;
        }
    }

    private List<CustomKittyAttributes> RemoveUnownedCat(List<CustomKittyAttributes> kitties, string identifier)
    {
        // Owned cats pass through unchanged; otherwise the attributes for the identifier are
        // removed from the list, and a list without that entry is returned as is.
        if (PlayerKitties.Instance.ContainsKittyId(identifier))
        {
            return kitties;
        }

        if (kitties.Remove(KittyManager.Instance.GetKittyAttributesWithId(identifier)))
        {
            Debug.LogErrorFormat("RemoveUnownedCat: SUCCESS");
        }

        return kitties;
    }

    private List<CustomKittyAttributes> FilteredKittyCollection()
    {
        // Steps run in a fixed order and later ones override earlier ones: rarity list, whole
        // collection for All Cats, card filter, the single first-time cat, availability, St
        // Catrick hiding, then visiting quest cats. In FTU assigning mode the card-filtered list
        // is replaced by a one-item list, which must still pass the availability check.
        var collection = PlayerKitties.Instance.GetCollectionWithRarity(selectedRarity, true, false);

        // tabIndex 0 only means All Cats while assigning cards; outside that mode it is the first
        // rarity tab and the rarity list stays.
        if (tabIndex == 0 && InventoryCatCollectionPanel.IsAssigningCards)
        {
            collection = PlayerKitties.Instance.CatCollection;
        }

        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            collection = Singleton<KittyCardManager>.Instance.FilteredList(InventoryCatCollectionPanel.SelectedKittyCard.Value, collection);
        }

        if (InventoryCatCollectionPanel.FtuMode && InventoryCatCollectionPanel.IsAssigningCards)
        {
            var firstTimeKitty = new List<CustomKittyAttributes>();
            firstTimeKitty.Add(PlayerKitties.Instance.Jude);
            collection = firstTimeKitty;
        }

        // Server time is read once and shared by every element; a cat is kept if it is available
        // at that time or already owned.
        var now = Utils.Date.GetServerTime();
        collection = collection.Where(x => x.IsAvailableAt(now) || x.owned).ToList();

        if (KittyManager.Instance.HideStCatrick)
        {
            collection = RemoveUnownedCat(collection, PlayerKitties.Instance.StCatrickIdentifier);
        }

        // Visiting quest kitties of the selected rarity are appended after all filters, so they
        // skip the availability and St Catrick steps.
        if (InventoryCatCollectionPanel.IsShowingCollection)
        {
            var visitingQuestKitties = new List<CustomKittyAttributes>();
            foreach (var kitty in PlayerKitties.Instance.KittiesOnVisitingQuests)
            {
                if (kitty.rarity == selectedRarity)
                {
                    visitingQuestKitties.Add(kitty);
                }
            }

            collection.AddRange(visitingQuestKitties);
        }

        return collection;
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        // While assigning cards without a chosen card, no cells are built and cells, the empty
        // message and the buttons keep their earlier state.
        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            if (!InventoryCatCollectionPanel.SelectedKittyCard.HasValue)
            {
                return new List<InventoryShopPanelCell>();
            }
        }

        cells = new List<InventoryShopPanelCell>();

        List<CustomKittyAttributes> kitties = FilteredKittyCollection();

        int index = 0; // index of the kitty among those counted for pagination

        ScrollViewPagination pagination = InventoryCatCollectionPanel.ScrollViewPagination;

        int startIndex = pagination.PanelCatStart;                                   // items up to this index are placed in previous pages and so should not be added to this page
        int endIndex = Mathf.Min(pagination.PanelCatCount, kitties.Count);    // end index is what's sent in

        // With PanelCatStart 12, PanelCatCount 24 and 30 kitties, endIndex is 24, so kitties at
        // index 12 to 23 get cells and the others only advance index.
        for (int i = 0; i < kitties.Count; ++i)
        {
            CustomKittyAttributes kitty = kitties[i];

            if (index < startIndex || index >= endIndex)     // skip creation of cells outside this page
            {
                index++;
                continue;
            }

            // This skip leaves index unchanged, so the next kitty takes the same pagination index
            // and the page still fills up to endIndex.
            if (kitty.isSpecialEventCat && SpecialEventManager.CurrentSpecialEvent != null && !PlayerKitties.Instance.ContainsKittyId(kitty.catId))
            {
                // If the current cat is special event cat and it's not in the player's kitty collection then skip
                continue;
            }

            // Cells come from the pool named by poolID; the entry is added to cells even when it
            // lacks the component, so cells can contain null.
            RectTransform cellObject = UIPoolManager.GetObject(poolID);

            InventoryShopPanelCell cell = cellObject.GetComponent<InventoryShopPanelCell>();
            cells.Add(cell);

            if (cell != null)
            {
                var catCollectionCell = (InventoryCatCollectionCell)cell;

                // The callback clears every cell's highlight, stores the kitty and, unless
                // NoRefreshCells is set, rebuilds the preview and main button; NoRefreshCells is
                // reset at the end so it suppresses only one selection.
                catCollectionCell.Configure(kitty, index, (selectedIndex) =>
                {
                    // cell selection callback

                    foreach (var iterCell in cells)
                    {
                        iterCell.Select(false);
                    }

                    selectedKitty = kitty;

                    if (!NoRefreshCells)
                    {
                        InventoryCatCollectionPanel.FillItems(kitty);

                        KittyItem item = KittyManager.Instance.GetKittyItem(kitty.catId);
                        // hasCat is true for an owned cat, a purchasable one or one on a visiting
                        // quest.
                        bool buttonVisible = item != null ? item.Purchasable : false;
                        bool hasCat = PlayerKitties.Instance.ContainsKittyId(kitty.catId) || buttonVisible || PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty);

                        InventoryCatCollectionPanel.ConfigurePreviewCell(ManagedSprite.GetParameterWrapper(kitty), kitty.Name, GetMainButtonTitle(), string.Empty, string.Empty, hasCat);

                        InventoryCatCollectionPanel.PanelPreviewCell.MainButton.Interactable = !(selectedKitty == null);

                        var previewCell = InventoryCatCollectionPanel.PanelPreviewCell as InventoryCatCollectionPreviewCell;
                        if (previewCell != null)
                        {
                            previewCell.ConfigurePreviewCellForCatCollection(selectedKitty, InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.Collection);
                        }

                        // selectedIndex counts across all pages while cells holds only this page,
                        // so startIndex is subtracted: with startIndex 12, index 14 selects
                        // cells[2].
                        cells[selectedIndex - startIndex].Select(true);

                        // Cats on a visiting quest get no main button.
                        InventoryCatCollectionPanel.MainButton.gameObject.SetActive(!PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty));
                    }

                    // Assigning mode hides the main button even after the refresh above and leaves
                    // the assign controls to RefreshInteractable.
                    if (InventoryCatCollectionPanel.IsAssigningCards)
                    {
                        InventoryCatCollectionPanel.MainButton.gameObject.SetActive(false);
                        InventoryCatCollectionPanel.RefreshInteractable(InventoryCatCollectionPanel.SelectedKittyCard, InventoryCatCollectionPanel.SelectedKitty);
                    }

                    NoRefreshCells = false;

                });

                // sorting fixes collapsed layout, since animations tend to break the desired ordering
                cell.transform.SetSiblingIndex(i);
            }

            index++;
        }

        // Runs after the loop so the empty state reflects the number of cells built for this page.
        UpdateInventoryUI();

        if (cells.Count > 0)
        {
            // Only a non-empty page selects a cell here; with no cells, selectedKitty keeps its
            // earlier value.
            cells[0].OnCellSelected();
        }

        return cells;
    }

    private void UpdateInventoryUI()
    {
        // An empty page shows the empty message, disables both assign buttons and clears the
        // preview; a non-empty page hides the message and enables them.
        bool noCatsInThisCategory = cells.Count == 0;

        InventoryCatCollectionPanel.EmptyMessage.gameObject.SetActive(noCatsInThisCategory);

        InventoryCatCollectionPanel.AssignButton.Interactable = !noCatsInThisCategory;
        InventoryCatCollectionPanel.AssignAllButton.Interactable = !noCatsInThisCategory;

        if (noCatsInThisCategory)
        {
            var cell = InventoryCatCollectionPanel.PanelPreviewCell as InventoryCatCollectionPreviewCell;
            cell?.ClearPreviewCell();
        }
    }

    /// <summary>
    /// Member names double as translation key suffixes, so renaming one changes the key
    /// TranslateTerm looks up.
    /// </summary>
    private enum TranslationType
    {
        View,
        Explore,
        Purchase,
        Add,
        Find,
        Daily,
    }

    private string TranslateTerm(TranslationType type, string term = "Panels/Common/Term/")
    {
        // Daily uses its own key; every other type joins the prefix and member name, e.g. Explore
        // gives Panels/Common/Term/Explore.
        if (type == TranslationType.Daily)
        {
            return Translation.Get("Time/Day");
        }
        return Translation.Get(term + System.Enum.GetName(typeof(TranslationType), type));
    }

    private string PurchaseText(int cost)
    {
        // The coin sprite tag precedes the cost, and the n0 format adds group separators with no
        // decimals, e.g. 1500 becomes 1,500 in an English culture.
        return string.Format("<sprite name=\"Coin\">{0}", cost.ToString("n0"));
    }

    public override string GetMainButtonTitle()
    {
        // Assigning mode shows no title. Owned cats: exploring gives Find; a non-Special cat not
        // found in a room gives View if placed, else half the add-to-house cost; a Special cat
        // gives View if placed and not in a room, Add if unplaced. Unowned cats: purchasable gives
        // Purchase, a LimitedEdition daily reward gives the day, Hero and non-Common event cats
        // give View, other non-Common cats Explore and Common cats the full cost.
        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            return string.Empty;
        }

        if (selectedKitty == null)
        {
            return TranslateTerm(TranslationType.View);
        }

        if (IsKittyInCollection)
        {
            if (PlayerKitties.Instance.IsExploring(selectedKitty))
            {
                return TranslateTerm(TranslationType.Find);
            }
            else
            {
                var catSprite = HouseController.Instance.FindCatInRooms(selectedKitty.catId);
                if (catSprite == null && selectedKitty.rarity != KittyController.Rarity.Special)
                {
                    // With an add-to-house cost of 1000, an unplaced cat shows the coin sprite and
                    // 500.
                    return selectedKitty.placed ? TranslateTerm(TranslationType.View) : PurchaseText(Utils.Currency.AddCatToHouseCost() / 2);
                }
                else if (catSprite == null && selectedKitty.rarity == KittyController.Rarity.Special && selectedKitty.placed)
                {
                    return TranslateTerm(TranslationType.View);
                }
                else if (selectedKitty.rarity == KittyController.Rarity.Special && !selectedKitty.placed)
                {
                    return TranslateTerm(TranslationType.Add);
                }
            }
        }
        else
        {
            if (GetKittyItem != null && GetKittyItem.Purchasable)
            {
                return TranslateTerm(TranslationType.Purchase);
            }

            if (selectedKitty.rarity == KittyController.Rarity.LimitedEdition)
            {
                // A negative result falls through to the rarity checks below; a result of 3 gives
                // the Day term followed by 3.
                int day = InventoryCatCollectionPanel.GetDailyRewardCatIndex(selectedKitty.catId, 1);

                if (day >= 0)
                {
                    return string.Format("{0} {1}", TranslateTerm(TranslationType.Daily), day);
                }
            }

            if (selectedKitty.rarity == KittyController.Rarity.Hero)
            {
                return TranslateTerm(TranslationType.View);
            }
            else if (selectedKitty.rarity != KittyController.Rarity.Common && selectedKitty.isSpecialEventCat)
            {
                return TranslateTerm(TranslationType.View);
            }
            else if (selectedKitty.rarity != KittyController.Rarity.Common)
            {
                return TranslateTerm(TranslationType.Explore);
            }
            else
            {
                return PurchaseText(Utils.Currency.AddCatToHouseCost());
            }
        }
        // Reached for owned cats that no branch above matched, such as a non-Special cat found in
        // a room.
        return TranslateTerm(TranslationType.View);
    }
    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }
    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        var subCategoryButtons = new List<InventoryShopPanelSubCategoryButton>();

        var buttonPrefab = InventoryCatCollectionPanel.SubCategoryButtonPrefab;

        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            // The All Cats button is created first so it takes tab 0, the offset that
            // SubCategorySelected subtracts and FilteredKittyCollection tests.
            GameObject allCatsObject = Instantiate(buttonPrefab, buttonParent);
            var allCatsSubCategoryButton = allCatsObject.GetComponent<InventoryShopPanelSubCategoryButton>();
            subCategoryButtons.Add(allCatsSubCategoryButton);

            if (allCatsSubCategoryButton != null)
            {
                allCatsSubCategoryButton.Configure("AllCats", "RarityBadges/Icon_", false);
            }
        }

        // One button per Rarity member in declaration order, except KittyAdventures while that
        // feature is disabled.
        foreach (KittyController.Rarity rarity in System.Enum.GetValues(typeof(KittyController.Rarity)))
        {
            if (rarity == KittyController.Rarity.KittyAdventures && KittyAdventuresManager.IsKittyAdventuresDisabled)
            {
                continue;
            }

            GameObject buttonGO = Instantiate(buttonPrefab, buttonParent);

            InventoryShopPanelSubCategoryButton subCategoryButton = buttonGO.GetComponent<InventoryShopPanelSubCategoryButton>();
            subCategoryButtons.Add(subCategoryButton);

            if (subCategoryButton != null)
            {
                subCategoryButton.Configure(KittyController.GetNameOfRarityEnumValue(rarity), KittyController.GetRarityBadgeImageResourcePathPrefix, true);
            }
        }   

        // During the first-time flow of card assignment every tab button is made non-interactive.
        if (InventoryCatCollectionPanel.FtuMode && InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            foreach (var subCategoryButton in subCategoryButtons)
            {
                if (subCategoryButton != null)
                {
                    subCategoryButton.Interactable = false;
                }
            }
        }

        return subCategoryButtons;
    }

    /// <summary>
    /// A tab with no cats is made non-interactive and its background faded to a quarter alpha; the
    /// colour is copied, changed and reassigned because Color is a struct.
    /// </summary>
    private void SetSubCategoryButtonState(ref InventoryShopPanelSubCategoryButton subCategoryButton, int count)
    {
        subCategoryButton.Interactable = count > 0;

        Image background = subCategoryButton.GetComponent<Image>();
        if (background != null)
        {
            Color bgColor = background.color;
            bgColor.a = subCategoryButton.Interactable ? 1 : 0.25f;
            background.color = bgColor;
        }
    }

    private bool IsKittyInCollection
    {
        get
        {
            // A null kitty or an empty id counts as not in the collection.
            if (selectedKitty == null || string.IsNullOrEmpty(selectedKitty.catId))
            { 
                return false;
            }
            return PlayerKitties.Instance.ContainsKittyId(selectedKitty.catId);
        }
    }

    /// <summary>
    /// Looked up again on every access and needs selectedKitty to be set; the callers here check it
    /// for null first.
    /// </summary>
    private KittyItem GetKittyItem => KittyManager.Instance.GetKittyItem(selectedKitty.catId);

    private bool IsExplorableCat(KittyController.Rarity rarity)
    {
        // Every rarity except Hero and LimitedEdition is sent to the map when the cat is not in
        // the collection.
        return rarity != KittyController.Rarity.Hero && rarity != KittyController.Rarity.LimitedEdition;
    }

    public override void MainButtonPressed()
    {
        // Assigning mode and an empty selection do nothing. Otherwise: buy a purchasable
        // non-Common cat not in the collection; show the map at an exploring cat's location; send
        // an unowned explorable cat or St Catrick to a location from the panel; else place an
        // owned cat, add an unplaced Special cat, or add to the house if coins allow.
        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            return;
        }

        if (selectedKitty == null)
        {
            return;
        }

        if (selectedKitty.rarity != KittyController.Rarity.Common && !IsKittyInCollection && GetKittyItem != null && GetKittyItem.Purchasable)
        {
            // Show a purchase screen
            InventoryCatCollectionPanel.PurchaseKitty(selectedKitty);
        }
        else if (PlayerKitties.Instance.IsExploring(selectedKitty))
        {
            MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            mapPanel.ShowWithLocation(selectedKitty.locationObject);
        }
        else if (!IsKittyInCollection)
        {
            if (IsExplorableCat(selectedKitty.rarity))
            {
                // A cat of the running special event gets no map location, and the St Catrick
                // check below is skipped as well.
                if (SpecialEventManager.CurrentSpecialEvent != null && selectedKitty.isSpecialEventCat)
                {
                    return;
                }
                var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if (mapPanel != null)
                {
                    mapPanel.ShowWithLocation(InventoryCatCollectionPanel.FindLocationForRareCat(selectedKitty));
                }
            }

            if (selectedKitty.catId == PlayerKitties.Instance.StCatrickIdentifier)
            {
                var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if (mapPanel != null)
                {
                    mapPanel.ShowWithLocation(InventoryCatCollectionPanel.FindLocationForRareCat(selectedKitty));
                }
            }
        }
        else
        {
            if (PlayerKitties.Instance.IsOwned(selectedKitty))
            {
                InventoryCatCollectionPanel.CheckPlacement();
            }
            else if (selectedKitty.rarity == KittyController.Rarity.Special && !selectedKitty.placed && IsKittyInCollection)
            {
                InventoryCatCollectionPanel.AddToHouse();
            }
            else if (!PlayerCurrency.Instance.CanSpendCoins(Utils.Currency.AddCatToHouseCost()))
            {
                Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin);
            }
            else
            {
                InventoryCatCollectionPanel.AddToHouse();
            }
        }
    }

    public override void SecondaryButtonPressed()
    {
    }

    /// <summary>
    /// Repeats only the card filter and availability check of FilteredKittyCollection and is used
    /// to count cats for pagination and tab choice; with no card chosen in assigning mode the count
    /// is zero.
    /// </summary>
    private List<CustomKittyAttributes> GetFilteredKitties(List<CustomKittyAttributes> kitties)
    {
        List<CustomKittyAttributes> collection = kitties;

        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            if (!InventoryCatCollectionPanel.SelectedKittyCard.HasValue)
            {
                return new List<CustomKittyAttributes>();
            }
            collection = Singleton<KittyCardManager>.Instance.FilteredList(InventoryCatCollectionPanel.SelectedKittyCard.Value, collection);
        }

        collection = collection.Where(x => x.IsAvailableAt(Utils.Date.GetServerTime()) || x.owned).ToList();

        return collection;
    }

    public override void SubCategorySelected(int tabIndex)
    {
        // The field keeps the raw tab, so FilteredKittyCollection still sees 0 for All Cats, while
        // the parameter is shifted below for the rarity lookup.
        this.tabIndex = tabIndex;

        InventoryCatCollectionPanel _panel = InventoryCatCollectionPanel;

        ScrollViewPagination pagination = InventoryCatCollectionPanel.ScrollViewPagination;
        // Every tab change goes back to page one with the scroll view at its top, which is a
        // normalized vertical position of 1.
        pagination.PanelCatStart = 0;
        pagination.PanelCatCount = pagination.CellsPerPage;
        pagination.PanelCurrentPage = 1;
        InventoryCatCollectionPanel.ScrollRect.verticalNormalizedPosition = 1;

        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            // The All Cats tab returns before selectedRarity is set, so the previous rarity is
            // kept.
            if (tabIndex == 0)
            {
                // all cats
                pagination.CollectionCount = GetFilteredKitties(PlayerKitties.Instance.CatCollection).Count;
                pagination.UpdatePageProgress();
                return;
            }
            else
            {
                tabIndex -= 1;
            }
        }

        _panel.PanelPreviewCell.MainButton.Interactable = !(selectedKitty == null);

        // Tab positions map to Rarity members in declaration order: while assigning, tab 2 becomes
        // position 1, the second member.
        selectedRarity = ((KittyController.Rarity[])System.Enum.GetValues(typeof(KittyController.Rarity))).Cast<KittyController.Rarity>().ToArray()[tabIndex];

        _panel.GetCounts(selectedRarity);

        // CollectionCount drives page progress and starts from the same rarity list as GetCells,
        // filtered for cards and availability.
        pagination.CollectionCount = GetFilteredKitties(PlayerKitties.Instance.GetCollectionWithRarity(selectedRarity, true, false)).Count;
        pagination.UpdatePageProgress();

    }

    public override void SubCategoryFillComplete()
    {
    }

    public int GetFirstNonEmptySubCategory()
    {
        // Returns 0 when the All Cats list is non-empty while assigning, otherwise the position of
        // the first rarity with any cats, or 0 when every list is empty.
        int tabIndex = 0;

        int count;
        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            count = GetFilteredKitties(PlayerKitties.Instance.CatCollection).Count;

            if (count > 0)
            {
                return tabIndex;
            }
        }

        var rarityTypeValues = ((KittyController.Rarity[])System.Enum.GetValues(typeof(KittyController.Rarity))).Cast<KittyController.Rarity>().ToList();
        foreach (KittyController.Rarity rarity in rarityTypeValues)
        {
            count = GetFilteredKitties(PlayerKitties.Instance.GetCollectionWithRarity(rarity, true, false)).Count;

            if (count > 0)
            {
                return tabIndex;
            }

            tabIndex++;
        }

        return 0;
    }

    public override int PreferredStartingSubCategory()
    {
        // Only card assignment starts on the first non-empty tab; any other use opens on tab 0.
        if (InventoryCatCollectionPanel.IsAssigningCards)
        {
            return GetFirstNonEmptySubCategory();
        }

        return 0;
    }
}
