/*
 * Switches from an input view to a sending view while MKSupport sends the email and message, then
 * reports the result in a MessagePanel. On success the message is cleared and the panel hides, but
 * the email is kept. On failure the input view returns with both fields as typed.
 */
using TMPro;
using TorvaRa.Networking;
using UnityEngine;

/// <summary>
/// Sends a support ticket with the player's email and message; opened from the settings.
/// </summary>
public class SupportPanel : Panel
{
    [Header("Display groups")]
    [SerializeField]
    private GameObject inputGroup;

    [SerializeField]
    private GameObject sendingGroup;

    [Header("Input")]
    [SerializeField]
    private TMP_InputField emailInput;

    [SerializeField]
    private TMP_InputField messageInput;

    protected override void OnShow()
    {
        base.OnShow();
        // Reopens on the input view, never in the sending state.
        inputGroup.SetActive(true);
        sendingGroup.SetActive(false);
    }

    public void OnSendPressed()
    {
        inputGroup.SetActive(false);
        sendingGroup.SetActive(true);

        MKSupport.SendSupportRequest(emailInput.text, messageInput.text, (success, error) =>
        {
            // Both outcomes end here: the sending view closes, and the result message shows either
            // way.
            inputGroup.SetActive(!success);
            sendingGroup.SetActive(false);

            if (success)
            {
                messageInput.text = string.Empty;
                Hide();
            }

            MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, Translation.Get(ResultTerm(error)), Translation.Get("Panels/Common/Term/Okay"));
        });
    }

    private static string ResultTerm(MKSupport.Error error)
    {
        switch (error)
        {
            case MKSupport.Error.None:
                return "Panels/SupportPanel/Sent";
            case MKSupport.Error.BadEmail:
                return "Panels/SupportPanel/BadEmail";
            case MKSupport.Error.BadMessage:
                return "Panels/SupportPanel/BadMessage";
            case MKSupport.Error.MaxTicketLimit:
                return "Panels/SupportPanel/TicketLimit";
            // Any error not listed above shows the generic failure text.
            default:
                return "Panels/SupportPanel/Failed";
        }
    }
}
