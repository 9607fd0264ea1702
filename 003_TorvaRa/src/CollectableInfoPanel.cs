/*
 * Fills the panel from one collectable and shows it; Configure with null leaves the panel hidden
 * and unchanged. The completion delegate is stored separately and survives Configure, so it can be
 * set before or after. It fires from OnHide on any close.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Shows one collectable: its picture, name and text. Closing it runs the completion delegate set
/// for this showing, once.
/// </summary>
public class CollectableInfoPanel : Panel
{
    public delegate void CompletionDelegate();

    [SerializeField]
    private ManagedImage collectableImage;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private KittyButton closeButton;

    private CompletionDelegate completionDelegate;

    public void Configure(CollectableItem collectable)
    {
        if (collectable == null)
        {
            return;
        }
        if (collectableImage != null)
        {
            collectableImage.SetSprite(ManagedSprite.GetParameterWrapper(collectable, false, SpriteManager.TransparentSprite));
        }
        if (title != null)
        {
            title.text = collectable.DisplayName;
        }
        if (description != null)
        {
            // Each entry of Text becomes its own line.
            description.text = string.Join("\n", collectable.Text);
        }
        Show();
    }

    public void SetCompletionDelegate(CompletionDelegate completionDelegate)
    {
        this.completionDelegate = completionDelegate;
    }

    /// <summary>
    /// Pulses the close button so the tutorial shows the way out.
    /// </summary>
    public void HighlightClose()
    {
        if (closeButton != null)
        {
            closeButton.Pulsing = true;
        }
    }

    public void OnClosePressed()
    {
        Hide();
    }

    protected override void OnHide()
    {
        base.OnHide();
        // The tutorial pulse started by HighlightClose is stopped on every hide.
        if (closeButton != null)
        {
            closeButton.Pulsing = false;
        }
        // The delegate is taken and cleared before the call, so it runs once per set. A delegate
        // set again inside the callback is kept for the next close.
        CompletionDelegate onComplete = completionDelegate;
        completionDelegate = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
