/*
 * Switches a friends widget between three views: a login prompt, a loading state and the friend
 * list. Each Show method makes exactly one of the three parents active, and the expand button is
 * usable only in the friend view. ShowFriends rebuilds the list from the Facebook manager's
 * current friends, and OnExpand swaps this widget for the full FriendsPanel.
 */
using TorvaRa;
using UnityEngine;
using static FacebookManager;

public class FriendsConnectPanel : Panel
{

    [SerializeField]
    private Transform loginParent = null;
    [SerializeField]
    private Transform loadingParent = null;
    [SerializeField]
    private Transform friendsParent = null;
    [SerializeField]
    private KittyButton expandButton = null;

    [SerializeField]
    private Transform friendsContentParent = null;
    [SerializeField]
    private GameObject friendItemPrefab = null;

    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void OnExpand()
    {
        Singleton<PanelManager>.Instance.ShowPanel(typeof(FriendsPanel));
        Hide();
    }

    public void OnFacebookConnect()
    {
        // Unlike OnExpand, this does not hide the current panel.
        Singleton<PanelManager>.Instance.ShowPanel(typeof(FacebookConnectPanel));
    }
    public void ShowLogin()
    {

        loginParent.gameObject.SetActive(true);
        loadingParent.gameObject.SetActive(false);
        friendsParent.gameObject.SetActive(false);
        expandButton.Interactable = false;

    }
    public void ShowLoading()
    {
        loginParent.gameObject.SetActive(false);
        loadingParent.gameObject.SetActive(true);
        friendsParent.gameObject.SetActive(false);
        expandButton.Interactable = false;
    }
    public void ShowFriends()
    {
        loginParent.gameObject.SetActive(false);
        loadingParent.gameObject.SetActive(false);
        friendsParent.gameObject.SetActive(true);
        expandButton.Interactable = true;

        // Old friend cells are destroyed before new ones are added, so repeated calls do not
        // duplicate entries.
        foreach (Transform child in friendsContentParent)
        {
            Destroy(child.gameObject);
        }

        foreach (FacebookManager.Friend friend in BetterSingleton<FacebookManager>.Instance.FriendsList)
        {
            var newFriend = Instantiate(friendItemPrefab, friendsContentParent);
            // Each cell is filled through the FacebookFriendCell component on the prefab, one cell
            // per friend.
            newFriend.GetComponent<FacebookFriendCell>().SetFriend(friend);
        }
    }

}
