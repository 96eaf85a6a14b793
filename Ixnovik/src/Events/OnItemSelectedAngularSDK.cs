/*
 * Unlike the other event delegates in these files, handlers return a Task, so callers can await
 * them.
 */
using System.Threading.Tasks;

namespace Ixnovik.Events
{
    public delegate Task OnItemSelected(object sender, ItemSelectedArgs args);
}
