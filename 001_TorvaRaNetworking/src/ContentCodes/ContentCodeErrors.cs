/*
 * Message strings for failed content code redemptions. Because they are const, their text is
 * compiled into each calling assembly, so callers must be rebuilt after an edit.
 */
namespace TorvaRa.Networking.ContentCodes
{
    public static class ContentCodeErrors
    {
        public const string NOT_FOUND = "Unable to locate matching code on server.";
        public const string LIMIT_REACHED = "This code has no more uses remaining.";
        public const string INELIGIBLE = "UserID not eligible to redeem this code.";
        public const string ALREADY_REDEEMED = "This code has already been redeemed.";
    }
}
