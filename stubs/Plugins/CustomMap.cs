// Stand-in for TK.CustomMap (a native map control), whose renderers are not rebuilt: plain Xamarin.Forms
// view and model classes holding what the app binds; setting SelectedPin, as a tap on a pin would, runs
// PinSelectedCommand with that pin.
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace TK.CustomMap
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
        public double Meters { get; private set; }

        public static Distance FromMeters(double meters) => new Distance { Meters = meters };
    }

    public class MapSpan
    {
        public Position Center { get; private set; }

        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) =>
            new MapSpan { Center = center, Radius = radius };
    }

    public class TKCustomMapPin
    {
        public Position Position { get; set; }

        public Color DefaultPinColor { get; set; }

        public string ID { get; set; }

        public bool IsCalloutClickable { get; set; }

        public bool ShowCallout { get; set; }

        public ImageSource Image { get; set; }

        public bool IsVisible { get; set; } = true;
    }

    /// <summary>
    /// No renderer draws this view: pins, circles and MapRegion are only stored, whereas the real
    /// control shows them on a native map.
    /// </summary>
    public class TKCustomMap : View
    {
        public static readonly BindableProperty PinsProperty = BindableProperty.Create(nameof(Pins), typeof(IEnumerable), typeof(TKCustomMap));
        public static readonly BindableProperty CirclesProperty = BindableProperty.Create(nameof(Circles), typeof(IEnumerable), typeof(TKCustomMap));
        public static readonly BindableProperty MapRegionProperty = BindableProperty.Create(nameof(MapRegion), typeof(MapSpan), typeof(TKCustomMap));
        public static readonly BindableProperty PinSelectedCommandProperty = BindableProperty.Create(nameof(PinSelectedCommand), typeof(ICommand), typeof(TKCustomMap));
        /// <summary>
        /// Nothing in this stub ever runs MapClickedCommand; the real map runs it when the user
        /// taps the map.
        /// </summary>
        public static readonly BindableProperty MapClickedCommandProperty = BindableProperty.Create(nameof(MapClickedCommand), typeof(ICommand), typeof(TKCustomMap));
        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(nameof(SelectedPin), typeof(TKCustomMapPin), typeof(TKCustomMap),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (map, old, pin) =>
            {
                if (pin != null) ((TKCustomMap)map).PinSelectedCommand?.Execute(pin);
            });

        public IEnumerable Pins { get => (IEnumerable)GetValue(PinsProperty); set => SetValue(PinsProperty, value); }

        public IEnumerable Circles { get => (IEnumerable)GetValue(CirclesProperty); set => SetValue(CirclesProperty, value); }

        public MapSpan MapRegion { get => (MapSpan)GetValue(MapRegionProperty); set => SetValue(MapRegionProperty, value); }

        public TKCustomMapPin SelectedPin { get => (TKCustomMapPin)GetValue(SelectedPinProperty); set => SetValue(SelectedPinProperty, value); }

        public ICommand PinSelectedCommand { get => (ICommand)GetValue(PinSelectedCommandProperty); set => SetValue(PinSelectedCommandProperty, value); }

        public ICommand MapClickedCommand { get => (ICommand)GetValue(MapClickedCommandProperty); set => SetValue(MapClickedCommandProperty, value); }
    }
}

namespace TK.CustomMap.Overlays
{
    public class TKCircle : INotifyPropertyChanged
    {
        private Position _center;
        private double _radius;
        private Color _color;
        private float _strokeWidth;

        public event PropertyChangedEventHandler PropertyChanged;

        public Position Center { get => _center; set => Set(ref _center, value); }

        public double Radius { get => _radius; set => Set(ref _radius, value); }

        public Color Color { get => _color; set => Set(ref _color, value); }

        public float StrokeWidth { get => _strokeWidth; set => Set(ref _strokeWidth, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
