/*
 * Groups arbitrary items into lettered sections for an indexed list and records where each section
 * starts. Each item's header text, from ToString or from the named property, is cut to its first
 * character with accents removed, upper-cased, or replaced by # when not a letter. Groups keep the
 * order in which their letters first appear, and section positions are computed once, right after
 * grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixnovik.Extensions;

namespace Ixnovik.Collections
{
    public class IndexedList : List<ListItemGroup>
    {
        public string HeaderPropertyName { get; private set; }
        public List<ListSectionData> Sections { get; private set; }

        public IndexedList(IEnumerable<object> items, string headerPropertyName = null)
        {
            HeaderPropertyName = headerPropertyName;

            var groups = items.GroupBy(item => GetGroupHeader(item)).Select(group => new ListItemGroup(group.Key, group));
            AddRange(groups);

            SetupSections();
        }

        /// <summary>
        /// Start is the running total of earlier group sizes: groups of 3 and 2 items give sections
        /// (0, 3, 0) and (1, 2, 3).
        /// </summary>
        private void SetupSections()
        {
            Sections = new List<ListSectionData>();

            var start = 0;
            for (int i = 0; i < Count; i++)
            {
                var length = this[i].Count;
                Sections.Add(new ListSectionData(i, length, start));
                start += length;
            }
        }

        private string GetGroupHeader(object item)
        {
            var header = string.Empty;

            if (string.IsNullOrEmpty(HeaderPropertyName))
            {
                header = item.ToString();
            }
            else
            {
                // A missing property, a null value or an empty header string throws here or in the
                // Substring call below.
                header = item.GetType().GetRuntimeProperty(HeaderPropertyName).GetValue(item).ToString();
            }

            var groupCode = header.Substring(0, 1).RemoveAccents();

            if (!char.IsLetter(groupCode, 0))
            {
                return  "#";
            }

            return groupCode.ToUpper();
        }

        public int GetPositionForSection(int sectionIndex)
        {
            var section = Sections[sectionIndex];
            // Adds one per earlier section plus one more: with groups of 3 and 2, section 1 gives
            // 3 + 1 + 1 = 5. An empty list has no sections, so any index throws.
            return section.Start + section.Index + 1;
        }

        /// <summary>
        /// With groups of 3 and 2, position 4 lies in section 1's range from 3 up to 5 and returns
        /// 1.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            foreach (var item in Sections)
            {
                // A position belongs to the section whose range from Start up to End contains it;
                // positions outside every section fall through to section 0.
                if (item.Start <= position && position < item.End)
                {
                    return item.Index;
                }
            }

            return 0;
        }
    }
}
