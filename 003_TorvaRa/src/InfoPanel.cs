/*
 * Shows the player's stored user ID, or a translated unregistered label, each time the panel is
 * enabled, and opens a prefilled support email on request. OnEnable runs DisplayInformation, which
 * calls CanShowUserID and GetUserID to read the ID from MKPlayerPrefs and cache it in userID.
 * EmailSupportPressed builds the body from the app version, that cached ID and a translated
 * request line, then passes a mailto URL to Application.OpenURL. The email therefore carries the
 * ID as it was read at the last enable.
 */
using Pixelplacement;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using TorvaRa;

public class InfoPanel : MonoBehaviour {

    [SerializeField]
    private GameObject userIDObject;

    [SerializeField]
    private TextMeshProUGUI userIDText;

    /// <summary>
    /// Cached copy of the stored ID. CanShowUserID refreshes it on every enable and
    /// ConstructSupportEmail reads it later; empty means no ID was found.
    /// </summary>
    private string userID = string.Empty;


    private const string supportEmail = "support@games.example";
    private const string supportSubject = "KK Technical Support Issue";

    private void OnEnable()
    {
        DisplayInformation();
    }

    private void DisplayInformation()
    {
        // Check if can show the user id.
        bool lCanShowID = CanShowUserID();

        // Setting the text of the user_id to the userID
        if (lCanShowID)
            userIDText.text = userID;
        else
            userIDText.text = Translation.Get("Panels/InfoPanel/Unregistered");
    }

    public void EmailSupportPressed()
    {
        ConstructSupportEmail();
    }

    public void ClosePressed()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns an empty string when the recipient is null or empty. Otherwise the subject and body
    /// are escaped so that newlines and spaces survive inside the URL.
    /// </summary>
    string ConstructMailToURL(string mailto, string subject = "", string body = "")
    {
        if (string.IsNullOrEmpty(mailto)) return string.Empty;

        string finalURL = string.Format("mailto:{0}?subject={1}&body={2}", mailto, MyEscapeURL(subject), MyEscapeURL(body));

        Debug.Log(finalURL);

        return finalURL;
    }

    void ConstructSupportEmail()
    {
        string subject = supportSubject;
        string body = string.Empty;
        body += string.Format("Application Version: {0}\n",Application.version);

        if (!string.IsNullOrEmpty(userID))
            body += string.Format("User ID: {0}\n",userID);
        else
            body += string.Format("User ID: UNREGISTERED\n", userID);

        body += string.Format("{0}\n", Translation.Get("Panels/InfoPanel/TechnicalIssueInformationRequest"));
        body += "Issue Description: \n";

        Application.OpenURL(ConstructMailToURL(supportEmail, subject, body));
    }

    bool CanShowUserID()
    {
        // Call the userID system
        userID = GetUserID();

        // If the userid exists
        return !string.IsNullOrEmpty(userID);
    }

    string GetUserID()
    {
        if(MKPlayerPrefs.HasKey("MKNet_UserID"))
        {
            userID = MKPlayerPrefs.GetString("MKNet_UserID");
            return userID;
        }

        return string.Empty;
    }

    string MyEscapeURL(string url)
    {
        // Function to escape a string. Replace all + by spaces...
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

}
