/*
 * String keys recording whether a vehicle is assigned and whether the pre and post checklists are
 * complete and signed.
 */
namespace fenrator.Constants
{
    public static class EmptyTripListSettingKey
    {
        public static string HasAssignedVehicleKey = "HasAssignedVehicle";
        public static string PreChecklistCompleteKey = "PreChecklistComplete";
        public static string PostChecklistCompleteKey = "PostChecklistComplete";
        public static string PreChecklistSignedKey = "PreChecklistSigned";
        public static string PostChecklistSignedKey = "PostChecklistSigned";
    }
}
