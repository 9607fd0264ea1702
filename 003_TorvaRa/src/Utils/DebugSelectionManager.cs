using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Debug output that belongs to one developer shows only while that developer is selected.
    /// </summary>
    public static class DebugSelectionManager
    {
        public static DebuggerId SelectedDebugger = DebuggerId.None;

        public static bool ShowMyDebug(DebuggerId debugger)
        {
            return Debug.isDebugBuild && SelectedDebugger == debugger;
        }
    }
}
