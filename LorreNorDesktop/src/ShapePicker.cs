/*
 * Builds a panel with a bold heading for each category from ShapeManager.Instance, followed by a
 * wrapping row of icon buttons for that category's shapes. A button click stores the shape's name
 * in SelectedShape before raising ShapeSelected, so handlers can read it. Nothing is shown until
 * LoadShapes is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorreNor.Shapes;

namespace LorreNor.Desktop
{
    /// <summary>
    /// The shapes of the ShapeManager by category, each as a button with its icon. A click sets
    /// SelectedShape to the shape's name and raises ShapeSelected.
    /// </summary>
    public class ShapePicker : UserControl
    {
        /// <summary>
        /// The event bubbles, so a parent of the picker can handle it.
        /// </summary>
        public static readonly RoutedEvent ShapeSelectedEvent = EventManager.RegisterRoutedEvent(
            "ShapeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapePicker));

        public event RoutedEventHandler ShapeSelected
        {
            add => AddHandler(ShapeSelectedEvent, value);
            remove => RemoveHandler(ShapeSelectedEvent, value);
        }

        /// <summary>
        /// Stays null until the first button is clicked.
        /// </summary>
        public string SelectedShape { get; private set; }

        /// <summary>
        /// Rebuilds the list from the shapes loaded now.
        /// </summary>
        public void LoadShapes()
        {
            var panel = new StackPanel { Background = Brushes.White };
            ShapeManager shapes = ShapeManager.Instance;
            foreach (string category in shapes.GetCategories())
            {
                panel.Children.Add(new TextBlock { Text = category, FontWeight = FontWeights.Bold, Margin = new Thickness(4, 4, 4, 2) });
                var icons = new WrapPanel { MaxWidth = 200 };
                // Every shape name is checked again for each category. A shape whose category is
                // not listed by GetCategories gets no button.
                foreach (string name in shapes.GetShapeNames())
                {
                    Shape shape = shapes.GetShape(name);
                    if (shape.Category != category)
                        continue;
                    var button = new Button
                    {
                        ToolTip = name,
                        Margin = new Thickness(2),
                        Content = new Image { Width = 20, Height = 20, Source = ImageConverter.FromSKImage(shape.Icon) }
                    };
                    // Each button's handler keeps the name from its own loop pass, so it reports
                    // its own shape.
                    button.Click += (sender, e) =>
                    {
                        SelectedShape = name;
                        RaiseEvent(new RoutedEventArgs(ShapeSelectedEvent, this));
                    };
                    icons.Children.Add(button);
                }
                panel.Children.Add(icons);
            }
            // Replacing Content discards the buttons from any earlier call, so a second call
            // rebuilds the list rather than adding to it.
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
        }
    }
}
