/*
 * Builds in code the Unity objects of the Home scene that the house tests drive, as chainable
 * steps (Core, Managers, Ui, HouseWithRooms) that each return the scene. Objects are created
 * inactive, their serialized fields are filled by reflection through Set and Wire, and only then
 * are they activated, so their Awake sees a filled object. Prefabs and furniture templates sit
 * under one inactive root so they never wake. Exceptions logged while a scene is the latest one
 * built are collected in its Exceptions list for the tests to check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TorvaRa.Networking.UserData;
using UnityEngine;

namespace TorvaRa.Tests
{
    /// <summary>
    /// Builds the Home scene objects the house jobs read, as the scene file would hold them:
    /// objects are made inactive, given their serialized fields, then woken.
    /// </summary>
    public class HouseScene
    {
        public const string LivingRoom = "R01";
        public const string Bedroom = "R06";
        /// <summary>
        /// DeclaredOnly limits each lookup to one type, so Field and Wire walk the base types
        /// themselves; private fields of a base class could not be found otherwise.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public Transform Prefabs;
        public HouseController House;
        public RoomManager LivingRoomManager, BedroomManager;
        public ItemPlacement Placement;
        public ItemManager Items;
        public HardwareManager Hardware;
        public MasterCamera Cam;
        public PanelManager Panels;
        public HUDPanel Hud;
        public PlayerCurrency Currency;
        public PlayerLevel Level;
        /// <summary>
        /// Messages of logged exceptions; tests assert it is empty, which catches errors the game
        /// code only logs.
        /// </summary>
        public readonly List<string> Exceptions = new List<string>();
        /// <summary>
        /// The scene built most recently; the log handler adds exceptions only to this one.
        /// </summary>
        private static HouseScene current;

        static HouseScene()
        {
            // Hooked once per process by the static constructor, so all scenes share one handler
            // that routes through current instead of each scene adding its own.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception && current != null)
                {
                    current.Exceptions.Add(text);
                }
            };
        }

        public HouseScene()
        {
            // Set first, so exceptions logged while the scene is still being built are already
            // collected.
            current = this;
            // The user-data store keeps its key list in memory between players.
            MKUserData.DeleteAll(true);
            // An empty saved collection: no starting cat is seeded.
            JsonHelper.SaveMKNetJson("PlayerKitties_Collection", new CustomKittyAttributes[0]);
            // The root stays inactive, so templates under it keep their own active flag but never
            // become active in the hierarchy.
            Prefabs = Inactive("Prefabs").transform;
        }

        #region Building blocks
        public static GameObject Inactive(string name, Transform parent = null)
        {
            // Deactivated before it is parented or given components, so nothing on it wakes until
            // the caller calls SetActive(true).
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject Child(Component parent, string name)
        {
            // Active itself, so it wakes as soon as every parent is active.
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// A prefab: active itself, kept under the inactive prefab root so it never wakes.
        /// </summary>
        public T Template<T>(string name) where T : Component
        {
            GameObject go = new GameObject(name);
            // Added before T, so the template has a RectTransform like a UI prefab.
            go.AddComponent<RectTransform>();
            go.transform.SetParent(Prefabs, false);
            return Wire(go.AddComponent<T>());
        }

        static FieldInfo Field(object target, string field)
        {
            // Walks from the runtime type up through its bases; the first type that declares the
            // name wins, so a derived field shadows a base field of the same name.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, Fields);
                if (info != null)
                {
                    return info;
                }
            }
            // A misspelled or renamed field fails the test here instead of leaving a reference
            // unset.
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static T Set<T>(T target, string field, object value)
        {
            // Returns the target so calls can nest, as Furniture does when it sets the buffer and
            // hands the same FurnitureItem to the outer Set.
            Field(target, field).SetValue(target, value);
            return target;
        }

        public static object Get(object target, string field)
        {
            return Field(target, field).GetValue(target);
        }

        public static T Asset<T>(string json) where T : ScriptableObject
        {
            // JsonUtility only overwrites the fields it finds, so fields missing from the JSON
            // keep the new instance's defaults.
            T asset = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(json, asset);
            return asset;
        }

        /// <summary>
        /// Game component types, and their subclasses, that Wire may create for an empty field; an
        /// empty field of any other game type is left null.
        /// </summary>
        static readonly Type[] WiredGameTypes =
        {
            typeof(KittyButton), typeof(ManagedImage), typeof(CellResizer), typeof(InventoryShopPanelConfigurator),
            typeof(InventoryShopPanelPreviewCell), typeof(FurniturePurchasePopup), typeof(FurniturePlacementCanvas),
            typeof(DescriptionPanel), typeof(ScrollViewPagination), typeof(WatchVideoCamera)
        };

        static bool Wireable(Type type)
        {
            string ns = type.Namespace ?? string.Empty;
            // Abstract types are skipped because AddComponent cannot create them, and Camera is
            // excluded, so cameras exist only where the scene adds them itself.
            return !type.IsAbstract && type != typeof(Camera)
                && (ns.StartsWith("UnityEngine") || ns == "TMPro" || Array.Exists(WiredGameTypes, wired => wired.IsAssignableFrom(type)));
        }

        /// <summary>
        /// Fills the component's serialized fields as loading the prefab would: data is never
        /// null, and each empty UI reference gets a child object holding it.
        /// </summary>
        public static T Wire<T>(T component, int depth = 3) where T : Component
        {
            // Walks from the concrete type down to, but not including, MonoBehaviour, so only
            // fields declared by game classes are touched.
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    // Only fields Unity would serialize: public ones or those marked
                    // SerializeField, leaving out any marked HideInInspector.
                    if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetCustomAttribute<HideInInspector>() != null)
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(component);
                    // Plain data fields: a null value is replaced by what Deserialized makes, and
                    // a value already there is kept.
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(fieldType))
                    {
                        if (value == null)
                        {
                            field.SetValue(component, Deserialized(fieldType));
                        }
                    }
                    else if ((value as UnityEngine.Object) != null)
                    {
                        // Reached only when the reference is live under Unity's own null test, so
                        // a reference set earlier through Set survives wiring.
                        continue;
                    }
                    else if (fieldType == typeof(GameObject))
                    {
                        // An empty GameObject field gets a child named after the field.
                        field.SetValue(component, Child(component, field.Name));
                    }
                    else if (fieldType == typeof(Transform))
                    {
                        field.SetValue(component, Child(component, field.Name).transform);
                    }
                    else if (typeof(Component).IsAssignableFrom(fieldType) && Wireable(fieldType))
                    {
                        // The new component sits on its own child, named after the field, under
                        // the component being wired.
                        Component child = Child(component, field.Name).AddComponent(fieldType);
                        field.SetValue(component, child);
                        if (child is UnityEngine.UI.ScrollRect scroll)
                        {
                            // A ScrollRect also gets a Content child, so its content rectangle is
                            // not null.
                            scroll.content = Child(scroll, "Content").AddComponent<RectTransform>();
                        }
                        // Recursion stops at depth 0. With Wire(Hud, 2) the HUD, its children and
                        // their children get their fields filled; components created for the
                        // grandchildren's fields are added but left unwired.
                        if (depth > 0 && child is MonoBehaviour)
                        {
                            Wire(child, depth - 1);
                        }
                    }
                }
            }
            return component;
        }

        /// <summary>
        /// Gives the value Unity's serializer leaves in an unset data field: an empty string, an
        /// empty array, or a new instance of a class it serializes (a generic type such as List, a
        /// [Serializable] class, or a UnityEvent) that has a parameterless constructor.
        /// </summary>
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
            bool serializable = type.IsGenericType || type.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type);
            // Interfaces, abstract classes and classes without a parameterless constructor get
            // null, since Activator could not build them.
            return type.IsClass && !type.IsAbstract && serializable && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
        }

        public static CameraNode Node(Transform parent, CameraNode.CameraNodeTypes type, Vector3 position)
        {
            // The node is named after its type, for example PanNode, and its own transform is the
            // position the camera is sent to.
            GameObject go = new GameObject(type + "Node");
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            CameraNode node = go.AddComponent<CameraNode>();
            node.cameraType = type;
            node.cameraPosition = go.transform;
            return node;
        }

        // Every field of type T gets its own asset or prefab.
        static void FillAll<T>(object target, Func<string, T> make)
        {
            // The type must match exactly, so fields of a subclass or base type of T are skipped;
            // each match gets make(field name), so assets carry their field's name.
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(T))
                {
                    field.SetValue(target, make(field.Name));
                }
            }
        }
        #endregion

        #region Scene
        /// <summary>
        /// The managers most house code reads: debug menu, tuning data, the player's currency,
        /// level, cats and inventory, story moments, lockdown, purchases and reward particles.
        /// </summary>
        public HouseScene Core()
        {
            // A plain camera named for the UI, separate from the main camera HouseWithRooms adds.
            new GameObject("UICamera").AddComponent<Camera>();

            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            // The debug menu sits under a canvas and gets its button and toggle templates before
            // Wire fills the rest; Wire keeps them because they are already set.
            DebugMenu debugMenu = Child(canvas.transform, "DebugMenu").AddComponent<DebugMenu>();
            Set(debugMenu, "buttonTemplate", Template<KittyTextButton>("ButtonTemplate"));
            Set(debugMenu, "toggleTemplate", Template<KittyToggleButton>("ToggleTemplate"));
            Wire(debugMenu);

            // Tuning values are set while the object is inactive, so they are in place before its
            // Awake runs. A GemsCost of 5 is the price of one missing hammer in the renovation
            // test: 20 gems less 5 leaves 15.
            GameObject data = Inactive("PlayerDataManager");
            PlayerDataManager tuning = data.AddComponent<PlayerDataManager>();
            tuning.Furniture.DecayXP = new[] { 1f, 0.5f };
            tuning.Hardware.GemsCost = 5;
            data.SetActive(true);

            // These two are added to active objects, so they wake at once with default fields.
            new GameObject("Lockdown").AddComponent<LockdownManager>();
            new GameObject("PassiveRewardsManager").AddComponent<PassiveRewardsManager>();
            // Manager<T> hands the object back inactive; activating it here wakes the wired
            // manager.
            Manager<TreatsManager>().SetActive(true);
            GameObject story = Manager<StoryMomentManager>();
            // Disabled before activation, so the story manager gets its Awake but no OnEnable,
            // Start or Update.
            story.GetComponent<StoryMomentManager>().enabled = false;
            story.SetActive(true);

            GameObject storms = Inactive("ParticleStorms");
            ParticleStorms particleStorms = storms.AddComponent<ParticleStorms>();
            // Each ParticleStorm field gets its own template, and hardwareTarget points at a wired
            // button's transform, all before the object wakes.
            FillAll(particleStorms, name => Template<ParticleStorm>(name));
            Wire(particleStorms);
            Set(particleStorms, "hardwareTarget", Wire(new GameObject("HardwareTarget").AddComponent<KittyButton>()).transform);
            storms.SetActive(true);

            GameObject purchases = Inactive("PurchaseManager");
            // Each IAPItem field gets an asset whose friendlyID is the field's name.
            FillAll(purchases.AddComponent<PurchaseManager>(), name => Asset<IAPItem>("{\"friendlyID\":\"" + name + "\"}"));
            purchases.SetActive(true);

            GameObject player = Inactive("PlayerManager");
            Currency = player.AddComponent<PlayerCurrency>();
            // Currency and level share the PlayerManager object and are set up before it wakes.
            // With these points, 250 XP reaches level 2 (needs 200) with 50 left, short of level 3
            // at 400.
            Level = player.AddComponent<PlayerLevel>();
            // Level 2 opens the bedroom and pays 50 coins and 5 gems.
            Set(Level, "levelData", new List<PlayerLevel.LevelData>
            {
                new PlayerLevel.LevelData { level = 1, pointsNeeded = 0, roomUnlock = LivingRoom },
                new PlayerLevel.LevelData { level = 2, pointsNeeded = 200, roomUnlock = Bedroom, coinReward = 50, gemReward = 5 },
                new PlayerLevel.LevelData { level = 3, pointsNeeded = 400 },
            });
            player.AddComponent<PlayerKitties>();
            player.AddComponent<PlayerInventory>();
            player.SetActive(true);
            return this;
        }

        static GameObject Manager<T>() where T : MonoBehaviour
        {
            // Returned inactive so the caller can adjust the manager before it wakes.
            GameObject go = Inactive(typeof(T).Name);
            Wire(go.AddComponent<T>());
            return go;
        }

        public HouseScene Managers(IEnumerable<ShopItem> shopItems, IEnumerable<MaterialItem> hardware = null)
        {
            // Shop items are added while the object is inactive, so the item manager already holds
            // them when it wakes.
            GameObject itemGo = Inactive("ItemManager");
            Items = itemGo.AddComponent<ItemManager>();
            Items.ShopItems.AddRange(shopItems);
            itemGo.SetActive(true);

            GameObject hardwareGo = Inactive("HardwareManager");
            Hardware = hardwareGo.AddComponent<HardwareManager>();
            // Without a hardware list the manager starts with none.
            Hardware.AllHardware.AddRange(hardware ?? new MaterialItem[0]);
            hardwareGo.SetActive(true);

            // Added to an active object, so it wakes at once with default fields.
            new GameObject("RoomFurnitureLoader").AddComponent<RoomFurnitureLoader>();
            return this;
        }

        /// <summary>
        /// The panels under the panel manager. The HUD keeps to its buttons and popups: its own
        /// start-up (level bar, ads, Kitty Adventures) is not part of the house jobs.
        /// </summary>
        public HouseScene Ui(params Panel[] panels)
        {
            GameObject managerGo = Inactive("PanelManager");
            Panels = managerGo.AddComponent<PanelManager>();

            // The HUD is a child of the panel manager, disabled before the manager wakes and wired
            // two levels deep, so its buttons and popups exist for the tests.
            Hud = Child(managerGo.transform, "HUDPanel").AddComponent<HUDPanel>();
            Hud.enabled = false;
            Wire(Hud, 2);
            ((Transform)Get(Hud, "mainButtonPanel")).gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();

            // Panels from MakePanel keep their own inactive flag when reparented, so activating
            // the manager does not show them; each becomes active only when shown.
            foreach (Panel panel in panels)
            {
                panel.transform.SetParent(managerGo.transform, false);
            }
            managerGo.SetActive(true);
            return this;
        }

        public static T MakePanel<T>() where T : Panel
        {
            // Created inactive and wired two levels deep, so its buttons and text exist before it
            // is first shown.
            return Wire(Inactive(typeof(T).Name).AddComponent<T>(), 2);
        }

        // An inventory or store panel with one category container and its category button.
        T ShopPanel<T, TContainer, TCell>(string title) where T : InventoryShopBasePanel where TContainer : InventoryShopPanelCategoryContainer where TCell : InventoryShopPanelCell
        {
            T panel = MakePanel<T>();
            // One category container asset, titled by the caller and pointing at a cell template,
            // paired with one wired category button; the sub-category button template is set on
            // the panel.
            TContainer container = ScriptableObject.CreateInstance<TContainer>();
            Set(container, "containerTitle", title);
            Set(container, "cellPrefab", Template<TCell>(title + "Cell").gameObject);
            Set(panel, "containers", new List<InventoryShopPanelCategoryContainer> { container });
            Set(panel, "categoryButtons", new List<InventoryShopPanelCategoryButton> { Wire(Child(panel, title).AddComponent<InventoryShopPanelCategoryButton>()) });
            Set(panel, "subCategoryButtonPrefab", Template<InventoryShopPanelSubCategoryButton>("SubCategoryButton").gameObject);
            return panel;
        }

        public StorePanel Store()
        {
            StorePanel store = ShopPanel<StorePanel, StorePanelFurnitureContainer, StoreFurnitureCell>("Furniture");
            // The preview cell is a wired child; the ribbon bar is added inactive and is not
            // wired.
            Set(store, "panelPreviewCell", Wire(Child(store, "Preview").AddComponent<StorePreviewCell>()));
            Set(store, "ribbonBar", Inactive("RibbonBar", store.transform).AddComponent<RibbonBar>());
            return store;
        }

        public InventoryPanel Inventory()
        {
            InventoryPanel inventory = ShopPanel<InventoryPanel, InventoryPanelFurnitureContainer, InventoryFurnitureCell>("Storage");
            // As in the store, the preview cell is a wired child; the next line adds a KittyButton
            // to the WatchVideoCamera object that Wire made for the ad button field.
            Set(inventory, "panelPreviewCell", Wire(Child(inventory, "Preview").AddComponent<InventoryPreviewCell>()));
            ((WatchVideoCamera)Get(inventory, "watchAdButton")).gameObject.AddComponent<KittyButton>();
            return inventory;
        }

        // The house with a living room and a bedroom, the camera and the furniture editor.
        public HouseScene HouseWithRooms(int bedroomUnlockSeconds = 3600, List<RoomUnlock.RequiredMaterial> bedroomMaterials = null, int bedroomCost = 0)
        {
            // The camera gets a follow object, a main camera tagged MainCamera so Camera.main
            // finds it, and a pan node 20 up and 20 back from the origin, all before it wakes.
            GameObject camGo = Inactive("MasterCamera");
            Cam = camGo.AddComponent<MasterCamera>();
            Set(Cam, "camFollowObject", new GameObject("CamFollow").transform);
            Set(Cam, "mainCam", new GameObject("MainCamera") { tag = "MainCamera" }.AddComponent<Camera>());
            Set(Cam, "panCameraNode", Node(camGo.transform, CameraNode.CameraNodeTypes.Pan, new Vector3(0, 20, -20)));
            camGo.SetActive(true);

            GameObject selection = Inactive("RoomSelectionManager");
            // Each Material field is loaded from Resources under Materials/ plus the field's name.
            FillAll(selection.AddComponent<RoomSelectionManager>(), name => Resources.Load<Material>("Materials/" + name));
            selection.SetActive(true);

            GameObject houseGo = Inactive("HouseController");
            House = houseGo.AddComponent<HouseController>();
            // The load sequence of the whole house is not part of these jobs.
            House.enabled = false;
            // The rooms parent, the renovated list and the pending manager are set on the house
            // while it is disabled and inactive.
            Transform rooms = Child(House, "Rooms").transform;
            Set(House, "roomTransform", rooms);
            Set(House, "roomsRenovated", new List<RoomManager>());
            Set(House, "pendingManager", new GameObject("PendingManager").AddComponent<PendingManager>());

            GameObject renovateInfo = Template<RenovateInfo>("RenovateInfo").gameObject;
            // The living room opens with no time, materials or cost; the bedroom takes the
            // caller's values, 3600 seconds, no materials and no cost by default. The rooms sit 20
            // units apart on x.
            LivingRoomManager = Room(rooms, LivingRoom, new Vector3(10, 0, 10), renovateInfo, 0, null, 0);
            BedroomManager = Room(rooms, Bedroom, new Vector3(30, 0, 10), renovateInfo, bedroomUnlockSeconds, bedroomMaterials, bedroomCost);

            // The placement object is a child of the house, so it wakes with it; its guide
            // template lives under the inactive prefab root.
            Placement = Child(House, "ItemPlacement").AddComponent<ItemPlacement>();
            Set(Placement, "placementGuidePrefab", GuidePrefab());
            Set(House, "itemPlacement", Placement);

            houseGo.SetActive(true);
            // As the house's load does: each room shows whether it is locked, open or renovated.
            House.ConfigureRoomStatuses();
            return this;
        }

        /// <summary>
        /// Builds one 10 by 10 room inactive under parent at position, with its camera nodes, grid,
        /// popups, unlock settings and three cat slots, then activates it and returns its manager.
        /// </summary>
        RoomManager Room(Transform parent, string number, Vector3 position, GameObject renovateInfo, int unlockSeconds, List<RoomUnlock.RequiredMaterial> materials, int cost)
        {
            GameObject roomGo = Inactive(number, parent);
            roomGo.transform.position = position;
            RoomManager room = roomGo.AddComponent<RoomManager>();
            Set(room, "roomNumber", number);
            Set(room, "roomSize", new Vector2(10, 10));
            // Both camera nodes sit behind and above the room's position: the room view at (-5,
            // 10, -10) from it, the placement view a little lower at (-5, 8, -8).
            Set(room, "roomCameraNode", Node(roomGo.transform, CameraNode.CameraNodeTypes.Room, position + new Vector3(-5, 10, -10)));
            Set(room, "roomFurniturePlacementNode", Node(roomGo.transform, CameraNode.CameraNodeTypes.Placement, position + new Vector3(-5, 8, -8)));
            Set(room, "renovateInfoPrefab", renovateInfo);
            Set(room, "catLevelUnlock", new List<RoomManager.CatLevelUnlock>());
            GameObject overlay = Child(room, "Overlay");
            overlay.AddComponent<Renderer>();
            Set(room, "roomSelectionOverlay", overlay.AddComponent<RoomSelectionOverlay>());
            // The floor grid the furniture is kept on.
            GameObject grid = Child(room, "Grid");
            // The grid is moved back 5 units on x and z, half the room size, and its 10 by 10
            // collider matches roomSize; for the living room at (10, 0, 10) the grid sits at (5,
            // 0, 5).
            grid.transform.position = position - new Vector3(5, 0, 5);
            grid.AddComponent<BoxCollider>().size = new Vector3(10, 0.2f, 10);
            Set(room, "grid", grid);
            Set(room, "groundMesh", Child(room, "Ground").transform);
            Set(room, "revealPopupPrefab", Wire(Inactive("RevealPopup", roomGo.transform).AddComponent<RevealPopup>()));
            // The room's world-space info panel stays hidden: its cat and treat counts are not
            // part of these jobs.
            GameObject info = Child(Inactive("InfoPanelHolder", roomGo.transform).transform, "RoomInfoPanel");
            info.AddComponent<Canvas>();
            room.RoomInfoPanel = info.AddComponent<RoomInfoPanel>();

            // RoomUnlock and RoomKitties are read, not added, so they must already be on the room
            // object once RoomManager is there; Set would throw on a missing one.
            RoomUnlock unlock = roomGo.GetComponent<RoomUnlock>();
            Set(unlock, "unlockTimeSeconds", unlockSeconds);
            Set(unlock, "renovationCost", cost);
            // Null materials become an empty list.
            Set(unlock, "requiredMaterials", materials ?? new List<RoomUnlock.RequiredMaterial>());
            Set(unlock, "roomDebris", new List<Transform>());
            Set(roomGo.GetComponent<RoomKitties>(), "totalNumberOfCats", 3);
            roomGo.SetActive(true);
            return room;
        }

        GameObject GuidePrefab()
        {
            // The guide template lives under the inactive prefab root; guide and canvas point at
            // each other before the canvas is wired, so Wire keeps the guide reference.
            GameObject guideGo = new GameObject("PlacementGuide");
            guideGo.transform.SetParent(Prefabs, false);
            guideGo.AddComponent<BoxCollider>();
            guideGo.AddComponent<Renderer>().material = Resources.Load<Material>("Materials/PlacementGuide");
            ItemPlacementGuide guide = guideGo.AddComponent<ItemPlacementGuide>();
            FurniturePlacementCanvas canvas = Child(guide, "FurniturePlacementCanvas").AddComponent<FurniturePlacementCanvas>();
            Set(canvas, "itemPlacementGuide", guide);
            Set(guide, "furniturePlacementCanvas", Wire(canvas));
            return guideGo;
        }
        #endregion

        #region Assets
        public ShopFurnitureItem Furniture(string id, int cost, ItemManager.FurnitureSubCategories subCategory, int minimumLevel = 0)
        {
            // For Furniture("armchair", 100, Seating) the JSON reads itemId "armchair", costAmount
            // 100, quantity 5, minimumLevel 0 and the sub-category as its integer; braces are
            // doubled for string.Format.
            ShopFurnitureItem item = Asset<ShopFurnitureItem>(string.Format(
                "{{\"itemId\":\"{0}\",\"itemCost\":{{\"costAmount\":{1}}},\"quantity\":5,\"minimumLevel\":{2},\"subCategory\":{3}}}",
                id, cost, minimumLevel, (int)subCategory));
            // The prefab is a template under the inactive root; its 2 by 1 by 2 box becomes the
            // furniture buffer, and the inner Set returns the FurnitureItem that the outer Set
            // stores on the item.
            GameObject prefab = new GameObject(id);
            prefab.transform.SetParent(Prefabs, false);
            BoxCollider buffer = prefab.AddComponent<BoxCollider>();
            buffer.size = new Vector3(2, 1, 2);
            Set(item, "furniturePrefab", Set(prefab.AddComponent<FurnitureItem>(), "furnitureBuffer", buffer));
            return item;
        }

        public static MaterialItem Material(string id)
        {
            // The material key and id are both the given string, and the asset's name matches
            // them.
            MaterialItem material = Asset<MaterialItem>(string.Format("{{\"materialKey\":\"{0}\",\"id\":\"{0}\"}}", id));
            material.name = id;
            return material;
        }
        #endregion

        public void Frames(int count)
        {
            // Advances the given number of frames, one at a time.
            for (int i = 0; i < count; i++)
            {
                StandInPlayer.Frame();
            }
        }
    }
}
