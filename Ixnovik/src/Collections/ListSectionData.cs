/*
 * Holds one section's index, item count and starting position; End is one past the section's last
 * item.
 */
namespace Ixnovik.Collections
{
    public class ListSectionData
    {
        public int Index { get; private set; }
        public int Length { get; private set; }
        public int Start { get; private set; }
        public int End { get => Start + Length; }

        public ListSectionData(int index, int length, int start)
        {
            Index = index;
            Length = length;
            Start = start;
        }
    }
}
