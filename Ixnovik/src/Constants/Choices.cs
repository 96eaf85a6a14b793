/*
 * Two outcomes of a choice, numbered 0 and 1 in order.
 */
namespace Ixnovik.Constants
{
    public enum Choices
    {
        Accepted,
        Refused
    }
}
