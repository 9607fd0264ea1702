/*
 * Shows one shared, reusable message popup. ShowMessage gets it from PanelManager, and Configure
 * fills the title, message and button text from translation keys built from the type name, using
 * the arguments where the type allows. Configure also clears both delegates, so callers must call
 * SetMessageDelegate after ShowMessage. Confirm, cancel and back take the pending delegate, clear
 * both delegates, hide the panel and then run the delegate they took.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic message popup. The buttons call OnConfirmPressed and OnCancelPressed; each closes the
/// panel and then runs its delegate.
/// </summary>
public class MessagePanel : Panel
{
    public enum MessageType
    {
        CatLimitReached,
        Generic,
        TitleAndMessage,
        AreYouSure,
        SkipQuestConfirm,
        CatAddedToCollection
    }

    public delegate void OnMessageDelegate();

    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private GameObject cancelButton;
    [SerializeField] private Image itemButtonIcon;
    [SerializeField] private TextMeshProUGUI itemButtonText;
    [SerializeField] private TextMeshProUGUI itemButtonAmount;
    [SerializeField] private Sprite gemSprite;

    private OnMessageDelegate onConfirm;
    private OnMessageDelegate onCancel;

    public MessageType Type { get; private set; }

    public Sprite GemSprite { get { return gemSprite; } }

    /// <summary>
    /// Generic: message, then button text. TitleAndMessage: title, then message. The other types
    /// use their own terms; the first argument, if any, is a term (AreYouSure) or a value put into
    /// the message (SkipQuestConfirm).
    /// </summary>
    public static MessagePanel ShowMessage(MessageType type, params string[] args)
    {
        // Returns null when PanelManager has no MessagePanel, so callers should check the result
        // before setting delegates.
        MessagePanel panel = PanelManager.Instance.GetPanel<MessagePanel>();
        if (panel == null)
        {
            return null;
        }

        panel.Configure(type, args);
        PanelManager.Instance.ShowPanel(typeof(MessagePanel), false);
        return panel;
    }

    private void Configure(MessageType type, string[] args)
    {
        Type = type;
        // Clearing the delegates here stops a callback from a previous message firing on this one.
        onConfirm = null;
        onCancel = null;

        // The keys come from the enum name, for example "Panels/MessagePanel/AreYouSure/Title".
        string title = Translation.Get("Panels/MessagePanel/" + type + "/Title");
        string message = Translation.Get("Panels/MessagePanel/" + type + "/Message");
        string button = Translation.Get("Panels/Common/Term/Okay");

        switch (type)
        {
            case MessageType.Generic:
                message = Arg(args, 0, message);
                button = Arg(args, 1, button);
                break;
            case MessageType.TitleAndMessage:
                title = Arg(args, 0, title);
                message = Arg(args, 1, message);
                break;
            case MessageType.AreYouSure:
                // For AreYouSure the first argument is a translation key and is looked up. For
                // Generic and TitleAndMessage the arguments are used as literal text.
                message = args.Length > 0 ? Translation.Get(args[0]) : message;
                break;
            case MessageType.SkipQuestConfirm:
                // The translated message needs a {0} placeholder; with no argument it is filled
                // with an empty string.
                message = string.Format(message, Arg(args, 0, string.Empty));
                break;
        }

        SetText(titleText, title);
        SetText(messageText, message);
        SetText(buttonText, button);

        if (cancelButton != null)
        {
            // Only these three types offer a choice, so only they show the cancel button.
            cancelButton.SetActive(type == MessageType.AreYouSure || type == MessageType.SkipQuestConfirm || type == MessageType.CatLimitReached);
        }
    }

    public void SetMessageDelegate(OnMessageDelegate confirmDelegate, OnMessageDelegate cancelDelegate = null)
    {
        onConfirm = confirmDelegate;
        onCancel = cancelDelegate;
    }

    public void SetItemButton(Sprite icon, string text, int amount)
    {
        if (itemButtonIcon != null)
        {
            itemButtonIcon.sprite = icon;
        }
        SetText(itemButtonText, text);
        SetText(itemButtonAmount, amount.ToString());
    }

    public void OnConfirmPressed()
    {
        // The delegate is copied before the fields are cleared. The callback can then open another
        // message and set new delegates without them being wiped afterwards.
        OnMessageDelegate action = onConfirm;
        onConfirm = null;
        onCancel = null;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    public void OnCancelPressed()
    {
        OnMessageDelegate action = onCancel;
        onConfirm = null;
        onCancel = null;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    public override void OnBackPressed()
    {
        // Back acts as cancel, so it runs the cancel delegate if one was set.
        OnCancelPressed();
    }

    private static string Arg(string[] args, int index, string fallback)
    {
        // The fallback is used when args is null or too short. For example, Generic with one
        // argument keeps the translated Okay button text.
        return args != null && args.Length > index ? args[index] : fallback;
    }

    private static void SetText(TextMeshProUGUI text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
