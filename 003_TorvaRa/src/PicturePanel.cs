/*
 * Steps through a sequence of pictures, each with optional delayed effects and sounds, then closes
 * and reports completion. ShowPicture stores the sequence, puts up the first picture and shows the
 * panel. OnShow then lets Update auto-advance once a second when requested, while taps and the
 * back button advance through CycleImage. When the index passes the last picture, CycleImage calls
 * CloseDialogue, which hides the panel and fires the callback. OnHide blanks the picture and
 * empties and hides the caption.
 */
using System;
using System.Collections;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A template for CC. Shows illustration stuff with optional captions and effects
/// </summary>
public class PicturePanel : Panel
{
    #region public structs

    [Serializable]
    public struct AudioData
    {
        public AudioClip audioClip;
        /// <summary>
        /// Seconds of real time to wait after the picture appears before the clip plays.
        /// WaitForSecondsRealtime ignores Time.timeScale.
        /// </summary>
        public float delay;
    }
    
    [Serializable]
    public struct EffectData
    {
        public GameObject specialEffect;
        /// <summary>
        /// True moves the effect anchor after the image in sibling order so the effect draws over
        /// it; false moves the anchor first so it draws behind.
        /// </summary>
        public bool effectAboveImage;
        public float delay;
    }
    
    [Serializable]
    public struct PictureData
    {
        /// <summary>
        /// Bare name only; GetPictureResourcePath prefixes "StoryMomentPictures/" before it reaches
        /// SetSprite.
        /// </summary>
        public string pictureResourceName;
        public EffectData[] effectData;
        public AudioData[] soundsToPlay;
    }
    
    #endregion

    #region delegated declarations

    public delegate void PictureCompleteDelegate();
    private PictureCompleteDelegate pictureComplete;

    #endregion
    
    #region private serialized properties

    [SerializeField] private ManagedImage pictureImage; //Optional
    [SerializeField] private Transform effectAnchor;
    [SerializeField] private TextMeshProUGUI caption;

    #endregion

    private int currentPictureShown;
    private PictureData[] pictures;
    private bool autoCycle;
    /// <summary>
    /// Set only in OnShow, so auto-cycling waits until the panel is shown rather than starting
    /// during ShowPicture.
    /// </summary>
    private bool startedCycling;
    private float cycleTime;

    /// <summary>
    /// Holds the most recently spawned effect; CycleImage destroys it before moving to the next
    /// picture.
    /// </summary>
    private GameObject currentEffect;

    private void Update()
    {
        if (autoCycle && startedCycling)
        {
            cycleTime += Time.unscaledDeltaTime;
            // Advances about once per second of unscaled time, and any time past 1 is dropped. For
            // example, an accumulated 1.02 resets to 0, not 0.02.
            if (cycleTime > 1)
            {
                cycleTime = 0;
                CycleImage();
            }
        }
    }

    public void ShowPicture(PictureData[] picturesToShow, PictureCompleteDelegate pictureComplete, bool autoCycle)
    {
        if (picturesToShow == null ||
            picturesToShow.Length == 0)
        {
            //No pictures to show. Return early.
            return;
        }

        startedCycling = false;
        // Starts at -1 so the CycleImage call below lands on index 0.
        currentPictureShown = -1;
        
        this.autoCycle = autoCycle;
        pictures = picturesToShow;
        this.pictureComplete = pictureComplete;

        // Sets the first picture before Show, so it is already in place when the panel appears.
        CycleImage();
        
        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        startedCycling = true;
    }

    private string GetPictureResourcePath(string picture)
    {
        return String.Concat("StoryMomentPictures/", picture);
    }
    
    /// <summary>
    /// Cycles the image or ends Dialogue if finished. Should hook up to button event.
    /// </summary>
    private void CycleImage()
    {
        currentPictureShown++;
        
        // Running past the end closes the sequence. With 3 pictures, the fourth call raises the
        // index to 3 and closes.
        if (currentPictureShown >= pictures.Length)
        {
            CloseDialogue();
            return;
        }

        if (currentEffect != null)
        {
            Destroy(currentEffect);
        }

        pictureImage.SetSprite(GetPictureResourcePath(pictures[currentPictureShown].pictureResourceName));
        pictureImage.preserveAspect = true;
        
        if (pictures[currentPictureShown].effectData != null && 
            pictures[currentPictureShown].effectData.Length > 0)
        {
            foreach (var effect in pictures[currentPictureShown].effectData)
            {
                // Each effect runs as its own coroutine on this panel and waits its own delay
                // independently.
                StartCoroutine(SpawnEffectIE(effect));
            }
        }
        
        if (pictures[currentPictureShown].soundsToPlay != null && 
            pictures[currentPictureShown].soundsToPlay.Length > 0)
        {
            foreach (var sound in pictures[currentPictureShown].soundsToPlay)
            {
                // Sounds start on the StoryMomentManager instance, so their coroutines belong to
                // that object rather than this panel.
                StoryMomentManager.Instance.StartCoroutine(PlaySoundIE(sound));
            }
        }
    }
    
    public void ShowCaption(string message)
    {
        caption.text = message;
        caption.gameObject.SetActive(true);
    }
    
    private IEnumerator SpawnEffectIE(EffectData data)
    {
        yield return new WaitForSecondsRealtime(data.delay);
        currentEffect = Instantiate(data.specialEffect, effectAnchor.position, effectAnchor.rotation, effectAnchor);
        if (data.effectAboveImage)
        {
            // In Unity UI, later siblings draw on top of earlier ones, so the anchor's sibling
            // position sets whether the effect covers the image.
            effectAnchor.SetAsLastSibling();
        }
        else
        {
            effectAnchor.SetAsFirstSibling();
        }
    }
    
    private IEnumerator PlaySoundIE(AudioData data)
    {
        yield return new WaitForSecondsRealtime(data.delay);
        MKAudioManager.Play(data.audioClip);
    }

    public void ImageTapped()
    {
        CycleImage();
    }

    public void CloseDialogue()
    {
        Hide();
        // The callback is optional and runs after Hide has been requested.
        if (pictureComplete != null)
        {
            pictureComplete();
        }

    }

    protected override void OnHide()
    {
        base.OnHide();
        if (pictureImage != null)
        {
            pictureImage.SetSpriteAsTransparent();
        }

        // Reset Caption
        caption.text = String.Empty;
        caption.gameObject.SetActive(false);

    }

    public override void OnBackPressed()
    {
        // Back advances like a tap, so pressing back on the last picture ends the sequence.
        CycleImage();
    }
}
