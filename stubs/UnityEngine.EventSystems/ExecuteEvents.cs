// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity UI package), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = (handler, eventData) => handler.OnPointerDown((PointerEventData)eventData);
        private static readonly EventFunction<IBeginDragHandler> s_BeginDragHandler = (handler, eventData) => handler.OnBeginDrag((PointerEventData)eventData);
        private static readonly EventFunction<IDragHandler> s_DragHandler = (handler, eventData) => handler.OnDrag((PointerEventData)eventData);
        private static readonly EventFunction<IEndDragHandler> s_EndDragHandler = (handler, eventData) => handler.OnEndDrag((PointerEventData)eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return s_PointerDownHandler; }
        }

        public static EventFunction<IBeginDragHandler> beginDragHandler
        {
            get { return s_BeginDragHandler; }
        }

        public static EventFunction<IDragHandler> dragHandler
        {
            get { return s_DragHandler; }
        }

        public static EventFunction<IEndDragHandler> endDragHandler
        {
            get { return s_EndDragHandler; }
        }

        /// <summary>
        /// Private here, where Unity's ExecuteEvents.Execute is public.
        /// </summary>
        private static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }

            List<T> handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T && ShouldSendToComponent(component))
                {
                    handlers.Add((T)(object)component);
                }
            }

            foreach (T handler in handlers)
            {
                // An exception from a handler leaves the loop and reaches the caller here; Unity
                // logs it and goes on to the next handler.
                functor(handler, eventData);
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            if (root == null)
            {
                return null;
            }

            for (Transform t = root.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static bool ShouldSendToComponent(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }
    }
}
