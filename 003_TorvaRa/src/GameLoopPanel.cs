/*
 * Shows one game loop as a row of images with descriptions, picked by the gameLoop field. OnShow
 * looks up the matching GameLoopEvent in gameLoops, fills each image and description pair from it
 * and registers a tap recognizer whose tap hides the panel. OnHide unregisters the tap, blanks the
 * images and texts, and triggers the LoopDismissed story moment.
 */
using System.Linq;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLoopPanel : Panel
{ 
    [SerializeField]
    [Header("Images")]
    private ManagedImage[] images = default;

    [SerializeField]
    [Header("Descriptions")]
    private TextMeshProUGUI[] descriptions = default;

    [Header("Available game loops")]
    [SerializeField]
    private GameLoopEvent[] gameLoops = default;

    private TKTapRecognizer tapRecognizer = null;

    [Header("Gameloop")]
    [SerializeField]
    private GameLoop gameLoop = GameLoop.Explore;

    /// <summary>
    /// Used to pick the entry in gameLoops whose GameLoopType matches.
    /// </summary>
    public enum GameLoop
    {
        Explore,
        Quest,
        Variety,
        Adventure,
        Main,
    }

    protected override void OnShow()
    {
        base.OnShow();

        var gameEvent = GetGameLoopEvent(gameLoop);
        // With no matching loop, nothing is filled and no tap recognizer is registered.
        if (gameEvent == null)
        {
            return;
        }
       
            ShowPanelWithEvent(gameEvent);
      
            
        ConfigureTap();
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        ClearImages();
        // Fires on every hide, whether caused by a tap or otherwise.
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.LoopDismissed);
        base.OnHide();
    }

    //--------------------------------------------------
    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += r =>
        {
            Hide();
        };

        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    public void ShowWithGameLoop(GameLoop gameLoop)
    {
        // Set before Show because OnShow reads it to choose the loop.
        this.gameLoop = gameLoop;
        Show();
    }

    //--------------------------------------------------
    private void ShowPanelWithEvent(GameLoopEvent gameLoopEvent)
    {
        // images, descriptions and the event's GameLoopEvents are matched by index, so the last
        // two need at least as many entries as images.
        for (var i = 0; i < images.Length; i++)
        {
            SetLoopItem(images[i], descriptions[i], gameLoopEvent.GameLoopEvents[i]);
        }
    }
 
    private void ClearImages()
    {
        for (var i = 0; i < images.Length; i++)
        {
            ClearLoopItem(images[i], descriptions[i]);
        }
    }

    private GameLoopEvent GetGameLoopEvent(GameLoop gameLoopType)
    {
        // The first match wins; the result is null when no entry has that type.
        return gameLoops.FirstOrDefault(loop => loop.GameLoopType == gameLoopType);
    }

    private static void SetLoopItem(ManagedImage loopItemImage, TextMeshProUGUI loopItemText, GameLoopItem gameLoopItem)
    {
        if (loopItemImage != null)
        {
            // The sprite is loaded from Resources at GameLoop/<imageName>; for example, imageName
            // "Map" loads GameLoop/Map.
            loopItemImage.SetSprite(GetGameloopImageSpriteWrapper($"GameLoop/{gameLoopItem.imageName}"));

            loopItemImage.preserveAspect = true;
        }

        if (loopItemText != null)
        {
            loopItemText.text = gameLoopItem.Description;
        }
    }

    private static void ClearLoopItem(ManagedImage loopItemImage, TextMeshProUGUI loopItemText)
    {
        if (loopItemImage != null)
        {
            loopItemImage.SetSpriteAsTransparent();
        }

        if (loopItemText != null)
        {
            loopItemText.text = string.Empty;
        }
    }

    private static ManagedSprite.ParameterWrapper GetGameloopImageSpriteWrapper(string resourcePath)
    {
        return new ManagedSprite.ParameterWrapper(
            Resources.Load<Sprite>(resourcePath),
            ManagedSprite.LoadOrigins.Resources);
    }
}
