// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI package), written from the game's calls.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }
}
