namespace Utils
{
    public static class General
    {
        /// <summary>
        /// True while the player is busy: a panel is open, furniture is being placed or edited, or
        /// a room is being selected.
        /// </summary>
        public static bool IsProcessingAction()
        {
            if (PanelManager.Instance != null && PanelManager.Instance.GetActivePanel() != null)
            {
                return true;
            }

            if (ItemPlacement.Instance != null && ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
            {
                return true;
            }

            return RoomSelectionManager.Instance != null && RoomSelectionManager.Instance.IsSelectingRoom;
        }
    }
}
