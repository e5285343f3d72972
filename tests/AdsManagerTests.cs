/*
 * Each test builds the analytics owner and the dialogs in the constructor, then adds the ads
 * manager through Started, which runs just over 10 s of fixed frames. Debug.Log writes to Console,
 * and Console is sent to a StringWriter, so the tests check the manager's behaviour by counting
 * lines in that log. Fyber.Fill, PlayerPrefs, AudioListener.pause and the Fyber statics are static
 * and outlive each test, so the constructor resets some of them and Dispose clears the scene and
 * any ad left on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FyberPlugin;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the manager in the game's scene (the analytics owner, the dialogs with LifeFull closed,
/// the manager) through the engine's and the ad service's stand-ins, and reads their log.
/// </summary>
public class AdsManagerTests : IDisposable
{
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Every GameObject made through Add goes in this list, so Dispose can destroy them, which
    /// takes their components off Player's live list and drops their pending Invokes before the
    /// next test.
    /// </summary>
    readonly List<GameObject> scene = new List<GameObject>();
    readonly AllDialogs allDialogs;

    public AdsManagerTests()
    {
        Console.SetOut(log);
        // PlayerPrefs and Fill are static, so a previous test's coins, no-ads flag or no-fill
        // setting would leak into this test without this reset.
        PlayerPrefs.DeleteAll();
        Fyber.Fill = true;
        Add<OBMENO_Analytics>();
        allDialogs = Add<AllDialogs>();
        allDialogs.dialogs = new[] { new GameObject("LifeFull") };
        LifeFull.SetActive(false);
    }

    public void Dispose()
    {
        scene.ForEach(UnityEngine.Object.Destroy);
        // If no ad is on screen this returns at once; otherwise the ad is cleared with
        // CLOSE_ABORTED, which earns nothing.
        Fyber.CloseAd("CLOSE_ABORTED");
    }

    GameObject LifeFull => allDialogs.dialogs[(int)DialogType.LifeFull];

    T Add<T>() where T : Component, new()
    {
        var gameObject = new GameObject(typeof(T).Name);
        scene.Add(gameObject);
        return gameObject.AddComponent<T>();
    }

    OBMENOAdsManager Started()
    {
        var ads = Add<OBMENOAdsManager>();
        // 10.1 s is Math.Round(10.1 / 0.02) = 505 fixed steps, just past the 10 s mark before
        // which the first test shows nothing is requested.
        Player.Run(10.1f);
        return ads;
    }

    /// <summary>
    /// Split gives one piece more than there are matches, so "a X b X" split on "X" gives 3 pieces
    /// and a count of 2.
    /// </summary>
    int Count(string text) => log.ToString().Split(text).Length - 1;

    void ClearLog() => log.GetStringBuilder().Clear();

    static void Resume()
    {
        Player.Pause(true);
        Player.Pause(false);
    }

    #region Start

    [Fact]
    public void Start_RequestsNothingBefore10sThenHoldsFullScreenAndRewarded()
    {
        var ads = Add<OBMENOAdsManager>();
        // 495 steps reach 9.9 s with no request; the 10 further steps after that reach 10.1 s.
        Player.Run(9.9f);
        Assert.Equal(0, Count("Fyber/ request"));
        Player.Run(0.2f);
        Assert.True(ads.isAvailableFS());
        Assert.True(ads.isAvailableRW());
    }

    [Fact]
    public void Banner_RequestedOnlyOnceTheTutorialFlagIsFalse()
    {
        UnityEngine.Object.Destroy(Started().gameObject);
        Assert.Equal(0, Count("Fyber/ request BANNER"));
        PlayerPrefs.SetInt("firsTimeTutOBMENO", 0);
        Started();
        Assert.Equal(1, Count("Fyber/ request BANNER"));
        Assert.Equal(1, Count("Fyber/ start BANNER"));
    }

    [Fact]
    public void SecondManager_DestroysItselfAndTheFirstStaysInstance()
    {
        var first = Add<OBMENOAdsManager>();
        var second = Add<OBMENOAdsManager>();
        Player.Run(10.1f);
        Assert.Same(first, OBMENOAdsManager.Instance);
        // This uses the stub's ==, which is true for a destroyed object.
        Assert.True(second == null);
        // Exactly one interstitial request shows that only the first manager started requesting.
        Assert.Equal(1, Count("Fyber/ request INTERSTITIAL"));
    }
    #endregion

    #region No ads, retries and resume

    [Fact]
    public void NoAds_HidesBannerDropsFullScreenKeepsRewardedAndIsReadBack()
    {
        PlayerPrefs.SetInt("firsTimeTutOBMENO", 0);
        var ads = Started();
        ClearLog();
        // Player.Call also binds non-public methods, so the message reaches SetNoAds.
        ads.SendMessage("SetNoAds");
        Assert.Equal(1, Count("Fyber/ hide BANNER"));
        Assert.False(ads.isAvailableFS());
        Player.Run(30);
        ads.Show_RW();
        Fyber.CloseAd("CLOSE_FINISHED");
        Assert.Equal(1, Count("Fyber/ start REWARDED_VIDEO"));
        Assert.True(ads.isAvailableRW());

        UnityEngine.Object.Destroy(ads.gameObject);
        // The no-ads flag is read back from PlayerPrefs, which survive the destroyed manager.
        Assert.Equal(1, Started().IsNoAds);
        // The log was cleared before SetNoAds, so this count covers the 30 s run and the second
        // manager's start.
        Assert.Equal(0, Count("INTERSTITIAL"));
        Assert.Equal(0, Count("Fyber/ request BANNER"));
    }

    [Fact]
    public void NoFill_RetriesFullScreenAfter10sRewardedAndOfferWallAfter30s()
    {
        Fyber.Fill = false;
        Started();
        ClearLog();
        // The first failed answer comes at about 10.1 s. At 19.6 s there is still no retry, and at
        // 20.6 s there is one, 10 s later.
        Player.Run(9.5f);
        Assert.Equal(0, Count("Fyber/ request INTERSTITIAL"));
        Player.Run(1);
        Assert.Equal(1, Count("Fyber/ request INTERSTITIAL"));
        // At 39.6 s there is no rewarded or offer wall retry yet; at 40.6 s there is one of each,
        // 30 s after the first failed answer.
        Player.Run(19);
        Assert.Equal(0, Count("Fyber/ request REWARDED_VIDEO"));
        Assert.Equal(0, Count("Fyber/ request OFFER_WALL"));
        Player.Run(1);
        Assert.Equal(1, Count("Fyber/ request REWARDED_VIDEO"));
        Assert.Equal(1, Count("Fyber/ request OFFER_WALL"));
    }

    [Fact]
    public void Resume_ShowsTheHeldFullScreenUnlessSuppressedForThatResume()
    {
        var ads = Started();
        Player.Pause(true);
        Assert.Equal(0, Count("Fyber/ start INTERSTITIAL"));
        Player.Pause(false);
        Assert.Equal(1, Count("Fyber/ start INTERSTITIAL"));
        // The interstitial must leave the screen before the next resume can show one.
        Fyber.CloseAd("CLOSE_FINISHED");
        // This suppresses only the next resume; the resume after it shows an ad again.
        ads.SetCanShowFSFalse();
        Resume();
        Assert.Equal(1, Count("Fyber/ start INTERSTITIAL"));
        Resume();
        Assert.Equal(2, Count("Fyber/ start INTERSTITIAL"));
    }
    #endregion

    #region Analytics, rewards and music

    [Fact]
    public void BannerClickAndAdStarts_ReportTheirEvents()
    {
        PlayerPrefs.SetInt("firsTimeTutOBMENO", 0);
        var ads = Started();
        // ClickBanner fires only once a banner has been started, which needs the tutorial flag at
        // 0.
        Fyber.ClickBanner();
        ads.Show_FS();
        Fyber.CloseAd("CLOSE_FINISHED");
        // The video is left unclosed, so its impression is counted at start.
        ads.Show_RW();
        Assert.Equal(1, Count("Analytics/ Banner_Clicked"));
        Assert.Equal(1, Count("Analytics/ Interstitial_Impression"));
        Assert.Equal(1, Count("Analytics/ Reward_Impression"));
    }

    [Fact]
    public void FinishedVideo_RefillsLivesWhileLifeFullIsOpenElseAddsFreeCoins()
    {
        var ads = Started();
        LifeFull.SetActive(true);
        ads.Show_RW();
        Fyber.CloseAd("CLOSE_FINISHED");
        // 5 is fullLives, given because LifeFull was open; the dialog closes and no coins are
        // added.
        Assert.Equal(5, PlayerPrefs.GetInt("lives"));
        Assert.False(LifeFull.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("coins"));
        ads.Show_RW();
        Fyber.CloseAd("CLOSE_FINISHED");
        // With LifeFull closed, the second video adds freeCoins, which is 10.
        Assert.Equal(10, PlayerPrefs.GetInt("coins"));
        Assert.Equal(2, Count("Delta of coins"));
    }

    [Theory]
    [InlineData("CLOSE_ABORTED")]
    [InlineData("ERROR")]
    public void UnfinishedVideo_GivesNothingAndANewOneIsRequested(string message)
    {
        var ads = Started();
        LifeFull.SetActive(true);
        ads.Show_RW();
        // Neither close message refills lives, adds coins or closes the dialog.
        Fyber.CloseAd(message);
        Assert.True(LifeFull.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("lives"));
        Assert.Equal(0, PlayerPrefs.GetInt("coins"));
        Assert.True(ads.isAvailableRW());
    }

    [Fact]
    public void Audio_PausedWhileFullScreenOrRewardedIsOnScreen()
    {
        var ads = Started();
        ads.Show_FS();
        Assert.True(AudioListener.pause);
        Fyber.CloseAd("CLOSE_FINISHED");
        Assert.False(AudioListener.pause);
        ads.Show_RW();
        Assert.True(AudioListener.pause);
        Fyber.CloseAd("CLOSE_FINISHED");
        Assert.False(AudioListener.pause);
    }
    #endregion

    #region Offer wall

    [Fact]
    public void OfferWall_HeldAfterStartShownAndOnlyItsCloseRequestsCurrencyAndANewWall()
    {
        var ads = Started();
        ads.Show_FS();
        ClearLog();
        Fyber.CloseAd("CLOSE_FINISHED");
        // Closing the interstitial asks for no currency and no new wall.
        Assert.Equal(0, Count("Delta of coins"));
        Assert.Equal(0, Count("Fyber/ request OFFER_WALL"));
        ads.Show_OW();
        Fyber.CloseAd("CLOSE_FINISHED");
        Assert.Equal(1, Count("Fyber/ start OFFER_WALL"));
        Assert.Equal(1, Count("Delta of coins"));
        // The wall's finished close gives exactly one currency response and one new wall request.
        Assert.Equal(1, Count("Fyber/ request OFFER_WALL"));
    }
    #endregion
}
