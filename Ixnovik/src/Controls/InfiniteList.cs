/*
 * A ListView that holds a load-more command and a CanScroll flag, which is true by default.
 * RaiseOnBottom is the single point where the command is run.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Ixnovik.Controls
{
    /// <summary>
    /// List that asks for more items when it is scrolled to the bottom, while CanScroll is true.
    /// </summary>
    public class InfiniteList : ListView
    {
        public static readonly BindableProperty CanScrollProperty =
            BindableProperty.Create(nameof(CanScroll), typeof(bool), typeof(InfiniteList), true);

        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(InfiniteList), null);

        public bool CanScroll
        {
            get => (bool)GetValue(CanScrollProperty);
            set => SetValue(CanScrollProperty, value);
        }

        public ICommand LoadMoreCommand
        {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }

        /// <summary>
        /// Does nothing when no command is bound or when CanExecute(null) is false. Otherwise it
        /// runs the command with a null parameter. Only the command is checked here; CanScroll is
        /// not read.
        /// </summary>
        public void RaiseOnBottom()
        {
            if (LoadMoreCommand?.CanExecute(null) == true)
            {
                LoadMoreCommand.Execute(null);
            }
        }
    }
}
