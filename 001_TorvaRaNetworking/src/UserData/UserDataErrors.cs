/*
 * Value type tags Int, Float and String (0, 1 and 2), plus error messages for user data loading
 * and migration.
 */
namespace TorvaRa.Networking.UserData
{
    public enum ValueTypes
    {
        Int, Float, String
    }

    public static class UserDataErrors
    {
        public const string FAILED_TO_LOAD_ERROR = "Failed to load user data.";
        public const string MIGRATION_IN_PROGRESS = "Data migration in progress, please try again later.";
    }
}
