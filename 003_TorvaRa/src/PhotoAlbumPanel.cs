/*
 * Fills a scrolling album with thumbnail cells each time it is shown and destroys them on hide.
 * Thumbnail and photo paths are both sorted by their numeric file names, so the n-th thumbnail
 * pairs with the n-th photo. One file is loaded per frame, and tapping a cell opens the photo
 * viewer on the full photo list at that cell's position.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

public class PhotoAlbumPanel : Panel
{

    [SerializeField]
    private PhotoAlbumCell photoAlbumCellPrefab;

    [SerializeField]
    private Transform scrollParent;

    [SerializeField] 
    private TextMeshProUGUI count;

    private List<PhotoAlbumCell> cells;

    private string[] photoFiles;
    private string[] thumbnailFiles;
    
    protected override void OnShow() {
        base.OnShow();
        photoFiles = PhotoUtils.Instance.GetPhotos();
        thumbnailFiles = PhotoUtils.Instance.GetThumbnails();
        FillItems();
        // The ScrollRect sits two levels above scrollParent; setting 1 scrolls to the top.
        var rect = scrollParent.parent.parent.GetComponent<ScrollRect>();
        rect.verticalNormalizedPosition = 1;
    }

    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();
    }

    public void ClearItems() {
        foreach(Transform child in scrollParent)
        {
            Destroy(child.gameObject);
        }
        cells.Clear();
    }
    
    public void FillItems()
    {
        if (cells == null) {
            cells = new List<PhotoAlbumCell>();
        }
        
        count.text = $"{thumbnailFiles.Length}";

        StartCoroutine(LoadFiles(thumbnailFiles));
    }

    /// <summary>
    /// Takes the part after the last slash and drops its last four characters, so a path ending in
    /// 12.png gives 12; a name that is not a number makes int.Parse throw.
    /// </summary>
    int FilenameAsInt(string file) {
        var arr = file.Split('/');
        var filename = arr[arr.Length-1];
        return int.Parse(filename.Substring(0, filename.Length - 4));
    }

    /// <summary>
    /// Sorts by number rather than by text, so 2 comes before 10.
    /// </summary>
    string[] SortArray(string[] listToSort) {
        List<string> list = new List<string>(listToSort);
        return list.OrderBy(x => FilenameAsInt(x)).ToArray();
    }
    
    IEnumerator LoadFiles(string[] files) {
        files = SortArray(files);
        photoFiles = SortArray(photoFiles);
        var index = 0;
        
        // index advances even when a thumbnail file is missing, which keeps thumbnails aligned
        // with photoFiles.
        foreach(var file in files) {
            if (File.Exists(file)) {
                Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                texture.LoadImage(File.ReadAllBytes(file));
                var cell = Instantiate(photoAlbumCellPrefab, scrollParent);
                if (cell != null)
                {
                    // The sprite is a quarter-scale copy; for an 800 by 600 thumbnail, its rect is
                    // 200 by 150.
                    cell.Configure(photoFiles[index], index, new ManagedSprite.ParameterWrapper(
                        Sprite.Create(texture.ResizeTexture(MKExtensions.ImageFilterMode.Average, 0.25f), 
                            new Rect(0, 0, (float)texture.width * 0.25f, (float)texture.height * 0.25f), 
                            new Vector2(0.5f, 0.5f)), 
                        ManagedSprite.LoadOrigins.Texture), 
                        (filepath, pos) =>
                        {
                            var panel = Singleton<PanelManager>.Instance.GetPanel<PhotoViewerPanel>();
                            if (panel != null)
                            {
                                panel.Configure(filepath, photoFiles, pos);
                            }
                        });
                    
                    cells.Add(cell);
                }
                
                Destroy(texture);
            }
            yield return null;
            index++;
        }
        var rect = scrollParent.parent.parent.GetComponent<ScrollRect>();
        rect.verticalNormalizedPosition = 1;
    }
}
