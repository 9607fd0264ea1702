// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package), written from the game's calls.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        // There is no pointer, so it is never over a UI object.
        public bool IsPointerOverGameObject()
        {
            return false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null)
            {
                current = this;
            }
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }
    }
}
