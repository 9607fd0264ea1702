using UnityEngine;
using System.Collections.Generic;

// Opens an app and or a webpage
public class OpenAppOrPage : PersistentSingleton<OpenAppOrPage>
{
    /// <summary>
    /// Supporting Object
    /// </summary>
    class Request
    {
        public string appLink;
        public string pageLink;
        public System.DateTime waitTime;
        /// <summary>
        /// Set by OnApplicationPause. It means the app link took the player out of the game, so the
        /// page link is never opened.
        /// </summary>
        public bool leftApp;

        public Request(string appLink, string pageLink, System.DateTime waitTime)
        {
            this.appLink = appLink;
            this.pageLink = pageLink;
            this.waitTime = waitTime;
            this.leftApp = false;
        }
    }

    /// <summary>
    /// The amount of time that needs to pass before we'll open a platform's store view (if the target app won't open).
    /// </summary>
    private static System.TimeSpan minimumTimeSpan = new System.TimeSpan(0, 0, 1);

    private static List<Request> requests;
    private static List<Request> completeRequests;
    private static System.DateTime lastRequestCheck = System.DateTime.MinValue;

    /// <summary>
    /// Created lazily so the static lists exist before any instance runs Awake.
    /// </summary>
    private static List<Request> Requests
    {
        get
        {
            if (requests == null)
                requests = new List<Request>();
            return requests;
        }
    }
    private static List<Request> CompleteRequests
    {
        get
        {
            if (completeRequests == null)
                completeRequests = new List<Request>();
            return completeRequests;
        }
    }

    // Attempts to open an app link, and after a minimal timespan or a specified one (if passed) opens the page link
    public static void Open(string appLink, string pageLink, System.TimeSpan? waitTime = null)
    {
        // Quick handles
        if (string.IsNullOrEmpty(appLink))
        {
            // With no app link, the page opens at once and nothing is queued.
            OpenURL(pageLink);
            return;
        }
        if (string.IsNullOrEmpty(pageLink))
        {
            OpenURL(appLink);
            return;
        }

        // Create a new request
        Request newRequest = null;
        // Wait times shorter than one second are raised to one second. For example, 0.3 s becomes
        // now plus 1 s.
        if (!waitTime.HasValue || waitTime.HasValue && waitTime.Value < minimumTimeSpan)
            newRequest = new Request(appLink, pageLink, System.DateTime.Now + minimumTimeSpan);
        else
            newRequest = new Request(appLink, pageLink, System.DateTime.Now + waitTime.Value);

        if (newRequest != null)
        {
            // The app link is tried first. If the game pauses before waitTime, the request counts
            // as handled and the page is skipped.
            OpenURL(newRequest.appLink);
            Requests.Add(newRequest);
        }
    }

    // Opens a URL
    // Returns true if text is not empty (eg. valid path) - does not confirm that the method worked
    static bool OpenURL(string urlText)
    {
        if (string.IsNullOrEmpty(urlText))
            return false;

        // Application.OpenURL gives no result, so whether the link opened is only judged by the
        // pause that follows.
        Application.OpenURL(urlText);
        return true;
    }

    // Do the processing in Update to negate Coroutine deltaTime issues
    private void Update()
    {
        // Remove finished requests
        if (CompleteRequests.Count > 0)
        {
            // Removal happens here, outside the loop below, because a list cannot change while it
            // is being enumerated.
            foreach (Request request in CompleteRequests)
            {
                Requests.Remove(request);
            }
        }

        // Process the requests
        if (Requests.Count > 0 && lastRequestCheck < System.DateTime.Now)
        {
            foreach (Request request in Requests)
            {
                // Operations for requests in which the user has left the app
                if (request.leftApp)
                {
                    CompleteRequests.Add(request);
                    continue;
                }

                // Operations for requests in progress in which we're waiting on the alternative page
                if (request.waitTime < System.DateTime.Now)
                {
                    // The game never paused before the deadline, so the app is treated as missing
                    // and the web page opens.
                    OpenURL(request.pageLink);
                    CompleteRequests.Add(request);
                    continue;
                }
            }
        }
    }

    // NOTE: When going to the other app then the game will pause
    void OnApplicationPause(bool pause)
    {
        // Any pause, for any reason, marks every pending request as left.
        foreach (Request request in Requests)
        {
            request.leftApp = true;
        }
    }
}
