/*
 * A menu entry pairing a page name with its label and an id, all fixed at construction.
 */
namespace CustomForms.Core
{
    public class PageMenuItem
    {
        public int Id { get; private set; }
        public string PageName { get; private set; }
        public string Label { get; private set; }

        public PageMenuItem(int id, string pageName, string label)
        {
            PageName = pageName;
            Label = label;
            Id = id;
        }
    }
}
