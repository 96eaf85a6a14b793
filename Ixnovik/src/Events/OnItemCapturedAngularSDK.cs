/*
 * Delegate type for handlers of a captured item, receiving ItemSelectedArgs.
 */
namespace Ixnovik.Events
{
    public delegate void OnItemCaptured(object sender, ItemSelectedArgs args);
}
