using System.Collections.ObjectModel;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace LorreNor.Desktop
{
    /// <summary>
    /// The colours chosen recently in any registered picker, newest first, shared by them all.
    /// </summary>
    static class ColorHistory
    {
        private const int HISTORY_SIZE = 8;

        private static readonly ObservableCollection<Color> _recentColors = new ObservableCollection<Color>();

        public static void RegisterColorPicker(ColorPicker picker)
        {
            picker.RecentColors = _recentColors;
            // A colour counts as chosen once its picker closes.
            picker.Closed += (sender, e) =>
            {
                if (!picker.SelectedColor.HasValue)
                    return;
                _recentColors.Remove(picker.SelectedColor.Value);
                _recentColors.Insert(0, picker.SelectedColor.Value);
                if (_recentColors.Count > HISTORY_SIZE)
                    _recentColors.RemoveAt(HISTORY_SIZE);
            };
        }
    }
}
