/*
 * String keys for the saved auth code, the checklist cache and the remember-me choice.
 */
namespace fenrator.Constants
{
    public static class CodeSettingKey
    {
        public static string AuthCodeKey = "AuthCode";
        public static string ChecklistCacheKey = "ChecklistCache";
        public static string RememberMeCheckedKey = "RememberMeChecked";
    }
}
