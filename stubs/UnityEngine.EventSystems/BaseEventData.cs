// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity UI package), written from the game's calls.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }
}
