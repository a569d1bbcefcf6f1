// Stands in for the GoogleMobileAds plugin's AdRequest, AdSize and AdPosition: settings the stand-in ads take and ignore.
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

    public class AdSize
    {
        public static AdSize SmartBanner { get; } = new AdSize();
    }

    public enum AdPosition
    {
        Bottom
    }
}
