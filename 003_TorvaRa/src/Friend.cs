/*
 * Holds a friend's name and id and requests their 100x100 Facebook picture; profilePicture stays
 * null until the asynchronous callback builds the sprite.
 */
using UnityEngine;
using Facebook.Unity;

public class Friend
{
	public string name;
	public string facebookId;
	public Sprite profilePicture;

	public Friend(string name, string facebookId)
	{
		this.name = name;
		this.facebookId = facebookId;

		FB.API(facebookId + "/picture?width=100&height=100", HttpMethod.GET, result =>
		{
			profilePicture = Sprite.Create(result.Texture, new Rect(0, 0, 100, 100), new Vector2(.5f, .5f));
        });
    } // Friend()
}
