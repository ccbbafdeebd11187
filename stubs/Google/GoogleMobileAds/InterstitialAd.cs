// Stand-in for Google Mobile Ads' interstitial: loads at once without a network, showing only logs.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (loaded)
                Debug.Log("Ad interstitial shown: " + adUnitId);
            loaded = false;
        }
    }
}
