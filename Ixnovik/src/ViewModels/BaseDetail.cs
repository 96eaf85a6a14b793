/*
 * Gives a view model a typed Item, either a new T from the parameterless constructor or the item
 * passed in.
 */
namespace Ixnovik.ViewModels
{
    public abstract class BaseDetail<T> : Base where T : new()
    {
        public T Item
        {
            get;
            protected set;
        }

        public BaseDetail()
            : base()
        {
            Item = new T();
        }

        public BaseDetail(T item)
            : base()
        {
            this.Item = item;
        }
    }
}
