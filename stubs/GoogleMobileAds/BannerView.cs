// Stands in for the GoogleMobileAds plugin's BannerView: loads at once, shows when loaded and keeps a visible flag.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        public static readonly List<BannerView> Created = new List<BannerView>();

        static BannerView()
        {
            EngineHost.Resetting += Created.Clear;
        }

        /// <summary>
        /// adUnitId, adSize and position are ignored here, while the plugin's BannerView passes
        /// them to the native ad view.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            Created.Add(this);
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdFailedToLoad;

        public bool Visible { get; private set; }

        public void LoadAd(AdRequest request)
        {
            Visible = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            Visible = true;
        }

        public void Hide()
        {
            Visible = false;
        }
    }
}
