// Stand-in for the Fyber ad SDK (an ad service): no network, only the types and members that the
// game calls. Each request is answered at once, with an ad while Fill is true; an ad stays on
// screen until the caller plays the user who closes it (CloseAd) or clicks the banner (ClickBanner).
using System;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat
    {
        BANNER,
        INTERSTITIAL,
        REWARDED_VIDEO,
        OFFER_WALL
    }

    public enum AdStatus
    {
        OK,
        Error
    }

    public class Fyber
    {
        // The one fixed amount that the network pays for a finished rewarded video or offer wall.
        const int Reward = 10;

        public static bool Fill = true;
        internal static int earned;
        static Ad onScreen;
        static BannerAd banner;
        readonly string appId;
        string userId;

        Fyber(string appId)
        {
            this.appId = appId;
        }

        public static Fyber With(string appId)
        {
            return new Fyber(appId);
        }

        public Fyber WithUserId(string userId)
        {
            this.userId = userId;
            return this;
        }

        // There is no server here to sign requests for.
        public Fyber WithSecurityToken(string securityToken)
        {
            return this;
        }

        public void Start()
        {
            FyberLogger.Log("start " + appId + " for user " + userId);
        }

        internal static void Answer(Ad ad)
        {
            FyberLogger.Log("request " + ad.AdFormat);
            if (Fill)
                FyberCallback.Available(ad);
            else
                FyberCallback.NotAvailable(ad.AdFormat);
        }

        internal static void Show(Ad ad)
        {
            FyberLogger.Log("start " + ad.AdFormat);
            if (ad is BannerAd bannerAd)
            {
                banner = bannerAd;
                return;
            }
            onScreen = ad;
            FyberCallback.Started(ad);
        }

        /// <summary>
        /// The user closes the ad on screen: CLOSE_FINISHED, CLOSE_ABORTED or ERROR.
        /// </summary>
        public static void CloseAd(string message)
        {
            var ad = onScreen;
            if (ad == null)
                return;
            onScreen = null;
            FyberLogger.Log("close " + ad.AdFormat + ": " + message);
            bool finished = message == "CLOSE_FINISHED";
            if (finished && ad.AdFormat != AdFormat.INTERSTITIAL)
                earned += Reward;
            FyberCallback.Finished(new AdResult(ad.AdFormat, message == "ERROR" ? AdStatus.Error : AdStatus.OK, message));
            if (finished && ad.currency != null)
                ad.currency.Request();
        }

        public static void ClickBanner()
        {
            if (banner != null)
                FyberCallback.BannerClicked(banner);
        }
    }

    public static class FyberLogger
    {
        static bool enabled;

        public static void EnableLogging(bool shouldLog)
        {
            enabled = shouldLog;
        }

        internal static void Log(string message)
        {
            if (enabled)
                Debug.Log("Fyber/ " + message);
        }
    }

    public static class FyberCallback
    {
        // NativeError, RequestFail, the banner's error and leave and VirtualCurrencyError come from
        // the network or the device, which this stand-in has not.
#pragma warning disable CS0067
        public static event Action<string> NativeError;
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<RequestError> RequestFail;
        public static event Action<BannerAd> BannerAdClicked;
        public static event Action<BannerAd, string> BannerAdError;
        public static event Action<BannerAd> BannerAdLeftApplication;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;
        public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
        public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;
#pragma warning restore CS0067

        internal static void Available(Ad ad) => AdAvailable?.Invoke(ad);
        internal static void NotAvailable(AdFormat format) => AdNotAvailable?.Invoke(format);
        internal static void BannerClicked(BannerAd ad) => BannerAdClicked?.Invoke(ad);
        internal static void Started(Ad ad) => AdStarted?.Invoke(ad);
        internal static void Finished(AdResult result) => AdFinished?.Invoke(result);
        internal static void CurrencySuccess(VirtualCurrencyResponse response) => VirtualCurrencySuccess?.Invoke(response);
    }

    public class Ad
    {
        internal VirtualCurrencyRequester currency;

        internal Ad(AdFormat format)
        {
            AdFormat = format;
        }

        public AdFormat AdFormat { get; }

        public void Start()
        {
            Fyber.Show(this);
        }
    }

    public class BannerAd : Ad
    {
        internal BannerAd() : base(AdFormat.BANNER)
        {
        }

        // There is no screen here, so the position is not kept.
        public BannerAd DisplayAtBottom()
        {
            return this;
        }

        public void Show()
        {
            FyberLogger.Log("show " + AdFormat);
        }

        public void Hide()
        {
            FyberLogger.Log("hide " + AdFormat);
        }
    }

    public class AdResult
    {
        internal AdResult(AdFormat format, AdStatus status, string message)
        {
            AdFormat = format;
            Status = status;
            Message = message;
        }

        public AdFormat AdFormat { get; }
        public AdStatus Status { get; }
        public string Message { get; }
    }

    public class RequestError
    {
        public string Description { get; internal set; }
    }

    public abstract class Requester<T> where T : Requester<T>, new()
    {
        public static T Create()
        {
            return new T();
        }

        internal abstract Ad NewAd();

        public void Request()
        {
            Fyber.Answer(NewAd());
        }
    }

    public class BannerRequester : Requester<BannerRequester>
    {
        internal override Ad NewAd() => new BannerAd();
    }

    public class InterstitialRequester : Requester<InterstitialRequester>
    {
        internal override Ad NewAd() => new Ad(AdFormat.INTERSTITIAL);
    }

    public class RewardedVideoRequester : Requester<RewardedVideoRequester>
    {
        VirtualCurrencyRequester currency;

        public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester requester)
        {
            currency = requester;
            return this;
        }

        internal override Ad NewAd() => new Ad(AdFormat.REWARDED_VIDEO) { currency = currency };
    }

    public class OfferWallRequester : Requester<OfferWallRequester>
    {
        // No offer here sends the user out of the app, so there is no redirect to close on.
        public OfferWallRequester CloseOnRedirect(bool shouldCloseOnRedirect)
        {
            return this;
        }

        internal override Ad NewAd() => new Ad(AdFormat.OFFER_WALL);
    }

    public class VirtualCurrencyRequester
    {
        bool notifyUser = true;

        public static VirtualCurrencyRequester Create()
        {
            return new VirtualCurrencyRequester();
        }

        public VirtualCurrencyRequester NotifyUserOnReward(bool shouldNotifyUser)
        {
            notifyUser = shouldNotifyUser;
            return this;
        }

        /// <summary>
        /// The delta here is the local sum of finished ads since the last read, given at once; the
        /// real SDK gets it from the network's server.
        /// </summary>
        public void Request()
        {
            int delta = Fyber.earned;
            Fyber.earned = 0;
            if (notifyUser && delta > 0)
                Debug.Log("Fyber/ You earned " + delta + " coins");
            FyberCallback.CurrencySuccess(new VirtualCurrencyResponse(delta, Guid.NewGuid().ToString()));
        }
    }

    public class VirtualCurrencyResponse
    {
        internal VirtualCurrencyResponse(double deltaOfCoins, string latestTransactionId)
        {
            DeltaOfCoins = deltaOfCoins;
            LatestTransactionId = latestTransactionId;
        }

        public double DeltaOfCoins { get; }
        public string LatestTransactionId { get; }
        public string CurrencyId { get; } = "coins";
        public string CurrencyName { get; } = "Coins";
        public bool DefaultCurrency { get; } = true;
    }

    public class VirtualCurrencyErrorResponse
    {
        public string Type { get; internal set; }
        public string Code { get; internal set; }
        public string Message { get; internal set; }
    }
}
