// Stand-in for UnityEngine.UI.ScrollRect (Unity UI package), written from the game's calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private float m_HorizontalNormalizedPosition;
        private float m_VerticalNormalizedPosition = 1f;

        public RectTransform content { get; set; }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public Vector2 velocity { get; set; }

        /// <summary>
        /// Only stored here, while Unity derives it from the content position and moves the content
        /// when it is set.
        /// </summary>
        public float horizontalNormalizedPosition
        {
            get { return m_HorizontalNormalizedPosition; }
            set { m_HorizontalNormalizedPosition = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }

        /// <summary>
        /// Drags move nothing here, unlike in Unity.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
