/*
 * Runs the splash startup. After a fixed delay it checks that the OBB-related settings loaded,
 * applies forced tutorial-reset rules, and waits for MKNet loading, giving up after roughly ten
 * seconds. It shows the GDPR panel once if no consent key is stored, then runs a data recovery
 * check and user initialization, and loads Home in the background with activation held back. The
 * play button later releases that activation. The unrecoverableContactSupport flag, set by the
 * reset check or a failed recovery, diverts to the info panel instead of loading.
 */
using System;
using DG.Tweening;
using TorvaRa;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreenLoader : MonoBehaviour {
  [Header("FTU Version Settings")]
  [SerializeField]
  private int introFTUVersionNumber;

  [SerializeField]
  GameObject findingGame;

  [SerializeField]
  [Header("Maximum Level To Complete FTU")]
  int maxLevelToCompleteFTU;

  [Header("Splash Screen Settings")]
  [SerializeField]
  private float splashDuration = 2f;
  /// <summary>
  /// Blocks repeat taps on the Facebook button until the post-login coroutine finishes or
  /// FacebookManager turns out to be missing.
  /// </summary>
  bool facebookConnectButtonClickable = true;

  [SerializeField]
  private TextMeshProUGUI loadingProgress;

  [Header("Home Scene Load Settings")]
  AsyncOperation asyncLoadSceneOperation;

  [Header("GDPR")]
  [SerializeField]
  GDPRPanel GDPRPanel;
  [SerializeField]
  Animator GDPRAnimator;
  const string gdprPrefsKey = "PlayerManager_GDPR";

  [SerializeField]
  [Header("Play Panel Settings")]
  GameObject playGamePanel;
  [SerializeField]
  Animator playGamePanelAnimator;
  [SerializeField]
  KittyButton playButton;

  [SerializeField]
  [Header("Facebook Connect Settings")]
  KittyButton facebookConnectButton;
  [SerializeField]
  Transform facebookConnectReward;
  Animator facebookConnectRewardAnimator;
  Animator FacebookConnectRewardAnimator {
    get {
      if (facebookConnectRewardAnimator == null && facebookConnectReward != null) {
        facebookConnectRewardAnimator = facebookConnectReward.GetComponent<Animator>();
      }
      return facebookConnectRewardAnimator;
    }
  }

  [SerializeField]
  Transform facebookConnectRewardExplosionAnchor;
  [SerializeField]
  GameObject facebookConnectRewardExplosionParticlePrefab;

  [Header("MKNet Settings")]
  [SerializeField]
  MKNetLoader mkNetLoader;
  [SerializeField]
  InfoPanel infoPanel;
  [SerializeField]
  KittyButton supportButton;
  [SerializeField]
  BugInfoPanel bugInfoPanel;
  
  bool mknetReady;
  bool mknetEarlyExit = true;
  DateTime mkNetProcessingStartTime;
  DateTime mkNetProcessingUpdateTime;
  /// <summary>
  /// LoadSequence checks the timeout only once per 2-second interval. The 10-second limit below is
  /// measured from when loading started, so the exit lands somewhere between 10 and 12 seconds.
  /// </summary>
  TimeSpan mkNetProcessinUpdateDelay = new TimeSpan(0, 0, 2);
  TimeSpan mkNetEarlyExit = new TimeSpan(0, 0, 10);
  const int AndroidMApiLevel = 23;
  /// <summary>
  /// Null means the recovery check has not answered yet. LoadSceneIE polls this until either
  /// callback sets it.
  /// </summary>
  bool? dataRecoveryResponse;
  bool unrecoverableContactSupport;

  [SerializeField]
  float particleDestructionDelay = 0.6f;
  [SerializeField]
  float facebookConnectRewardHideDelay = 0.1f;
  [SerializeField]
  float facebookConnectButtonHideDelay = 0.25f;

  void Start () {
    // The removal only matches this instance's own handler, so it keeps this object from
    // subscribing twice.
    UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    StartCoroutine (LoadSequence ());
  }

  void OnSceneLoaded (Scene scene, LoadSceneMode mode) {
    if (scene.name == Utils.Scenes.LoaderScene) {
      UnityEngine.Time.timeScale = 1;
    }
  }

  private static int GetSDKInt() {
    // AndroidJavaClass reaches into the Java runtime, so this read depends on running on Android.
    using (var version = new AndroidJavaClass("android.os.Build$VERSION")) {
      return version.GetStatic<int>("SDK_INT");
    }
  }

  /// <summary>
  /// This is a patch to exit the splash loading sequence if the OBB failed to attach in this instance.
  /// </summary>
  private bool UnableToLoadOBB() {
    // The OBB counts as not loaded if either settings singleton is missing; the bail-out then also
    // requires API level 23.
    bool obbLoaded = MKNetSettings.Instance != null && MKNetLogSettings.Instance != null;

    return !obbLoaded && GetSDKInt() == AndroidMApiLevel /* Only occurs in Android 23 (6.0) from preliminary testing */;
  }

  System.Collections.IEnumerator LoadSequence () {
    // wait some time
    yield return new WaitForSeconds (splashDuration);

    if (UnableToLoadOBB()) {
      yield return null;
      yield return null; // Delay before error stuff so patch is more robust
      
      // Technically can then go back to but not recommended as in this instance, OBB failed to attach for this instance of the application.
      if (bugInfoPanel != null) {
        bugInfoPanel.gameObject.SetActive(true);
      }
      yield break;
    }

    // Check for data reset conditions
    if (PlayerPrefs.GetInt ("Completed_Moment_Groups_IntroFTU", 0) == 0 && PlayerPrefs.GetInt ("Story_Moment_Group_Version_IntroFTU", -99) < introFTUVersionNumber && PlayerPrefs.HasKey ("PlayerManager_Level")) {
      MKLog.Log ("[Forced FTU Restart] FTU Reset conditions met");
      if (PlayerPrefs.GetInt ("PlayerManager_Level", 1) >= 15) {
        MKLog.Log ("[Forced FTU Restart] Local Data Unrecoverable. Contact Support.");
        unrecoverableContactSupport = true;
      } else {
        MKLog.Log ("[Forced FTU Restart] Reseting Player Progress");
        DataReset.ClearUserData ();
      }
    }

    // Both stamps are taken before loading starts, so the first timeout check comes two seconds
    // in.
    mkNetProcessingStartTime = System.DateTime.Now;
    mkNetProcessingUpdateTime = System.DateTime.Now;

    // MKNetLoaded sets mknetReady, which ends the wait loop on the following frame.
    mkNetLoader.ProcessMKNetLoading (MKNetLoaded);

    // Yields one frame per pass. A timeout break carries on into the GDPR step exactly as a ready
    // result would.
    while (mknetReady == false) {

      if (System.DateTime.Now - mkNetProcessingUpdateTime > mkNetProcessinUpdateDelay) {
        // Process update
        
        mkNetProcessingUpdateTime = System.DateTime.Now;
        var timeDif = System.DateTime.Now - mkNetProcessingStartTime;

        if (timeDif > mkNetEarlyExit) {
          MKLog.Log("[LoadSequence] mknet timeout: exiting before mkNetReady");
          break;
        }
      }

      yield return null;
    }

    // The panel appears only while its key is absent. Its hide delegate, GDPRComplete, starts the
    // scene load instead of this branch.
    if (MKPlayerPrefs.HasKey(gdprPrefsKey) == false) {
      MKLog.Log("[LoadSequence] Show GDPRPanel");
      GDPRPanel.gameObject.SetActive(true);
      GDPRPanel.hideDelegate = GDPRComplete;
    } else {
      StartCoroutine(LoadSceneIE());
    }
  }

  void MKNetLoaded () {
		mknetReady = true;
  }

  void GDPRComplete () {
    GDPRAnimator.SetTrigger("Hide");
    StartCoroutine(LoadSceneIE(true));
  }

  System.Collections.IEnumerator LoadSceneIE (bool hidingGDRP = false) {
    if (hidingGDRP) {
      // Gives the GDPR Hide trigger half a second before the panel is deactivated.
      yield return new WaitForSeconds(0.5f);
      GDPRPanel.gameObject.SetActive(false);
      MKLog.Log("[LoadSceneIE] Disabling GDPRPanel");
    }

    // Set MKNetUser asynchronously while we track loading the next scene
    ShowFindingGame(true);
    // Cleared before the check starts, so the wait below ends only on this run's callback.
    dataRecoveryResponse = null;

    // The first callback passes its result through. The second sets false, which later counts as a
    // failed recovery if a current user exists.
    AutoConflictResolver.Instance.RunDataRecoveryCheck(
      (success) => {
        dataRecoveryResponse = success;
      },
      () => {
        dataRecoveryResponse = false;
      });

    Debug.Log("[MKNetInitializeState] User is null, initializing MKNet with RecoverOrCreateNew");
    
    // The loop below waits only for the recovery response, not for this initialization.
    MKUserID.Initialize(MKUserID.InitMode.RecoverOrCreateNew, null);

    MKLog.Log("[LoadSceneIE] Waiting for MKUserID Initialize");
    // Polls in unscaled time, so a zero timeScale cannot stall the wait.
    while(dataRecoveryResponse.HasValue == false) {
      yield return new WaitForSecondsRealtime(0.5f);
    }

    ShowFindingGame(false);
    
    // A failed recovery leads to support only when a current user exists afterwards; with no user,
    // loading continues.
    if (dataRecoveryResponse.HasValue && dataRecoveryResponse.Value == false && MKUserID.CurrentUser != null) {
      unrecoverableContactSupport = true;
    }

    AutoConflictResolver.Instance.CleanUpDataRecoveryCheck();
    
    // Either this recovery failure or the earlier level-15 reset rule stops here, with the info
    // panel open and no scene loaded.
    if (unrecoverableContactSupport) {
      infoPanel.gameObject.SetActive(true);
      yield break;
    }
      
		MKLog.Log("[LoadSceneIE] Loading Home scene Async...");

    // Activation is held back so Home stays loaded but inactive until StartSceneTransition
    // releases it.
    asyncLoadSceneOperation = SceneManager.LoadSceneAsync(Utils.Scenes.Home, LoadSceneMode.Single);
    asyncLoadSceneOperation.allowSceneActivation = false;

     // While activation is disabled, progress stops at 0.9, so the loop ends there rather than at
     // isDone. Each pass yields a bool, which Unity treats as a one-frame wait.
     while (asyncLoadSceneOperation.progress < 0.9f) {
      // Load progress text
      loadingProgress.text = string.Format ("{0}%", Mathf.Clamp (asyncLoadSceneOperation.progress * 100, 0, 100).ToString ("0"));
      yield return asyncLoadSceneOperation.isDone;
    }

    MKLog.Log("[LoadSceneIE] Loading Home scene Async Complete");
    loadingProgress.text = "100%";

    yield return new WaitForSeconds (0.2f);
    playGamePanel.SetActive(true);

    // Visibility is read from FacebookManager at the moment the play panel appears.
    facebookConnectButton.gameObject.SetActive(ShowFacebookConnectButton);
    facebookConnectReward.gameObject.SetActive(CanShowFacebookConnectReward);
  }

  /// <summary>
  /// On failure the stricter ShowFacebookConnectButton checks are skipped. The button shows
  /// whenever FacebookManager is initialised, and the reward also shows if it has not been
  /// collected.
  /// </summary>
  private void OnFacebookAuthenticationComplete(bool success) {
    if (success) {
      facebookConnectButton.gameObject.SetActive(ShowFacebookConnectButton);
      facebookConnectReward.gameObject.SetActive(CanShowFacebookConnectReward);
    } else {
      var isInitialised = FacebookManager.IsInitialised;
      facebookConnectButton.gameObject.SetActive(isInitialised);
      facebookConnectReward.gameObject.SetActive(isInitialised && !FacebookManager.Instance.HasCollectedFirstLoginReward);
    }
  }

  private void OnEnable () {
    // Removing and then adding keeps a single subscription across repeated enables. If
    // FacebookManager has no instance at enable time, no callback is hooked.
    if (FacebookManager.Instance != null) {
      FacebookManager.Instance.onAuthenticationCompleteCallback -= OnFacebookAuthenticationComplete;
      FacebookManager.Instance.onAuthenticationCompleteCallback += OnFacebookAuthenticationComplete;
    }
  }

  private void OnDisable () {
    if (FacebookManager.Instance != null)
      FacebookManager.Instance.onAuthenticationCompleteCallback -= OnFacebookAuthenticationComplete;
  }

  private void OnDestroy () {
    MKLog.LogFormat ("{0} {1}", name, "was destroyed");
  }

  private void EnableButtons (bool enable = true) {
    if (playButton != null) {
      playButton.Interactable = enable;
    }

    if (facebookConnectButton != null) {
      facebookConnectButton.Interactable = enable;
    }
  }

  private bool ShowFacebookConnectButton {
    get {
      if (FacebookManager.IsInitialised == false) {
        return false;
      }
      if (FacebookManager.Instance.DeviceFacebookLoginOptIn == true) {
        return false;
      }
      if (FacebookManager.Instance.IsLoggedIn) {
        return false;
      }
      return true;
    }
  }

  /// <summary>
  /// The reward appears only alongside the button, and only until the first-login reward has been
  /// collected.
  /// </summary>
  private bool CanShowFacebookConnectReward {
    get {
      return ShowFacebookConnectButton && FacebookManager.Instance.HasCollectedFirstLoginReward == false;
    }
  }

  public void PlayButtonPressed () {
    // Turning the button off first keeps a second press from starting another transition.
    playButton.SetInteractableSilently(false);

    StartCoroutine (StartSceneTransition ());
  }

  /// <summary>
  /// Needs the operation created in LoadSceneIE, which activates the play panel only after the load
  /// reaches 0.9. It waits for end of frame, starts the transition, and releases activation 1.2
  /// seconds later.
  /// </summary>
  System.Collections.IEnumerator StartSceneTransition () {
    yield return new WaitForEndOfFrame();
    
    SceneTransitionCanvas.Instance.RunTransition();
    yield return new WaitForSeconds(1.2f);

    // Lets the held Home load finish; because it was loaded in Single mode, it replaces the
    // current scene.
    asyncLoadSceneOperation.allowSceneActivation = true;
  }

  public void SupportButtonPressed () {
    if (infoPanel != null) {
      infoPanel.gameObject.SetActive(!infoPanel.isActiveAndEnabled);
    }
  }

  void Update () {
    
  }

  public void ConnectToFacebookPressed () {
    if (!facebookConnectButtonClickable) {
      return;
    }

    if (FacebookManager.Instance != null) {
      facebookConnectButtonClickable = false;

      // Captured before login, so whether the reward animation plays is decided from the pre-login
      // state.
      var firstLogin = CanShowFacebookConnectReward;

      // FirstLoginGift runs on every callback, whether or not login succeeded; the coroutine then
      // hides and restores the UI.
      FacebookManager.Instance.UserLogin (FacebookManager.UserLoginOrigin.SplashScreen, (success) => {
        FacebookManager.Instance.FirstLoginGift(true);
        StartCoroutine (FacebookConnectionSuccessfulIE (success, firstLogin));
      });
    } else {
      facebookConnectButtonClickable = true;
    }
  }

  private void PlayFacebookConnectCoinExplosion () {
    var go = Instantiate(facebookConnectRewardExplosionParticlePrefab, facebookConnectRewardExplosionAnchor);
    // The particles are destroyed after particleDestructionDelay, the same time the coroutine
    // waits before shrinking the reward.
    Destroy (go, particleDestructionDelay);
  }

  /// <summary>
  /// Plays the coin explosion and shrinks the reward only for a successful first login. Every path
  /// then hides the reward and the button in turn and allows clicks again. After 0.5 seconds it
  /// restores the reward's scale and animator and re-evaluates visibility from current Facebook
  /// state.
  /// </summary>
  System.Collections.IEnumerator FacebookConnectionSuccessfulIE (bool success, bool firstLogin) {

    if (success && firstLogin) {
      PlayFacebookConnectCoinExplosion();
      yield return new WaitForEndOfFrame();

      MKAudioManager.Play("Facebook Coinsplosion", Utils.SoundLibraries.Sounds);

      yield return new WaitForSeconds(particleDestructionDelay);

      if (FacebookConnectRewardAnimator != null) {
        // Switched off during the shrink and switched back on after the scale is reset below.
        FacebookConnectRewardAnimator.enabled = false;  
      }
      
      // DOTween shrinks the reward to zero over facebookConnectRewardHideDelay, which matches the
      // wait that follows.
      facebookConnectReward.DOScale(0, facebookConnectRewardHideDelay);
      
    }

    yield return new WaitForSeconds(facebookConnectRewardHideDelay);

    facebookConnectReward.gameObject.SetActive(false);
    
    yield return new WaitForSeconds(facebookConnectButtonHideDelay);
    
    facebookConnectButton.gameObject.SetActive(false);
    facebookConnectButtonClickable = true;
    

    yield return new WaitForSeconds(0.5f);

      // Reset because the tween left the scale at zero; this must happen before the reward can be
      // shown again.
      facebookConnectReward.localScale = Vector3.one;
      if (FacebookConnectRewardAnimator != null) {
        FacebookConnectRewardAnimator.enabled = true;  
      }
      
      facebookConnectReward.gameObject.SetActive(CanShowFacebookConnectReward);
      facebookConnectButton.gameObject.SetActive(ShowFacebookConnectButton);
  }

  void ShowFindingGame (bool show) {
    if (findingGame != null) {
      findingGame.SetActive(show);
    }
  }
}
