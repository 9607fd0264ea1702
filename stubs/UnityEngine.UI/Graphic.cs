// Stand-in for UnityEngine.UI.Graphic (Unity UI package), written from the game's calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }

        /// <summary>
        /// Only the enabled state counts here, while Unity also asks raycast filters such as masks
        /// on this object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled;
        }
    }
}
