// Stand-in for the game's backend: the error texts it answers with, as 001's *Errors classes spell them.
namespace GameServer
{
    public static class Errors
    {
        public const string SERVER_EXCEPTION = "An exception occurred whilst processing this request.";
        public const string UNABLE_TO_PARSE_BODY = "Unable to parse request body.";
        public const string BAD_REQUEST_HEADER = "Bad request headers.";
        public const string USER_NOT_FOUND = "Failed to locate user for specified identifier.";
        public const string BAD_REQUEST_DATA = "Request had some invalid data.";

        public static class Config
        {
            public const string NOT_FOUND = "Failed to load config from database.";
        }

        public static class Gift
        {
            public const string NO_GIFTS = "Gift list was empty.";
            public const string NULL_USER_ID = "Request must specify a userId.";
            public const string ONE_OR_MORE_FAILED = "Failed to post one or more of the gifts.";
        }

        public static class ContentCode
        {
            public const string NOT_FOUND = "Unable to locate matching code on server.";
            public const string LIMIT_REACHED = "This code has no more uses remaining.";
            public const string INELIGIBLE = "UserID not eligible to redeem this code.";
            public const string ALREADY_REDEEMED = "This code has already been redeemed.";
        }

        public static class Email
        {
            public const string INVALID_EMAIL = "Invalid email address.";
            public const string EMAIL_NOT_REGISTERED = "Unable to locate email address in database.";
            public const string INVALID_VERIFICATION = "Provided verification code does not match required value.";
        }

        public static class Support
        {
            public const string EMAIL_FAILED = "Failed to reach provided email address.";
            public const string TOO_MANY_TICKETS = "Open support ticket limit reached.";
            public const string EMAIL_NOT_SENT = "Unable to send email.";
        }

        public static class Leaderboard
        {
            public const string NOT_FOUND = "Unable to locate leaderboard with that ID";
            public const string NOT_ACTIVE = "Leaderboard no longer active.";
            public const string TEAM_LEADERBOARD = "Leaderboard is marked as a team leaderboard submit scores using SubmitTeamLeaderboardScore instead.";
            public const string EVENT_NOT_ACTIVE = "Unable to post leaderboard score, associated event is no longer active.";
        }

        public static class Team
        {
            public const string ALREADY_IN_TEAM = "User already in a team.";
            public const string NOT_IN_TEAM = "You must be in a team to do that.";
            public const string TEAM_FULL = "Team already full.";
            public const string TEAM_NOT_FOUND = "Team not found.";
            public const string BAD_TEAM_NAME = "That team name is not allowed.";
            public const string DEAD_TEAM = "This team is dead";
            public const string NEED_A_LEADER = "Team must always have a leader.";
            public const string MEMBER_NOT_FOUND = "Team member not found.";
            public const string INSUFFICIENT_ROLE = "Your team role does not allow you to perform this action.";
            public const string NOT_MODIFIED = "No change required, object is already in requested state.";
            public const string USER_BANNED = "User is banned from this team";
            public const string USER_PENDING = "User is has requested to join, pending leader confirmation";
        }

        public static class UserData
        {
            public const string FAILED_TO_LOAD_ERROR = "Failed to load user data.";
        }

        public static class UserFiles
        {
            public const string LIMIT_REACHED = "User allowance for file uploads reached, delete files before uploading more.";
            public const string FILE_NOT_FOUND = "Unable to locate requested file.";
            public const string FAILED_TO_UPLOAD = "Failed to upload file to server.";
            public const string FILE_ALREADY_EXISTS = "File already exists, delete first or upload with UploadMode.ReplaceExisting.";
        }

        public static class Bundle
        {
            public const string NO_MANIFEST = "Unable to find appropriate manifest for requested version.";
        }
    }
}
