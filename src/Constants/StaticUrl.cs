/*
 * Holds the privacy policy address as a static string; instances carry no state.
 */
namespace fenrator.Constants
{
    public class StaticUrl
    {
        public static string PrivacyPolicyURL = "https://www.velrevo.example/privacypolicy/";

        public StaticUrl()
        {
        }
    }
}
