// Stand-in for Xamarin.Forms.Maps: no maps service is here, so the map is a view that keeps its pins and the region
// it shows; a pin raises its click events when the screen taps it (SendMarkerClick, SendInfoWindowClick).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        private Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public class MapSpan
    {
        private const double KmPerDegree = 111.32;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / KmPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    /// <summary>
    /// Empty in this stub; in Xamarin.Forms.Maps these arguments carry HideInfoWindow, which a
    /// click handler sets to keep the info window closed.
    /// </summary>
    public class PinClickedEventArgs : EventArgs
    {
    }

    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;
        public event EventHandler<PinClickedEventArgs> InfoWindowClicked;

        public void SendMarkerClick() => MarkerClicked?.Invoke(this, new PinClickedEventArgs());
        public void SendInfoWindowClick() => InfoWindowClicked?.Invoke(this, new PinClickedEventArgs());
    }

    /// <summary>
    /// Pins come from Pins, or from ItemsSource through ItemTemplate (each made pin gets its item as BindingContext).
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).MakePins());

        private MapSpan visibleRegion;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// VisibleRegion takes the span at once and is null until the first call; in
        /// Xamarin.Forms.Maps the platform map sets it only after it has moved.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

        private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsChanged;
            if (newSource is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsChanged;
            MakePins();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => MakePins();

        /// <summary>
        /// Any change to ItemsSource, to its items or to ItemTemplate rebuilds every pin in this
        /// stub, while Xamarin.Forms.Maps adds, removes or replaces only the pins of the changed
        /// items.
        /// </summary>
        private void MakePins()
        {
            if (ItemTemplate == null)
                return;

            Pins.Clear();
            foreach (var item in ItemsSource ?? new object[0])
            {
                var pin = (Pin)ItemTemplate.SelectDataTemplate(item, this).CreateContent();
                pin.BindingContext = item;
                Pins.Add(pin);
            }
        }
    }
}
