/*
 * Shows a leaderboard panel for an adventure event. ShowWithAdventureEvent stores the event and
 * shows the panel. OnShow then copies the event's challenge item, turns on the matching item
 * graphic and description, asks the manager for a leaderboard update, and fills the scroll view
 * with one cell per row of the event's current leaderboard. While the panel is active, Update
 * refreshes a countdown label about once per second of unscaled time, or shows "Offline" when the
 * network is unavailable. Hiding destroys the generated cells.
 */
using TorvaRa;
using TorvaRa.Networking;
using TorvaRa.Networking.Leaderboard;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Kitty adventures leaderboard
/// </summary>
public class KittyAdventuresLeaderboardPanel : Panel
{
	// Inspector
	[SerializeField]
	[Header("UI Components")]
	private Transform scrollContent;

	[SerializeField]
	private KittyAdventuresCell kittyAdventuresCellPrefab;

	[SerializeField]
	private TMPro.TextMeshProUGUI timer;

	[SerializeField]
	private KittyButton storeButton;

	[SerializeField]
	private KittyButton closeButton;
	public KittyButton StoreButton => storeButton;

	public KittyButton CloseButton => closeButton;

	[SerializeField]
	private Transform backDecorations;

	[SerializeField]
	private Transform frontDecorations;

	[SerializeField]
	private Sprite[] medals;

	[SerializeField]
	private Transform[] challengeItems;
	[SerializeField]
	private TMPro.TextMeshProUGUI description;
	[SerializeField]
	private Sprite[] collectables;
	public Sprite[] Collectables => collectables;

	// Privates
	private string challengeItem;
	private float updateTimer;
	private KittyAdventureEvent kittyAdventureEvent;
	private StorePanel storePanel;
	/// <summary>
	/// Looked up from the panel manager on first use and cached in storePanel; it is fetched again
	/// whenever the field tests as null.
	/// </summary>
	private StorePanel StorePanel
	{
		get
		{
			if (storePanel == null)
			{
				storePanel = PanelManager.Instance.GetPanel<StorePanel>();
			}

			return storePanel;
		}
	}

	/// 
	/// Unity
	/// 

	protected override void OnShow()
	{
		base.OnShow();

		// Without an event the panel still shows, but nothing is configured or filled.
		if (kittyAdventureEvent != null)
		{
			// Stored so that GetChallengeItemIndex can later map the same item to an index.
			challengeItem = kittyAdventureEvent.ChallengeItem;
			ConfigureWithChallengeItem(kittyAdventureEvent.ChallengeItem);
			UpdateLeaderboard();
			PopulateItemsUsingEvent();
		}
	}

	private void UpdateLeaderboard()
    {
		if (KittyAdventuresManager.IsKittyAdventuresDisabled)
		{
			return;
		}

		// Only sends the request; the rows drawn below come from the event's CurrentLeaderboard,
		// not from the result of this call.
		KittyAdventuresManager.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.LeaderboardUpdate);

	}

	public void ShowWithAdventureEvent(KittyAdventureEvent kittyAdventureEvent)
	{
		// The event is stored even when it is null, so a later Show skips configuration in OnShow.
		this.kittyAdventureEvent = kittyAdventureEvent;

		if (kittyAdventureEvent == null)
		{
			return;
		}

		Show();
	}

	protected override void OnHide()
	{
		ClearItems();

		base.OnHide();
	}
    public override void OnBackPressed()
    {
        base.OnBackPressed();
    }

    private void Update()
	{
		if (KittyAdventuresManager.IsKittyAdventuresDisabled)
		{
			return;
		}

		// Unscaled time keeps the countdown running when the time scale is changed. At 60 fps,
		// about 60 frames add up to 1.0; the next frame refreshes the label and resets the counter
		// to 0, dropping any leftover time.
		if (updateTimer >= 1.0f)
		{
			UpdateTimer();
			updateTimer = 0.0f;
		}
		else
		{
			updateTimer += Time.unscaledDeltaTime;
		}
	}

	private void UpdateTimer()
	{
		if (KittyAdventuresManager.CurrentChallenge == null)
		{
			return;
		}

		// Offline takes precedence over the countdown. When the network is up but no challenge is
		// queued, the label keeps its last text.
		if (!KittyAdventuresManager.Instance.IsMKNetAvailable)
		{
			timer.text = "Offline";
			Debug.Log("MKNet is Unavailable : Check Internet");

		}
		else if (KittyAdventuresManager.Instance.IsChallengeQueued)
		{
			// Before the adventure starts this is the time until it starts; afterwards it is the
			// adventure time left.
			System.TimeSpan time = KittyAdventuresManager.Instance.CurrentChallengeStarted ? KittyAdventuresManager.Instance.AdventureTimeRemaining : KittyAdventuresManager.Instance.TimeRemainingUntilAdventureStarts;

			timer.text = Utils.Date.TimeFormat(time);
		}
	}

	/// 
	/// API
	/// 

	public Sprite MedalForPosition(int pos)
	{
		// pos is a zero-based index into medals, so any position at or past the array length gets
		// no medal.
		if (pos >= medals.Length)
		{
			return null;
		}

		return medals[pos];
	}

	public void ConfigureWithChallengeItem(string challengeItem)
	{
		// Every item graphic is turned off first so that at most one matching graphic ends up
		// active.
		foreach (var item in challengeItems)
		{
			item.gameObject.SetActive(false);
		}

		//Adding a check for when the challenge items are not configured
		if (string.IsNullOrEmpty(challengeItem))
		{
			Hide();
			return;
		}

		ConfigureDescription(challengeItem);

		// Prefix matches map to slots 0 to 3 (Sock, Frisbee, Toy, Coffee), so the inspector order
		// of challengeItems must follow that order; GetChallengeItemIndex uses the same mapping.
		if (challengeItem.StartsWith("Sock"))
			challengeItems[0].gameObject.SetActive(true);
		if (challengeItem.StartsWith("Frisbee"))
			challengeItems[1].gameObject.SetActive(true);
		if (challengeItem.StartsWith("Toy"))
			challengeItems[2].gameObject.SetActive(true);
		if (challengeItem.StartsWith("Coffee"))
			challengeItems[3].gameObject.SetActive(true);
	}

	public int GetChallengeItemIndex()
	{
		if (challengeItem.StartsWith("Sock"))
			return 0;
		if (challengeItem.StartsWith("Frisbee"))
			return 1;
		if (challengeItem.StartsWith("Toy"))
			return 2;
		if (challengeItem.StartsWith("Coffee"))
			return 3;

		// An item matching no known prefix falls back to 0, the same index as Sock.
		return 0;
	}

	public void ConfigureDescription(string challengeItem)
	{
		// The plural item name is looked up through a key pattern, with the challenge item as its
		// argument.
		string collectableName = Translation.Get("KittyAdventures/Challenge/{0}/ItemName/Plural", challengeItem);

		string description = Translation.Get("Panels/KittyAdventuresLeaderboardPanel/Description");

		// The "[COLLECTABLE]" placeholder in the translated text is replaced by the spaced item
		// name, wrapped in TextMeshPro rich-text font, colour and bold tags.
		description = description.Replace("[COLLECTABLE]", $"<font=\"TruenoBd SDF\" material=\"TruenoBd SDF Pink Gradient\"><color=\"white\"><b>{Utils.StringHelpers.AddSpacesToSentence(collectableName, true)}</b></color></font>");

		this.description.text = description;
	}


	/// 
	/// Fill items
	/// 

	private void ClearItems()
	{
		foreach (Transform child in scrollContent)
		{
			// Destroy is deferred until the end of the frame, so the children still exist during
			// this frame.
			Destroy(child.gameObject);
		}
	}

	//using event to populate leader board
	public void PopulateItemsUsingEvent()
	{
		if (kittyAdventureEvent == null)
		{
			return;
		}

		List<MKLeaderboardRow> leaderboardRows = kittyAdventureEvent.CurrentLeaderboard();

		// With no rows, an error is logged and the cells already in the list stay as they are.
		if (leaderboardRows == null || leaderboardRows.Count < 1)
		{
			Debug.LogError("No leaderboard entries found");
			return;
		}

		// Cleared only after the rows are confirmed, so a failed fetch does not empty the list.
		ClearItems();

		for (int i = 0; i < leaderboardRows.Count; i++)
		{
			KittyAdventuresCell cell = Instantiate(kittyAdventuresCellPrefab, scrollContent);

			if (cell == null)
			{
				continue;
			}

			var row = leaderboardRows[i];

			// Ranks are one-based: row 0 is shown as position 1.
			cell.Configure(i + 1, row.user.name, row.score);
		}
	}
	public void OnInfo()
	{
		MessagePanel.ShowMessage(
			MessagePanel.MessageType.TitleAndMessage,
			new string[]
			{
			"Leaderboard",
			"Collect challenge items to move up the leaderboard!"
			});
	}

	public void OnStoreSelection()
	{
		// Opens the store on a fixed category number.
		StorePanel.ShowWithCategory(3);
	}
}
