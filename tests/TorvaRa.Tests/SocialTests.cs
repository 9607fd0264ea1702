/*
 * End-to-end tests of the game's social, settings, photo, keepsake and debug features. Each test
 * builds its objects by hand with the PurchaseScene and HouseScene helpers, fills serialized
 * fields by name with Set, then calls the real UI methods and asserts on both client state and the
 * Backend records. Tests that reach the server start with LogIn, and asynchronous results are
 * awaited with Wait on a condition rather than a fixed number of frames. OpenPanels gives the
 * tests that raise popups a shared message panel, which Showing checks. The friend's-house test
 * registers BuildFriendHouse as that scene's builder, so those objects exist only once the scene
 * is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using GameServer;
using TMPro;
using TorvaRa.Networking;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TorvaRa.Tests
{
    /// <summary>
    /// LogIn, Wait and the Backend records the assertions read all come from GameServerTest.
    /// </summary>
    public class SocialTests : GameServerTest
    {
        /// <summary>
        /// These three fields are filled only by OpenPanels, so Showing can be used only in tests
        /// that call it first.
        /// </summary>
        private PanelManager panels;
        private MessagePanel message;
        private TextMeshProUGUI messageText;

        /// <summary>
        /// The panel manager with the message popup; the caller adds its own panels before Start.
        /// </summary>
        private void OpenPanels()
        {
            // Every test that calls this activates panels.gameObject itself, and only after adding
            // its own panels and their fields.
            panels = PurchaseScene.Add<PanelManager>("Panels", null, false);
            message = PurchaseScene.Panel<MessagePanel>(panels);
            messageText = PurchaseScene.Text(message.transform);
            // The text is wired into the panel's messageText field, which is the text Showing
            // reads.
            PurchaseScene.Set(message, "messageText", messageText);
        }

        private bool Showing(string text)
        {
            // Both conditions must hold, so text left over from an earlier message on a panel that
            // is now OFF does not count as showing.
            return message.PanelState == PanelManager.PanelState.ON && messageText.text == text;
        }

        private static TMP_InputField Input(Component panel, string field)
        {
            // The child object takes the field's name, and the same input is assigned to that
            // serialized field.
            TMP_InputField input = PurchaseScene.Add<TMP_InputField>(field, panel.transform);
            PurchaseScene.Set(panel, field, input);
            return input;
        }

        private static GameObject Group(Component panel, string field)
        {
            // A bare object with no components, for panel fields that are only switched on and
            // off; the support test checks inputGroup.activeSelf after a refused send.
            GameObject group = new GameObject(field);
            group.transform.SetParent(panel.transform);
            PurchaseScene.Set(panel, field, group);
            return group;
        }

        /// <summary>
        /// Coming back to the app makes MKConnect check the server at once.
        /// </summary>
        private static void Online()
        {
            // Tests that go through the Facebook link call this before tapping, so the
            // connectivity check has already passed.
            StandInPlayer.Pause(true);
            StandInPlayer.Pause(false);
            Wait(() => Utils.Connectivity.HasInternetAccess());
        }

        /// <summary>
        /// The friend's house scene: the house with its rooms, what makes the friend's cats and
        /// furniture (a sofa in the catalog) with their prefabs, and the story state the cats read.
        /// HouseController is there for the rooms the furniture counts its copies in, with the debug
        /// menu it registers with; it does not load the player's own house.
        /// </summary>
        private static void BuildFriendHouse()
        {
            Transform prefabs = HouseScene.Inactive("Prefabs").transform;
            GameObject kitty = new GameObject("Kitty");
            kitty.transform.SetParent(prefabs);
            // The cat template: a KittyNode child whose followTarget is the cat's own transform,
            // with an Animator beside the KittyController.
            HouseScene.Set(PurchaseScene.Add<KittyNodePosition>("KittyNode", kitty.transform), "followTarget", kitty.transform);
            kitty.AddComponent<Animator>();
            kitty.AddComponent<KittyController>();
            HouseScene.Set(PurchaseScene.Add<KittyGenerator>("KittyGenerator"), "kittyPrefab", kitty);
            // Set returns the component here, so the chain adds the manager inactive, gives it an
            // empty list of story groups, and only then activates it.
            HouseScene.Set(PurchaseScene.Add<StoryMomentManager>("StoryMomentManager", null, false), "storyMomentGroups", new List<StoryMomentGroup>()).gameObject.SetActive(true);
            PurchaseScene.DebugMenu();

            // The catalog sofa's itemId has to match the itemId in the test's friend room data, or
            // the loader finds no prefab for the item.
            ShopFurnitureItem sofa = HouseScene.Asset<ShopFurnitureItem>("{\"itemId\":\"sofa\"}");
            HouseScene.Set(sofa, "furniturePrefab", PurchaseScene.Add<FurnitureItem>("Sofa", prefabs));
            PurchaseScene.Add<ItemManager>("ItemManager").ShopItems.Add(sofa);
            PurchaseScene.Add<RoomFurnitureLoader>("RoomFurnitureLoader");

            GameObject houseObject = HouseScene.Inactive("House");
            Transform rooms = PurchaseScene.Add<Transform>("Rooms", houseObject.transform);
            // Two rooms are built, but the friend data renovates only R01, so the test expects
            // exactly one entry in RoomsRenovated.
            foreach (string number in new[] { "R01", "R02" })
            {
                // Each room is added inactive, given its number, a 10 by 10 size and an empty
                // debris list on its RoomUnlock, then activated with those fields in place.
                RoomManager room = PurchaseScene.Add<RoomManager>(number, rooms, false);
                HouseScene.Set(room, "roomNumber", number);
                HouseScene.Set(room, "roomSize", new Vector2(10, 10));
                HouseScene.Set(room.GetComponent<RoomUnlock>(), "roomDebris", new List<Transform>());
                room.gameObject.SetActive(true);
            }
            // Both controllers use the same Rooms transform; the friend's controller starts with
            // an empty renovated list.
            HouseController house = houseObject.AddComponent<HouseController>();
            house.enabled = false;
            HouseScene.Set(house, "roomTransform", rooms);
            FriendHouseController friendHouse = houseObject.AddComponent<FriendHouseController>();
            HouseScene.Set(friendHouse, "roomTransform", rooms);
            HouseScene.Set(friendHouse, "roomsRenovated", new List<RoomManager>());
            // The house is activated last, after every field on both controllers is set.
            houseObject.SetActive(true);
        }

        [Fact]
        public void FacebookLoginFromTheSettingsLinksTheUserOnTheServer()
        {
            MKUser me = LogIn();
            FacebookManager facebook = PurchaseScene.Add<FacebookManager>("FacebookManager");
            FacebookConnectButton connect = PurchaseScene.Add<FacebookConnectButton>("FacebookConnect", null, false);
            // The handler field gets an empty UnityEvent while the button is still inactive, so it
            // is filled before the button wakes.
            PurchaseScene.Set(connect, "onClickHandler", new UnityEngine.Events.UnityEvent());
            connect.gameObject.SetActive(true);
            Online();

            // The Facebook id and token queued here are what the tap's login receives.
            FacebookTestHook.ApproveNextLogin("10001", "token-10001");
            PurchaseScene.Tap(connect);
            // The flag shows that the Facebook login was linked to the game account, not merely
            // that the device login finished.
            Wait(() => facebook.FacebookConnectedToMKNet);

            // Backend.OwnerOf maps Facebook id 10001 back to a user; only a link made on the
            // server would return the logged-in player here.
            Assert.Equal(me.userId, Backend.OwnerOf(Backend.IdFacebook, "10001"));
            Assert.True(facebook.IsLoggedIn);
            Assert.True(connect.IsChecked);
        }

        [Fact]
        public void RefusedFacebookLoginLeavesTheToggleOff()
        {
            LogIn();
            FacebookManager facebook = PurchaseScene.Add<FacebookManager>("FacebookManager");
            FacebookConnectButton connect = PurchaseScene.Add<FacebookConnectButton>("FacebookConnect", null, false);
            PurchaseScene.Set(connect, "onClickHandler", new UnityEngine.Events.UnityEvent());
            connect.gameObject.SetActive(true);
            Online();

            // No login is approved beforehand, so this tap's login is expected to be refused.
            PurchaseScene.Tap(connect);
            // With nothing true to wait for, the test runs a fixed half second before checking
            // that all three flags stayed off.
            StandInPlayer.RunFor(0.5f);

            Assert.False(facebook.IsLoggedIn);
            Assert.False(facebook.DeviceFacebookLoginOptIn);
            Assert.False(connect.IsChecked);
        }

        [Fact]
        public void FacebookFriendsAreListedAndVisitingOneOpensTheirHouse()
        {
            // The game's build order: the friend's house is build index 2.
            StandInPlayer.RegisterScene(Utils.Scenes.LoaderScene);
            // Registering in this order gives the loader index 0, Home index 1 and FriendHouse
            // index 2, and BuildFriendHouse runs when that scene loads.
            StandInPlayer.RegisterScene(Utils.Scenes.Home);
            StandInPlayer.RegisterScene("FriendHouse", BuildFriendHouse);
            PurchaseScene.DebugMenu();
            // The player's cats, kept across scenes as PlayerManager keeps them.
            Object.DontDestroyOnLoad(PurchaseScene.Add<PlayerKitties>("PlayerManager").gameObject);
            FacebookManager facebook = PurchaseScene.Add<FacebookManager>("FacebookManager");
            FriendHouseLoader loader = PurchaseScene.Add<FriendHouseLoader>("FriendHouseLoader");
            // One room R01 holding one sofa, and one owned cat C1 placed in R01; the last three
            // assertions check exactly these.
            PurchaseScene.Set(loader, "friendRoomsTest", new TextAsset("{\"Rooms\":[{\"roomId\":\"R01\",\"Items\":[{\"itemId\":\"sofa\"}]}]}"));
            PurchaseScene.Set(loader, "friendCatTest", new TextAsset("{\"Items\":[{\"catId\":\"C1\",\"owned\":true,\"placed\":true,\"roomNumber\":\"R01\"}]}"));
            OpenPanels();
            FriendsPanel friends = PurchaseScene.Panel<FriendsPanel>(panels);
            PurchaseScene.Set(friends, "totalFriends", PurchaseScene.Text(friends.transform));
            // The cell template sits under Prefabs with its own name text; the panel adds one cell
            // per friend under Content.
            FacebookFriendCell cellPrefab = PurchaseScene.Add<FacebookFriendCell>("FriendCell", HouseScene.Inactive("Prefabs").transform);
            PurchaseScene.Set(cellPrefab, "friendName", PurchaseScene.Text(cellPrefab.transform));
            PurchaseScene.Set(friends, "friendCellPrefab", cellPrefab);
            Transform cells = PurchaseScene.Add<RectTransform>("Content", friends.transform);
            PurchaseScene.Set(friends, "scrollContent", cells);
            PurchaseScene.Set(friends, "tabs", new List<FriendsTabButton> { PurchaseScene.Add<FriendsTabButton>("FriendsTab", friends.transform) });
            PurchaseScene.Set(friends, "friendsParent", new GameObject("Friends"));
            PurchaseScene.Set(friends, "inviteParent", new GameObject("Invite"));
            panels.gameObject.SetActive(true);

            // The approved login carries the player's name and two friends with ids 20001 and
            // 20002.
            FacebookTestHook.ApproveNextLogin("10001", "token-10001", "Mochi", new Dictionary<string, string> { { "20001", "Suki" }, { "20002", "Taro" } });
            facebook.UserLogin();
            // Configure runs after the login, so the friend list is already filled when the cells
            // are built.
            friends.Configure();

            // Both the manager's list and the cell texts keep the friends in the order the login
            // gave them.
            Assert.Equal(new[] { "Suki", "Taro" }, facebook.FriendsList.Select(f => f.name));
            Assert.Equal(new[] { "Suki", "Taro" }, cells.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));

            // Index 1 is the second friend's cell; its visit button starts the load of build index
            // 2.
            cells.GetComponentsInChildren<FacebookFriendCell>()[1].VisitButtonPressed();
            Wait(() => SceneManager.GetActiveScene().buildIndex == 2 && FriendHouseController.Instance != null);
            // One more frame after the scene is in place, so per-frame setup in it has run before
            // the room checks.
            StandInPlayer.Frame();

            // Of R01 and R02 only R01 is renovated, and it holds cat C1 and a single sofa, as the
            // two TextAssets said.
            RoomManager room = Assert.Single(FriendHouseController.Instance.RoomsRenovated);
            Assert.Equal("R01", room.RoomNumber);
            Assert.Equal("C1", Assert.Single(room.RoomKitties.KittiesInRoom).Attributes.catId);
            Assert.Equal("sofa", Assert.Single(room.GetLoadedFurniture()).Data.ItemId);
        }

        [Fact]
        public void ContentCodeGrantsItsCurrencyAndRefusalsShowTheirText()
        {
            LogIn();
            PurchaseScene.DebugMenu();
            PurchaseScene.Add<PlayerCurrency>("PlayerCurrency");
            OpenPanels();
            ContentCodePanel codes = PurchaseScene.Panel<ContentCodePanel>(panels);
            // The panel gets the input and sending groups and the code field it reads on each
            // redeem.
            Group(codes, "inputGroup");
            Group(codes, "sendingGroup");
            TMP_InputField code = Input(codes, "codeInput");
            panels.gameObject.SetActive(true);
            codes.Show();

            // The first code is expected to grant 5 gems and the second 100 coins, each awaited
            // before the next send.
            code.text = "firstcat";
            codes.ButtonEvent_RedeemCode();
            Wait(() => PlayerCurrency.Instance.Gems.Value == 5);
            code.text = "welcomekitty";
            codes.ButtonEvent_RedeemCode();
            Wait(() => PlayerCurrency.Instance.Coins.Value == 100);

            // The field still holds the second code, so this press sends it again and must get the
            // already-redeemed message.
            codes.ButtonEvent_RedeemCode();
            Wait(() => Showing("You have already redeemed this code."));

            code.text = "nosuchcode";
            codes.ButtonEvent_RedeemCode();
            Wait(() => Showing("Code is invalid, please check code and try again."));
            // Gems stay at 5 after the two refused codes, so a refusal grants nothing.
            Assert.Equal(5, PlayerCurrency.Instance.Gems.Value);
        }

        [Fact]
        public void SettingsTogglesAreKeptInThePrefs()
        {
            // No LogIn here: toggles only write local prefs, with GDPR present for the GDPR
            // toggle.
            PurchaseScene.Add<GDPR>("GDPR");
            SettingsPanel settings = PurchaseScene.Add<SettingsPanel>("SettingsPanel", null, false);
            // Six image fields the panel switches as each toggle flips.
            foreach (string image in new[] { "soundOff", "musicOff", "gdprOff", "gdprOn", "soundIcon", "musicIcon" })
            {
                PurchaseScene.Set(settings, image, PurchaseScene.Add<Image>(image, settings.transform));
            }

            settings.OnSoundToggle();
            settings.OnMusicToggle();
            settings.OnGDPRToggle();

            // The default of 1 means a missing key would read as on, so 0 proves the toggle wrote
            // off; the same holds for music.
            Assert.Equal(0, PlayerPrefs.GetInt("MKAudioManager_SoundEffectsEnabled", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("MKAudioManager_MusicEnabled", 1));
            Assert.True(MKPlayerPrefs.GetBool("PlayerManager_GDPR"));
            // The soundOff image is shown while sound is off.
            Assert.True(settings.transform.Find("soundOff").gameObject.activeSelf);

            settings.OnSoundToggle();

            // Here the default is 0, so reading 1 proves the second toggle wrote sound back on
            // rather than leaving the key missing.
            Assert.Equal(1, PlayerPrefs.GetInt("MKAudioManager_SoundEffectsEnabled", 0));
            Assert.False(settings.transform.Find("soundOff").gameObject.activeSelf);
        }

        [Fact]
        public void SupportTicketFromTheSettingsReachesTheServer()
        {
            MKUser me = LogIn();
            OpenPanels();
            SettingsPanel settings = PurchaseScene.Panel<SettingsPanel>(panels);
            SupportPanel support = PurchaseScene.Panel<SupportPanel>(panels);
            GameObject inputGroup = Group(support, "inputGroup");
            Group(support, "sendingGroup");
            TMP_InputField email = Input(support, "emailInput");
            TMP_InputField text = Input(support, "messageInput");
            panels.gameObject.SetActive(true);

            // The settings button is what opens the support panel for this test.
            settings.OnSupportPressed();
            email.text = "not an email";
            text.text = "My cat is stuck behind the sofa";
            support.OnSendPressed();
            // The popup shows the panel's BadEmail text, no ticket reaches the server, and the
            // input group stays open for another try.
            Wait(() => Showing("Panels/SupportPanel/BadEmail"));
            Assert.Empty(Backend.SupportTickets);
            Assert.True(inputGroup.activeSelf);

            // The popup is dismissed before the retry, so the next Showing can only match the new
            // Sent message.
            message.OnConfirmPressed();
            email.text = "mochi@example.com";
            support.OnSendPressed();
            Wait(() => Showing("Panels/SupportPanel/Sent"));

            // Exactly one ticket exists, carrying the player's id and the text exactly as typed;
            // the support panel is closed afterwards.
            SupportTicketRecord ticket = Assert.Single(Backend.SupportTickets);
            Assert.Equal(me.userId, ticket.userId);
            Assert.Equal("mochi@example.com", ticket.email);
            Assert.Equal("My cat is stuck behind the sofa", ticket.message);
            Assert.Equal(PanelManager.PanelState.OFF, support.PanelState);
        }

        [Fact]
        public void PhotoTakenAndDecoratedIsListedInTheAlbum()
        {
            PurchaseScene.Add<PhotoUtils>("PhotoUtils");
            MasterCamera cameras = PurchaseScene.Add<MasterCamera>("MasterCamera", null, false);
            PurchaseScene.Set(cameras, "uiCam", PurchaseScene.Add<Camera>("UICamera"));
            cameras.gameObject.SetActive(true);
            // No message popup here, so panels is set directly instead of through OpenPanels.
            panels = PurchaseScene.Add<PanelManager>("Panels", null, false);
            TakePhotoPanel take = PurchaseScene.Panel<TakePhotoPanel>(panels);
            PhotoPanel taken = PurchaseScene.Panel<PhotoPanel>(panels);

            EditPhotoPanel edit = PurchaseScene.Panel<EditPhotoPanel>(panels);
            PurchaseScene.Set(edit, "photo", PurchaseScene.Add<ManagedImage>("Photo", edit.transform));
            PurchaseScene.Set(edit, "photoCamera", PurchaseScene.Add<Camera>("PhotoCamera", edit.transform));
            // The edit panel gets one sticker, heart, so its palette holds one cell.
            StickerItem heart = ScriptableObject.CreateInstance<StickerItem>();
            JsonUtility.FromJsonOverwrite("{\"stickerId\":\"heart\"}", heart);
            PurchaseScene.Set(edit, "stickers", new System.Collections.Generic.List<StickerItem> { heart });
            StickerCell stickerCell = PurchaseScene.Add<StickerCell>("StickerCell");
            PurchaseScene.Set(stickerCell, "stickerImage", PurchaseScene.Add<ManagedImage>("Image", stickerCell.transform));
            PurchaseScene.Set(edit, "stickerCellPrefab", stickerCell);
            PurchaseScene.Set(edit, "stickerCellParent", PurchaseScene.Add<RectTransform>("Palette", edit.transform));
            // The sticker template is added inactive and given a RectTransform for placing on the
            // photo.
            StickerDraggableItem sticker = PurchaseScene.Add<StickerDraggableItem>("Sticker", null, false);
            sticker.gameObject.AddComponent<RectTransform>();
            PurchaseScene.Set(edit, "stickerPrefab", sticker);
            PurchaseScene.Set(edit, "stickerParent", PurchaseScene.Add<RectTransform>("Stickers", edit.transform));

            PhotoAlbumPanel album = PurchaseScene.Panel<PhotoAlbumPanel>(panels);
            PhotoAlbumCell albumCell = PurchaseScene.Add<PhotoAlbumCell>("AlbumCell");
            PurchaseScene.Set(albumCell, "photo", PurchaseScene.Add<ManagedImage>("Photo", albumCell.transform));
            PurchaseScene.Set(albumCell, "filename", PurchaseScene.Text(albumCell.transform));
            PurchaseScene.Set(album, "photoAlbumCellPrefab", albumCell);
            ScrollRect scroll = PurchaseScene.Add<ScrollRect>("Scroll", album.transform);
            Transform cells = PurchaseScene.Add<RectTransform>("Content", PurchaseScene.Add<RectTransform>("Viewport", scroll.transform));
            PurchaseScene.Set(album, "scrollParent", cells);
            TextMeshProUGUI count = PurchaseScene.Text(album.transform);
            PurchaseScene.Set(album, "count", count);
            panels.gameObject.SetActive(true);

            // The camera button both takes the photo and opens PhotoPanel, which is asserted
            // before editing.
            take.Show();
            take.CameraButtonPressed();
            Assert.Equal(PanelManager.PanelState.ON, taken.PanelState);
            taken.OnEdit();
            // The template cell is not under the edit panel, so the cell found here is the one the
            // panel built from its one-sticker list.
            edit.GetComponentInChildren<StickerCell>().OnCreateSticker();
            // Placing one sticker records exactly one undo step.
            Assert.Equal(1, edit.UndoManager.Count);
            edit.OnSave();

            album.Show();
            // The album fills its cells after Show, so the test waits for the first cell.
            Wait(() => cells.childCount == 1);

            // The saved photo is stored at index 0 as a Photo, the cell shows that file, the count
            // reads 1, and PhotoIndex has moved on to 1.
            string photo = Assert.Single(PhotoUtils.Instance.GetPhotos());
            Assert.Equal(PhotoUtils.Instance.StoredPath(0, PhotoUtils.PhotoType.Photo), photo);
            Assert.Equal(photo, cells.GetComponentInChildren<PhotoAlbumCell>().File);
            Assert.Equal("1", count.text);
            Assert.Equal(1, PhotoUtils.PhotoIndex);
        }

        [Fact]
        public void KeepsakeFoundInItsSuitcaseIsAddedToTheInventory()
        {
            PurchaseScene.DebugMenu();
            PurchaseScene.Add<PlayerInventory>("PlayerInventory");
            // The house and the quests only need to exist: their own loading is not under test.
            PurchaseScene.Add<KittyQuestManager>("KittyQuestManager").enabled = false;
            HouseController house = PurchaseScene.Add<HouseController>("House");
            house.enabled = false;
            OpenPanels();
            // This panel is expected to be ON once the keepsake is found.
            CollectableInfoPanel found = PurchaseScene.Panel<CollectableInfoPanel>(panels);
            panels.gameObject.SetActive(true);

            // The manager knows one keepsake, the locket, plus open and closed suitcase templates
            // added inactive.
            KeepsakeItem locket = ScriptableObject.CreateInstance<KeepsakeItem>();
            JsonUtility.FromJsonOverwrite("{\"id\":\"locket\"}", locket);
            KeepsakesManager keepsakes = PurchaseScene.Add<KeepsakesManager>("KeepsakesManager", null, false);
            PurchaseScene.Set(keepsakes, "items", new System.Collections.Generic.List<CollectableItem> { locket });
            PurchaseScene.Set(keepsakes, "openSuitcasePrefab", PurchaseScene.Add<Suitcase>("OpenSuitcase", null, false));
            PurchaseScene.Set(keepsakes, "closedSuitcasePrefab", PurchaseScene.Add<Suitcase>("ClosedSuitcase", null, false));
            keepsakes.gameObject.SetActive(true);

            // The room object stays inactive while its components and fields are added, then
            // RoomFurniture is disabled right after activation.
            GameObject roomObject = new GameObject("R01");
            roomObject.SetActive(false);
            RoomFurniture furniture = roomObject.AddComponent<RoomFurniture>();
            roomObject.AddComponent<RoomKitties>();
            roomObject.AddComponent<RoomUnlock>();
            RoomManager room = roomObject.AddComponent<RoomManager>();
            PurchaseScene.Set(room, "roomNumber", "R01");
            PurchaseScene.Set(room, "keepsakeAnchor", new GameObject("KeepsakeAnchor").transform);
            roomObject.SetActive(true);
            furniture.enabled = false;
            // The house's current room is set to this room before the suitcase is added.
            house.CurrentRoom = room;

            Suitcase suitcase = room.AddKeepsakeSuitcase(false, locket);
            // The locket is still locked before the tap.
            Assert.False(locket.Unlocked);
            suitcase.SuitcaseTapped();
            // The tap's result comes back asynchronously, so the test waits for the inventory to
            // hold the locket.
            Wait(() => KeepsakeInventory.Instance.ContainsItem("locket"));

            Assert.True(locket.Unlocked);
            // The keepsake id is also saved under PlayerInventory_Keepsakes, read back here as
            // JSON.
            Assert.Contains("locket", JsonHelper.FromMKNetJson<string>("PlayerInventory_Keepsakes"));
            Assert.Equal(PanelManager.PanelState.ON, found.PanelState);
        }

        [Fact]
        public void DebugMenuButtonCallsItsFunction()
        {
            DebugMenu menu = PurchaseScene.DebugMenu();
            PurchaseScene.Add<PlayerCurrency>("PlayerCurrency");

            DebugMenu.Instance.Show();
            // Single fails on zero or several matches, so exactly one button may carry this label.
            KittyTextButton addCoins = menu.GetComponentsInChildren<KittyTextButton>().Single(b => b.GetText() == "Add 1 milion coins");
            PurchaseScene.Tap(addCoins);

            // Coins start at 0, so one tap yields exactly 1000000.
            Assert.Equal(1000000, PlayerCurrency.Instance.Coins.Value);
        }

        [Fact]
        public void DebugToggleSeesItsNewStateAndUnlocksEveryKeepsake()
        {
            DebugMenu menu = PurchaseScene.DebugMenu();
            PurchaseScene.Add<PlayerInventory>("PlayerInventory");
            KeepsakeItem locket = ScriptableObject.CreateInstance<KeepsakeItem>();
            JsonUtility.FromJsonOverwrite("{\"id\":\"locket\"}", locket);
            PurchaseScene.Add<KeepsakesManager>("KeepsakesManager");

            DebugMenu.Instance.Show();
            // The toggles are shown after the menu, and Single again requires exactly one toggle
            // with this label.
            DebugMenu.Instance.ShowToggles();
            KittyToggleButton unlockAll = menu.GetComponentsInChildren<KittyToggleButton>().Single(t => t.ButtonText == "Unlock All Keepsakes");
            PurchaseScene.Tap(unlockAll);

            // One tap checks the toggle, sets DebugUnlockAll and unlocks the locket, but adds
            // nothing to the inventory.
            Assert.True(unlockAll.IsChecked);
            Assert.True(KeepsakesManager.Instance.DebugUnlockAll);
            Assert.True(locket.Unlocked);
            Assert.Empty(KeepsakeInventory.Instance.GetItems());

            PurchaseScene.Tap(unlockAll);

            // A second tap locks the locket again.
            Assert.False(locket.Unlocked);
        }

        [Fact]
        public void AConfirmedNameReachesTheServerAndItsLeaderboardRows()
        {
            MKUser me = LogIn();
            string before = MKUserID.CurrentUser.name;
            bool submitted = false;
            // A score is submitted first, so a leaderboard row already exists under the old name.
            MKLeaderboards.SubmitLeaderboardScore(1, 7, -1, ok => submitted = ok);
            Wait(() => submitted);
            OpenPanels();
            NameSelectionPanel naming = PurchaseScene.Panel<NameSelectionPanel>(panels);
            TMP_InputField name = Input(naming, "nameInput");
            panels.gameObject.SetActive(true);

            // A blank name is refused, and the current user's name stays unchanged.
            name.text = " ";
            Assert.False(naming.OnConfirmPressed());
            Assert.Equal(before, MKUserID.CurrentUser.name);
            name.text = "Whiskers";
            // A real name is accepted, and the test waits for the server to record it.
            Assert.True(naming.OnConfirmPressed());
            Wait(() => Backend.FindUser(me.userId).name == "Whiskers");

            List<MKLeaderboardRow> rows = null;
            MKLeaderboards.GetLeaderboard(1, found => rows = found);
            Wait(() => rows != null);
            // The player's existing row now carries the new name.
            Assert.Equal("Whiskers", rows.Single(row => row.user.userId == me.userId).user.name);
        }
    }
}
