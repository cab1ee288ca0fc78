/*
 * Store listing addresses for the Android and iOS apps, kept as assignable static strings.
 */
namespace fenrator.Constants
{
    public static class AppUrl
    {
        public static string AndroidUrl = "https://play.google.com/store/apps/details?id=com.sytevex.velrevo.mobile&hl=en";
        public static string IosUrl = "https://itunes.apple.com/us/app/velrevo-mobile/id0000000000?mt=8&ign-mpt=uo%3D4";
    }
}
