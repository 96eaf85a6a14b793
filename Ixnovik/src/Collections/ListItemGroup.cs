/*
 * A list of items under a title, used as one group of the indexed list; ToString returns the
 * title, and the separator flag starts as true.
 */
using System;
using System.Collections.Generic;

namespace Ixnovik.Collections
{
    public class ListItemGroup : List<Object>
    {
        public String Title { get; set; }
        public bool ShowSeparator { get; set; } = true;

        public ListItemGroup() : base()
        {
        }

        public ListItemGroup(IEnumerable<Object> items) : this()
        {
            AddRange(items);
        }

        public ListItemGroup(String title, IEnumerable<object> items) : this(items)
        {
            Title = title;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
