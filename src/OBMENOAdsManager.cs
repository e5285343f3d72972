/*
 * Runs the Fyber ad SDK for the game as a single object that survives scene loads, covering
 * banner, interstitial (FS), rewarded video (RW) and offer wall (OW) ads. Awake starts the SDK,
 * then after 10 seconds issues the first requests. SDK callbacks cache each ad that loads in its
 * own field, and the Show methods start a cached ad and clear the field. While a request is
 * pending, FixedUpdate repeats it on a timer until an ad is cached. A stored no-ads value blocks
 * banners and interstitials, and an interstitial may be shown when the app comes back from the
 * background.
 */
using System;
using UnityEngine;
using FyberPlugin;


public class OBMENOAdsManager : MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// Set by the first instance whose Awake runs DontDestroyGO; any later copy destroys itself and
    /// leaves this unchanged.
    /// </summary>
    private static OBMENOAdsManager instance = null;

    public static OBMENOAdsManager Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion

    #region Variables

    private string userId;
    private string appId = "YOUR_FYBER_APP_ID";
    private string securityToken = "YOUR_FYBER_SECURITY_TOKEN";

    private BannerAd bannerAd;
    /// <summary>
    /// Ads the SDK reported as loaded and not yet started; null means none is ready, which is what
    /// the isAvailable methods and the Show methods test.
    /// </summary>
    Ad FSAd, RWAd, OWAd;

    /// <summary>
    /// Never reset, so Update calls DisplayAtBottom().Start() at most once, for the first banner
    /// that arrives.
    /// </summary>
    bool flagBannerStart;
    /// <summary>
    /// Turn on the retry timers in FixedUpdate; each Request method sets its flag, and the matching
    /// AdStarted handler clears it (SetNoAds also clears the interstitial one).
    /// </summary>
    bool flagInterstitial, flagRW, flagOW;
    /// <summary>
    /// Retry intervals in seconds: 10 for interstitials, 30 each for rewarded video and offer wall.
    /// </summary>
    float limitTime = 10f, limitTimeRW = 30f, limitTimeOW = 30f;
    float timerInterstitial, timerRW, timerOW;

    private bool shouldCloseOfferwall = true;

    private VirtualCurrencyRequester virtualCurrencyRequester;

    /// <summary>
    /// 1 means ads are turned off. Requesters return early on 1, while the interstitial retry runs
    /// only on exactly 0.
    /// </summary>
    private int isNoAds;

    /// <summary>
    /// Cleared while an interstitial or rewarded video plays, after a banner click, or through
    /// SetCanShowFSFalse, so the next resume from background shows no interstitial;
    /// OnApplicationPause sets it back to true after each resume.
    /// </summary>
    public bool canShowInterstitialAfterPause = true;
    #endregion
    private void Awake()
    {
        DontDestroyGO();
        // Destroy is deferred to the end of the frame, so a duplicate must return here or it would
        // start the SDK and schedule requests a second time.
        if (instance != this)
            return;
        isNoAds = SecurePlayerPrefs.GetInt("noA", "YOUR_PREFS_KEY");
        StartFyberPlugin();
        // The preference defaults to true, so the banner is requested only once that key has been
        // stored as false; either way the requests run 10 seconds after the SDK starts.
        if (!PlayerPrefsX.GetBool("firsTimeTutOBMENO", true))
            Invoke("Requests", 10);
        else
            Invoke("RequestNoBanner", 10);
        timerInterstitial = 0f;
    }
    public int IsNoAds
    {
        get
        {
            return isNoAds;
        }
    }
    /// <summary>
    /// bannerAd is set by OnAdAvailable from an SDK callback, so the banner is displayed here on
    /// the first frame after it arrives.
    /// </summary>
    void Update()
    {
        if (bannerAd != null && !flagBannerStart)
        {
            bannerAd.DisplayAtBottom().Start();
            flagBannerStart = true;
        }
    }
    /// <summary>
    /// The three isAvailable checks only test for a cached ad and do not look at isNoAds.
    /// </summary>
    public bool isAvailableRW()
    {
        if (RWAd == null)
            return false;
        else
            return true;
    }
    public bool isAvailableFS()
    {
        if (FSAd == null)
            return false;
        else
            return true;
    }
    public bool isAvailableOW()
    {
        if (OWAd == null)
            return false;
        else
            return true;
    }
    #region Implemented Functions

    /// <summary>
    /// For each enabled flag the timer adds fixedDeltaTime and, once past its limit, resets and
    /// re-requests only if nothing is cached. For example, at a 0.02 s step the RW timer passes 30
    /// after about 1500 steps. Request_RW also zeroes the timer and keeps the flag on, so retries
    /// repeat until an ad starts.
    /// </summary>
    void FixedUpdate()
    {
        if (flagRW)
        {
            timerRW += Time.fixedDeltaTime;
            if (timerRW > limitTimeRW)
            {
                timerRW = 0;
                if (RWAd == null)
                {
                    Debug.Log("OBMENOAdsManager/ Request RW in FixedUpdate");
                    Request_RW();
                }
                else
                {
                    Debug.Log("OBMENOAdsManager/ no RW to request in FixedUpdate, already loaded");
                }
            }
        }
        if (flagOW)
        {
            timerOW += Time.fixedDeltaTime;
            if (timerOW > limitTimeOW)
            {
                timerOW = 0;
                if (OWAd == null)
                {
                    Debug.Log("OBMENOAdsManager/ Request OW in FixedUpdate");
                    Request_OW();
                }
                else
                {
                    Debug.Log("OBMENOAdsManager/ no OW to request in FixedUpdate, already loaded");
                }
            }
        }
        if (flagInterstitial)
        {
            // Interstitial retries stop while ads are turned off, but the timer is not reset here.
            if (isNoAds == 0)
            {
                timerInterstitial += Time.fixedDeltaTime;
                if (timerInterstitial > limitTime)
                {
                    timerInterstitial = 0;
                    if (FSAd == null)
                    {
                        Debug.Log("OBMENOAdsManager/ Request FS in FixedUpdate");
                        Request_FS();
                    }
                    else
                    {
                        Debug.Log("OBMENOAdsManager/ no FS to request in FixedUpdate, already loaded");
                    }
                }
            }
        }
    }
    /// <summary>
    /// Several handlers share the same AdAvailable, AdNotAvailable, RequestFail, AdStarted and
    /// AdFinished events, so every handler sees every format and filters by AdFormat itself.
    /// </summary>
    void OnEnable()
    {
        FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdNotAvailable += OnAdNotAvailable;
        FyberCallback.RequestFail += OnRequestFail;
        FyberCallback.BannerAdClicked += OnBannerAdClicked;
        FyberCallback.BannerAdError += OnBannerAdError;
        FyberCallback.BannerAdLeftApplication += OnBannerAdLeftApplication;

        FyberCallback.AdAvailable += OnFSAdAvailable;
        FyberCallback.AdNotAvailable += OnFSAdNotAvailable;
        FyberCallback.RequestFail += OnFSRequestFail;

        FyberCallback.AdStarted += OnFSAdStarted;
        FyberCallback.AdFinished += OnFSAdFinished;

        FyberCallback.AdAvailable += OnRWAdAvailable;
        FyberCallback.AdNotAvailable += OnRWAdNotAvailable;
        FyberCallback.RequestFail += OnRWRequestFail;

        FyberCallback.AdStarted += OnRWAdStarted;
        FyberCallback.AdFinished += OnRWAdFinished;

        FyberCallback.AdAvailable += OnOWAdAvailable;
        FyberCallback.AdNotAvailable += OnOWAdNotAvailable;
        FyberCallback.RequestFail += OnOWRequestFail;

        FyberCallback.AdStarted += OnOWAdStarted;
        FyberCallback.AdFinished += OnOWAdFinished;

        FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
        FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
    }
    /// <summary>
    /// Must mirror OnEnable exactly, or a disable followed by an enable would attach each handler
    /// twice.
    /// </summary>
    void OnDisable()
    {
        FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
        FyberCallback.AdAvailable -= OnAdAvailable;
        FyberCallback.AdNotAvailable -= OnAdNotAvailable;
        FyberCallback.RequestFail -= OnRequestFail;
        FyberCallback.BannerAdClicked -= OnBannerAdClicked;
        FyberCallback.BannerAdError -= OnBannerAdError;
        FyberCallback.BannerAdLeftApplication -= OnBannerAdLeftApplication;

        FyberCallback.AdAvailable -= OnFSAdAvailable;
        FyberCallback.AdNotAvailable -= OnFSAdNotAvailable;
        FyberCallback.RequestFail -= OnFSRequestFail;

        FyberCallback.AdStarted -= OnFSAdStarted;
        FyberCallback.AdFinished -= OnFSAdFinished;

        FyberCallback.AdAvailable -= OnRWAdAvailable;
        FyberCallback.AdNotAvailable -= OnRWAdNotAvailable;
        FyberCallback.RequestFail -= OnRWRequestFail;

        FyberCallback.AdStarted -= OnRWAdStarted;
        FyberCallback.AdFinished -= OnRWAdFinished;

        FyberCallback.AdAvailable -= OnOWAdAvailable;
        FyberCallback.AdNotAvailable -= OnOWAdNotAvailable;
        FyberCallback.RequestFail -= OnOWRequestFail;

        FyberCallback.AdStarted -= OnOWAdStarted;
        FyberCallback.AdFinished -= OnOWAdFinished;

        FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
        FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;
    }
    /// <summary>
    /// The duplicate check runs before instance is assigned, so only the first object becomes the
    /// persistent manager.
    /// </summary>
    void DontDestroyGO()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
    /// <summary>
    /// The user id is the device's unique identifier; the SDK has to be started before any
    /// Requester is used.
    /// </summary>
    void StartFyberPlugin()
    {
        FyberLogger.EnableLogging(true);
        userId = SystemInfo.deviceUniqueIdentifier;
        Fyber.With(appId)
            .WithUserId(userId)
            .WithSecurityToken(securityToken)
            .Start();
    }
    /// <summary>
    /// Request_VC must run before Request_RW, because Request_RW passes the
    /// virtualCurrencyRequester field, which Request_VC fills.
    /// </summary>
    void Requests()
    {
        Request_Banner();
        Request_FS();
        Request_VC();
        Request_RW();
        Request_OW();
    }
    void RequestNoBanner()
    {
        Request_FS();
        Request_VC();
        Request_RW();
        Request_OW();
    }

    #endregion

    #region ADs Overrides

    public void OnNativeExceptionReceivedFromSDK(string message)
    {
        Debug.Log("OBMENOAdsManager/fyber native exception: " + message);
    }
    /// <summary>
    /// The banner arrives as a plain Ad, so it is cast to BannerAd; setting it lets Update display
    /// it.
    /// </summary>
    private void OnAdAvailable(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.BANNER)
        {
            bannerAd = ad as BannerAd;
        }
    }
    private void OnAdNotAvailable(AdFormat adFormat)
    {
        if (adFormat == FyberPlugin.AdFormat.BANNER)
        {
            bannerAd = null;
        }
    }
    private void OnRequestFail(RequestError error)
    {
        Debug.Log("OBMENOAdsManager/ OnRequestError: " + error.Description);
    }
    /// <summary>
    /// Blocks the interstitial on return, since the click may take the user out of the app.
    /// </summary>
    private void OnBannerAdClicked(BannerAd ad)
    {
        canShowInterstitialAfterPause = false;
        OBMENO_Analytics.Instance.Banner_Clicked();

        Debug.Log("OBMENOAdsManager/ OnBannerAdClicked " + ad.AdFormat);
    }
    private void OnBannerAdError(BannerAd ad, string message)
    {
        Debug.Log("OBMENOAdsManager/ OnBannerAdError " + ad.AdFormat + ", error: " + message);
    }
    private void OnBannerAdLeftApplication(BannerAd ad)
    {
        Debug.Log("OBMENOAdsManager/ OnBannerAdLeftApplication " + ad.AdFormat);
    }
    /// <summary>
    /// Every format reaches this handler, so the format check keeps rewarded or offer wall ads out
    /// of FSAd.
    /// </summary>
    private void OnFSAdAvailable(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.INTERSTITIAL)
        {
            FSAd = ad;
        }
    }
    private void OnFSAdNotAvailable(AdFormat adFormat)
    {
        if (adFormat == FyberPlugin.AdFormat.INTERSTITIAL)
        {
            FSAd = null;
        }
    }
    private void OnFSRequestFail(RequestError error)
    {
        Debug.Log("OBMENOAdsManager/OnRequestError: " + error.Description);
    }
    /// <summary>
    /// Clears the cache and stops the retry timer while the ad plays. The mute and the blocked
    /// resume-interstitial are undone in OnFSAdFinished.
    /// </summary>
    private void OnFSAdStarted(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.INTERSTITIAL)
        {
            Debug.Log("OBMENOAdsManager/ FS starts");
            PauseMusic();

            OBMENO_Analytics.Instance.Interstitial_Impression();
            flagInterstitial = false;
            timerInterstitial = 0;
            FSAd = null;
            canShowInterstitialAfterPause = false;
        }
    }
    /// <summary>
    /// Requests the next interstitial right away, which turns the retry timer back on.
    /// </summary>
    private void OnFSAdFinished(AdResult result)
    {
        if (result.AdFormat == FyberPlugin.AdFormat.INTERSTITIAL)
        {
            Debug.Log("OBMENOAdsManager/ FS closed with result: " + result.Status + " and message: " + result.Message);
            Request_FS();

            ResumeMusic();

            canShowInterstitialAfterPause = true;
        }
    }
    private void OnRWAdAvailable(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.REWARDED_VIDEO)
        {
            RWAd = ad;
        }
    }
    private void OnRWAdNotAvailable(AdFormat adFormat)
    {
        if (adFormat == FyberPlugin.AdFormat.REWARDED_VIDEO)
        {
            RWAd = null;
        }
    }
    private void OnRWRequestFail(RequestError error)
    {
        Debug.Log("OnRequestError: " + error.Description);
    }
    private void OnRWAdStarted(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.REWARDED_VIDEO)
        {
            OBMENO_Analytics.Instance.Reward_Impression();

            RWAd = null;
            flagRW = false;

            PauseMusic();

            canShowInterstitialAfterPause = false;
        }
    }
    /// <summary>
    /// The reward depends only on the exact Message text: "CLOSE_FINISHED" rewards, and any other
    /// text, listed or not, gives no reward. In every case the next video is requested and audio
    /// resumes.
    /// </summary>
    private void OnRWAdFinished(AdResult result)
    {
        if (result.AdFormat == FyberPlugin.AdFormat.REWARDED_VIDEO)
        {
            Debug.Log("Rewarded video closed with result: " + result.Status + " and message: " + result.Message);
            if (result.Message == "CLOSE_FINISHED")
            {
                RewardUser();
                Debug.Log("OBMENOAdsManager/ RW complete Reward user");
            }
            else if (result.Message == "CLOSE_ABORTED")
            {
                Debug.Log("OBMENOAdsManager/ RW closed don't Reward user");
            }
            else if (result.Message == "ERROR")
            {
                Debug.Log("OBMENOAdsManager/ RW error");
            }
            Request_RW();

            ResumeMusic();

            canShowInterstitialAfterPause = true;
        }
    }
    /// <summary>
    /// Logs only; no coins are granted from this response.
    /// </summary>
    public void OnCurrencyResponse(VirtualCurrencyResponse response)
    {

        Debug.Log("OBMENOAdsManager/ Delta of coins: " + response.DeltaOfCoins + ". Transaction ID: " + response.LatestTransactionId + ".\nCurreny ID: " + response.CurrencyId + ". Currency Name: " + response.CurrencyName + ". Is the default currency?: " + response.DefaultCurrency);

    }
    public void OnCurrencyErrorResponse(VirtualCurrencyErrorResponse vcsError)
    {

        Debug.Log("Delta of coins request failed.\nError Type: " + vcsError.Type + "\nError Code: " + vcsError.Code + "\nError Message: " + vcsError.Message);
    }
    private void OnOWAdAvailable(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.OFFER_WALL)
        {
            OWAd = ad;
        }
    }
    private void OnOWAdNotAvailable(AdFormat adFormat)
    {
        if (adFormat == FyberPlugin.AdFormat.OFFER_WALL)
        {
            OWAd = null;
        }
    }
    private void OnOWRequestFail(RequestError error)
    {
        Debug.Log("OnRequestError: " + error.Description);
    }
    /// <summary>
    /// Only stops the retry timer; unlike the other full-screen formats, audio is not paused.
    /// </summary>
    private void OnOWAdStarted(Ad ad)
    {
        if (ad.AdFormat == FyberPlugin.AdFormat.OFFER_WALL)
        {
            OWAd = null;
            flagOW = false;
        }
    }
    /// <summary>
    /// Builds a new currency requester here, not the one from Request_VC, so
    /// NotifyUserOnReward(false) is not applied to it, and then requests the next offer wall.
    /// </summary>
    private void OnOWAdFinished(AdResult result)
    {
        if (result.AdFormat == FyberPlugin.AdFormat.OFFER_WALL)
        {
            Debug.Log("Ofw closed with result: " + result.Status + " and message: " + result.Message);
            VirtualCurrencyRequester.Create().Request();
            Request_OW();
        }
    }

    #endregion

    #region Requesters
    /// <summary>
    /// Request_Banner and Show_Banner return on isNoAds == 1.
    /// </summary>
    public void Request_Banner()
    {
        if (isNoAds == 1)
            return;
        Debug.Log("OBMENOAdsManager/ request Banner");
        BannerRequester.Create().Request();
    }
    public void Show_Banner()
    {
        if (isNoAds == 1)
            return;
        if (bannerAd != null)
            bannerAd.Show();
    }
    /// <summary>
    /// Not gated by isNoAds, so SetNoAds can hide a banner already on screen.
    /// </summary>
    public void Hide_Banner()
    {
        if (bannerAd != null)
            bannerAd.Hide();
    }
    /// <summary>
    /// Zeroing the timer means the next retry comes a full 10 seconds after this request, even when
    /// FixedUpdate made the call.
    /// </summary>
    public void Request_FS()
    {
        if (isNoAds == 1)
            return;
        Debug.Log("OBMENOAdsManager/ request FS");
        InterstitialRequester.Create().Request();
        flagInterstitial = true;
        timerInterstitial = 0;
    }
    /// <summary>
    /// FSAd is cleared as soon as the ad starts, so a second call before OnFSAdStarted cannot start
    /// the same ad twice.
    /// </summary>
    public void Show_FS()
    {
        if (isNoAds == 1)
            return;
        if (FSAd != null)
        {
            FSAd.Start();
            FSAd = null;
        }
    }
    public void Request_RW()
    {
        Debug.Log("OBMENOAdsManager/ request RW");
        // Passes the requester built in Request_VC; the reward is handled by RewardUser, because
        // NotifyUserOnReward(false) turns off the SDK's own reward message.
        RewardedVideoRequester.Create().WithVirtualCurrencyRequester(virtualCurrencyRequester).Request();
        // The retry loop stays on until OnRWAdStarted clears it, even after the video has loaded.
        flagRW = true;
        timerRW = 0;
    }
    /// <summary>
    /// Unlike Show_FS, this runs even when ads are turned off.
    /// </summary>
    public void Show_RW()
    {
        if (RWAd != null)
        {
            RWAd.Start();
            RWAd = null;
        }
    }



    /// <summary>
    /// Only builds and stores the requester with reward notices turned off; the request itself goes
    /// out with the rewarded video request.
    /// </summary>
    private void Request_VC()
    {
        Debug.Log("OBMENOAdsManager/ request VIRTUAL CURRENCY");
        virtualCurrencyRequester = VirtualCurrencyRequester.Create()
            .NotifyUserOnReward(false);
    }

    private void Request_OW()
    {
        Debug.Log("OBMENOAdsManager/ request OW");
        // shouldCloseOfferwall is true and is not changed here, so the offer wall is asked to
        // close when it redirects.
        OfferWallRequester.Create().CloseOnRedirect(shouldCloseOfferwall).Request();
        flagOW = true;
        timerOW = 0;
    }
    public void Show_OW()
    {
        if (OWAd != null)
        {
            OWAd.Start();
            OWAd = null;
        }
    }
    #endregion

    /// <summary>
    /// Stores the flag under the same key and secret that Awake reads, so it lasts across launches.
    /// Rewarded video and offer wall keep working.
    /// </summary>
    void SetNoAds()
    {
        isNoAds = 1;
        SecurePlayerPrefs.SetInt("noA", 1, "YOUR_PREFS_KEY");

        Hide_Banner();
        FSAd = null;
        flagInterstitial = false;
        timerInterstitial = 0;
    }

    /// <summary>
    /// If the dialog at index LifeFull is active, the reward goes to ClickWatchVideo, otherwise to
    /// ClickFree. SendMessage calls the method by name on AllDialogs' GameObject.
    /// </summary>
    void RewardUser()
    {
        if (AllDialogs.instance.dialogs[(int)DialogType.LifeFull].activeSelf)
            AllDialogs.instance.SendMessage("ClickWatchVideo");
        else
            AllDialogs.instance.SendMessage("ClickFree");
    }

    /// <summary>
    /// AudioListener.pause stops all game audio, not just music, until ResumeMusic.
    /// </summary>
    void PauseMusic()
    {
        AudioListener.pause = true;
    }
    void ResumeMusic()
    {
        AudioListener.pause = false;
    }

    /// <summary>
    /// Runs only on resume (pauseStatus false). For example, after a banner click the flag is
    /// false, so no interstitial shows on return, and it is then set to true for the next resume.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus) 
        {
            if (canShowInterstitialAfterPause)
            {
                Show_FS();
            }
            canShowInterstitialAfterPause = true;
        }
    }

    /// <summary>
    /// Lets other code skip the interstitial on the next resume only, since OnApplicationPause
    /// restores the flag afterwards.
    /// </summary>
    public void SetCanShowFSFalse()
    {
        canShowInterstitialAfterPause = false;
    }
  
}
