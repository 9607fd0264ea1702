/*
 * Keeps a Facebook session for the game. It starts the SDK when the app starts and resumes, logs
 * in with read permissions, fetches the player's first name, profile picture and friends, and
 * links that Facebook identity to the MKNet user. Login state lives in three places that are read
 * together: the SDK's FB.IsLoggedIn, the isLoggedIn field, and two device flags in PlayerPrefs
 * that decide whether a silent login is retried after initialisation. A successful login stores
 * the id and token, fires three Graph requests and starts an MKNet connect, which can grant a
 * first-login coin reward recorded in player prefs. Update calls the connect every frame, but it
 * only proceeds while an attempt is still pending, and Update also releases friend textures queued
 * by finalizers.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using TorvaRa;
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using System;
using BKPurchasing;

using Core;
using Core.Tracking;

using Utils;
using Utils.Networking;

using Type = System.Type;

using SpriteExtents;
using UnityEngine.SceneManagement;

/// <summary>
/// Nested types and static properties reach the manager through
/// BetterSingleton&lt;FacebookManager&gt;.Instance, so those paths rely on an instance existing.
/// </summary>
public class FacebookManager : PersistentSingleton<FacebookManager>
{
	// Callbacks
	public delegate void OnAuthenticationCompleteCallback(bool success);

	/// <summary>
	/// Invoked at the end of OnAuthenticationComplete, after the per-call callback; results
	/// rejected by AuthCallBackValidation return before reaching it.
	/// </summary>
	[HideInInspector]
	public OnAuthenticationCompleteCallback onAuthenticationCompleteCallback = null;

	// Properties

	#region Logic
	public class FacebookProfilePicture
	{
		private Texture2D texture;
		private Vector2 pivot;
		/// <summary>
		/// Side length in pixels of the square region cut from the texture for the sprite; the
		/// player uses 128 and friends use 100.
		/// </summary>
		private int size = 128;

		/// <summary>
		/// Registers one counted reference to the texture in the manager's shared
		/// ResourceTextureCounter; ClearTexture gives it back.
		/// </summary>
		public FacebookProfilePicture(Texture2D texture, Vector2 pivot, int size = 128)
		{
			this.texture = texture;
			BetterSingleton<FacebookManager>.Instance.ResourceTextureCounter.IncreaseTextureCount(texture);
			this.size = size;
			this.pivot = pivot;
		}

		public FacebookProfilePicture() : this(null, Vector2.zero, 128) { }

		public bool HasTexture {
			get {
				return texture != null;
			}
		}

		/// <summary>
		/// Each call adds another counted reference before building a sprite over Rect(0, 0, size,
		/// size); with size 128 and a 128x128 texture, the sprite covers the whole texture.
		/// </summary>
		private Sprite CreateProfilePicture()
		{
			if (HasTexture) {
				BetterSingleton<FacebookManager>.Instance.ResourceTextureCounter.IncreaseTextureCount(texture);
				return Sprite.Create(texture, new Rect(0, 0, size, size), pivot);
			}
			return null;
		}

		public ManagedSprite.ParameterWrapper GetParameterWrapper(Sprite fallbackSprite = null)
		{
			return new ManagedSprite.ParameterWrapper(CreateProfilePicture(), ManagedSprite.LoadOrigins.Preloaded, ManagedSprite.GetSafeFallback(fallbackSprite));
		}

		/// <summary>
		/// Destroys the texture only when the shared count falls to zero or below, so a texture
		/// still held elsewhere survives. For example, a count of 2 drops to 1 and the texture is
		/// kept. The field is nulled either way, so repeated calls do nothing.
		/// </summary>
		public void ClearTexture()
		{
			if (texture != null) {
				int referenceCount = BetterSingleton<FacebookManager>.Instance.ResourceTextureCounter.DecreaseTextureCount(texture);
				if (referenceCount <= 0) {
					Destroy(texture);
				}
				texture = null;
			}
		}
	}
	#endregion

	#region Login/Logout Related Methods

	/// <summary>
	/// The origin selects the flow. SettingsPanel logs in, waits for the settings panel to hide,
	/// shows the connected message, then grants the reward with the gift panel. SplashScreen shows
	/// the connected message only. Other records the origin and opt-in and nothing more.
	/// </summary>
	public void UserLogin(UserLoginOrigin userLoginOrigin = UserLoginOrigin.SettingsPanel, System.Action<bool> onUserLoginComplete = null)
	{
		// Read on later scene loads by ShowFacebookConnectedMessages to decide whether to show the
		// connected message.
		lastUserLoginOrigin = userLoginOrigin;
		// Opt-in is set before the SDK dialog, so the failure paths in LoginWithPermissions and
		// OnAuthenticationComplete can clear it again.
		DeviceFacebookLoginOptIn = true;
		if (userLoginOrigin == UserLoginOrigin.SettingsPanel) {
			// Stops PostLoginUserLoadComplete from granting the silent reward during the MKNet
			// connect. The reward comes instead from FirstLoginGift(false) below, after which
			// suppression is lifted.
			SuppressFirstLoginRewardOnMKNetConnection();
			LoginWithPermissions(true, (bool success) => {
				if (success) {
					if (Singleton<PanelManager>.Instance != null) {
						SettingsPanel settingsPanel = Singleton<PanelManager>.Instance.GetPanel<SettingsPanel>();
						if (settingsPanel != null) {
							// Defers the connected message until the settings panel closes.
							settingsPanel.SetOnHideAction(() => {
								ShowFacebookConnectedPanel((bool passedSuccess) => {
									FirstLoginGift(false);
									SuppressFirstLoginRewardOnMKNetConnection(false);
									if (onUserLoginComplete != null) {
										onUserLoginComplete(passedSuccess);
									}
								});
							});
						}
					}
				} else {
					if (onUserLoginComplete != null) {
						onUserLoginComplete(success);
					}
				}
			});
		} else if (userLoginOrigin == UserLoginOrigin.SplashScreen) {
			LoginWithPermissions(true, (bool success) => {
				if (success) {
					ShowFacebookConnectedPanel(onUserLoginComplete);
				} else if (onUserLoginComplete != null) {
					onUserLoginComplete(success);
				}
			});
		}
	}

	/// <summary>
	/// userLogin marks an explicit user attempt. Only such attempts made with internet access clear
	/// the device flags on failure, so an offline failure or a failed silent retry keeps them for
	/// the next initialisation.
	/// </summary>
	void LoginWithPermissions(bool userLogin, System.Action<bool> onLoginComplete = null)
	{
		FB.LogInWithReadPermissions(GetReadPermissions(), (ILoginResult result) => {
			MKLog.Log("Facebook: Login Results Recieved");
			if (!AuthCallBackValidation(result)) {
				isLoggedIn = false;
				if (userLogin && Utils.Connectivity.HasInternetAccess()) {
					DeviceFacebookRetryLoginOnInitialize = false;
					DeviceFacebookLoginOptIn = false;
					if (result != null && result.Cancelled) {
						onLoginComplete(false);
					}
				}
				MKLog.Log("Facebook Login Attempt Failed");
				return;
			}
			// Passes the SDK's FB.IsLoggedIn rather than the validation result, so the SDK's own
			// state decides success.
			OnAuthenticationComplete(FB.IsLoggedIn, onLoginComplete);
		});
	}

	/// <summary>
	/// Resetting facebookConnectDialogueShown lets the next login's connected message appear again.
	/// </summary>
	public void UserLogOut(System.Action<bool> onLogOutComplete = null)
	{
		facebookConnectDialogueShown = false;
		LogOut(true, onLogOutComplete);
	}

	/// <summary>
	/// Changes only local state. IsLoggedIn becomes false because it needs both isLoggedIn and
	/// FB.IsLoggedIn. Internal callers pass false so the device flags survive and the next
	/// initialisation can retry.
	/// </summary>
	void LogOut(bool userLogOut = false, System.Action<bool> onLogOutComplete = null)
	{
		if (userLogOut) {
			DeviceFacebookLoginOptIn = false;
			DeviceFacebookRetryLoginOnInitialize = false;
		}
		isLoggedIn = false;
		if (onLogOutComplete != null) {
			onLogOutComplete(true);
		}
	}

	/// <summary>
	/// On success it records state and the id (persisted through FacebookId) and the token. It then
	/// fires the Graph requests and starts an MKNet connect. On failure it clears both device
	/// flags. Both callbacks run in either case.
	/// </summary>
	void OnAuthenticationComplete(bool success, System.Action<bool> callback)
	{
		if (success) {
			MKLog.Log("Facebook: Login Results Success");
			isLoggedIn = true;
			DeviceFacebookRetryLoginOnInitialize = true;

			MKLog.Log("Facebook: Access Token Saved");
			var accessToken = AccessToken.CurrentAccessToken;
			FacebookId.Value = accessToken.UserId;
			facebookAccessToken = accessToken.TokenString;

			if (Debug.isDebugBuild) {
				LogPermissions(accessToken);
			}

			APICalls();
			// reset true re-enables a connect already marked done. If a connect is already in
			// progress, the call returns early and this failure handler is not attached.
			ConnectFacebookToMKNet(true, false, null, (bool connectionStatus) => {
				MKLog.Log("Facebook: MKNET Forcing Facebook Logout on Failed MKConnect Call");
				LogOut();
			});
		} else {
			MKLog.Log("Facebook: Login Results Failed");
			isLoggedIn = false;
			DeviceFacebookRetryLoginOnInitialize = false;
			if (DeviceFacebookLoginOptIn) {
				DeviceFacebookLoginOptIn = false;
			}

			MKLog.Log("User cancelled/failed login");
		}
		if (callback != null) {
			callback(success);
		}
		if (onAuthenticationCompleteCallback != null) {
			onAuthenticationCompleteCallback(success);
		}
	}
		
	[System.Obsolete("Use LoginWithPermissions instead")]
	public void LogInToFacebook(bool shouldShowNameAndProfilePicturePanel = false, System.Action<bool> callback = null)
	{
		if (Utils.DebugSelectionManager.ShowMyDebug(DebuggerId.Reece)) {
			Debug.LogError("[Deprecated] Should be using LoginWithPermissions or UserLogIn");
		}
		// true maps to the SettingsPanel flow and false to the SplashScreen flow.
		UserLogin(shouldShowNameAndProfilePicturePanel ? UserLoginOrigin.SettingsPanel : UserLoginOrigin.SplashScreen, callback);
	}

	[System.Obsolete("Use LogOut instead")]
	public void LogOutOfFacebook()
	{
		if (Utils.DebugSelectionManager.ShowMyDebug(DebuggerId.Reece)) {
			Debug.Log("[Deprecated] Should be using LogOut or UserLogout");
		}
		UserLogOut();
	}

	/// <summary>
	/// Callback for Token Refresh. 
	/// </summary>
	void OnTokenRefreshComplete(IAccessTokenRefreshResult result)
	{
		MKLog.Log("Refreshed Facebook Access Token Complete");
		MKLog.Log("Result: " + (result != null && string.IsNullOrEmpty(result.Error) ? "Success" : "Failed"));

		// The refresh result is only logged. Opt-in plus the SDK's login state decide whether the
		// session is restored without a dialog or handed to
		// UpdateFacebookLoginStatusBasedOnDeviceOptIn.
		if (DeviceFacebookLoginOptIn && FB.IsLoggedIn) {
			MKLog.Log("Device logged in to facebook. Running API Calls..");
			isLoggedIn = true;
			FacebookId.Value = AccessToken.CurrentAccessToken.UserId;
			facebookAccessToken = AccessToken.CurrentAccessToken.TokenString;
			APICalls();
		} else {
			isLoggedIn = false;
			MKLog.Log("FB is not logged in. Log in.");
			UpdateFacebookLoginStatusBasedOnDeviceOptIn();
		}
	}

	/// <summary>
	/// Text of the last validation outcome; it is also written to the log.
	/// </summary>
	string lastAuthCallbackResponse = string.Empty;
	string LastAuthCallbackResponse { get { return lastAuthCallbackResponse; } set { lastAuthCallbackResponse = value; } }

	/// <summary>
	/// Set for error, cancelled and success results only. A null or empty result leaves the
	/// previous value.
	/// </summary>
	string status = string.Empty;
	protected string Status { get { return status; } set { status = value; } }

	/// <summary>
	/// Checks run in order: error, then cancelled, then a non-empty raw result for success. A
	/// result with both an Error and Cancelled set counts as an error. A result with no error, no
	/// cancel and an empty raw result fails.
	/// </summary>
	bool AuthCallBackValidation(ILoginResult result)
	{
		bool success = false;

		if (result == null) {
			LastAuthCallbackResponse = "Null Response\n";
			MKLog.Log(LastAuthCallbackResponse);
			return success;
		} 
		if (!string.IsNullOrEmpty(result.Error)) {
			Status = "Error - Check log for details";
			LastAuthCallbackResponse = "Error Response:\n" + result.Error;
		} else if (result.Cancelled) {
			Status = "Cancelled - Check log for details";
			LastAuthCallbackResponse = "Cancelled Response:\n" + result.RawResult;
		} else if (!string.IsNullOrEmpty(result.RawResult)) {
			Status = "Success - Check log for details";
			LastAuthCallbackResponse = "Success Response\n";
			success = true;
		} else {
			LastAuthCallbackResponse = "Empty Response\n";
		}

		MKLog.Log(LastAuthCallbackResponse);
		if (!success) {
			MKLog.Log(result.ToString());
		}

		return success;
	}

	/// <summary>
	/// Returns false only for a null token.
	/// </summary>
	bool LogPermissions(AccessToken accessToken)
	{
		if (accessToken == null) {
			return false;
		}

		foreach (string perm in accessToken.Permissions) {
			MKLog.Log(perm);
		}

		return true;
	}

	/// <summary>
	/// The three requests complete independently and in any order. SetFirstName and SetProfilePic
	/// both call the panel check, so it runs after whichever arrives.
	/// </summary>
	void APICalls()
	{
		MKLog.Log("Facebook: Sending API Calls");

		FB.API("/me?fields=first_name", HttpMethod.GET, SetFirstName);
		// Requested at 128x128, the same as FacebookProfilePicture's default size used for the
		// sprite rect.
		FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, SetProfilePic);
		FB.API("/me/friends", HttpMethod.GET, GetFriends);
	}
	#endregion

	#region First Name

	/// <summary>
	/// Rejects null and errored results. Callers check Cancelled themselves; caller is used only in
	/// the log text.
	/// </summary>
	bool ValidateAPICallResult(IResult result, string caller) {
		if (result == null) {
			MKLog.Log(string.Format("{0}: NoResult", caller));
			return false;
		}
		if (!string.IsNullOrEmpty(result.Error)) {
			MKLog.Log(string.Format("{0}: {1}", caller, result.Error));
			return false;
		}
		return true;
	}

	/// <summary>
	/// A null dictionary stores an empty name. Only the dictionary branch runs the panel check. The
	/// cast yields null when first_name is absent from the dictionary or not a string.
	/// </summary>
	void SetFirstName(IResult result)
	{
		if (!ValidateAPICallResult(result, "first_name")) {
			return;
		}

		if (result.Cancelled) {
			MKLog.Log("Request for 'first_name' Cancelled");
			MKLog.Log(result.RawResult);
		} else if (result.ResultDictionary == null) {
			firstName = string.Empty;
			MKLog.Log("Request for 'first_name' Successful");
			MKLog.Log("ResultDictionary is null. Unable to get 'first_name'");
		} else {
			firstName = result.ResultDictionary["first_name"] as string;
			ShowUsernameAndProfileImageSelectionPanels();
		}
	}

	/// <summary>
	/// Returns whether the panel was shown; it is false when PanelManager or the panel is
	/// unavailable.
	/// </summary>
	bool ShowNameSelectionPanel() {
		if (Singleton<PanelManager>.Instance == null) {
			return false;
		}
		NameSelectionPanel namePanel = Singleton<PanelManager>.Instance.GetPanel<NameSelectionPanel>();
		if (namePanel == null) {
			return false;
		}
		namePanel.Show();
		return true;
	}

	string firstName = string.Empty;
	/// <summary>
	/// Hides the stored name while logged out; the backing field keeps its value.
	/// </summary>
	public string FirstName
	{
		get
		{
			if (!IsLoggedIn) {
				return string.Empty;
			}
			return firstName;
		}
	}

	#endregion

	#region Profile Picture

	/// <summary>
	/// Same contract as ShowNameSelectionPanel, for the image selector.
	/// </summary>
	bool ShowProfilePicturePanel() {
		if (Singleton<PanelManager>.Instance == null) {
			return false;
		}
		ProfileImageSelectorPanel imagePanel = Singleton<PanelManager>.Instance.GetPanel<ProfileImageSelectorPanel>();
		if (imagePanel == null) {
			return false;
		}
		imagePanel.Show();
		return true;
	}
		
	/// <summary>
	/// A missing texture clears the previous picture and still runs the panel check. A cancelled
	/// request returns before it.
	/// </summary>
	void SetProfilePic(IGraphResult result)
	{
		if (!ValidateAPICallResult(result, "profilePic")) {
			return;
		}

		if (result.Cancelled) {
			MKLog.Log("Request for 'profilePic' Cancelled");
			MKLog.Log(result.RawResult);
			return;
		} else if (result.Texture == null) {
			ClearPlayerProfilePicture();
			MKLog.Log("Texture is null. Unable to get 'profilePic'");
		} else {
			MKLog.Log("Request for 'profilePic' Successful");
			CreatePlayerProfilePicture(result.Texture);
		}
		ShowUsernameAndProfileImageSelectionPanels();
	}

	void ClearPlayerProfilePicture()
	{
		if (playersFacebookProfilePicture != null) {
			playersFacebookProfilePicture.ClearTexture();
			playersFacebookProfilePicture = null;
		}
	}

	/// <summary>
	/// The old picture is released first so its count drops before the new wrapper registers one
	/// reference.
	/// </summary>
	void CreatePlayerProfilePicture(Texture2D texture)
	{
		ClearPlayerProfilePicture();
		
		if (texture != null) {
			playersFacebookProfilePicture = new FacebookProfilePicture(texture, Vector2.zero);
		}
	}

	FacebookProfilePicture playersFacebookProfilePicture = null;

	/// <summary>
	/// Static so UI can query without holding the instance; it returns false when no instance
	/// exists.
	/// </summary>
	public static bool HasProfilePictureTexture {
		get {
			if (BetterSingleton<FacebookManager>.Instance == null) {
				return false;
			}
			return BetterSingleton<FacebookManager>.Instance.playersFacebookProfilePicture != null && BetterSingleton<FacebookManager>.Instance.playersFacebookProfilePicture.HasTexture;
		}
	}

	/// <summary>
	/// With no picture, the safe fallback becomes the wrapper's main sprite.
	/// </summary>
	ManagedSprite.ParameterWrapper GetParameterWrapperForProfilePicture(Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = ManagedSprite.GetSafeFallback(fallbackSprite);
		if (HasProfilePictureTexture) {
			return playersFacebookProfilePicture.GetParameterWrapper(safeFallbackSprite);
		}
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, ManagedSprite.LoadOrigins.Preloaded);
	}

	/// <summary>
	/// If the image ends up showing something other than the safe fallback, it must be the Facebook
	/// texture. Registering OnClearSprite makes clearing the image release that reference. With no
	/// picture, the sprite equals the fallback and no delegate is set.
	/// </summary>
	public bool ConfigureForProfilePicture(ManagedImage managedImage, Sprite fallbackSprite = null)
	{
		if (managedImage == null) {
			return false;
		}

		bool configurationSuccess = managedImage.SetSprite(GetParameterWrapperForProfilePicture(fallbackSprite));
		if (managedImage.sprite != null && managedImage.sprite != ManagedSprite.GetSafeFallback(fallbackSprite)) {
			// Means we've been given a texure to use as a sprite.
			// Then we need to flag that texture when clear is called.
			managedImage.SetOnClearSpriteDelegate(new ManagedSprite.OnClearSprite(OnClearSprite));
		}
		return configurationSuccess;
	}

	/// <summary>
	/// Releases the texture but keeps the wrapper, so HasTexture reads false afterwards. Returns
	/// whether a wrapper existed.
	/// </summary>
	private bool OnClearSprite(bool onCleanup = false)
	{
		if (playersFacebookProfilePicture != null) {
			playersFacebookProfilePicture.ClearTexture();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Created on first use and shared by the player's and friends' pictures, so counts cover both.
	/// </summary>
	SpriteManager.TextureCounter resourceTextureCounter = null;
	SpriteManager.TextureCounter ResourceTextureCounter {
		get {
			if (resourceTextureCounter == null) {
				resourceTextureCounter = new SpriteManager.TextureCounter();
			}
			return resourceTextureCounter;
		}
	}

	#endregion

	#region Friends List

	List<Friend> friendsList = null;
	/// <summary>
	/// Static and locked because finalizers run on a different thread from Update, which drains the
	/// list.
	/// </summary>
	static readonly List<FacebookProfilePicture> pendingFriendPictureClears = new List<FacebookProfilePicture>();
	public List<Friend> FriendsList
	{
		get
		{
			if (friendsList == null) {
				friendsList = new List<Friend>();
			}
			return friendsList;
		}
	}

	/// <summary>
	/// Each Friend requests its own 100x100 picture as soon as it is constructed.
	/// </summary>
	public class Friend
	{
		public string name;
		public string facebookId;
		FacebookProfilePicture facebookProfilePicture;

		public Friend(string name, string facebookId)
		{
			this.name = name;
			this.facebookId = facebookId;

			FB.API(facebookId + "/picture?width=100&height=100", HttpMethod.GET,
				(IGraphResult result) => {
					CreatePlayerProfilePicture(result.Texture);
				});
		
		}

		public string GetSpriteTexturePath(string facebookId)
		{
			// Uses the parameter, not the field. For example, id "42" gives persistentDataPath +
			// "/Facebook/FB_ProfilePic_42.png".
			return Application.persistentDataPath + string.Format("/Facebook/FB_ProfilePic_{0}.png", facebookId);
		}

		public bool HasFacebookProfilePicture
		{
			get {
				return facebookProfilePicture != null && facebookProfilePicture.HasTexture;
			}
		}

		public void ClearFacebookProfilePicture()
		{
			if (facebookProfilePicture != null) {
				facebookProfilePicture.ClearTexture();
				facebookProfilePicture = null;
			}
		}

		/// <summary>
		/// Same as the manager's OnClearSprite: releases the texture, keeps the wrapper, and
		/// reports whether one existed.
		/// </summary>
		private bool OnClearSprite(bool onCleanup = false)
		{
			if (facebookProfilePicture != null) {
				facebookProfilePicture.ClearTexture();
				return true;
			}
			return false;
		}

		ManagedSprite.ParameterWrapper GetParameterWrapperForProfilePicture(Sprite fallbackSprite = null)
		{
			Sprite safeFallbackSprite = ManagedSprite.GetSafeFallback(fallbackSprite);
			if (HasFacebookProfilePicture) {
				return facebookProfilePicture.GetParameterWrapper(safeFallbackSprite);
			}
			return new ManagedSprite.ParameterWrapper(safeFallbackSprite, ManagedSprite.LoadOrigins.Preloaded);
		}

		/// <summary>
		/// Same rule as the manager's version: the clear delegate is set only when the shown sprite
		/// is not the fallback.
		/// </summary>
		public bool ConfigureForProfilePicture(ManagedImage managedImage, Sprite fallbackSprite = null)
		{
			if (managedImage == null) {
				return false;
			}

			bool configurationSuccess = managedImage.SetSprite(GetParameterWrapperForProfilePicture(fallbackSprite));
			if (managedImage.sprite != null && managedImage.sprite != ManagedSprite.GetSafeFallback(fallbackSprite)) {
				// Means we've been given a texure to use as a sprite.
				// Then we need to flag that texture when clear is called.
				managedImage.SetOnClearSpriteDelegate(new ManagedSprite.OnClearSprite(OnClearSprite));
			}
			return configurationSuccess;
		}

		/// <summary>
		/// Queues the texture reference for release on the main thread if the Friend is collected without being cleared.
		/// </summary>
		~Friend()
		{
			if (facebookProfilePicture != null) {
				lock (pendingFriendPictureClears) {
					pendingFriendPictureClears.Add(facebookProfilePicture);
				}
			}
		}

		void CreatePlayerProfilePicture(Texture2D texture)
		{
			ClearFacebookProfilePicture();

			if (texture != null) {
				// A centre pivot and size 100 match the 100x100 request.
				facebookProfilePicture = new FacebookProfilePicture(texture, new Vector2(0.5f, 0.5f), 100);
			}
		}
	}

	/// <summary>
	/// Parses the raw JSON and expects a "data" list of objects with "name" and "id". For example,
	/// {"data":[{"name":"A","id":"1"}]} adds one Friend and starts one picture request.
	/// </summary>
	void GetFriends(IResult result)
	{
		if (!ValidateAPICallResult(result, "friendsList")) {
			return;
		}

		if (result.Cancelled) {
			MKLog.Log("Request for 'friendsList' Cancelled");
			MKLog.Log(result.RawResult);
		} else if (result.RawResult == null) {
			MKLog.Log("Request for 'friendsList' Successful");
			MKLog.Log("RawResult is null. Unable to get 'friendsList'");
		} else {

			var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
			var friends = (List<object>)dict["data"];

			foreach (object m in friends) {
				string friendName = ((Dictionary<string, object>)m)["name"] as string;
				string friendFacebookId = ((Dictionary<string, object>)m)["id"] as string;
				FriendsList.Add(new Friend(friendName, friendFacebookId));
			}
		}
	}

	#endregion

	#region -> Identification <-

	#region -> Members <-

	ObservablePrefBool facebookLoginOptIn = null;

	const string playerFacebookIDPref = "Player_Facebook_ID";
	/// <summary>
	/// Persisted under playerFacebookIDPref, so the id outlives the session while the token does
	/// not.
	/// </summary>
	ObservablePref<string> facebookId = null;

	/// <summary>
	/// Held only in memory. After a restart it is empty until login or a token refresh sets it, and
	/// ConnectFacebookToMKNet needs it.
	/// </summary>
	string facebookAccessToken = null;
	[SerializeField] bool isLoggedIn = false;

	/// <summary>
	/// Stays true until one connect attempt finishes. OnAuthenticationComplete resets it, and
	/// DisconnectFacebookFromMKNet clears it.
	/// </summary>
	bool tryConnectFacebookToMKNet = true;
	/// <summary>
	/// Stops Update from starting a second connect while one is awaiting its callback.
	/// </summary>
	bool mknetConnectionInProgress = false;

	/// <summary>
	/// Stops repeated FB.Init calls while one initialisation is pending.
	/// </summary>
	bool facebookSDKInitialising = false;
	#endregion

	/// <summary>
	/// Subscribes the scene handler first, then starts SDK initialisation through the resume path.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		SceneManager.sceneLoaded += ShowFacebookConnectedMessages;
		OnApplicationResume(false);
	}

	/// <summary>
	/// Success continues to activation and token refresh. Failure logs out locally and keeps the
	/// device flags.
	/// </summary>
	void OnFacebookInitialized()
	{
		facebookSDKInitialising = false;
		MKLog.Log(string.Format("Facebook: Initialize Complete: {0}", FB.IsInitialized ? "Success" : "Failed"));

		if (FB.IsInitialized) {
			FacebookSDKAppActivation();
		} else {
			LogOut();
		}
	}

	/// <summary>
	/// A pause does nothing. On resume, an initialised SDK goes straight to activation, and
	/// otherwise FB.Init is called once.
	/// </summary>
	void OnApplicationResume(bool paused = false)
	{
		if (paused) {
			return;
		}

		if (FB.IsInitialized) {
			FacebookSDKAppActivation();
		} else {
			if (facebookSDKInitialising) {
				return;
			}
			facebookSDKInitialising = true;
			FB.Init(OnFacebookInitialized);
            TorvaRa.MKLog.Log("Facebook: Initialize Called. Initializing...");
        }
	}

	/// <summary>
	/// By default it also refreshes the token, and the refresh callback decides the login state.
	/// </summary>
	void FacebookSDKAppActivation(bool refreshToken = true)
	{
		if (FB.IsInitialized) {
			FB.ActivateApp();
            TorvaRa.MKLog.Log("Facebook App Activation Sent");
            if (refreshToken) {
                TorvaRa.MKLog.Log("Facebook: Token Refresh Called");
                FB.Mobile.RefreshCurrentAccessToken(OnTokenRefreshComplete);
            }
		}
	}

	/// <summary>
	/// Drains finalizer-queued textures here, on Unity's main thread, then retries the pending
	/// MKNet connect.
	/// </summary>
	void Update()
	{
		lock (pendingFriendPictureClears) {
			for (int i = 0; i < pendingFriendPictureClears.Count; i++) {
				pendingFriendPictureClears[i].ClearTexture();
			}
			pendingFriendPictureClears.Clear();
		}
		ConnectFacebookToMKNet();
	}

	#region -> Properties <-
	/// <summary>
	/// Stored as 1 or 0 and saved immediately; a missing key reads as false.
	/// </summary>
	public bool DeviceFacebookLoginOptIn {
		get {
			return UnityEngine.PlayerPrefs.GetInt(deviceFacebookLoginOptInPref, 0) == 1;
		}

		set {
			UnityEngine.PlayerPrefs.SetInt(deviceFacebookLoginOptInPref, value ? 1 : 0);
			UnityEngine.PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Set true after a successful login. Together with opt-in, it decides whether a silent login
	/// runs after initialisation.
	/// </summary>
	public bool DeviceFacebookRetryLoginOnInitialize
	{
		get {
			return UnityEngine.PlayerPrefs.GetInt(deviceFacebookRetryLoginOnInitializePref, 0) == 1;
		}

		set {
			UnityEngine.PlayerPrefs.SetInt(deviceFacebookRetryLoginOnInitializePref, value ? 1 : 0);
			UnityEngine.PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The first-login key is tested with HasKey only, so its presence alone counts as collected.
	/// </summary>
	const string playerFacebookFirstLoginPrefsKey = "Player_Facebook_FirstLogin";
	const string playerFacebookLoginOptInPref = "Player_Facebook_LoginOptIn";
	const string playerFacebookLoginLoginOnInitializePref = "Player_Facebook_LoginOnInitialize";
	const string deviceFacebookLoginOptInPref = "Device_Facebook_LoginOptIn";
	const string deviceFacebookRetryLoginOnInitializePref = "Device_Facebook_RetryLoginOnInitialize";

	public ObservablePrefBool FacebookLoginOptIn {
		get {
			if (facebookLoginOptIn == null) {
				facebookLoginOptIn = new ObservablePrefBool(playerFacebookLoginOptInPref, false);
			}
			return facebookLoginOptIn;
		}
	}

	ObservablePrefBool loginOnInitialize = null;
	ObservablePrefBool LoginOnInitialize {
		get {
			if (loginOnInitialize == null) {
				loginOnInitialize = new ObservablePrefBool(playerFacebookLoginLoginOnInitializePref, false);
			}
			return loginOnInitialize;
		}
	}

	/// <summary>
	/// Needs the SDK initialised, the local flag and the SDK flag. After UserLogOut, FB.IsLoggedIn
	/// may stay true but this returns false.
	/// </summary>
	public bool IsLoggedIn {
		get {
			if (!FB.IsInitialized) {
				return false;
			}
			return isLoggedIn && FB.IsLoggedIn;
		}
	}

	public static bool IsInitialised {
		get {
            return BetterSingleton<FacebookManager>.Instance != null && FB.IsInitialized; 
		}
	}

	/// <summary>
	/// Created on first use as a string pref with an empty default.
	/// </summary>
	ObservablePref<string> FacebookId {
		get {
			if (facebookId == null) {
				facebookId = new ObservablePrefString(playerFacebookIDPref, string.Empty);
			}
			return facebookId;
		}
	}

	public string FacebookAccessToken {
		get {
			return facebookAccessToken;
		}
	}
	#endregion

	#region -> Login/Role/Permissions <-

	/// <summary>
	/// If opted in, the SDK is logged out and retry is set, it logs in silently and then tries the
	/// silent reward; FirstLoginGift re-checks IsLoggedIn itself. If not opted in and the SDK is
	/// logged in, it logs out locally.
	/// </summary>
	void UpdateFacebookLoginStatusBasedOnDeviceOptIn()
	{
		if (DeviceFacebookLoginOptIn) {
			if (!FB.IsLoggedIn && DeviceFacebookRetryLoginOnInitialize) {
                TorvaRa.MKLog.Log("Facebook: Silent Login Called");
                LoginWithPermissions(false, (bool success) => {
					FirstLoginGift();
				});
			}
		} else {
			if (FB.IsLoggedIn) {
                TorvaRa.MKLog.Log("Facebook: Silent LogOut Called");
                LogOut();
			}
		}
	}

	List<string> GetReadPermissions()
	{
        var permissions = new List<string>();
        permissions.Add("public_profile");
        permissions.Add("email");
        permissions.Add("user_friends");    

        return permissions;
	}

	#endregion
	#region -> MKNet/Server Connection <-

	/// <summary>
	/// Other is the starting value of lastUserLoginOrigin, meaning no explicit login this session.
	/// </summary>
	public enum UserLoginOrigin
	{
		Other,
		SplashScreen,
		SettingsPanel
	}

	/// <summary>
	/// The guards run in order: instance and current user, an attempt already in flight, then the
	/// pending flag. It captures the previous user id. If MKNet switches users, server data is
	/// loaded and onServerLoadComplete drives the reward; an unchanged user gets
	/// PostLoginUserLoadComplete directly.
	/// </summary>
	void ConnectFacebookToMKNet(bool reset = false, bool ignoreFacebookLogin = false, System.Action<bool> onConnectionResult = null, System.Action<bool> onConnectionFailed = null)
	{
		if (reset) {
			tryConnectFacebookToMKNet = true;
		}
        
		if (BetterSingleton<FacebookManager>.Instance == null || MKUserID.CurrentUser == null || mknetConnectionInProgress) {
			return;
		}

		if (!tryConnectFacebookToMKNet) {
			return;
		}

		if (FB.IsLoggedIn || ignoreFacebookLogin) {
			if (!string.IsNullOrEmpty(FacebookId.Value) && !string.IsNullOrEmpty(FacebookAccessToken)) {
                TorvaRa.MKLog.Log("Facebook: Attempting MK Connect");
				string prevId = MKUserID.CurrentUser.userId;

				// Subscribed before the call, so a load finished because of the connect still
				// reaches the handler.
				MKUserData.onServerLoadComplete += PostLoginUserLoadComplete;

                mknetConnectionInProgress = true;
				MKUserID.ConnectFacebook(FacebookId.Value, FacebookAccessToken, (bool success) => {
					if (onConnectionResult != null) {
						onConnectionResult(success);
					}

					if (success == true) {
						MKLog.Log("[MKNet] MKNet FB connection succeeded.");
						if (MKUserID.CurrentUser.userId != prevId) {
							TorvaRa.MKLog.Log("Facebook: Attempting MK Connect Load From Server due to user change");
							if (!MKNetSettings.Instance.AutoLoadUserData) {
								MKUserData.LoadFromServer();
							}
						} else {
							PostLoginUserLoadComplete(true);
						}
					} else {
						MKLog.Log("[MKNet] MKNet FB connection failed.");
						MKUserData.onServerLoadComplete -= PostLoginUserLoadComplete;

						if (onConnectionFailed != null) {
							onConnectionFailed(success);
						}
					}

					facebookConnectedToMKNet = success;
					// Any result ends the attempt, so Update stops repeating it until a reset.
					tryConnectFacebookToMKNet = false;

					mknetConnectionInProgress = false;
				});
			}
		}
	}

	void DisconnectFacebookFromMKNet(bool force = false, bool ignoreFacebookLogin = false)
	{
		// Cleared first, so Update does not reconnect even when the disconnect below is skipped.
		tryConnectFacebookToMKNet = false;

		if (BetterSingleton<FacebookManager>.Instance == null || MKUserID.CurrentUser == null) {
			MKLog.Log(string.Format("{0}\n{1}\n{2}", "Unable to disconnect MKNet from Facebook", "FacebookManager" + (BetterSingleton<FacebookManager>.Instance != null ? string.Empty : " not ready."), "MKUserID.CurrentUser" + (MKUserID.CurrentUser != null ? string.Empty : " not ready.")));
			return;
		}

		if (FB.IsLoggedIn || ignoreFacebookLogin) {
			if (!string.IsNullOrEmpty(FacebookId.Value) && !string.IsNullOrEmpty(FacebookAccessToken)) {
				// force disconnects even when no earlier connect succeeded.
				if (facebookConnectedToMKNet || force) {
					MKUserID.DisconnectFacebook(FacebookId.Value, FacebookAccessToken, (bool success) => {
						if (success) {
							facebookConnectedToMKNet = false;
						} else {
							MKLog.Log("Failed to Disconnect MKNet and Facebook");
						}
					});
				}
			}
		}
	}

	bool facebookConnectedToMKNet = false;
	public bool FacebookConnectedToMKNet
	{
		get {
			return facebookConnectedToMKNet;
		}
	}

    public void SuppressFirstLoginRewardOnMKNetConnection(bool suppress = true)
    {
        suppressPostLoginUserLoadComplete = suppress;
    }

	bool suppressPostLoginUserLoadComplete = false;
	/// <summary>
	/// While suppressed it returns before unsubscribing, so a later successful load can still grant
	/// the reward. A failed load also stays subscribed.
	/// </summary>
	private void PostLoginUserLoadComplete(bool success)
	{
        if (suppressPostLoginUserLoadComplete)
        {
            return;
        }

        if (success) {
			MKUserData.onServerLoadComplete -= PostLoginUserLoadComplete;
			FirstLoginGift();
		}
	}
	#endregion



	/// <summary>
	/// Serialized, so it can be enabled in the inspector; it is switched off once both panels have
	/// shown.
	/// </summary>
	[SerializeField] bool shouldShowNameAndProfilePicturePanels = false;

	/// <summary>
	/// Proceeds only when the flag is set, FirstName is empty and a picture texture exists. The
	/// name panel opens only if the picture panel opened, and the flag clears only when both did.
	/// </summary>
	private void ShowUsernameAndProfileImageSelectionPanels()
	{
		if (!shouldShowNameAndProfilePicturePanels) {
			return;
		}

		// If anything exists, just exit.
		if (!string.IsNullOrEmpty(FirstName)) {
			return;
		}

		if (!HasProfilePictureTexture) {
			return;
		}

		if (ShowProfilePicturePanel()) {
			if (ShowNameSelectionPanel()) {
				shouldShowNameAndProfilePicturePanels = false;
			}
		} 
	}

    #endregion

    #region Facebook Methods

    /// <summary>
    /// Sends a fixed invite message; the result is only logged.
    /// </summary>
    public void ShowFriendInvite()
	{
		FB.AppRequest(
			"Come play this great game!",
			callback: (IAppRequestResult result) => {
				MKLog.Log(result.RawResult);
			}
		);
	}
	#endregion

    /// <summary>
    /// Stays subscribed, and so runs on each later non-startup scene load, until either the
    /// connected message is dismissed or the reward is recorded.
    /// </summary>
    void ShowFacebookConnectedMessages(Scene scene, LoadSceneMode mode)
    {
		// Not the startup scene. We want to show messages on scene load
        if (scene.buildIndex != 0)
        {
           
			if (!facebookConnectDialogueShown && lastUserLoginOrigin != UserLoginOrigin.Other) {
				ShowFacebookConnectedPanel((bool success) => {
					FirstLoginGift();
					SceneManager.sceneLoaded -= ShowFacebookConnectedMessages;
				});
			} else {
				FirstLoginGift();
				if (HasCollectedFirstLoginReward) {
					SceneManager.sceneLoaded -= ShowFacebookConnectedMessages;
				}
			}
        }
    }

    #region -> First Login Validation <-

    /// <summary>
    /// Needs a login, an uncollected reward and PlayerCurrency. Silent adds 7500 soft coins tagged
    /// "fb_login" and records collection at once. Otherwise it configures the gift box panel and
    /// records collection only in its delegate, so if no panel appears a later call can still grant
    /// the reward.
    /// </summary>
    public void FirstLoginGift(bool silent = true)
	{
		if (IsLoggedIn == true) {
            if (!HasCollectedFirstLoginReward)
            {
				if (PlayerCurrency.Instance != null)
				{
					MKLog.Log("Facebook: Awarding First Login Reward");
					if (silent) {
						PlayerCurrency.Instance.AddCoins(7500, PlayerCurrency.CurrencyTypes.Soft, "fb_login");
						MKPlayerPrefs.SetBool(playerFacebookFirstLoginPrefsKey, true);
					} else {
						if (Singleton<PanelManager>.Instance != null) {
							GiftBoxRevealPanel panel = Singleton<PanelManager>.Instance.GetPanel<GiftBoxRevealPanel>();
							if (panel != null) {
								panel.ConfigureWithFacebookFirstLoginGiftbox(new KittyAdventuresGiftBox(0, 7500, 0), GiftBoxRevealPanel.GiftBoxType.Small, delegate {
									MKPlayerPrefs.SetBool(playerFacebookFirstLoginPrefsKey, true);
								});
							}
						}
					}
				} else {
					Debug.LogError("Unable to assign reward as PlayerCurrency unavailable");
				}
			}
		}
	}

    UserLoginOrigin lastUserLoginOrigin = UserLoginOrigin.Other;
    /// <summary>
    /// Set when the connected message is dismissed and cleared by UserLogOut.
    /// </summary>
    bool facebookConnectDialogueShown = false;

    /// <summary>
    /// onComplete runs only from the message panel's delegate, so it is not called when logged out
    /// or when the panel can't be shown.
    /// </summary>
    public void ShowFacebookConnectedPanel(System.Action<bool> onComplete = null)
    {
        if (!IsLoggedIn) { return; }

		if (Singleton<PanelManager>.Instance != null) {
            CharacterMessagePanel characterMessagePanel;
			
			{
				CustomKittyAttributes attributes = PlayerKitties.Instance.Jude;
				Sprite safeFallback = SpriteManager.TransparentSprite;
				characterMessagePanel = CharacterMessagePanel.ShowMessage(
					ManagedSprite.GetParameterWrapper(attributes, false, safeFallback), 
					Translation.Get("Panels/FacebookConnected/Title"),
					Translation.Get("Panels/FacebookConnected/Message"),
					Translation.Get("Panels/Common/Term/Okay"));
			}

			if (characterMessagePanel != null) {
                characterMessagePanel.SetMessageDelegate(delegate {
                    // Reports the SDK's login state at dismissal and marks the message shown, so
                    // scene loads don't show it again.
                    if (onComplete != null) { onComplete(FB.IsLoggedIn); }
                    facebookConnectDialogueShown = true;
                });
			}
		}
    }

    public bool HasCollectedFirstLoginReward {
		get {
			return MKPlayerPrefs.HasKey(playerFacebookFirstLoginPrefsKey);
		}
    }
    #endregion
}
