/*
 * An empty class that holds no data.
 */
namespace Ixnovik.Abstractions.Items
{
    public class LoadingItem
    {
        public LoadingItem()
        {
        }
    }
}
