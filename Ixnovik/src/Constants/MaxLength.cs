/*
 * Length limits; an opportunity name allows at most 150.
 */
namespace Ixnovik.Constants
{
    public class MaxLength
    {
        public const int OPPORTUNITY_NAME = 150;
    }
}
