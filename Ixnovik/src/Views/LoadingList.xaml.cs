/*
 * Puts an inner list control named Items inside a StackLayout and exposes its list settings as
 * bindable properties. Each BindableProperty has a static change callback that assigns the new
 * value to the matching CLR property. That property's setter writes straight to Items, so values
 * from bindings, styles or XAML reach the inner list. The CLR getters read back from Items, not
 * from the bindable property store.
 */
using Ixnovik.Controls;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Ixnovik.Views
{
    public partial class LoadingList : StackLayout
    {
        #region Properties

        /// <summary>
        /// These defaults are null, so a callback runs only once a non-null value is assigned.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(LoadingList), null, propertyChanged: ItemTemplateChanged);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(object), typeof(LoadingList), null, propertyChanged: HeaderChanged);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create("GroupHeaderTemplate", typeof(DataTemplate), typeof(LoadingList), null, propertyChanged: GroupHeaderTemplateChanged);
        /// <summary>
        /// With SeparatorVisibility.Default as the default, Items is left alone until a different
        /// visibility is assigned.
        /// </summary>
        public static readonly BindableProperty SeparatorProperty = BindableProperty.Create("Separator", typeof(SeparatorVisibility), typeof(LoadingList), SeparatorVisibility.Default, propertyChanged: SeparatorChanged);
        /// <summary>
        /// Uses the positional Create overload: TwoWay default binding mode, no validation, and
        /// ItemsSourceChanged as the change callback. With TwoWay, bindings without an explicit
        /// mode also push this property's changes back to their source.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(LoadingList), null, BindingMode.TwoWay, null, ItemsSourceChanged);
        /// <summary>
        /// Both flags default to false, so the callbacks run only when they are switched on.
        /// </summary>
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create("IsGroupingEnabled", typeof(bool), typeof(LoadingList), false, propertyChanged: IsGroupingEnabledChanged);
        public static readonly BindableProperty ShowIndexerProperty = BindableProperty.Create("ShowIndexer", typeof(bool), typeof(LoadingList), false, propertyChanged: OnShowIndexerChanged);
        public static readonly BindableProperty GroupDisplayBindingProperty = BindableProperty.Create("GroupDisplayBinding", typeof(BindingBase), typeof(LoadingList), null, propertyChanged: GroupingDisplayBindingChanged);
        public static readonly BindableProperty GroupShortNameBindingProperty = BindableProperty.Create("GroupShortNameBinding", typeof(BindingBase), typeof(LoadingList), null, propertyChanged: GroupingShortNameBindingChanged);

        /// <summary>
        /// Assigning this wrapper updates only Items. ItemsSourceProperty changes only through
        /// SetValue or a binding, and that change then reaches Items through ItemsSourceChanged.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return Items.ItemsSource; }
            set { Items.ItemsSource = value; }
        }

        public DataTemplate ItemTemplate
        {
            get { return Items.ItemTemplate; }
            set { Items.ItemTemplate = value; }
        }

        public object Header
        {
            get { return Items.Header; }
            set { Items.Header = value; }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return Items.GroupHeaderTemplate; }
            set { Items.GroupHeaderTemplate = value; }
        }

        /// <summary>
        /// Maps to SeparatorVisibility on Items; the name differs from this wrapper's.
        /// </summary>
        public SeparatorVisibility Separator
        {
            get { return Items.SeparatorVisibility; }
            set { Items.SeparatorVisibility = value; }
        }

        public bool IsGroupingEnabled
        {
            get { return Items.IsGroupingEnabled; }
            set { Items.IsGroupingEnabled = value; }
        }

        public bool ShowIndexer
        {
            get { return Items.ShowIndexer; }
            set { Items.ShowIndexer = value; }
        }

        public BindingBase GroupDisplayBinding
        {
            get { return Items.GroupDisplayBinding; }
            set { Items.GroupDisplayBinding = value; }
        }

        public BindingBase GroupShortNameBinding
        {
            get { return Items.GroupShortNameBinding; }
            set { Items.GroupShortNameBinding = value; }
        }

        #endregion

        public LoadingList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callbacks must be static for BindableProperty.Create, so each one casts bindable back to
        /// LoadingList and forwards to the instance wrapper.
        /// </summary>
        static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).ItemsSource = newValue as IEnumerable;
        }

        static void ItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).ItemTemplate = newValue as DataTemplate;
        }

        /// <summary>
        /// Header is typed object, so newValue is forwarded without conversion.
        /// </summary>
        static void HeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).Header = newValue;
        }

        static void GroupHeaderTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).GroupHeaderTemplate = newValue as DataTemplate;
        }

        /// <summary>
        /// Unboxing is valid because the property is typed SeparatorVisibility, a value type, so
        /// newValue cannot be null.
        /// </summary>
        static void SeparatorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).Separator = (SeparatorVisibility)newValue;
        }

        /// <summary>
        /// Same unboxing as Separator; the bool type and false default keep newValue non-null.
        /// </summary>
        static void IsGroupingEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).IsGroupingEnabled = (bool)newValue;
        }

        static void OnShowIndexerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).ShowIndexer = (bool)newValue;
        }

        /// <summary>
        /// A direct cast, unlike the as casts used for templates; a null binding is passed through
        /// as null.
        /// </summary>
        static void GroupingDisplayBindingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).GroupDisplayBinding = (BindingBase)newValue;
        }

        /// <summary>
        /// Same forwarding pattern as GroupDisplayBinding.
        /// </summary>
        static void GroupingShortNameBindingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LoadingList).GroupShortNameBinding = (BindingBase)newValue;
        }
    }
}
