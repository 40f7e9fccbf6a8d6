/*
 * A tab item whose template can supply a close button named PART_Close. Clicking it raises the
 * CloseTab routed event from the tab, and the event bubbles so that an enclosing control can
 * handle the close.
 */
using System.Windows;
using System.Windows.Controls;

// The CloseableTabItem style is in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace LorreNor.Desktop
{
  public class CloseableTabItem : TabItem
  {
    public static readonly RoutedEvent CloseTabEvent = EventManager.RegisterRoutedEvent(
      "CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));


    static CloseableTabItem()
    {
      // Points the default style key at this type, so the style in Generic.xaml replaces TabItem's
      // own.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseableTabItem),
        new FrameworkPropertyMetadata(typeof(CloseableTabItem)));
    }

    public event RoutedEventHandler CloseTab {
      add => AddHandler(CloseTabEvent, value);
      remove => RemoveHandler(CloseTabEvent, value);
    }

    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      var btn = GetTemplateChild("PART_Close") as Button;
      // With a template that has no PART_Close, no close button is wired.
      if (btn != null) btn.Click += closeButton_Click;
    }

    private void closeButton_Click(object sender, RoutedEventArgs e) {
      RaiseEvent(new RoutedEventArgs(CloseTabEvent, this));
    }
  }
}
