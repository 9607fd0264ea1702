/*
 * Full friends screen with a friend list, a total count and two views chosen by tabs. OnShow
 * rebuilds one cell per Facebook friend, selects the first tab and writes the count; OnHide
 * destroys the cells. The first tab shows the friend list and any other tab shows the invite view.
 */
using TorvaRa;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FriendsPanel : Panel
{
    [SerializeField]
    private TextMeshProUGUI totalFriends = null;

    [SerializeField]
    private FacebookFriendCell friendCellPrefab = null;

    [SerializeField]
    private Transform scrollContent = null;

    List<FacebookFriendCell> cells;

    [SerializeField]
    private List<FriendsTabButton> tabs = null;

    [SerializeField]
    private GameObject friendsParent = null;
    [SerializeField]
    private GameObject inviteParent = null;


    private FriendsTabButton selectedTab = null;

    [SerializeField]
    private Transform searchView = null;

    protected override void OnShow()
    {
        base.OnShow();

        FillItems();
        FillTabs();

        // The text reads "<label>: N", for example "<label>: 12", and uses "0" when the manager
        // has no friends list.
        totalFriends.text = string.Format("{0}: {1}", Translation.Get("Panels/FriendsPanel/TotalFriends/Text"), BetterSingleton<FacebookManager>.Instance.FriendsList != null ? BetterSingleton<FacebookManager>.Instance.FriendsList.Count.ToString() : "0");
    }

    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();
    }

    public void Configure()
    {
        Show();
    }

    private void ClearItems()
    {
        foreach (Transform child in scrollContent)
        {
            Destroy(child.gameObject);
        }
        cells.Clear();
    }

    private void FillItems()
    {
        // The list is created lazily here because ClearItems calls Clear on it.
        if (cells == null)
        {
            cells = new List<FacebookFriendCell>();
        }

        ClearItems();

        foreach (FacebookManager.Friend friend in BetterSingleton<FacebookManager>.Instance.FriendsList)
        {
            FacebookFriendCell cell = Instantiate(friendCellPrefab, scrollContent);

            if (cell == null)
            {
                continue;

            }
            cell.SetFriend(friend);
        }
    }

    private void FillTabs()
    {
        // Requires at least one tab; the first tab is always the selected one when the panel
        // opens.
        TabSelected(tabs[0]);
    }

    public void TabSelected(FriendsTabButton tabButton)
    {
        // All tabs are deselected first so only the chosen one stays highlighted.
        foreach (FriendsTabButton btn in tabs)
        {
            btn.Deselect();

        }

        selectedTab = tabButton;

        tabButton.Select();

        if (selectedTab == tabs[0])
        {
            inviteParent.SetActive(false);
            friendsParent.SetActive(true);
        }
        else
        {
            inviteParent.SetActive(true);
            friendsParent.SetActive(false);
        }

    }

    public void InvitePressed()
    {
        BetterSingleton<FacebookManager>.Instance.ShowFriendInvite();
    }

}
