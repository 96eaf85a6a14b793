/*
 * A list of item groups that also keeps a separate Sections list; the list-taking constructor adds
 * nothing to the list itself.
 */
using System.Collections.Generic;

namespace Ixnovik.Collections
{
    public class GroupedList : List<ListItemGroup>
    {
        public List<ListItemGroup> Sections { get; private set; } = default!;

        public GroupedList() : base() { }

        public GroupedList(List<ListItemGroup> sections)
        {
            Sections = sections;
        }
    }
}
