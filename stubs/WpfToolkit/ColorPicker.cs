// Stand-in for the ColorPicker of Extended.Wpf.Toolkit, which is not served here. A button showing
// the selected colour; clicking it, or setting IsOpen, opens a popup of colour swatches (the
// recent colours first). Picking a swatch sets SelectedColor and closes the popup, which raises
// Closed.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// This stub derives from Button, while the toolkit's ColorPicker is a Control with its own
    /// template.
    /// </summary>
    public class ColorPicker : Button
    {
        private static readonly Color[] STANDARD_COLORS =
        {
            Colors.White, Colors.Silver, Colors.Gray, Colors.Black, Colors.Red, Colors.Maroon,
            Colors.Orange, Colors.Yellow, Colors.Olive, Colors.Lime, Colors.Green, Colors.Aqua,
            Colors.Teal, Colors.Blue, Colors.Navy, Colors.Fuchsia, Colors.Purple, Colors.Brown,
            Colors.LightBlue, Colors.LightGreen, Colors.Pink, Colors.Beige, Colors.SkyBlue, Colors.Gold
        };

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
            "Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        private readonly Popup _popup = new Popup { StaysOpen = false };

        public ColorPicker()
        {
            _popup.Closed += (sender, e) => RaiseEvent(new RoutedEventArgs(ClosedEvent, this));
        }

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        public event RoutedEventHandler Closed
        {
            add => AddHandler(ClosedEvent, value);
            remove => RemoveHandler(ClosedEvent, value);
        }

        /// <summary>
        /// Colours shown ahead of the standard ones; pickers may share one collection.
        /// </summary>
        public ObservableCollection<Color> RecentColors { get; set; } = new ObservableCollection<Color>();

        /// <summary>
        /// A picker outside the visual tree opens its popup at the mouse.
        /// </summary>
        public bool IsOpen
        {
            get => _popup.IsOpen;
            // Here IsOpen is a plain property over the popup, unlike the toolkit, where it is a
            // dependency property that can be bound.
            set
            {
                if (value)
                {
                    _popup.Child = CreateSwatches();
                    _popup.PlacementTarget = IsVisible ? this : null;
                    _popup.Placement = IsVisible ? PlacementMode.Bottom : PlacementMode.MousePoint;
                }
                _popup.IsOpen = value;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsOpen = true;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            if (e.NewValue is Color color)
                picker.Background = new SolidColorBrush(color);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        private UIElement CreateSwatches()
        {
            var panel = new WrapPanel { Width = 8 * 22, Background = Brushes.White };
            foreach (Color color in RecentColors.Concat(STANDARD_COLORS.Except(RecentColors)))
            {
                var swatch = new Button { Width = 20, Height = 20, Margin = new Thickness(1), Background = new SolidColorBrush(color), ToolTip = color.ToString() };
                swatch.Click += (sender, e) =>
                {
                    SelectedColor = color;
                    IsOpen = false;
                };
                panel.Children.Add(swatch);
            }
            return new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
        }
    }
}
