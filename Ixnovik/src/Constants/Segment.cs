/*
 * Single write key, a const compiled into every referencing call site.
 */
namespace Ixnovik.Constants
{
    public abstract class Segment
    {
        public const string WRITE_KEY = "YOUR_SEGMENT_WRITE_KEY";
    }
}
