/*
 * Lets the player put stickers on a stored photo and writes the result back. Configure must come
 * first: it records the file and the stored image's size, and then shows the panel. OnShow loads
 * the photo and builds one cell per configured sticker. Placed stickers are registered through
 * AddUsedSticker, and each edit goes into UndoManager, newest last. Saving renders the photo
 * camera's view at the stored size and hands it to PhotoUtils together with an index taken from
 * the file name. Hiding destroys the cells and placed stickers and clears the history, so every
 * opening starts fresh.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// Decorates a stored photo with stickers. Each placed sticker can be undone; saving renders the
/// photo with its stickers over the stored file.
/// </summary>
public class EditPhotoPanel : Panel
{
    /// <summary>
    /// The edits made since the photo was opened, newest last.
    /// </summary>
    public class EditHistory
    {
        private readonly List<UndoableEvent> events = new List<UndoableEvent>();

        public int Count
        {
            get { return events.Count; }
        }

        public void AddEvent(UndoableEvent undoableEvent)
        {
            events.Add(undoableEvent);
        }

        public void Undo()
        {
            if (events.Count == 0)
            {
                return;
            }

            // The newest event is taken off the list before its Undo runs, so the count the badge
            // reads already leaves it out.
            UndoableEvent last = events[events.Count - 1];
            events.RemoveAt(events.Count - 1);
            last.Undo();
        }

        public void Clear()
        {
            events.Clear();
        }
    }

    [SerializeField]
    private ManagedImage photo;

    [SerializeField]
    private Camera photoCamera;

    [Header("Stickers")]
    [SerializeField]
    private List<StickerItem> stickers;

    [SerializeField]
    private StickerCell stickerCellPrefab;

    [SerializeField]
    private Transform stickerCellParent;

    [SerializeField]
    private StickerDraggableItem stickerPrefab;

    [SerializeField]
    private Transform stickerParent;

    [SerializeField]
    private TextMeshProUGUI notificationCount;

    private readonly EditHistory undoManager = new EditHistory();
    private readonly List<StickerDraggableItem> usedStickers = new List<StickerDraggableItem>();
    private string file;
    private int width;
    private int height;

    public EditHistory UndoManager
    {
        get { return undoManager; }
    }

    public void Configure(string file)
    {
        this.file = file;

        // The saved photo keeps the size of the stored one.
        Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
        // LoadImage resizes the texture to the decoded image. If the file is missing, width and
        // height are simply whatever the new empty texture reports.
        if (File.Exists(file))
        {
            texture.LoadImage(File.ReadAllBytes(file));
        }
        width = texture.width;
        height = texture.height;
        // Only the dimensions are kept, so the texture is destroyed right away instead of being
        // held until the panel closes.
        Destroy(texture);

        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();

        photo.SetSprite(file, 0, () => { });
        photo.preserveAspect = true;

        // Cells are created again on every show; OnHide destroys them, which keeps them from
        // piling up across openings.
        foreach (StickerItem sticker in stickers)
        {
            StickerCell cell = Instantiate(stickerCellPrefab, stickerCellParent);
            if (cell != null)
            {
                cell.Configure(sticker, stickerPrefab, stickerParent);
            }
        }

        UpdateNotificationCount();
    }

    protected override void OnHide()
    {
        foreach (Transform child in stickerCellParent)
        {
            Destroy(child.gameObject);
        }

        foreach (StickerDraggableItem sticker in usedStickers)
        {
            // A sticker that has already been destroyed compares equal to null in Unity, so it is
            // skipped.
            if (sticker != null)
            {
                Destroy(sticker.gameObject);
            }
        }

        usedStickers.Clear();
        undoManager.Clear();
        photo.SetSpriteAsTransparent();

        base.OnHide();
    }

    public void AddUsedSticker(StickerDraggableItem sticker)
    {
        usedStickers.Add(sticker);
    }

    /// <summary>
    /// Shows how many stickers can be undone.
    /// </summary>
    public void UpdateNotificationCount()
    {
        if (notificationCount != null)
        {
            notificationCount.text = undoManager.Count.ToString();
            notificationCount.gameObject.SetActive(undoManager.Count > 0);
        }
    }

    public void OnUndo()
    {
        undoManager.Undo();
        // Stickers destroyed by the undo now compare equal to null and are dropped, which keeps
        // usedStickers to the stickers still on the photo.
        usedStickers.RemoveAll(sticker => sticker == null);
        UpdateNotificationCount();
    }

    public void OnSave()
    {
        int index;
        // The file name is read as the photo's index, so "7.png" gives 7; a name that is not a
        // number gives -1.
        if (!int.TryParse(Path.GetFileNameWithoutExtension(file), out index))
        {
            index = -1;
        }

        PhotoUtils.Instance.SavePhoto(Render(), index);

        Hide();
    }

    /// <summary>
    /// The photo camera sees the photo and the stickers placed on it.
    /// </summary>
    private Texture2D Render()
    {
        // The render target uses the size of the stored photo, so the saved image keeps the
        // original's dimensions whatever the screen size is.
        RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);
        photoCamera.targetTexture = renderTexture;
        photoCamera.Render();

        // ReadPixels copies from RenderTexture.active, so the camera's target has to be made
        // active before the copy.
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        texture.Apply();

        // The camera's target and the active texture are reset before the temporary texture is
        // released, so neither is left pointing at released memory. The caller owns the returned
        // texture.
        photoCamera.targetTexture = null;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        return texture;
    }
}
