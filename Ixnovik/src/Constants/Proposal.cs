/*
 * Single-letter proposal status codes for open, accepted, denied, canceled and expired.
 */
namespace Ixnovik.Constants
{
    public static class Proposal
    {
        public const string OPEN = "O";
        public const string ACCEPTED = "A";
        public const string DENIED = "D";
        public const string CANCELED = "C";
        public const string EXPIRED = "E";
    }
}
