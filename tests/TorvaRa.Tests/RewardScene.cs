using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace TorvaRa.Tests
{
    /// <summary>
    /// Builds the scene objects the reward screens read. There is no scene file, so a component's
    /// serialized references are filled the way the scene would: each empty reference gets a child
    /// object carrying that component, and a reference to a component of the game's own (a prefab)
    /// gets a template kept under an inactive root, as assets are.
    /// </summary>
    internal static class RewardScene
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int ArrayLength = 8;

        private static Transform prefabs;

        /// <summary>
        /// Adds T on a new object, wired before it wakes.
        /// </summary>
        public static T Add<T>(string name = null, Transform parent = null, Action<T> setup = null) where T : Component
        {
            GameObject go = new GameObject(name ?? typeof(T).Name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            T component = go.AddComponent<T>();
            Wire(component, 0);
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Adds T, wired, on an object of the scene.
        /// </summary>
        public static T Attach<T>(GameObject go) where T : Component
        {
            bool active = go.activeSelf;
            go.SetActive(false);
            T component = go.AddComponent<T>();
            Wire(component, 0);
            go.SetActive(active);
            return component;
        }

        /// <summary>
        /// Sets a private field, looked up through the base classes.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            FieldInfo info = FindField(target.GetType(), field);
            if (info == null)
            {
                throw new ArgumentException(target.GetType().Name + " has no field " + field);
            }
            info.SetValue(target, value);
        }

        public static TValue Get<TValue>(object target, string field)
        {
            return (TValue)FindField(target.GetType(), field).GetValue(target);
        }

        /// <summary>
        /// Sets an auto-property with a private setter.
        /// </summary>
        public static void SetProperty(object target, string property, object value)
        {
            Type type = target as Type ?? target.GetType();
            PropertyInfo info = type.GetProperty(property, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            info.SetValue(target is Type ? null : target, value);
        }

        private static FieldInfo FindField(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, InstanceFields);
                if (info != null)
                {
                    return info;
                }
            }
            return null;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    bool serialized = field.IsPublic ? (field.Attributes & FieldAttributes.NotSerialized) == 0 : field.IsDefined(typeof(SerializeField), true);
                    if (serialized && !field.IsInitOnly)
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsGameType(Type type)
        {
            return type.Assembly == typeof(BaseReward).Assembly;
        }

        private static void Wire(Component component, int depth)
        {
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                Type type = field.FieldType;
                object value = field.GetValue(component);

                if (type == typeof(string))
                {
                    if (value == null)
                    {
                        field.SetValue(component, string.Empty);
                    }
                }
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    if ((value as UnityEngine.Object) == null)
                    {
                        field.SetValue(component, Make(type, field.Name, component.transform, depth));
                    }
                }
                else if (type == typeof(GameObject))
                {
                    if ((value as GameObject) == null && depth < 2)
                    {
                        field.SetValue(component, Child(field.Name, component.transform).gameObject);
                    }
                }
                else if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()))
                {
                    if (value == null || ((Array)value).Length == 0)
                    {
                        Array array = Array.CreateInstance(type.GetElementType(), ArrayLength);
                        for (int i = 0; i < ArrayLength; i++)
                        {
                            array.SetValue(Make(type.GetElementType(), field.Name + i, component.transform, depth), i);
                        }
                        field.SetValue(component, array);
                    }
                }
                else if (value == null && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    field.SetValue(component, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                }
                else if (value == null && type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    // Unity makes every serialized plain class (events, settings) when it loads.
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
        }

        private static Transform Child(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<RectTransform>();
        }

        /// <summary>
        /// Engine components and the game's own become children; a game component already in the
        /// hierarchy above (a cell's panel) is a prefab, made as a template.
        /// </summary>
        private static object Make(Type type, string name, Transform parent, int depth)
        {
            if (type.IsAbstract || depth > 2)
            {
                return null;
            }

            if (typeof(Transform).IsAssignableFrom(type))
            {
                return Child(name, parent);
            }

            bool prefab = IsGameType(type) && name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (prefab || (IsGameType(type) && name.EndsWith("Cell", StringComparison.Ordinal)))
            {
                if (prefabs == null)
                {
                    GameObject root = new GameObject("Prefabs");
                    root.SetActive(false);
                    prefabs = root.transform;
                }
                Component template = MakeOn(type, name, prefabs, depth);
                // A cell's own object is drawn too: it carries the background image.
                if (template.GetComponent<UnityEngine.UI.Image>() == null)
                {
                    template.gameObject.AddComponent<UnityEngine.UI.Image>();
                }
                return template;
            }

            return MakeOn(type, name, parent, depth);
        }

        private static Component MakeOn(Type type, string name, Transform parent, int depth)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>();
            Component component = go.AddComponent(type);
            if (IsGameType(type))
            {
                Wire(component, depth + 1);
            }
            go.SetActive(true);
            return component;
        }
    }

    /// <summary>
    /// The house scene the reward jobs run in: panels, tuning data, currency, level and the house
    /// with its state machine and pending rewards. The house is awake but disabled (its Start
    /// loads rooms and cats); the test drives its state machine.
    /// </summary>
    internal sealed class RewardHouse
    {
        public readonly HouseController House;
        public readonly PlayerDataManager Data;
        public readonly PanelManager Panels;
        public readonly PendingManager Pending;

        public RewardHouse()
        {
            new GameObject("UICamera").AddComponent<Camera>();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            RewardScene.Add<MasterCamera>();
            Canvas canvas = RewardScene.Add<Canvas>("Canvas");
            RewardScene.Add<DebugMenu>("DebugMenu", canvas.transform);
            Panels = RewardScene.Add<PanelManager>("Panels", canvas.transform);
            Data = RewardScene.Add<PlayerDataManager>();
            RewardScene.Add<PlayerCurrency>();
            RewardScene.Add<PlayerLevel>();
            RewardScene.Add<ParticleStorms>();
            RewardScene.Add<Notifications>();
            Pending = RewardScene.Add<PendingManager>();
            RewardScene.Add<LockdownManager>();

            GameObject houseObject = new GameObject("House");
            houseObject.SetActive(false);
            House = houseObject.AddComponent<HouseController>();
            House.enabled = false;
            RewardScene.Set(House, "pendingManager", Pending);
            RewardScene.Set(House, "roomsRenovated", new List<RoomManager>());
            GameObject rooms = new GameObject("Rooms");
            rooms.transform.SetParent(houseObject.transform, false);
            RewardScene.Set(House, "roomTransform", rooms.transform);
            houseObject.SetActive(true);
            // The special offers that follow the reward steps are another job's.
            House.ShowSpecialDealPanel = House.ShowEventDealPanel = House.ShowSpecialKolaDealPanel = false;
        }

        /// <summary>
        /// A renovated room, asleep: only its place in the renovated list is read.
        /// </summary>
        public RoomManager AddRenovatedRoom(string name)
        {
            GameObject room = new GameObject(name);
            room.SetActive(false);
            RoomManager roomManager = room.AddComponent<RoomManager>();
            House.RoomsRenovated.Add(roomManager);
            return roomManager;
        }

        /// <summary>
        /// Runs the house's state machine, as its Update does, until the state is of the type.
        /// </summary>
        public bool RunStatesUntil(Type state, float seconds = 5)
        {
            return StandInPlayer.RunUntil(() =>
            {
                House.StateMachine.Update();
                return House.StateMachine.IsState(state);
            }, seconds);
        }

        public T AddPanel<T>() where T : Panel
        {
            T panel = RewardScene.Add<T>(typeof(T).Name, Panels.transform);
            panel.gameObject.SetActive(false);
            return panel;
        }

        public static int Coins => PlayerCurrency.Instance.Coins.Value;

        public static int Gems => PlayerCurrency.Instance.Gems.Value;
    }
}
