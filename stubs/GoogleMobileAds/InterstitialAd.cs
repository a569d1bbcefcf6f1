// Stands in for the GoogleMobileAds plugin's InterstitialAd: loads at once; a shown ad stays on screen until the host calls CloseShown().
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        public static InterstitialAd Shown { get; private set; }

        bool _loaded;

        static InterstitialAd()
        {
            EngineHost.Resetting += () => Shown = null;
        }

        public InterstitialAd(string adUnitId)
        {
        }

        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            _loaded = true;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        // An interstitial shows once; it needs a new load to show again.
        public void Show()
        {
            if (!_loaded)
            {
                return;
            }
            _loaded = false;
            Shown = this;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            _loaded = false;
        }

        public static void CloseShown()
        {
            InterstitialAd ad = Shown;
            Shown = null;
            ad?.OnAdClosed?.Invoke(ad, EventArgs.Empty);
        }
    }
}
