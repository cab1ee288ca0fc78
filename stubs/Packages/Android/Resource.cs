// Stand-in for the Resource class that the Android build generates from the app's resources under
// src/Platforms/Android/Resources: ids for exactly the resources the code names.
namespace fenrator
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int RouteLink_Logo = 0x7f080001;
            public const int stat_sys_trip = 0x7f080002;
        }

        public partial class String
        {
            public const int app_name = 0x7f0f0001;
            public const int app_full_name = 0x7f0f0002;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f100001;
        }
    }
}
