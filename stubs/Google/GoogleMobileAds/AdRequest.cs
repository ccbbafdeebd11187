// Stand-in for Google Mobile Ads' ad request: carries nothing, no network is reached.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
