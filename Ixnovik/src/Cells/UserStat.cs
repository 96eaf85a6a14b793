/*
 * Plain data holder for one user statistic, with no change notifications.
 */
using Xamarin.Forms;
using Ixnovik.Validations.Attributes;

namespace Ixnovik.Cells
{
    public class UserStat
    {
        public string Name { get; set; }
        public string Icon { get; set;}
        public bool IsChampion { get; set; }
        public string Value { get; set; }
    }
}
