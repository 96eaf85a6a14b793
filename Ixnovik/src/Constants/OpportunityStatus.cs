/*
 * Status codes are static readonly, so they cannot serve as switch-case labels.
 */
namespace Ixnovik.Constants
{
    public static class OpportunityStatus
    {
        public static readonly string OPEN = "O";
        public static readonly string CLOSED = "C";
    }
}
