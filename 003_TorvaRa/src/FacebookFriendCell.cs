using UnityEngine;
using TMPro;

/// <summary>
/// Shows one friend's name and profile picture, with a button to visit that friend's home. If the
/// picture is not ready when the friend is set, it polls for it.
/// </summary>
public class FacebookFriendCell : MonoBehaviour
{
	#region FIELDS
	[SerializeField] private ManagedImage friendImage;
	[SerializeField] private TextMeshProUGUI friendName;
	FacebookManager.Friend friend;

	private bool waitingOnImage;
	private float waitTime;
	#endregion

	// Updates the visual representation of this friend
	public void SetFriend(FacebookManager.Friend friend)
    {
		this.friend = friend;
		this.friendName.text = friend.name;

        // Friend image
        waitingOnImage = false;
        // With no picture yet, the image is left as is and Update retries until one arrives.
        if (friend.HasFacebookProfilePicture)
            friend.ConfigureForProfilePicture(friendImage, SpriteManager.TransparentSprite);
        else waitingOnImage = true;
    }

    private void Update()
    {
        // Counts time since the last poll so the picture is checked at most every 0.2 seconds, not
        // every frame.
        waitTime += Time.deltaTime;

        // Check if the friend is valid and whether we're still waiting for an image
        if (friend != null && waitingOnImage && waitTime >= 0.2f)
        {
            // If the friend has a profile picture now, enable it
            if (friend.HasFacebookProfilePicture)
            {
                friend.ConfigureForProfilePicture(friendImage, SpriteManager.TransparentSprite);
                waitingOnImage = false;
            }

            // Resets after each check, whether or not the picture was found.
            waitTime = 0;
        }
    }

    public void VisitButtonPressed()
	{
		// Uses the friend last passed to SetFriend, so the cell must be set before the button can
		// be pressed.
		FriendHouseLoader.Instance.LoadFriendData(friend.facebookId);
	}
}
