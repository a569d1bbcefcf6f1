// Stands in for the ChartboostSDK: an interstitial shows at once and stays on screen until the host calls Chartboost.CloseShown().
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static CBLocation Default { get; } = new CBLocation();
    }

    public static class Chartboost
    {
        public static CBLocation Shown { get; private set; }

        public static event Action<CBLocation> didDisplayInterstitial;
        public static event Action<CBLocation> didCloseInterstitial;

        static Chartboost()
        {
            EngineHost.Resetting += () =>
            {
                Shown = null;
                didDisplayInterstitial = null;
                didCloseInterstitial = null;
            };
        }

        // Ads load at once here, so there is nothing to fetch ahead of showInterstitial.
        public static void cacheInterstitial(CBLocation location)
        {
        }

        public static void showInterstitial(CBLocation location)
        {
            Shown = location;
            didDisplayInterstitial?.Invoke(location);
        }

        public static void CloseShown()
        {
            CBLocation location = Shown;
            if (location == null)
            {
                return;
            }
            Shown = null;
            didCloseInterstitial?.Invoke(location);
        }
    }
}
