// Stand-ins for the ad services: Unity Ads (UnityEngine.Advertisements) and AdMob
// (GoogleMobileAds.Api). Not rebuilt: ads are always ready and load at once; a rewarded
// video calls back Finished at once unless a test's own call sets another result; banners
// and interstitials only record that they are shown or hidden (an interstitial is closed
// at once, as a player closes it).
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>The result of the next videos; only a test's own call changes it.</summary>
        public static ShowResult NextResult = ShowResult.Finished;
        public static readonly List<string> Shown = new List<string>();

        internal static void Reset() { NextResult = ShowResult.Finished; Shown.Clear(); }

        public static bool isInitialized { get { return true; } }
        public static bool isShowing { get { return false; } }
        public static bool isSupported { get { return true; } }
        public static bool IsReady(string placementId) { return true; }

        public static void Show(string placementId, ShowOptions options)
        {
            Shown.Add(placementId);
            options?.resultCallback?.Invoke(NextResult);
        }
    }
}

namespace GoogleMobileAds.Api
{
#pragma warning disable CS0067 // the scripts subscribe to every event; the stand-in never fails to load nor leaves the app
    public static class AdLog
    {
        public static readonly List<string> Entries = new List<string>();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class AdSize
    {
        readonly string name;
        AdSize(string name) { this.name = name; }
        public static readonly AdSize SmartBanner = new AdSize("SmartBanner");
        public static readonly AdSize MediumRectangle = new AdSize("MediumRectangle");
        public override string ToString() { return name; }
    }

    public enum AdPosition { Bottom }

    public abstract class AdBase
    {
        protected readonly string unitId;
        protected bool loaded;
        protected AdBase(string unitId) { this.unitId = unitId; }
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() { loaded = false; AdLog.Entries.Add(unitId + " destroyed"); }

        protected void Open()
        {
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString() { return GetType().Name + " " + unitId; }
    }

    public class BannerView : AdBase
    {
        public BannerView(string adUnitId, AdSize size, AdPosition position) : base(adUnitId) { }
        public void Show() { AdLog.Entries.Add(unitId + " shown"); }
        public void Hide() { AdLog.Entries.Add(unitId + " hidden"); }
    }

    public class InterstitialAd : AdBase
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }
        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            AdLog.Entries.Add(unitId + " shown");
            loaded = false;
            Open();
        }
    }
}
