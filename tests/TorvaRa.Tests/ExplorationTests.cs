/*
 * Runs the exploration feature end to end with no scene file. Reflection helpers copy what Unity's
 * loader does: they fill serialized fields with empty collections and child UI objects. Make and
 * Asset then build components and assets in the order a loaded scene would. BuildHome and BuildMap
 * put together the managers, save data and panels that the tests tap through. Unity log entries of
 * type Exception are collected from construction on, and each test ends with NoExceptions, which
 * stops collecting and requires none. Restart destroys the built roots and rebuilds them from the
 * same saved preferences, which is how the tests check what survives a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TorvaRa;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace TorvaRa.Tests
{
    /// <summary>
    /// Exploration, lures, Mystery Island chests and kitty cards. Each test builds the Home scene
    /// objects the exploration code reads (there is no scene file) and taps through the panels.
    /// </summary>
    public class ExplorationTests : PlayerTest, IDisposable
    {
        /// <summary>
        /// Receives the text of each exception Unity logs, so a failing test shows what was thrown
        /// inside game code.
        /// </summary>
        readonly ITestOutputHelper output;
        /// <summary>
        /// Conditions of Exception-type log entries seen since construction. Errors and warnings
        /// are not kept, so only thrown exceptions make NoExceptions fail.
        /// </summary>
        readonly List<string> exceptions = new List<string>();

        /// <summary>
        /// Root of every manager object. Restart destroys it together with the canvas, so the
        /// rebuild starts from the save alone.
        /// </summary>
        GameObject managers;
        Transform canvas;
        /// <summary>
        /// Each BuildHome makes both location assets anew, so after Restart these point at fresh
        /// objects with the same ids.
        /// </summary>
        LocationItem park;
        IslandLocationItem island;
        KittyCard sportsCard;
        /// <summary>
        /// The cat with id cat-1, looked up after BuildHome's first frame. After Restart it is the
        /// newly loaded object, not the one the test changed before restarting.
        /// </summary>
        CustomKittyAttributes kitty;
        /// <summary>
        /// The only item HardwareManager is given, so all hardware a returning cat brings is
        /// counted against it.
        /// </summary>
        MaterialItem hammer;

        /// <summary>
        /// Subscribes before any scene object exists, so exceptions thrown in Awake or Start while
        /// BuildHome runs are caught too.
        /// </summary>
        public ExplorationTests(ITestOutputHelper output)
        {
            this.output = output;
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Hides the base Dispose with new. Because the class lists IDisposable again, xUnit's
        /// dispose call maps to this method, which unsubscribes and then still runs the base
        /// cleanup.
        /// </summary>
        public new void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        /// <summary>
        /// Only LogType.Exception entries are recorded, and each one is echoed to the test output
        /// as it arrives.
        /// </summary>
        void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                exceptions.Add(condition);
                output.WriteLine(condition);
            }
        }

        /// <summary>
        /// Unsubscribes first, so anything logged after this point, including during teardown,
        /// cannot be added. The test passes only if the list is still empty.
        /// </summary>
        void NoExceptions()
        {
            Application.logMessageReceived -= OnLog;
            Assert.Empty(exceptions);
        }

        #region Scene helpers
        /// <summary>
        /// DeclaredOnly makes GetField look at one type at a time. This lets Field and Prepare walk
        /// the hierarchy themselves and reach private fields of base classes, which reflection on a
        /// derived type does not return.
        /// </summary>
        static readonly BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Searches the type and then each base type for the named field. A name that no class in
        /// the chain declares throws ArgumentException naming the type, so a misspelt field fails
        /// the test loudly instead of being skipped.
        /// </summary>
        static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Fields);
                if (field != null)
                {
                    return field;
                }
            }
            throw new ArgumentException(type.Name + " has no field " + name);
        }

        /// <summary>
        /// Looks the field up on the target's runtime type, so fields declared on any base class of
        /// the actual object are reachable.
        /// </summary>
        static void Set(object target, string name, object value)
        {
            Field(target.GetType(), name).SetValue(target, value);
        }

        /// <summary>
        /// Reads the field and casts it. A mismatched T throws, and a null reference field comes
        /// back as null when T is a reference type.
        /// </summary>
        static T Get<T>(object target, string name)
        {
            return (T)Field(target.GetType(), name).GetValue(target);
        }

        /// <summary>
        /// Mirrors which fields Unity saves: public or marked SerializeField, and neither readonly
        /// nor const.
        /// </summary>
        static bool IsSerialized(FieldInfo field)
        {
            return !field.IsInitOnly && !field.IsLiteral && (field.IsPublic || field.IsDefined(typeof(SerializeField), false));
        }

        /// <summary>
        /// What the scene file gives a component before Awake: lists and arrays empty rather than
        /// null, and every UI reference (buttons, texts, images, transforms) pointing at an object.
        /// </summary>
        static void Prepare(object target, Transform owner, int depth = 0)
        {
            // Walks up through the base types and stops before MonoBehaviour, ScriptableObject or
            // object, so engine-owned fields are never touched.
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Fields))
                {
                    // Since && binds tighter than ||, a field is skipped when it is not
                    // serialized, or when it already holds a value and is not a Serializable
                    // struct. Boxed structs are never null, so Serializable structs are always
                    // revisited, while other value types such as ints and floats are always
                    // skipped.
                    if (!IsSerialized(field) || field.GetValue(target) != null && !(field.FieldType.IsValueType && field.FieldType.IsDefined(typeof(SerializableAttribute), false)))
                    {
                        continue;
                    }
                    Type type = field.FieldType;
                    if (type.IsArray)
                    {
                        // An unset serialized array becomes an empty array of its element type,
                        // never null.
                        field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // List fields get a fresh empty list of their exact generic type.
                        field.SetValue(target, Activator.CreateInstance(type));
                    }
                    else if (type == typeof(GameObject) && owner != null)
                    {
                        // Only done when an owner transform exists. For assets, where owner is
                        // null, GameObject fields stay null. The child is named after the field.
                        GameObject child = new GameObject(field.Name);
                        child.transform.SetParent(owner, false);
                        field.SetValue(target, child);
                    }
                    else if (owner != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && IsUi(type, field.Name))
                    {
                        // A UI component field gets its own child object named after the field. A
                        // Transform cannot be added with AddComponent, so a Transform field takes
                        // the child's own transform.
                        GameObject child = new GameObject(field.Name);
                        child.transform.SetParent(owner, false);
                        Component part = type == typeof(Transform) ? child.transform : child.AddComponent(type);
                        // Widgets of a type with no namespace get their own fields prepared under
                        // their child object. This stops at depth 2, so types that reference one
                        // another cannot recurse without end.
                        if (part is MonoBehaviour widget && depth < 2 && (widget.GetType().Namespace ?? string.Empty) == string.Empty)
                        {
                            Prepare(widget, child.transform, depth + 1);
                        }
                        field.SetValue(target, part);
                    }
                    else if (depth < 2 && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsEnum && !type.IsPrimitive && type != typeof(string))
                    {
                        // A Serializable class or struct is filled in place: an existing value is
                        // reused, otherwise one is made, even through a non-public constructor.
                        // Its fields share the same owner. Writing it back matters for structs,
                        // where value is a boxed copy and changes would otherwise be lost.
                        object value = field.GetValue(target) ?? Activator.CreateInstance(type, true);
                        Prepare(value, owner, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>
        /// Engine and UI parts and the game's own small widgets; panels, managers and prefabs the
        /// tests place themselves.
        /// </summary>
        static bool IsUi(Type type, string field)
        {
            // Because && binds tighter than ||, the Prefab exclusion applies only to the Widgets
            // set. A widget field such as a cellPrefab stays null for the test to fill. Engine,
            // TMPro, KittyButton and ManagedImage fields are created whatever their name.
            string ns = type.Namespace ?? string.Empty;
            return ns.StartsWith("UnityEngine") || ns == "TMPro" || typeof(KittyButton).IsAssignableFrom(type) || type == typeof(ManagedImage)
                || Widgets.Contains(type) && !field.Contains("Prefab");
        }

        /// <summary>
        /// Game widget types that are built like UI parts. Other game components, such as panels
        /// and managers, are left null for the tests to supply.
        /// </summary>
        static readonly HashSet<Type> Widgets = new HashSet<Type>
        {
            typeof(KittyCardCell), typeof(LevelProgress), typeof(CellResizer), typeof(InventoryShopPanelConfigurator), typeof(InventoryShopPanelPreviewCell), typeof(ScrollViewPagination), typeof(MultipliersCell),
        };

        /// <summary>
        /// A scene object: made inactive, given its scene data (json of its serialized fields and
        /// references), then woken as a loaded scene wakes it.
        /// </summary>
        static T Make<T>(Transform parent, string json = null, Action<T> setup = null, bool active = true) where T : Component
        {
            // The object is inactive from the start, so AddComponent does not run Awake or
            // OnEnable yet. Those wait until the fields are prepared, the json is applied and
            // setup has run.
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            T component = go.AddComponent<T>();
            // Every behaviour on the object is prepared, not just T, so any other behaviour
            // already present after AddComponent also starts with filled fields.
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                Prepare(behaviour, go.transform);
            }
            if (json != null)
            {
                // The json overwrites only the fields it names. All other fields keep what Prepare
                // gave them.
                JsonUtility.FromJsonOverwrite(json, component);
            }
            if (setup != null)
            {
                // Setup runs while the object is still inactive. Children it makes with Make under
                // this object become active only with this object, so parent and children wake
                // together.
                setup(component);
            }
            // With active false, Awake waits until something activates the object. With active
            // true, it still waits if the parent is inactive.
            go.SetActive(active);
            return component;
        }

        /// <summary>
        /// An asset as the player loads it: serialized fields first, then OnEnable.
        /// </summary>
        static T Asset<T>(string name, string json) where T : ScriptableObject
        {
            // Built with Activator, which allows a non-public constructor, then named. Prepare
            // gets no owner, so only collections and Serializable data are filled; GameObject and
            // component fields stay null.
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            Prepare(asset, null);
            JsonUtility.FromJsonOverwrite(json, asset);
            // OnEnable is called by hand after the json, so it sees the loaded values. Without
            // DeclaredOnly, GetMethod finds an OnEnable declared on T or a public or protected
            // inherited one, but not a private one on a base class.
            MethodInfo onEnable = typeof(T).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (onEnable != null)
            {
                onEnable.Invoke(asset, null);
            }
            return asset;
        }
        #endregion

        #region The Home scene
        /// <summary>
        /// The managers exploration reads and a player at level 5 with coins, gems and two cats in
        /// the living room; on the map Waverly Park and a Mystery Island area.
        /// </summary>
        void BuildHome(int coins = 1000, int gems = 50)
        {
            // The save is written only when none exists. So Restart's second BuildHome keeps the
            // saved state, and the coins and gems arguments only matter on the first build.
            if (!MKPlayerPrefs.HasKey("PlayerKitties_Collection"))
            {
                MKPlayerPrefs.SetInt("PlayerManager_Level", 5);
                MKPlayerPrefs.SetInt("PlayerCurrency_Coins", coins);
                MKPlayerPrefs.SetInt("PlayerCurrency_Gems", gems);
                // cat-1's Football interest matches the sports card's only trait and cat-2's Chess
                // does not, which is why the assign-card list later holds one cat. Both cats are
                // placed in room R01, the living room built below.
                JsonHelper.SaveMKNetJson("PlayerKitties_Collection", new[]
                {
                    new CustomKittyAttributes { catId = "cat-1", roomNumber = "R01", placed = true, owned = true, interests = "Football" },
                    new CustomKittyAttributes { catId = "cat-2", roomNumber = "R01", placed = true, owned = true, interests = "Chess" },
                });
            }

            // Each json is applied before OnEnable runs. Waverly Park's visits last 30 to 60 and
            // its combo asks for two tuna and no other lure. Treasure Cove has only visit times.
            island = Asset<IslandLocationItem>("TreasureCove", "{\"id\":\"Treasure Cove\",\"minVisitTime\":60,\"maxVisitTime\":120}");
            park = Asset<LocationItem>("WaverlyPark", "{\"id\":\"Waverly Park\",\"minVisitTime\":30,\"maxVisitTime\":60,\"maximumChanceBonusPercentage\":0.5,\"locationLureCombo\":{\"salmon\":0,\"tuna\":2,\"mackerel\":0}}");

            managers = new GameObject("Managers");
            // The tuning is set in setup, before the manager object wakes, so whatever reads it
            // during the first frame sees these values.
            Make<PlayerDataManager>(managers.transform, null, data =>
            {
                data.Exploration.MaxLimitOfCatsPerLocation = 3;
                // Every return brings 40 coins, 3 XP and (from the manager's tuning) 2 hardware.
                data.Exploration.CoinRewardChance = 100;
                // Chained assignment pins min and max to the same value, which makes the coin
                // reward a fixed 40 and the XP a fixed 3. With a 100 percent coin chance, the
                // coins are certain.
                data.Exploration.MinCoinsLevels1To11 = data.Exploration.MaxCoinsLevels1To11 = 40;
                data.Exploration.MinXPLevels1To11 = data.Exploration.MaxXPLevels1To11 = 3;
                // Both durations are 24. The chest cooldown is what the reset test expects
                // GatherDate to move forward by, in hours.
                data.Exploration.NoCatsInNeighbourhoodDuration = 24;
                data.KittyChests.CooldownDuration = 24;
                // Each lure costs 10 coins, which the lure and money tests take from the balance.
                // At most 5 lures are allowed.
                data.Lures.BaseCost = 10;
                data.Lures.MaxLimit = 5;
            });

            // The canvas is the only object made with no parent. Its world camera is a child named
            // UICamera.
            Canvas root = Make<Canvas>(null, null, c => c.worldCamera = Make<Camera>(c.transform, null, camera => camera.name = "UICamera"));
            canvas = root.transform;
            // The debug menu is built inactive. Its button and toggle templates are inactive
            // children under it.
            Make<DebugMenu>(canvas, null, menu =>
            {
                Set(menu, "buttonTemplate", Make<KittyTextButton>(menu.transform, active: false));
                Set(menu, "toggleTemplate", Make<KittyToggleButton>(menu.transform, active: false));
            }, false);

            // Level 1 unlocks Waverly Park and level 2 the Tuna lure. The saved player is at level
            // 5, past both.
            Make<PlayerLevel>(managers.transform, null, level => Set(level, "levelData", new List<PlayerLevel.LevelData>
            {
                new PlayerLevel.LevelData { level = 1, pointsNeeded = 10, exploreLocation = park },
                new PlayerLevel.LevelData { level = 2, pointsNeeded = 20, lureUnlock = "Tuna" },
                new PlayerLevel.LevelData { level = 3, pointsNeeded = 30 },
                new PlayerLevel.LevelData { level = 4, pointsNeeded = 40 },
                new PlayerLevel.LevelData { level = 5, pointsNeeded = 50 },
                new PlayerLevel.LevelData { level = 6, pointsNeeded = 60 },
            }));
            Make<PlayerCurrency>(managers.transform);
            Make<PlayerKitties>(managers.transform);
            Make<KittyGenerator>(managers.transform);
            Make<KittyManager>(managers.transform);
            // Five cat levels with only their numbers set. The card test expects one XP to leave
            // cat-1 at level 1.
            Make<CatLevelManager>(managers.transform, "{\"catLevels\":[{\"level\":1},{\"level\":2},{\"level\":3},{\"level\":4},{\"level\":5}]}");
            Make<ItemManager>(managers.transform);
            Make<LockdownManager>(managers.transform);
            Make<TreeRewardsManager>(managers.transform);
            Make<PlayerManager>(managers.transform);
            Make<MasterCamera>(managers.transform);
            Make<PlayerInventory>(managers.transform);
            // Both location assets are registered with the location manager, which the lock and
            // reset checks query by location.
            Make<LocationManager>(managers.transform, null, locations =>
            {
                locations.Locations.Add(park);
                locations.Locations.Add(island);
            });
            // Without island lures every chest is small; each lure moves the odds towards the big ones.
            Make<LuresManager>(managers.transform, "{\"lureChances\":[{\"smallLureChance\":1,\"mediumLureChance\":0},{\"smallLureChance\":0,\"mediumLureChance\":1},{\"smallLureChance\":0,\"mediumLureChance\":0}]}");
            // One card, for sporty cats.
            sportsCard = new KittyCard { identifier = "card-sports", name = "Sports", category = KittyCardManager.KittyCardCategory.Interests, type = KittyCardManager.KittyCardType.Sports, colour = "FF0000FF" };
            // The first card category maps card type 0 to the Football trait; the other two
            // categories are empty. The sports card is added in setup, before the card manager
            // wakes.
            Make<KittyCardManager>(managers.transform, "{\"cardCategories\":[{\"cardTypeTraits\":[{\"type\":0,\"traits\":[\"Football\"]}]},{},{}]}", cards => cards.KittyCards.Add(sportsCard));
            Make<KittyAdventuresManager>(managers.transform);
            Make<PlayerLures>(managers.transform);
            Make<Notifications>(managers.transform);
            // Story moments get an empty any-time group asset.
            Make<StoryMomentManager>(managers.transform, null, story => Set(story, "anytimeStoryMomentGroup", Asset<StoryMomentGroupAnyTime>("AnyTime", "{}")));
            // A hardware reward at 100 percent with min and max both 2 gives exactly two hardware
            // per return. All of it is hammers, since that is the only item.
            Make<ExplorationManager>(managers.transform, "{\"sessionLengthInMins\":60,\"hardwareRewardData\":{\"percentage\":100,\"min\":2,\"max\":2}}");

            hammer = Asset<MaterialItem>("Hammer", "{\"materialKey\":\"hammer\",\"id\":\"Hammer\"}");
            Make<HardwareManager>(managers.transform, null, hardware => Set(hardware, "allHardware", new List<MaterialItem> { hammer }));
            // One inactive ParticleStorm is shared by every ParticleStorm field of ParticleStorms.
            // hardwareTarget is the transform of an active button made alongside it.
            Make<ParticleStorms>(canvas, null, storms =>
            {
                ParticleStorm storm = Make<ParticleStorm>(storms.transform, active: false);
                Set(storms, "hardwareTarget", Make<KittyButton>(storms.transform).transform);
                foreach (FieldInfo prefab in typeof(ParticleStorms).GetFields(Fields).Where(f => f.FieldType == typeof(ParticleStorm)))
                {
                    prefab.SetValue(storms, storm);
                }
            });
            // Three chests to find each day, and two slots to buy.
            Make<KittyChestsManager>(managers.transform, "{\"defaultChests\":[{\"foundState\":0},{\"foundState\":0},{\"foundState\":0},{\"foundState\":2},{\"foundState\":2}],\"cardsForSmallChest\":1,\"cardsForMediumChest\":2,\"cardsForLargeChest\":3}");
            Make<SpecialEventManager>(managers.transform);
            Make<CandyManager>(managers.transform);
            // The house gets its pending manager before waking. The living room then goes under
            // the house's roomTransform, which Prepare created as a child because Transform is a
            // UI part.
            HouseController house = Make<HouseController>(managers.transform, null, h => Set(h, "pendingManager", Make<PendingManager>(h.transform)));
            // Room number R01 matches the saved cats. RoomKitties, found on the room object, is
            // given a capacity of six cats.
            RoomManager livingRoom = Make<RoomManager>(Get<Transform>(house, "roomTransform"), "{\"roomNumber\":\"R01\"}", room =>
            {
                Set(room, "roomSelectionOverlay", Make<RoomSelectionOverlay>(room.transform));
                Set(room, "renovateInfoPrefab", Make<RenovateInfo>(room.transform, active: false).gameObject);
                JsonUtility.FromJsonOverwrite("{\"totalNumberOfCats\":6}", room.GetComponent<RoomKitties>());
            });
            // RoomsRenovated is the empty list Prepare made. The living room is added before the
            // first frame, so the house knows it when it loads the save.
            house.RoomsRenovated.Add(livingRoom);
            Make<StoryChainController>(managers.transform);
            Make<KittyQuestManager>(managers.transform);
            // Each public IAPItem field on PurchaseManager gets its own asset, whose friendlyID is
            // the field's name.
            Make<PurchaseManager>(managers.transform, null, purchases =>
            {
                foreach (FieldInfo item in typeof(PurchaseManager).GetFields().Where(f => f.FieldType == typeof(IAPItem)))
                {
                    item.SetValue(purchases, Asset<IAPItem>(item.Name, "{\"friendlyID\":\"" + item.Name + "\"}"));
                }
            });
            Make<TreatsManager>(managers.transform);
            Make<LuckySpinManager>(managers.transform);
            Make<PlayerTreats>(managers.transform);

            // The scene starts: every Start runs and the house loads the save.
            StandInPlayer.Frame();
            // Looked up only after the frame in which the save is loaded. First throws if the
            // collection holds no cat-1.
            kitty = PlayerKitties.Instance.CatCollection.First(cat => cat.catId == "cat-1");
        }

        /// <summary>
        /// The game is closed and opened again: the scene goes and is built anew from the save.
        /// </summary>
        void Restart()
        {
            // Destroy takes effect at the end of a frame, so a frame runs before the rebuild to
            // let the old objects go.
            UnityEngine.Object.Destroy(managers);
            UnityEngine.Object.Destroy(canvas.gameObject);
            StandInPlayer.Frame();
            // The save now exists, so BuildHome only rebuilds objects and reads the state the
            // previous run left behind.
            BuildHome();
            BuildMap();
        }

        MapPanel mapPanel;
        LuresPanel luresPanel;
        CardRevealPanel cardReveal;

        /// <summary>
        /// The UI: the map with Waverly Park's pin and its zoomed view, and the lures panel.
        /// </summary>
        void BuildMap()
        {
            // PanelManager is built inactive and activated only after every panel is under it, so
            // it wakes with all its panels in place.
            PanelManager panels = Make<PanelManager>(canvas, active: false);
            mapPanel = Make<MapPanel>(panels.transform, null, map =>
            {
                // The zoomed view, map manager and pins are made inside the map's setup, while the
                // map is still inactive.
                MapZoomedView zoomed = Make<MapZoomedView>(map.transform, active: false);
                Set(map, "mapManager", Make<MapManager>(map.transform, null, manager =>
                {
                    // Only the park pin gets zoomed anchors, with a single kitty anchor on the
                    // anchors' own transform.
                    MapLocation parkPin = Make<MapLocation>(manager.transform, null, pin =>
                    {
                        Set(pin, "locationItem", park);
                        Set(pin, "kittyIcon", Make<MapKittyIcon>(pin.transform));
                        Set(pin, "mapZoomedAnchors", Make<MapZoomedAnchors>(pin.transform, null, anchors => Set(anchors, "kittyAnchors", new[] { anchors.transform })));
                    });
                    // The island pin has a location and an icon but no zoomed anchors.
                    MapLocation islandPin = Make<MapLocation>(manager.transform, null, pin =>
                    {
                        Set(pin, "locationItem", island);
                        Set(pin, "kittyIcon", Make<MapKittyIcon>(pin.transform));
                    });
                    Set(manager, "mapLocations", new List<MapLocation> { parkPin, islandPin });
                    Set(manager, "zoomedLocation", zoomed);
                    Set(manager, "mapTouch", Make<MapViewTouch>(manager.transform));
                }));
                // The map's visit cell is an active child of the still-inactive map.
                Set(map, "visitCatCell", Make<MapVisitCatCell>(map.transform));
            }, false);
            Make<HUDPanel>(panels.transform, active: false);
            Make<InventoryPanel>(panels.transform, active: false);
            // The reveal panel gets an Animator with no controller and a single card cell.
            cardReveal = Make<CardRevealPanel>(panels.transform, null, reveal =>
            {
                reveal.gameObject.AddComponent<Animator>();
                Set(reveal, "cells", new[] { Make<KittyCardCell>(reveal.transform) });
            }, false);
            // The exploration results panel, whose cell prefab is an inactive cell under it.
            Make<ExplorationPanel>(panels.transform, null, rewards => Set(rewards, "explorationCellPrefab", Make<ExplorationCell>(rewards.transform, active: false)), false);
            luresPanel = Make<LuresPanel>(panels.transform, null, lures =>
            {
                // These four field names are the ones the tests later use with Get to reach each
                // lure cell.
                foreach (string cell in new[] { "salmonLure", "tunaLure", "mackerelLure", "islandLure" })
                {
                    Set(lures, cell, Make<LuresCell>(lures.transform));
                }
            }, false);
            panels.gameObject.SetActive(true);
        }

        /// <summary>
        /// The icon the map shows for a cat out exploring, with its countdown and rush button.
        /// </summary>
        MapKittyIcon IconFor(CustomKittyAttributes cat)
        {
            // Each call builds a new icon under the canvas, separate from the map pins, and binds
            // it to the cat so its countdown and rush act on that cat.
            MapKittyIcon icon = Make<MapKittyIcon>(canvas, null, i => Set(i, "barBackground", Make<QuestTypeSprite>(i.transform)));
            icon.SetIcon(cat);
            return icon;
        }
        #endregion

        [Fact]
        public void SendingACatExploringMarksItOutWithAReturnTime()
        {
            BuildHome();
            BuildMap();

            // The cat is sent through the lures panel with no lures chosen, so nothing is charged.
            luresPanel.Configure(new[] { kitty }, park);
            luresPanel.OnExplore();

            Assert.True(kitty.exploring);
            Assert.False(kitty.placed);
            Assert.Equal("Waverly Park", kitty.location);
            // Below level 10 the visit takes the location's 30 to 60 seconds times the level (5).
            Assert.InRange((kitty.explorationReturn - DateTime.Now).TotalSeconds, 140, 300);
            Assert.Equal(new[] { kitty }, ExplorationManager.Instance.ExploringCats);
            Assert.Equal(new[] { kitty }, ExplorationManager.Instance.GetExploringCatsForLocation(park));

            // A cat already out cannot be picked again, and sending it again changes nothing.
            Assert.False(PlayerKitties.CatIsAvailableToExplore(kitty));
            DateTime back = kitty.explorationReturn;
            // Calling the manager directly skips the panel. A second call must keep one entry and
            // the same return time.
            ExplorationManager.Instance.AddExploringCat(kitty, park);
            Assert.Single(ExplorationManager.Instance.ExploringCats);
            Assert.Equal(back, kitty.explorationReturn);
            NoExceptions();
        }

        [Fact]
        public void ALureChangesTheChanceAndIsPaidForWhenTheCatLeaves()
        {
            BuildHome();
            BuildMap();
            luresPanel.Configure(new[] { kitty }, park);
            LuresCell tuna = Get<LuresCell>(luresPanel, "tunaLure");

            // Waverly Park's rare cats want two tuna: each one fills half the meter.
            tuna.OnPlus();
            tuna.OnPlus();
            Assert.Equal(1f, luresPanel.SpecialRewardChance);
            tuna.OnMinus();
            Assert.Equal(0.5f, luresPanel.SpecialRewardChance);

            // Exploring with one tuna left charges one lure at the base cost of 10 and stores the
            // tuna count against the park's id.
            luresPanel.OnExplore();

            Assert.Equal(1000 - 10, PlayerCurrency.Instance.Coins.Value);
            Assert.Equal(1, BetterSingleton<PlayerLures>.Instance.GetLure("Waverly Park").tuna);
            // With one of the two tuna, the meter stands at 0.5 and the cat carries a modifier of
            // 1.5.
            Assert.Equal(1.5f, kitty.LuresChanceModifier);
            NoExceptions();
        }

        [Fact]
        public void RushingAnExplorationWithGemsBringsTheCatHomeAtOnce()
        {
            BuildHome(gems: 50);
            BuildMap();
            // The cat is sent directly, at no cost, so the rush is the only change to currency.
            ExplorationManager.Instance.AddExploringCat(kitty, park);
            MapKittyIcon icon = IconFor(kitty);
            // The cost is read before rushing and must be affordable with the 50 gems.
            int cost = icon.RushGemRequirement;
            Assert.InRange(cost, 1, 50);

            icon.OnRush();
            // One frame lets the rush take effect before the checks.
            StandInPlayer.Frame();

            Assert.Equal(50 - cost, PlayerCurrency.Instance.Gems.Value);
            Assert.False(kitty.exploring);
            Assert.True(kitty.placed);
            Assert.Empty(ExplorationManager.Instance.ExploringCats);
            NoExceptions();
        }

        [Fact]
        public void TheRewardsOfAReturnedCatAreCollectedIntoCoinsAndHardware()
        {
            BuildHome();
            BuildMap();
            // Captured so the XP check can be relative to the loaded value.
            int xp = PlayerLevel.Instance.XP.Value;

            // One tuna makes the lure modifier 1.5, which adds half again to the 40 coins found.
            luresPanel.ForceExplorationDuration = 0.005f;
            luresPanel.Configure(new[] { kitty }, park);
            Get<LuresCell>(luresPanel, "tunaLure").OnPlus();
            luresPanel.OnExplore();
            MapKittyIcon icon = IconFor(kitty);

            // The map icon's countdown runs out and the cat comes home with what it found.
            Assert.True(StandInPlayer.RunUntil(() => PanelManager.Instance.GetActivePanel() is ExplorationPanel, 5));
            ExplorationPanel found = (ExplorationPanel)PanelManager.Instance.GetActivePanel();
            Assert.Same(kitty, found.Kitty);
            Assert.False(kitty.exploring);
            Assert.True(kitty.placed);

            found.OnDone();

            // Worked: a start of 1000, minus 10 for the tuna, plus 40 × 1.5 = 60 coins found,
            // gives 1050.
            Assert.Equal(1000 - 10 + 60, PlayerCurrency.Instance.Coins.Value);
            Assert.Equal(2, HardwareManager.Instance.GetHardwareCount(hammer));
            // The XP gain is the fixed 3 with no lure bonus applied, and no panel stays open after
            // OnDone.
            Assert.Equal(xp + 3, PlayerLevel.Instance.XP.Value);
            Assert.Null(PanelManager.Instance.GetActivePanel());
            NoExceptions();
        }

        [Fact]
        public void FurnitureForcedIntoTheHouseIsOfferedOnlyForTheHouseWhenTheCatReturns()
        {
            BuildHome();
            BuildMap();
            // Adds what the furniture reward flow needs: a paw manager and an inactive unlock
            // panel under the panel manager.
            Make<PawManager>(managers.transform);
            RewardScene.Add<UnlockSpecialPanel>(parent: PanelManager.Instance.transform).gameObject.SetActive(false);
            ShopFurnitureItem sofa = Asset<ShopFurnitureItem>("Sofa", "{\"itemId\":\"sofa\"}");
            // The next return brings this one furniture reward, generated with true as its second
            // argument.
            ExplorationManager.Instance.ForceNextRewards(new List<BaseReward> { Make<RewardsManager>(managers.transform).GenerateFurnitureReward(sofa, true) });

            luresPanel.ForceExplorationDuration = 0.005f;
            luresPanel.Configure(new[] { kitty }, park);
            luresPanel.OnExplore();
            IconFor(kitty);
            Assert.True(StandInPlayer.RunUntil(() => PanelManager.Instance.GetActivePanel() is ExplorationPanel, 5));
            ((ExplorationPanel)PanelManager.Instance.GetActivePanel()).OnDone();

            // Assert.IsType also returns the active panel cast, so its buttons can be read.
            UnlockSpecialPanel found = Assert.IsType<UnlockSpecialPanel>(PanelManager.Instance.GetActivePanel());
            Assert.False(Get<KittyButton>(found, "addToCollectionButton").Interactable);
            Assert.True(Get<KittyButton>(found, "addToHouseButton").Pulsing);
            NoExceptions();
        }

        [Fact]
        public void AChestFoundOnTheIslandOpensIntoCards()
        {
            // Set before BuildHome, so the managers read it when they load.
            MKPlayerPrefs.SetBool("Completed_Moment_Groups_MysteryIsland", true);
            BuildHome();
            BuildMap();

            luresPanel.ForceExplorationDuration = 0.005f;
            // No island lures are chosen, so the chest odds come from the first lureChances entry,
            // which is entirely small.
            luresPanel.ConfigureIslandLures(new[] { kitty }, island);
            luresPanel.OnExplore();
            MapKittyIcon icon = IconFor(kitty);
            Assert.True(StandInPlayer.RunUntil(() => PanelManager.Instance.GetActivePanel() is ExplorationPanel, 5));

            // The first chest slot is filled and the island is done until the chests reset.
            KittyChestsManager chests = KittyChestsManager.Instance;
            Assert.Equal(KittyChestsManager.ChestFoundStates.Found, chests.FoundChests[0].foundState);
            Assert.Equal(KittyChestsManager.KittyChestType.Small, chests.FoundChests[0].chestType);
            // FoundIndex now points past the first slot, at the next chest to find.
            Assert.Equal(1, chests.FoundIndex.Value);
            Assert.True(LocationManager.Instance.IsLocationLocked(island));

            ((ExplorationPanel)PanelManager.Instance.GetActivePanel()).OnDone();

            // A small chest holds one card, which comes with one to three extra copies.
            Assert.Equal(PanelManager.PanelState.ON, cardReveal.PanelState);
            // Only the sports card exists, so every card the chest gives is a copy of it.
            Assert.InRange(KittyCardManager.Instance.GetOwnedCardCount(sportsCard), 2, 4);
            NoExceptions();
        }

        [Fact]
        public void ARevealedCardAssignedToACatRaisesItsLevelProgress()
        {
            BuildHome();
            BuildMap();
            // The assign flow is given its profile prefab, plus Animators on the card panel and
            // the level progress widget.
            InventoryCatCollectionPanel collection = CatCollectionPanel(panel =>
            {
                Set(panel, "profilePrefab", Make<ProfileCell>(panel.transform, active: false));
                Get<Component>(panel, "cardPanel").gameObject.AddComponent<Animator>();
                panel.LevelProgress.gameObject.AddComponent<Animator>();
            });
            int xp = kitty.levelXP;

            // A small chest is opened: its card comes with extra copies, and a tap on the cards
            // puts them away.
            cardReveal.ShowWithChestType(KittyChestsManager.KittyChestType.Small);
            int cards = KittyCardManager.Instance.GetOwnedCardCount(sportsCard);
            Assert.InRange(cards, 2, 4);
            // The reveal animator is put in its idle state before the tap. OnReveal then puts the
            // cards away and turns the panel off.
            Get<Animator>(cardReveal, "panelAnimator").Play("KittyCardsIdle1");
            cardReveal.OnReveal();
            Assert.Equal(PanelManager.PanelState.OFF, cardReveal.PanelState);

            collection.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard, sportsCard);
            // The panel lists only the cats the card suits (sporty ones); the player picks one.
            Assert.Equal(1, collection.ScrollViewPagination.CollectionCount);
            // FillItems selects cat-1, and half a second lets the panel update before Assign.
            collection.FillItems(kitty);
            StandInPlayer.RunFor(0.5f);
            collection.OnAssign();
            // The card flies to the cat; when its animation ends the card is spent.
            ScriptableObject.CreateInstance<AssignCardCompleteBehaviour>().OnStateExit(Get<Component>(collection, "cardPanel").GetComponent<Animator>(), default(AnimatorStateInfo), 0);
            // The XP change can land some frames later, so the test waits up to 5 for it.
            Assert.True(StandInPlayer.RunUntil(() => kitty.levelXP == xp + 1, 5));

            // One card is spent and the level stays at 1. The saved collection holds the new XP,
            // which shows the change was written to the save.
            Assert.Equal(cards - 1, KittyCardManager.Instance.GetOwnedCardCount(sportsCard));
            Assert.Equal(1, kitty.level);
            Assert.Equal(xp + 1, JsonHelper.FromMKNetJson<CustomKittyAttributes>("PlayerKitties_Collection").Single(cat => cat.catId == "cat-1").levelXP);
            NoExceptions();
        }

        // The cat collection panel with one container of cat cells, its category and tab buttons.
        private static InventoryCatCollectionPanel CatCollectionPanel(Action<InventoryCatCollectionPanel> setup)
        {
            return Make<InventoryCatCollectionPanel>(PanelManager.Instance.transform, null, panel =>
            {
                // The container is an asset whose cell prefab is an inactive cat cell with a
                // RectTransform.
                InventoryPanelCatCollectionContainer cats = Asset<InventoryPanelCatCollectionContainer>("Cats", "{}");
                Set(cats, "cellPrefab", Make<InventoryCatCollectionCell>(panel.transform, null, cell => cell.gameObject.AddComponent<RectTransform>(), false).gameObject);
                Set(panel, "containers", new List<InventoryShopPanelCategoryContainer> { cats });
                Set(panel, "categoryButtons", new List<InventoryShopPanelCategoryButton> { Make<InventoryShopPanelCategoryButton>(panel.transform) });
                Set(panel, "subCategoryButtonPrefab", Make<InventoryShopPanelSubCategoryButton>(panel.transform, active: false).gameObject);
                // Twelve cells per page on the pagination widget Prepare created.
                JsonUtility.FromJsonOverwrite("{\"cellsPerPage\":12}", panel.ScrollViewPagination);
                // The caller's setup runs last, still before the panel wakes.
                setup(panel);
            }, false);
        }

        [Fact]
        public void TheAssignCardPanelOpenedFromTheHudWithNoCardChosenListsNoCats()
        {
            BuildHome();
            BuildMap();
            // No extra setup: the panel is reached only through the HUD, with no card chosen.
            InventoryCatCollectionPanel collection = CatCollectionPanel(panel => { });

            PanelManager.Instance.GetPanel<HUDPanel>().ShowInventoryCatCollectionAssignCardPanel();
            // Half a second lets the opened panel finish turning on.
            StandInPlayer.RunFor(0.5f);

            Assert.Equal(PanelManager.PanelState.ON, collection.PanelState);
            Assert.Equal(0, collection.ScrollViewPagination.CollectionCount);
            NoExceptions();
        }

        [Fact]
        public void AnExplorationAndItsLuresSurviveARestart()
        {
            BuildHome();
            BuildMap();
            luresPanel.Configure(new[] { kitty }, park);
            // One tuna is used so the restored meter can be checked after the restart.
            Get<LuresCell>(luresPanel, "tunaLure").OnPlus();
            luresPanel.OnExplore();
            DateTime back = kitty.explorationReturn;

            Restart();

            Assert.True(kitty.exploring);
            // The reloaded cat keeps the exact return time from the save.
            Assert.Equal(back, kitty.explorationReturn);
            Assert.Equal(new[] { "cat-1" }, ExplorationManager.Instance.ExploringCats.Select(cat => cat.catId));
            // Opening the lures panel for the same place again starts from the lures used last.
            luresPanel.Configure(new[] { PlayerKitties.Instance.CatCollection.Single(cat => cat.catId == "cat-2") }, park);
            Assert.Equal(0.5f, luresPanel.SpecialRewardChance);
            NoExceptions();
        }

        [Fact]
        public void AHouseWithMoreCatsOutExploringThanItsRoomHoldsStillFinishesLoading()
        {
            // Seven of the living room's cats are out exploring; it has room for six.
            JsonHelper.SaveMKNetJson("ExplorationManager_Collection", Enumerable.Range(0, 7).Select(i => new CustomKittyAttributes { catId = "away-" + i, roomNumber = "R01", exploring = true }).ToArray());
            BuildHome();
            // Only the home scene is built. Half a second lets the house run its loading.
            StandInPlayer.RunFor(0.5f);

            // None of the away cats takes a room slot, and the house has left LoadingState.
            Assert.Empty(HouseController.Instance.RoomsRenovated[0].RoomKitties.KittiesInRoom);
            Assert.False(HouseController.Instance.StateMachine.IsState(typeof(LoadingState)));
            NoExceptions();
        }

        [Fact]
        public void ACatIsNotSentOrRushedWithoutTheMoney()
        {
            // Five coins cannot pay for a 10-coin lure, and zero gems cannot pay for any rush.
            BuildHome(coins: 5, gems: 0);
            BuildMap();
            luresPanel.Configure(new[] { kitty }, park);
            Get<LuresCell>(luresPanel, "tunaLure").OnPlus();

            luresPanel.OnExplore();

            Assert.False(kitty.exploring);
            Assert.Empty(ExplorationManager.Instance.ExploringCats);
            // The failed send leaves the balance untouched.
            Assert.Equal(5, PlayerCurrency.Instance.Coins.Value);

            // Sent for free, it cannot then be rushed home without gems.
            ExplorationManager.Instance.AddExploringCat(kitty, park);
            MapKittyIcon icon = IconFor(kitty);
            icon.OnRush();
            StandInPlayer.Frame();

            // The rush is refused, so the cat stays out and the gems stay at zero.
            Assert.True(kitty.exploring);
            Assert.Equal(0, PlayerCurrency.Instance.Gems.Value);
            NoExceptions();
        }

        [Fact]
        public void IslandLuresMakeTheChestBigger()
        {
            MKPlayerPrefs.SetBool("Completed_Moment_Groups_MysteryIsland", true);
            BuildHome();
            BuildMap();
            luresPanel.ConfigureIslandLures(new[] { kitty }, island);
            // The island lure cell. One lure is added before exploring, and the panel records it
            // against Treasure Cove.
            LuresCell trout = Get<LuresCell>(luresPanel, "islandLure");

            trout.OnPlus();
            luresPanel.OnExplore();

            Assert.Equal(1, BetterSingleton<PlayerLures>.Instance.GetLure("Treasure Cove").island);
            // The lureChances row reached with one lure is entirely medium.
            Assert.Equal(KittyChestsManager.KittyChestType.Medium, ExplorationManager.Instance.GetChestTypeFromIslandLure(island, true));
            // The stored lures for the island are replaced directly, and the chest type is then
            // recomputed from them.
            BetterSingleton<PlayerLures>.Instance.UpdateLure("Treasure Cove", 0, 0, 0, 2, 0);
            // The third lureChances row has zero small and zero medium chance, and the stored
            // lures now yield Large.
            Assert.Equal(KittyChestsManager.KittyChestType.Large, ExplorationManager.Instance.GetChestTypeFromIslandLure(island, true));
            NoExceptions();
        }

        [Fact]
        public void OnceTheCooldownHasPassedTheChestsAndIslandsReset()
        {
            MKPlayerPrefs.SetBool("Completed_Moment_Groups_MysteryIsland", true);
            BuildHome();
            BuildMap();
            KittyChestsManager chests = KittyChestsManager.Instance;
            // What a cat back from the island leaves: the first chest found and the island done.
            chests.UpdateChest(new KittyChestsManager.KittyChestItem { chestType = KittyChestsManager.KittyChestType.Large, foundState = KittyChestsManager.ChestFoundStates.Found });
            LocationManager.Instance.SetIslandLockState(island.Id, true);
            // The map panel is made active so its per-frame cooldown check runs.
            mapPanel.gameObject.SetActive(true);

            // Before the cooldown the map keeps them as they are.
            StandInPlayer.Frame();
            Assert.Equal(KittyChestsManager.ChestFoundStates.Found, chests.FoundChests[0].foundState);

            // A GatherDate one second in the past means the cooldown has passed.
            chests.GatherDate.Value = DateTime.Now.AddSeconds(-1);
            StandInPlayer.Frame();

            // The slots are back to the defaults from BuildHome: three to find and two to buy.
            Assert.Equal(new[] { 0, 0, 0, 2, 2 }, chests.FoundChests.Select(chest => (int)chest.foundState));
            Assert.Equal(0, chests.FoundIndex.Value);
            Assert.False(LocationManager.Instance.IsLocationLocked(island));
            // The two bonus islands stay shut until their chest slots are bought.
            Assert.Equal(new[] { "Treasure Trail", "Mount Meow" }, LocationManager.Instance.LockedLocations);
            // The new gather date is about 24 hours ahead, the CooldownDuration set in BuildHome.
            // The 0.1-hour margin allows for time passing.
            Assert.InRange((chests.GatherDate.Value - DateTime.Now).TotalHours, 23.9, 24);
            NoExceptions();
        }

        [Fact]
        public void DraggingPansTheMapUnlessItsGesturesAreLocked()
        {
            BuildHome();
            BuildMap();
            mapPanel.gameObject.SetActive(true);
            // The map view that moves when dragged.
            MapViewTouch map = MapManager.Instance.MapTouch;

            // Worked: a drag from (900, 500) to (1000, 450) is a delta of (100, -50). The map,
            // starting at the origin, moves by exactly that.
            Drag(new Vector2(900, 500), new Vector2(1000, 450));
            Assert.Equal(new Vector3(100, -50, 0), map.transform.localPosition);

            // As while a location is zoomed in.
            map.LockGestures = true;
            // The same drag again leaves the map at (100, -50, 0).
            Drag(new Vector2(900, 500), new Vector2(1000, 450));
            Assert.Equal(new Vector3(100, -50, 0), map.transform.localPosition);
            NoExceptions();
        }
    }
}
