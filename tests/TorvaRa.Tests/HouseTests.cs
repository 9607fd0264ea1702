/*
 * Drives the house features end to end on a HouseScene built per test. Each test builds only the
 * managers, panels and rooms it needs, calls the game's own button and touch handlers, advances
 * frames or runs until a condition holds, and then checks currency, ownership counts, saved player
 * prefs and camera state. Every test ends by asserting that no exception was logged while its
 * scene was the latest one built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    /// <summary>
    /// The house jobs: buying furniture, placing and storing it, browsing storage, renovating rooms
    /// and levelling up.
    /// </summary>
    public class HouseTests : PlayerTest
    {
        /// <summary>
        /// Adds soft coins and premium gems with a "Test" source; the gem call runs even when gems
        /// is 0.
        /// </summary>
        private static void Give(HouseScene scene, int coins, int gems = 0)
        {
            scene.Currency.AddCoins(coins, PlayerCurrency.CurrencyTypes.Soft, "Test", string.Empty);
            scene.Currency.AddGems(gems, PlayerCurrency.CurrencyTypes.Premium, "Test", string.Empty);
        }


        [Fact]
        public void LevelUpFromXPUnlocksTheLevelsRoomAndFurnitureAndPaysItsReward()
        {
            HouseScene scene = new HouseScene();
            // The armchair needs level 2, so it can only become new once the player reaches that
            // level.
            ShopFurnitureItem armchair = scene.Furniture("armchair", 100, ItemManager.FurnitureSubCategories.Seating, minimumLevel: 2);
            LevelUpPanel levelUpPanel = HouseScene.MakePanel<LevelUpPanel>();
            HouseScene.Set(levelUpPanel, "currencyResultPrefab", scene.Template<ResultCell>("CurrencyCell"));
            HouseScene.Set(levelUpPanel, "categoryResultPrefab", scene.Template<ResultCell>("CategoryCell"));
            scene.Core().Managers(new ShopItem[] { armchair }).Ui(levelUpPanel).HouseWithRooms();
            scene.Frames(2);
            // At level 1 only the living room is open, so the bedroom starts locked.
            Assert.True(scene.House.IsRoomLocked(HouseScene.Bedroom));
            Assert.Equal(RenovateInfo.RenovateStatus.Locked, scene.BedroomManager.RenovateInfo.CurrentStatus);

            // 250 XP against 200 needed for level 2: the player rises one level with 50 XP left,
            // short of level 3 at 400.
            new XPReward(new PlayerReward(PlayerReward.Reward.XP, 250, "Quest")).ApplyReward();

            Assert.Equal(2, scene.Level.Level.Value);
            Assert.Equal(50, scene.Level.XP.Value);
            Assert.True(StandInPlayer.RunUntil(() => levelUpPanel.gameObject.activeSelf, 5));
            Assert.False(scene.House.IsRoomLocked(HouseScene.Bedroom));
            Assert.Equal(RenovateInfo.RenovateStatus.Unlocked, scene.BedroomManager.RenovateInfo.CurrentStatus);
            Assert.True(armchair.IsNew);
            // The reward is not paid while the level-up panel is open; closing it pays the 50
            // coins and 5 gems of level 2.
            Assert.Equal(0, scene.Currency.Coins.Value);

            levelUpPanel.OnBackPressed();

            Assert.Equal(50, scene.Currency.Coins.Value);
            Assert.Equal(5, scene.Currency.Gems.Value);
            Assert.True(scene.Level.LevelUpPanelShown);
            Assert.Empty(scene.Exceptions);
        }

        // A level 2 player, for whom the bedroom is open: it takes 3 hammers, 100 coins and time.
        private HouseScene RenovationScene(int unlockSeconds, out MaterialItem hammer, out RenovatePanel renovatePanel)
        {
            HouseScene scene = new HouseScene();
            // Saved before Core builds PlayerLevel, so the player starts at level 2 and the
            // bedroom is already unlocked.
            MKPlayerPrefs.SetInt("PlayerManager_Level", 2);
            hammer = HouseScene.Material("hammer");
            var materials = new List<RoomUnlock.RequiredMaterial> { new RoomUnlock.RequiredMaterial { material = hammer, cost = 3 } };
            // The panel's cell template is set before the panel is placed under the panel manager.
            renovatePanel = HouseScene.Set(HouseScene.MakePanel<RenovatePanel>(), "cellPrefab", scene.Template<HardwareCell>("HardwareCell"));
            scene.Core()
                .Managers(new ShopItem[0], new[] { hammer })
                .Ui(renovatePanel, HouseScene.MakePanel<RoomSelectorPanel>(), HouseScene.MakePanel<RevealPanel>(), HouseScene.MakePanel<ShopCurrencyPanel>())
                .HouseWithRooms(unlockSeconds, materials, 100);
            scene.Frames(2);
            return scene;
        }

        [Fact]
        public void RenovatingARoomSpendsMaterialsAndCoinsAndFinishesWhenItsTimerEnds()
        {
            // An unlock time of 1 second lets the renovation finish within the 5 second wait
            // below.
            HouseScene scene = RenovationScene(1, out MaterialItem hammer, out RenovatePanel renovatePanel);
            Give(scene, 150, 20);
            // Two of the three hammers needed, so the renovate button starts disabled.
            scene.Hardware.AddHardware(hammer, 2);
            RoomManager bedroom = scene.BedroomManager;
            Assert.Equal(RenovateInfo.RenovateStatus.Unlocked, bedroom.RenovateInfo.CurrentStatus);

            bedroom.RenovateInfo.MainButtonPressed();

            Assert.True(renovatePanel.gameObject.activeSelf);
            KittyButton renovateButton = (KittyButton)HouseScene.Get(renovatePanel, "renovateButton");
            Assert.False(renovateButton.Interactable);

            // The missing hammer is bought with gems, 5 each.
            renovatePanel.GetComponentInChildren<HardwareCell>().OnIncrementHardware();

            // Buying the third hammer takes 20 gems down to 15, and with 3 hammers the button is
            // enabled.
            Assert.Equal(15, scene.Currency.Gems.Value);
            Assert.Equal(3, scene.Hardware.GetHardwareCount(hammer));
            Assert.True(renovateButton.Interactable);

            renovatePanel.RenovateButtomPressed();

            Assert.False(renovatePanel.gameObject.activeSelf);
            // 150 coins less the 100 coin cost leaves 50, and all 3 hammers are spent.
            Assert.Equal(50, scene.Currency.Coins.Value);
            Assert.Equal(0, scene.Hardware.GetHardwareCount(hammer));
            Assert.Equal(RenovateInfo.RenovateStatus.Renovating, bedroom.RenovateInfo.CurrentStatus);
            Assert.False(scene.House.IsRoomRenovated(HouseScene.Bedroom));

            // The room counts as renovated only when the timer ends, not at the press.
            Assert.True(StandInPlayer.RunUntil(() => scene.House.IsRoomRenovated(HouseScene.Bedroom), 5));
            Assert.True(bedroom.IsRenovated);
            Assert.Equal(RenovateInfo.RenovateStatus.Ready, bedroom.RenovateInfo.CurrentStatus);
            // The finished room is saved under a key ending in the room number.
            Assert.True(MKPlayerPrefs.GetBool("HouseController_RenovatedRooms_R06"));
            Assert.Empty(scene.Exceptions);
        }

        // A player in the living room, with the store, the storage and the furniture editor.
        private HouseScene FurnitureSceneWith(HouseScene scene, params ShopItem[] items)
        {
            scene.Core()
                .Managers(items)
                .Ui(scene.Store(), scene.Inventory(), HouseScene.MakePanel<QuestPopupPanel>(), HouseScene.MakePanel<RoomSelectorPanel>(), HouseScene.MakePanel<ShopCurrencyPanel>())
                .HouseWithRooms();
            scene.Frames(2);
            // The camera enters the living room, so placed furniture goes there.
            scene.Cam.EnterRoomCam(scene.LivingRoomManager);
            return scene;
        }

        [Fact]
        public void FurnitureBoughtInTheStoreIsPaidForOwnedAndPlaced()
        {
            HouseScene scene = new HouseScene();
            ShopFurnitureItem armchair = scene.Furniture("armchair", 100, ItemManager.FurnitureSubCategories.Seating);
            scene = FurnitureSceneWith(scene, armchair);
            // 150 coins against an armchair costing 100.
            Give(scene, 150);
            StorePanel store = scene.Panels.GetPanel<StorePanel>();

            scene.Hud.ShowStorePanel();
            Assert.True(store.gameObject.activeSelf);
            store.MainButtonPressed();

            Assert.True(StandInPlayer.RunUntil(() => scene.Placement.CurrentEditMode == ItemPlacement.EditModes.Placing, 5));
            Assert.False(store.gameObject.activeSelf);
            // Nothing is charged while placing; payment waits for the purchase to be confirmed.
            Assert.Equal(150, scene.Currency.Coins.Value);

            scene.Hud.FurniturePurchasePopup.OnConfirmPurchase();
            scene.Hud.ConfirmFurniturePressed();
            scene.Frames(3);

            // Charged on confirm: 150 less 100 leaves 50. The armchair is owned and placed once,
            // and the living room's save names it.
            Assert.Equal(50, scene.Currency.Coins.Value);
            Assert.Equal(1, scene.Items.GetItemOwnedCount(armchair));
            Assert.Equal(1, scene.Items.GetItemPlacedCount(armchair));
            Assert.Equal(ItemPlacement.EditModes.None, scene.Placement.CurrentEditMode);
            Assert.Single(scene.LivingRoomManager.RoomFurniture.LoadedItems);
            Assert.Contains("armchair", MKPlayerPrefs.GetString("RoomFurniture_R01"));

            // Done reopens the store, where a second armchair is more than the player has.
            Assert.True(StandInPlayer.RunUntil(() => store.gameObject.activeSelf, 5));
            store.MainButtonPressed();
            scene.Frames(3);

            // 50 coins is short of the 100 price, so nothing is bought, placement does not start
            // and the currency shop panel opens instead.
            Assert.Equal(50, scene.Currency.Coins.Value);
            Assert.Equal(1, scene.Items.GetItemOwnedCount(armchair));
            Assert.Equal(ItemPlacement.EditModes.None, scene.Placement.CurrentEditMode);
            Assert.True(scene.Panels.IsPanelActive<ShopCurrencyPanel>());
            Assert.Equal(1, MKPlayerPrefs.GetInt("ItemManager_OwnedCount_armchair"));
            Assert.Empty(scene.Exceptions);
        }

        private static FurnitureAttributes[] SavedRoom(string roomNumber)
        {
            // Reads the furniture list saved for the room under RoomFurniture_ plus its number.
            return JsonHelper.FromMKNetJson<FurnitureAttributes>("RoomFurniture_" + roomNumber);
        }

        // A long press on a piece of furniture opens the editor on it.
        private static ItemPlacementGuide EditFurniture(HouseScene scene, FurnitureItem item)
        {
            // A touch start followed by its completion acts as the long press; the editor then
            // holds exactly one guide for the item.
            scene.Placement.EditTouchStarted(item);
            scene.Placement.EditTouchComplete();
            Assert.Equal(ItemPlacement.EditModes.Editing, scene.Placement.CurrentEditMode);
            return scene.Placement.PlacementGuides.Single(guide => guide.Item == item);
        }

        [Fact]
        public void FurnitureFromStorageIsPlacedMovedRotatedAndStoredWithTheRoomSavedAndLoadedBack()
        {
            HouseScene scene = new HouseScene();
            ShopFurnitureItem lamp = scene.Furniture("lamp", 100, ItemManager.FurnitureSubCategories.Seating);
            FurnitureSceneWith(scene, lamp);
            // Owned but not placed, so the lamp is in storage and placing it costs nothing; coins
            // stay at 0.
            scene.Items.SetItemOwned(lamp);
            InventoryPanel inventory = scene.Panels.GetPanel<InventoryPanel>();
            RoomFurniture livingRoom = scene.LivingRoomManager.RoomFurniture;

            inventory.ShowWithCategory(InventoryPanel.CategoryType.Furniture);
            inventory.MainButtonPressed();
            Assert.True(StandInPlayer.RunUntil(() => scene.Placement.CurrentEditMode == ItemPlacement.EditModes.Placing, 5));
            scene.Hud.FurniturePurchasePopup.OnConfirmPurchase();
            scene.Hud.ConfirmFurniturePressed();
            scene.Frames(3);

            Assert.Equal(0, scene.Currency.Coins.Value);
            Assert.Equal(1, scene.Items.GetItemPlacedCount(lamp));
            FurnitureItem placed = Assert.Single(livingRoom.LoadedItems);
            Assert.Equal("lamp", Assert.Single(SavedRoom(HouseScene.LivingRoom)).itemId);

            // The player drags it (the stand-in has no touches, so it is set where the drag ends)
            // and turns it.
            ItemPlacementGuide guide = EditFurniture(scene, placed);
            placed.transform.position = new Vector3(3, 0, 7);
            // One rotate press from the placed rotation; the test expects 270 degrees about y
            // afterwards.
            guide.FurniturePlacementCanvas.RotatePressed();
            Vector3 rotation = placed.transform.eulerAngles;
            Vector3 position = placed.transform.position;
            scene.Hud.ConfirmFurniturePressed();
            scene.Frames(3);

            FurnitureAttributes saved = Assert.Single(SavedRoom(HouseScene.LivingRoom));
            // Confirming the edit writes the moved position and turned rotation to the room's
            // single saved entry.
            Assert.Equal(position, saved.position);
            Assert.Equal(rotation, saved.rotation);
            Assert.Equal(270f, saved.rotation.y, 3);

            // The room loads back from what was saved.
            livingRoom.LoadItemsForRoom();
            scene.Frames(2);
            FurnitureItem loaded = Assert.Single(livingRoom.LoadedItems);
            // Loading maps the saved itemId back to the very same asset instance.
            Assert.Same(lamp, loaded.Data);
            Assert.Equal(position, loaded.transform.position);
            Assert.Equal(rotation, loaded.transform.eulerAngles);

            // Back to storage.
            guide = EditFurniture(scene, loaded);
            guide.FurniturePlacementCanvas.ReturnToInventoryPressed();
            scene.Frames(3);

            // Returning the lamp empties the room and its save; it is owned once and placed zero
            // times again.
            Assert.Empty(livingRoom.LoadedItems);
            Assert.Empty(SavedRoom(HouseScene.LivingRoom));
            Assert.Equal(1, scene.Items.GetItemOwnedCount(lamp));
            Assert.Equal(0, scene.Items.GetItemPlacedCount(lamp));
            Assert.Equal(ItemPlacement.EditModes.None, scene.Placement.CurrentEditMode);
            Assert.Empty(scene.Exceptions);
        }

        [Fact]
        public void FinishingAFurnitureEditKeepsTheCatVisitLockItFound()
        {
            HouseScene scene = new HouseScene();
            ShopFurnitureItem lamp = scene.Furniture("lamp", 100, ItemManager.FurnitureSubCategories.Seating);
            // The lamp is saved for the living room before the scene is built, then loaded into
            // the room.
            JsonHelper.SaveMKNetJson("RoomFurniture_" + HouseScene.LivingRoom, new[] { new FurnitureAttributes { itemId = "lamp" } });
            FurnitureSceneWith(scene, lamp);
            scene.LivingRoomManager.RoomFurniture.LoadItemsForRoom();
            scene.Frames(2);

            // A story moment keeps the cats from visiting.
            LockdownManager.Instance.LockCatVisits = true;
            EditFurniture(scene, Assert.Single(scene.LivingRoomManager.RoomFurniture.LoadedItems));
            scene.Hud.ConfirmFurniturePressed();
            scene.Frames(3);

            // Confirming the edit must leave the lock as it was set before the edit began.
            Assert.True(LockdownManager.Instance.LockCatVisits);
            Assert.Empty(scene.Exceptions);
        }

        private static List<string> StorageCells(InventoryPanel inventory)
        {
            List<string> items = new List<string>();
            InventoryShopPanelCell cell;
            // Reads cells from index 0 until GetCellAtIndex returns null, taking each cell's
            // private item id in display order.
            for (int i = 0; (cell = inventory.CurrentInventoryCategoryContainer.GetCellAtIndex(i)) != null; i++)
            {
                items.Add(((ShopItem)HouseScene.Get(cell, "item")).ItemId);
            }
            return items;
        }

        [Fact]
        public void StorageListsTheFurnitureOwnedButNotPlacedByCategory()
        {
            HouseScene scene = new HouseScene();
            ShopFurnitureItem armchair = scene.Furniture("armchair", 100, ItemManager.FurnitureSubCategories.Seating);
            ShopFurnitureItem sofa = scene.Furniture("sofa", 300, ItemManager.FurnitureSubCategories.Seating);
            ShopFurnitureItem stool = scene.Furniture("stool", 50, ItemManager.FurnitureSubCategories.Seating);
            ShopFurnitureItem vase = scene.Furniture("vase", 0, ItemManager.FurnitureSubCategories.Seating);
            HouseScene.Set(vase, "findable", true);
            FurnitureSceneWith(scene, armchair, sofa, stool, vase);
            // The armchair is owned twice and placed once, leaving one in storage; the sofa is
            // marked placed but never owned, the stool is neither, and the vase is owned and
            // findable. So storage lists the armchair and the vase.
            scene.Items.SetItemOwned(armchair, 2);
            scene.Items.SetItemPlaced(armchair, true);
            scene.Items.SetItemPlaced(sofa, true);
            scene.Items.SetItemOwned(vase);
            InventoryPanel inventory = scene.Panels.GetPanel<InventoryPanel>();

            inventory.ShowWithCategory(InventoryPanel.CategoryType.Furniture);

            Assert.Equal(new[] { "armchair", "vase" }, StorageCells(inventory));
            InventoryShopPanelSubCategoryButton[] tabs = inventory.SubCategoryButtonParent.GetComponentsInChildren<InventoryShopPanelSubCategoryButton>();
            // Three tabs: the first shows both, and the test expects the second to show only the
            // armchair and the third only the findable vase.
            Assert.Equal(3, tabs.Length);

            tabs[1].ButtonPressed();
            Assert.Equal(new[] { "armchair" }, StorageCells(inventory));

            tabs[2].ButtonPressed();
            Assert.Equal(new[] { "vase" }, StorageCells(inventory));
            // The main button stays usable on the vase's tab.
            Assert.True(inventory.MainButton.Interactable);
            Assert.Empty(scene.Exceptions);
        }

        [Fact]
        public void ARenovationNeedsItsCoinsAndCanBeRushedWithGemsThePlayerHas()
        {
            HouseScene scene = RenovationScene(3600, out MaterialItem hammer, out RenovatePanel renovatePanel);
            // 50 coins against the bedroom's 100 coin cost.
            Give(scene, 50);
            scene.Hardware.AddHardware(hammer, 3);
            RenovateInfo sign = scene.BedroomManager.RenovateInfo;

            sign.MainButtonPressed();
            renovatePanel.RenovateButtomPressed();

            // Too few coins: nothing is spent, the sign stays Unlocked and the currency shop
            // opens; it is hidden before the next try.
            Assert.Equal(50, scene.Currency.Coins.Value);
            Assert.Equal(3, scene.Hardware.GetHardwareCount(hammer));
            Assert.Equal(RenovateInfo.RenovateStatus.Unlocked, sign.CurrentStatus);
            Assert.True(scene.Panels.IsPanelActive<ShopCurrencyPanel>());
            scene.Panels.HidePanel(typeof(ShopCurrencyPanel));

            // 50 more makes 100, exactly the cost.
            Give(scene, 50);
            sign.MainButtonPressed();
            renovatePanel.RenovateButtomPressed();
            Assert.Equal(RenovateInfo.RenovateStatus.Renovating, sign.CurrentStatus);

            // Rushing an hour's work costs gems the player does not have yet.
            sign.RushButtonPressed();
            Assert.Equal(RenovateInfo.RenovateStatus.Renovating, sign.CurrentStatus);
            Assert.True(scene.Panels.IsPanelActive<ShopCurrencyPanel>());

            Give(scene, 0, 100);
            // The price is taken before the press; the player's gems must then drop by exactly
            // that much, from 100.
            int cost = sign.RushCost();
            sign.RushButtonPressed();

            Assert.True(cost > 0);
            Assert.Equal(100 - cost, scene.Currency.Gems.Value);
            Assert.True(scene.House.IsRoomRenovated(HouseScene.Bedroom));
            Assert.Empty(scene.Exceptions);
        }

        [Fact]
        public void TheCameraMovesBetweenTheHouseAndItsRoomsAndKeepsToAForcedRoom()
        {
            HouseScene scene = new HouseScene();
            scene.Core().Managers(new ShopItem[0]).Ui().HouseWithRooms();
            scene.Frames(2);
            List<CameraNode.CameraNodeTypes> views = new List<CameraNode.CameraNodeTypes>();
            int zoomedToForcedRoom = 0;
            // The delegates are static, so the handlers are removed in finally and do not stay
            // attached for later tests.
            MasterCamera.CameraNodeTypeChangedDelegate onViewChanged = view => views.Add(view);
            MasterCamera.ZoomedToRoomDelegate onZoomed = () => zoomedToForcedRoom++;
            MasterCamera.onCameraNodeTypeChanged += onViewChanged;
            MasterCamera.zoomedToRoomDelegate += onZoomed;
            try
            {
                RoomManager bedroom = scene.BedroomManager;
                Assert.Equal(CameraNode.CameraNodeTypes.Pan, scene.Cam.CurrentCamType);

                scene.Cam.EnterRoomCam(bedroom);

                Assert.Equal(CameraNode.CameraNodeTypes.Room, scene.Cam.CurrentCamType);
                Assert.Same(bedroom, scene.House.CurrentRoom);
                Assert.Same(bedroom.RoomCameraNode, scene.Cam.CameraNode);
                // The follow object moves straight to the room node's position.
                Assert.Equal(bedroom.RoomCameraNode.cameraPosition.position, scene.Cam.CamFollowObject.position);

                scene.Cam.ReturnToPan();

                Assert.Equal(CameraNode.CameraNodeTypes.Pan, scene.Cam.CurrentCamType);
                Assert.Null(scene.House.CurrentRoom);
                // Leaving a room clears the current room and keeps it as the last visited one.
                Assert.Same(bedroom, scene.House.LastVisitedRoom);

                // A story moment sends the player into the living room only.
                scene.Cam.SetForceRoomSelection(HouseScene.LivingRoom);
                scene.Cam.EnterRoomCam(bedroom);
                // With a forced room set, entering another room is refused and leaves the camera
                // on pan.
                Assert.Equal(CameraNode.CameraNodeTypes.Pan, scene.Cam.CurrentCamType);
                scene.Cam.EnterRoomCam(scene.LivingRoomManager);

                Assert.Same(scene.LivingRoomManager, scene.House.CurrentRoom);
                Assert.Equal(1, zoomedToForcedRoom);
                // Three view changes: into the bedroom, back to pan, into the forced living room;
                // the refused bedroom entry adds none, and the zoom to the forced room counts
                // once.
                Assert.Equal(new[] { CameraNode.CameraNodeTypes.Room, CameraNode.CameraNodeTypes.Pan, CameraNode.CameraNodeTypes.Room }, views);
                Assert.Empty(scene.Exceptions);
            }
            finally
            {
                MasterCamera.onCameraNodeTypeChanged -= onViewChanged;
                MasterCamera.zoomedToRoomDelegate -= onZoomed;
            }
        }

        [Fact]
        public void DraggingPansTheHouseCameraUnlessTheCameraIsLocked()
        {
            HouseScene scene = new HouseScene();
            scene.Core().Managers(new ShopItem[0]).Ui().HouseWithRooms();
            scene.Frames(2);
            // With a pan speed of 0.1, the 100 pixel drag to the right is expected to move the
            // follow object 10 units toward smaller x, leaving z unchanged.
            scene.Cam.CameraNode.panSpeed = new Vector2(0.1f, 0.1f);
            Vector3 start = scene.Cam.CamFollowObject.position;

            // A level-up panel holds the camera still.
            scene.Cam.LockCamera = true;
            Drag(new Vector2(900, 500), new Vector2(1000, 500));
            Assert.Equal(start, scene.Cam.CamFollowObject.position);

            scene.Cam.LockCamera = false;
            Drag(new Vector2(900, 500), new Vector2(1000, 500));
            Assert.Equal(start.x - 10, scene.Cam.CamFollowObject.position.x, 3);
            Assert.Equal(start.z, scene.Cam.CamFollowObject.position.z, 3);
            Assert.Empty(scene.Exceptions);
        }

        [Fact]
        public void TappingTheSuitcaseInTheRoomGivesItsKeepsakeUnlessSuitcaseTouchIsLocked()
        {
            HouseScene scene = new HouseScene();
            scene.Core().Managers(new ShopItem[0]).Ui().HouseWithRooms();
            // Added disabled, so it exists but its OnEnable, Start and Update don't run.
            new GameObject("KittyQuestManager").AddComponent<KittyQuestManager>().enabled = false;
            // The suitcase prefab: its box on the layer the house's taps hit.
            GameObject suitcasePrefab = new GameObject("Suitcase");
            suitcasePrefab.transform.SetParent(scene.Prefabs, false);
            suitcasePrefab.AddComponent<BoxCollider>();
            // Put on the FloatCollider layer with its box collider.
            suitcasePrefab.layer = LayerMask.NameToLayer(Utils.LayerMasks.FloatCollider);
            Suitcase prefab = suitcasePrefab.AddComponent<Suitcase>();
            KeepsakesManager keepsakes = HouseScene.Inactive("KeepsakesManager").AddComponent<KeepsakesManager>();
            // The same prefab serves as both the open and the closed suitcase.
            HouseScene.Set(keepsakes, "openSuitcasePrefab", prefab);
            HouseScene.Set(keepsakes, "closedSuitcasePrefab", prefab);
            keepsakes.gameObject.SetActive(true);
            Transform anchor = new GameObject("KeepsakeAnchor").transform;
            // The living room's keepsake anchor, 10 units along z, is set before the room adds its
            // suitcase.
            anchor.position = new Vector3(0, 0, 10);
            HouseScene.Set(scene.LivingRoomManager, "keepsakeAnchor", anchor);
            scene.Frames(2);
            scene.Cam.EnterRoomCam(scene.LivingRoomManager);
            Suitcase suitcase = scene.LivingRoomManager.AddKeepsakeSuitcase(false, HouseScene.Asset<KeepsakeItem>("{\"id\":\"locket\"}"));
            // The suitcase's screen point through Camera.main, the camera HouseWithRooms tagged
            // MainCamera.
            Vector2 onSuitcase = Camera.main.WorldToScreenPoint(suitcase.transform.position);

            // A story moment keeps the player's taps off the suitcase.
            scene.Cam.LockSuitcaseTouch = true;
            Tap(onSuitcase);
            // Half a second of frames gives a blocked tap time to act before the check.
            StandInPlayer.RunFor(0.5f);
            Assert.False(KeepsakeInventory.Instance.ContainsItem("locket"));

            scene.Cam.LockSuitcaseTouch = false;
            Tap(onSuitcase);
            Assert.True(StandInPlayer.RunUntil(() => KeepsakeInventory.Instance.ContainsItem("locket"), 5));
            Assert.Empty(scene.Exceptions);
        }
    }
}
