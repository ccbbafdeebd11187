/*
 * Keeps one persistent instance that shows bottom banner and full-screen interstitial ads, signs
 * the player in to Google Play Games, and reports or shows leaderboard scores. Awake preloads an
 * interstitial, and every show attempt requests the next one. Static flags record shown ads and
 * sign-in success. A successful sign-in also stores the user name and calls
 * MSFClientController.singleton.OnLoggedInGPS.
 */
using GoogleMobileAds.Api;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class ReklamySkript : MonoBehaviour
{
    public static ReklamySkript instance;
    public BannerView banercek;
    public InterstitialAd interstitial;
    public static bool zobrazenaReklama, zobrazenyBanercek;
    public static string uzivatelskeMeno = string.Empty;
    public static bool aktivovane;
    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("uz existuje instancia");
            Destroy(gameObject);
            return;
        }
        RequestInterstitial();
    }
    public void RequestBanner()
    {

        string idreklamy = "YOUR_BANNER_AD_UNIT_ID";

        banercek = new BannerView(idreklamy, AdSize.Banner, AdPosition.Bottom);
        AdRequest request = new AdRequest.Builder().Build();
        banercek.LoadAd(request);
        banercek.Show();
        zobrazenyBanercek = true;

    }

    public void RequestInterstitial()
    {
        string idreklamy = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        interstitial = new InterstitialAd(idreklamy);
        AdRequest request = new AdRequest.Builder().Build();
        interstitial.LoadAd(request);
        

    }
    public void ZobrazInterstitial()
    {
        Debug.Log("Reklama");
        // An interstitial that has not finished loading is skipped without a message. In both
        // cases a fresh one is requested and replaces the field, so the next call checks the new
        // ad.
        if (interstitial != null && interstitial.IsLoaded())
        {
            zobrazenaReklama = true;
            interstitial.Show();
        }
        RequestInterstitial();
    }

    public void AktivujSluzby()
    {
        PlayGamesPlatform.Activate();
        // On failure a dialog offers Retry, which calls this method again, and Offline, which
        // calls MSFClientController.singleton.GoToStateOffline, so sign-in can be retried any
        // number of times.
        Social.localUser.Authenticate((bool success, string message) =>
        {
            if (success)
            {
                uzivatelskeMeno = Social.localUser.userName;
                aktivovane = true;
                if (MSFClientController.singleton)
                {
                    MSFClientController.singleton.OnLoggedInGPS();
                }

            }
            else
            {
                aktivovane = false;
                Barebones.MasterServer.Msf.Events.Fire(Barebones.MasterServer.Msf.EventNames.ShowDialogBox,Barebones.MasterServer.DialogBoxData.CreateErrorWithCallback("Authentication on google play services failed","Retry",AktivujSluzby,"Offline",MSFClientController.singleton.GoToStateOffline,true));
                Debug.LogError("Authentication failed: "+message);
            }

        }); 
    }
    public void PosliSkore(int skore, int levelIndex)
    {
        Debug.Log("Posli skore edicia[" + levelIndex + "]: " + skore);
        // Only level indexes 1 and 2 map to a leaderboard; any other index is logged as an error
        // and nothing is sent. The report's success flag is ignored.
        if(levelIndex == 1)
        {
            Social.ReportScore(skore, "YOUR_LEADERBOARD_ID_EDICIA_1", (bool success) => { });
        }
        else if(levelIndex == 2)
        {
            Social.ReportScore(skore, "YOUR_LEADERBOARD_ID_EDICIA_2", (bool success) => { });
        }
        else
        {
            Debug.LogError("Chybny level index");
        }
    }
    public void ZobrazSkore()
    {
        Social.ShowLeaderboardUI();
    }
}
