using System;
using System.Collections.Generic;
using System.Reflection;
using TorvaRa.Networking.UserData;
using UnityEngine;

namespace TorvaRa.Tests
{
    /// <summary>
    /// Builds the Home scene objects the house jobs read, as the scene file would hold them.
    /// Objects are made inactive, given their serialized fields, then woken.
    /// </summary>
    public class HouseScene
    {
        public const string LivingRoom = "R01";
        public const string Bedroom = "R06";

        public Transform Prefabs;
        public HouseController House;
        public RoomManager LivingRoomManager;
        public RoomManager BedroomManager;
        public ItemPlacement Placement;
        public ItemManager Items;
        public HardwareManager Hardware;
        public MasterCamera Cam;
        public PanelManager Panels;
        public HUDPanel Hud;
        public PlayerCurrency Currency;
        public PlayerLevel Level;
        public readonly List<string> Exceptions = new List<string>();

        public HouseScene()
        {
            // The user-data store keeps its key list in memory between players.
            MKUserData.DeleteAll(true);
            // An empty saved collection: no starting cat is seeded.
            JsonHelper.SaveMKNetJson("PlayerKitties_Collection", new CustomKittyAttributes[0]);

            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception)
                {
                    Exceptions.Add(text);
                }
            };

            Prefabs = Inactive("Prefabs").transform;
        }

        #region Building blocks
        public static GameObject Inactive(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        /// <summary>
        /// A prefab: active itself, kept under the inactive prefab root so it never wakes.
        /// </summary>
        public T Template<T>(string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(Prefabs, false);
            return Wire(go.AddComponent<T>());
        }

        public static T Set<T>(T target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static object Get(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info.GetValue(target);
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static T Asset<T>(string json) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(json, asset);
            return asset;
        }

        static bool Wireable(Type type)
        {
            if (type.IsAbstract || type.IsGenericType)
            {
                return false;
            }
            string ns = type.Namespace ?? string.Empty;
            return ns.StartsWith("UnityEngine") || ns == "TMPro"
                || typeof(KittyButton).IsAssignableFrom(type)
                || type == typeof(ManagedImage)
                || type == typeof(CellResizer)
                || type == typeof(InventoryShopPanelConfigurator)
                || typeof(InventoryShopPanelPreviewCell).IsAssignableFrom(type)
                || type == typeof(FurniturePurchasePopup)
                || type == typeof(FurniturePlacementCanvas)
                || type == typeof(DescriptionPanel)
                || type == typeof(ScrollViewPagination)
                || type == typeof(WatchVideoCamera);
        }

        /// <summary>
        /// Gives every empty serialized UI reference of the component a child object holding it,
        /// as the prefab would.
        /// </summary>
        public static T Wire<T>(T component, int depth = 3) where T : Component
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    if (field.GetCustomAttribute<HideInInspector>() != null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(component);
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(fieldType))
                    {
                        // Serialized data is never null once loaded: empty strings, lists, arrays
                        // and events.
                        if (value == null)
                        {
                            field.SetValue(component, Deserialized(fieldType));
                        }
                        continue;
                    }

                    if ((value as UnityEngine.Object) != null)
                    {
                        continue;
                    }

                    if (fieldType == typeof(GameObject))
                    {
                        field.SetValue(component, Child(component, field.Name));
                    }
                    else if (fieldType == typeof(Transform))
                    {
                        field.SetValue(component, Child(component, field.Name).transform);
                    }
                    else if (typeof(Component).IsAssignableFrom(fieldType) && Wireable(fieldType) && fieldType != typeof(Camera))
                    {
                        Component child = Child(component, field.Name).AddComponent(fieldType);
                        field.SetValue(component, child);
                        if (child is UnityEngine.UI.ScrollRect scroll)
                        {
                            scroll.content = Child(scroll, "Content").AddComponent<RectTransform>();
                        }
                        if (depth > 0 && child is MonoBehaviour)
                        {
                            Wire(child, depth - 1);
                        }
                    }
                }
            }
            return component;
        }

        static object Deserialized(Type type)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                && (type.IsGenericType || type.IsSerializable || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type)))
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        static GameObject Child(Component parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static CameraNode Node(Transform parent, string name, CameraNode.CameraNodeTypes type, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            CameraNode node = go.AddComponent<CameraNode>();
            node.cameraType = type;
            node.cameraPosition = go.transform;
            return node;
        }
        #endregion

        #region Scene
        /// <summary>
        /// Managers that most house code reads: debug menu, tuning data, the player's currency,
        /// level and cats, story moments, lockdown and the panels.
        /// </summary>
        public HouseScene Core(List<PlayerLevel.LevelData> levels = null)
        {
            GameObject uiCamera = new GameObject("UICamera");
            uiCamera.AddComponent<Camera>();

            GameObject canvas = Inactive("Canvas");
            canvas.AddComponent<Canvas>();
            GameObject debugGo = new GameObject("DebugMenu");
            debugGo.transform.SetParent(canvas.transform, false);
            DebugMenu debugMenu = Wire(debugGo.AddComponent<DebugMenu>());
            Set(debugMenu, "buttonTemplate", Template<KittyTextButton>("ButtonTemplate"));
            Set(debugMenu, "toggleTemplate", Template<KittyToggleButton>("ToggleTemplate"));
            Wire(debugMenu);
            canvas.SetActive(true);

            GameObject data = Inactive("PlayerDataManager");
            PlayerDataManager tuning = data.AddComponent<PlayerDataManager>();
            tuning.Furniture.DecayXP = new[] { 1f, 0.5f };
            tuning.Furniture.ResetXPDuration = 60;
            tuning.Hardware.GemsCost = 5;
            data.SetActive(true);

            new GameObject("Lockdown").AddComponent<LockdownManager>();
            new GameObject("PassiveRewardsManager").AddComponent<PassiveRewardsManager>();
            GameObject story = Inactive("StoryMomentManager");
            Wire(story.AddComponent<StoryMomentManager>()).enabled = false;
            story.SetActive(true);

            GameObject storms = Inactive("ParticleStorms");
            ParticleStorms particleStorms = storms.AddComponent<ParticleStorms>();
            foreach (FieldInfo field in typeof(ParticleStorms).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(ParticleStorm))
                {
                    field.SetValue(particleStorms, Template<ParticleStorm>(field.Name));
                }
            }
            Wire(particleStorms);
            Set(particleStorms, "hardwareTarget", Wire(new GameObject("HardwareTarget").AddComponent<KittyButton>()).transform);
            storms.SetActive(true);

            GameObject purchases = Inactive("PurchaseManager");
            purchases.AddComponent<PurchaseManager>().xpDoubler = Asset<IAPItem>("{\"friendlyID\":\"xp_doubler\"}");
            purchases.SetActive(true);

            GameObject player = Inactive("PlayerManager");
            Currency = player.AddComponent<PlayerCurrency>();
            Level = player.AddComponent<PlayerLevel>();
            Set(Level, "levelData", levels ?? new List<PlayerLevel.LevelData>
            {
                new PlayerLevel.LevelData { level = 1, pointsNeeded = 100, roomUnlock = LivingRoom },
                new PlayerLevel.LevelData { level = 2, pointsNeeded = 200 },
            });
            player.AddComponent<PlayerKitties>();
            player.AddComponent<PlayerInventory>();
            player.SetActive(true);
            return this;
        }

        /// <summary>
        /// The catalogue and the hardware store.
        /// </summary>
        public HouseScene Managers(IEnumerable<ShopItem> shopItems, IEnumerable<MaterialItem> hardware = null)
        {
            GameObject itemGo = Inactive("ItemManager");
            Items = itemGo.AddComponent<ItemManager>();
            Items.ShopItems.AddRange(shopItems);
            itemGo.SetActive(true);

            GameObject hardwareGo = Inactive("HardwareManager");
            Hardware = hardwareGo.AddComponent<HardwareManager>();
            if (hardware != null)
            {
                Hardware.AllHardware.AddRange(hardware);
            }
            hardwareGo.SetActive(true);

            new GameObject("RoomFurnitureLoader").AddComponent<RoomFurnitureLoader>();
            return this;
        }

        /// <summary>
        /// The panels under the panel manager; the HUD keeps to its buttons and popups (its own
        /// start-up is not part of the house jobs).
        /// </summary>
        public HouseScene Ui(params Panel[] panels)
        {
            GameObject managerGo = Inactive("PanelManager");
            Panels = managerGo.AddComponent<PanelManager>();

            GameObject hudGo = Inactive("HUDPanel", managerGo.transform);
            Hud = hudGo.AddComponent<HUDPanel>();
            Hud.enabled = false;
            Set(Hud, "buttons", new List<KittyButton>());
            Set(Hud, "mainButtons", new List<KittyButton>());
            Wire(Hud, 2);
            hudGo.SetActive(true);

            foreach (Panel panel in panels)
            {
                panel.transform.SetParent(managerGo.transform, false);
            }

            managerGo.SetActive(true);
            return this;
        }

        public static T MakePanel<T>(Transform prefabs = null) where T : Panel
        {
            GameObject go = Inactive(typeof(T).Name);
            T panel = go.AddComponent<T>();
            Wire(panel, 2);
            return panel;
        }

        /// <summary>
        /// An inventory or store panel with its category containers, one category button each.
        /// </summary>
        public T ShopPanel<T>(params InventoryShopPanelCategoryContainer[] containers) where T : InventoryShopBasePanel
        {
            T panel = MakePanel<T>();
            Set(panel, "containers", new List<InventoryShopPanelCategoryContainer>(containers));
            List<InventoryShopPanelCategoryButton> categoryButtons = new List<InventoryShopPanelCategoryButton>();
            foreach (InventoryShopPanelCategoryContainer container in containers)
            {
                GameObject button = new GameObject(container.name + "Button");
                button.transform.SetParent(panel.transform, false);
                categoryButtons.Add(Wire(button.AddComponent<InventoryShopPanelCategoryButton>()));
            }
            Set(panel, "categoryButtons", categoryButtons);
            Set(panel, "subCategoryButtonPrefab", Template<InventoryShopPanelSubCategoryButton>("SubCategoryButton").gameObject);
            return panel;
        }

        public TContainer Container<TContainer, TCell>(string title) where TContainer : InventoryShopPanelCategoryContainer where TCell : InventoryShopPanelCell
        {
            TContainer container = ScriptableObject.CreateInstance<TContainer>();
            container.name = title;
            Set(container, "containerTitle", title);
            Set(container, "cellPrefab", Template<TCell>(title + "Cell").gameObject);
            return container;
        }

        public StorePanel Store()
        {
            StorePanel store = ShopPanel<StorePanel>(Container<StorePanelFurnitureContainer, StoreFurnitureCell>("Furniture"));
            Set(store, "panelPreviewCell", Wire(new GameObject("Preview").AddComponent<StorePreviewCell>()));
            store.PanelPreviewCell.transform.SetParent(store.transform, false);
            GameObject ribbonBar = Inactive("RibbonBar", store.transform);
            Set(store, "ribbonBar", ribbonBar.AddComponent<RibbonBar>());
            return store;
        }

        public InventoryPanel Inventory()
        {
            InventoryPanel inventory = ShopPanel<InventoryPanel>(Container<InventoryPanelFurnitureContainer, InventoryFurnitureCell>("Storage"));
            Set(inventory, "panelPreviewCell", Wire(new GameObject("Preview").AddComponent<InventoryPreviewCell>()));
            inventory.PanelPreviewCell.transform.SetParent(inventory.transform, false);
            return inventory;
        }

        /// <summary>
        /// The house with a living room and a bedroom, the camera and the furniture editor.
        /// </summary>
        public HouseScene HouseWithRooms(int bedroomUnlockSeconds = 3600, List<RoomUnlock.RequiredMaterial> bedroomMaterials = null, int bedroomCost = 0)
        {
            GameObject camGo = Inactive("MasterCamera");
            Cam = camGo.AddComponent<MasterCamera>();
            Set(Cam, "camFollowObject", new GameObject("CamFollow").transform);
            Set(Cam, "panCameraNode", Node(camGo.transform, "PanNode", CameraNode.CameraNodeTypes.Pan, new Vector3(0, 20, -20)));
            camGo.SetActive(true);

            GameObject selection = Inactive("RoomSelectionManager");
            RoomSelectionManager roomSelection = selection.AddComponent<RoomSelectionManager>();
            Set(roomSelection, "validMaterial", Resources.Load<Material>("Materials/Valid"));
            Set(roomSelection, "invalidMaterial", Resources.Load<Material>("Materials/Invalid"));
            Set(roomSelection, "lockedMaterial", Resources.Load<Material>("Materials/Locked"));
            selection.SetActive(true);

            GameObject houseGo = Inactive("HouseController");
            House = houseGo.AddComponent<HouseController>();
            // The load sequence of the whole house is not part of these jobs.
            House.enabled = false;
            Transform rooms = new GameObject("Rooms").transform;
            rooms.SetParent(houseGo.transform, false);
            Set(House, "roomTransform", rooms);
            Set(House, "roomsRenovated", new List<RoomManager>());

            GameObject renovateInfoPrefab = Template<RenovateInfo>("RenovateInfo").gameObject;

            LivingRoomManager = Room(rooms, LivingRoom, new Vector3(10, 0, 10), renovateInfoPrefab, 0, null, 0);
            BedroomManager = Room(rooms, Bedroom, new Vector3(30, 0, 10), renovateInfoPrefab, bedroomUnlockSeconds, bedroomMaterials, bedroomCost);

            Set(House, "pendingManager", new GameObject("PendingManager").AddComponent<PendingManager>());

            GameObject placementGo = Inactive("ItemPlacement", houseGo.transform);
            Placement = placementGo.AddComponent<ItemPlacement>();
            Set(Placement, "placementGuidePrefab", GuidePrefab());
            Set(House, "itemPlacement", Placement);
            placementGo.SetActive(true);

            houseGo.SetActive(true);
            // As the house's load does: each room shows whether it is locked, open or renovated.
            House.ConfigureRoomStatuses();
            return this;
        }

        RoomManager Room(Transform parent, string number, Vector3 position, GameObject renovateInfoPrefab, int unlockSeconds, List<RoomUnlock.RequiredMaterial> materials, int cost)
        {
            GameObject roomGo = Inactive(number, parent);
            roomGo.transform.position = position;
            RoomManager room = roomGo.AddComponent<RoomManager>();
            Set(room, "roomNumber", number);
            Set(room, "roomSize", new Vector2(10, 10));
            Set(room, "roomCameraNode", Node(roomGo.transform, "RoomNode", CameraNode.CameraNodeTypes.Room, position + new Vector3(-5, 10, -10)));
            Set(room, "roomFurniturePlacementNode", Node(roomGo.transform, "PlacementNode", CameraNode.CameraNodeTypes.Placement, position + new Vector3(-5, 8, -8)));
            Set(room, "renovateInfoPrefab", renovateInfoPrefab);
            Set(room, "catLevelUnlock", new List<RoomManager.CatLevelUnlock>());
            GameObject overlay = new GameObject("Overlay");
            overlay.transform.SetParent(roomGo.transform, false);
            overlay.AddComponent<Renderer>();
            Set(room, "roomSelectionOverlay", overlay.AddComponent<RoomSelectionOverlay>());
            // The floor grid the furniture is kept on.
            GameObject grid = new GameObject("Grid");
            grid.transform.SetParent(roomGo.transform, false);
            grid.transform.position = position - new Vector3(5, 0, 5);
            grid.AddComponent<BoxCollider>().size = new Vector3(10, 0.2f, 10);
            Set(room, "grid", grid);
            GameObject ground = new GameObject("Ground");
            ground.transform.SetParent(roomGo.transform, false);
            Set(room, "groundMesh", ground.transform);

            GameObject reveal = Inactive("RevealPopup", roomGo.transform);
            Set(room, "revealPopupPrefab", Wire(reveal.AddComponent<RevealPopup>()));
            // The room's world-space info panel stays hidden: its cat and treat counts are not
            // part of these jobs.
            GameObject infoHolder = Inactive("InfoPanelHolder", roomGo.transform);
            GameObject info = new GameObject("RoomInfoPanel");
            info.transform.SetParent(infoHolder.transform, false);
            info.AddComponent<Canvas>();
            room.RoomInfoPanel = info.AddComponent<RoomInfoPanel>();

            RoomUnlock unlock = roomGo.GetComponent<RoomUnlock>();
            Set(unlock, "unlockTimeSeconds", unlockSeconds);
            Set(unlock, "renovationCost", cost);
            Set(unlock, "requiredMaterials", materials ?? new List<RoomUnlock.RequiredMaterial>());
            Set(unlock, "roomDebris", new List<Transform>());
            Set(roomGo.GetComponent<RoomKitties>(), "totalNumberOfCats", 3);

            roomGo.SetActive(true);
            return room;
        }

        GameObject GuidePrefab()
        {
            GameObject guideGo = new GameObject("PlacementGuide");
            guideGo.transform.SetParent(Prefabs, false);
            guideGo.AddComponent<BoxCollider>().size = Vector3.one;
            guideGo.AddComponent<Renderer>();
            ItemPlacementGuide guide = guideGo.AddComponent<ItemPlacementGuide>();
            GameObject canvasGo = new GameObject("FurniturePlacementCanvas");
            canvasGo.transform.SetParent(guideGo.transform, false);
            FurniturePlacementCanvas canvas = canvasGo.AddComponent<FurniturePlacementCanvas>();
            Set(canvas, "itemPlacementGuide", guide);
            Wire(canvas);
            Set(guide, "furniturePlacementCanvas", canvas);
            return guideGo;
        }
        #endregion

        #region Assets
        public FurnitureItem FurniturePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(Prefabs, false);
            BoxCollider buffer = go.AddComponent<BoxCollider>();
            buffer.size = new Vector3(2, 1, 2);
            FurnitureItem item = go.AddComponent<FurnitureItem>();
            Set(item, "furnitureBuffer", buffer);
            return item;
        }

        public ShopFurnitureItem Furniture(string id, int cost, ItemManager.FurnitureSubCategories subCategory, int quantity = 5, int minimumLevel = 0, ShopItemCost.CostTypes costType = ShopItemCost.CostTypes.Coin)
        {
            ShopFurnitureItem item = Asset<ShopFurnitureItem>(string.Format(
                "{{\"itemId\":\"{0}\",\"itemName\":\"{0}\",\"itemCost\":{{\"costType\":{1},\"costAmount\":{2}}},\"quantity\":{3},\"minimumLevel\":{4},\"subCategory\":{5}}}",
                id, (int)costType, cost, quantity, minimumLevel, (int)subCategory));
            item.name = id;
            Set(item, "furniturePrefab", FurniturePrefab(id + "Prefab"));
            return item;
        }

        public static MaterialItem Material(string id)
        {
            MaterialItem material = Asset<MaterialItem>(string.Format("{{\"materialKey\":\"{0}\",\"id\":\"{0}\"}}", id));
            material.name = id;
            return material;
        }
        #endregion

        public void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                StandInPlayer.Frame();
            }
        }
    }
}
