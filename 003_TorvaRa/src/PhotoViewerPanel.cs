/*
 * Shows one photo full screen and lets gestures drive it. Configure stores the starting file, the
 * file list and the current index, then shows the panel. OnShow registers a fresh tap recognizer
 * and swipe recognizer with TouchKit and loads the starting file. A tap hides the panel, and a
 * swipe moves the index through the list with wraparound and loads that entry. OnHide unregisters
 * both recognizers and blanks the image, so each show adds one recognizer of each kind and each
 * hide removes them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PhotoViewerPanel : Panel
{
    [SerializeField] private ManagedImage photo;

    //Cache
    private string file;
    /// <summary>
    /// Position in photoFiles. Swipes wrap it back into 0..Length-1 before it is used to pick a
    /// file.
    /// </summary>
    private int index = 0;
    private string[] photoFiles;
    private TKTapRecognizer tapRecognizer;
    private TKSwipeRecognizer swipeRecognizer;

    #region Panel API

    protected override void OnShow()
    {
        base.OnShow();
        ConfigureTap();
        ConfigureSwipe();
        StartCoroutine(LoadFile(file));
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        TouchKit.removeGestureRecognizer(swipeRecognizer);

        ClearPhoto();

        base.OnHide();
    }

    private void ClearPhoto()
    {
        photo.SetSpriteAsTransparent();
    }

    #endregion

    #region Gestures

    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += 
            (obj) =>
            {
                Hide();
            };
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    private void ConfigureSwipe()
    {
        swipeRecognizer = new TKSwipeRecognizer();
        swipeRecognizer.gestureRecognizedEvent +=
            (obj) =>
            {
                // A null or empty list leaves the current photo alone and keeps photoFiles[index]
                // from being read out of range.
                if(photoFiles == null || photoFiles.Length == 0)
                { return; }

                //Determine swipe left or right.
                if ((obj.endPoint.x - obj.startPoint.x) > 0)
                {
                    //Swipe left
                    index--;
                    // Wraps from the first entry to the last. With 3 files, index 0 becomes -1 and
                    // then 2.
                    if (index < 0)
                    {
                        index = photoFiles.Length - 1;
                    }
                }
                else
                {
                    //Swipe right
                    index++;
                    // Wraps from the last entry to the first. With 3 files, index 2 becomes 3 and
                    // then 0.
                    if (index >= photoFiles.Length)
                    {
                        index = 0;
                    }
                }
                StartCoroutine(LoadFile(photoFiles[index]));
            };
        TouchKit.addGestureRecognizer(swipeRecognizer);
    }

    #endregion

    #region Photo

    public void Configure(string file, string[] files, int index)
    {
        this.file = file;
        this.photoFiles = files;
        this.index = index;

        Show();
    }

    IEnumerator LoadFile(string file)
    {
        // The completion callback is empty, so nothing further happens when SetSprite reports
        // back.
        photo.SetSprite(file, 0, () => 
        {
        });

        photo.preserveAspect = true;
        yield return null;
    }
    
    #endregion

    public override void OnBackPressed() { }

}
