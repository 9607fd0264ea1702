// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity UI package), written from the game's calls.
namespace UnityEngine.UI
{
    /// <summary>
    /// Nothing is laid out here, while Unity's grid places its children in cells.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        private Vector2 m_CellSize = new Vector2(100f, 100f);
        private int m_ConstraintCount = 2;

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }
    }
}
