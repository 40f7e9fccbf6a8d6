/*
 * Holds the lookup tables behind the editor's menus and combo boxes, each mapping a UI item to the
 * value it stands for. Callers add the keys to a menu with PopulateSubmenu or PopulateCombobox,
 * read the value back by looking up the clicked item, and mark the item for a current value with
 * CheckMenuItem or SelectComboboxItem. The icon tables are built on first read and then cached,
 * while Themes is rebuilt from disk whenever InvalidateThemesList is set.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorreNor.Document;
using LorreNor.Shapes;
using LorreNor.Common;
using LorreNor.Desktop.Properties;

namespace LorreNor.Desktop
{
    class MenuTables
    {
        /// <summary>
        /// Maps each checkable connection menu item to the style type it stands for; the type
        /// itself is stored, not an instance.
        /// </summary>
        public Dictionary<MenuItem, Type> ConnectionStyles = new Dictionary<MenuItem, Type>() { { new MenuItem() { Header = "Straight", IsCheckable = true }, typeof(StraightConnectionStyle) } , { new MenuItem() { Header = "Dashed", IsCheckable = true }, typeof(DashedConnectionStyle) }, { new MenuItem() { Header = "Smooth", IsCheckable = true }, typeof(SmoothConnectionStyle) }, { new MenuItem() { Header = "Trunk", IsCheckable = true }, typeof(TrunkConnectionStyle) } };

        /// <summary>
        /// Each value is the point size in the header times 4/3, e.g. 3 pt gives 4 and 6 pt gives
        /// 8.
        /// </summary>
        public Dictionary<MenuItem, float> ConnectionThickness = new Dictionary<MenuItem, float>()
        {
            { new MenuItem() { Header = "½ pt"}, 0.66F },
            { new MenuItem() { Header = "1 pt"}, 1.33F },
            { new MenuItem() { Header = "2 pt"}, 2.66F },
            { new MenuItem() { Header = "3 pt"}, 4F },
            { new MenuItem() { Header = "4 pt"}, 5.33F },
            { new MenuItem() { Header = "6 pt"}, 8F },
            { new MenuItem() { Header = "8 pt"}, 10.66F },
            { new MenuItem() { Header = "10 pt"}, 13.33F }
        };
        
        /// <summary>
        /// Width and height pairs, with each landscape entry swapping its portrait pair. Each
        /// size's long side equals the next larger size's short side, e.g. A5 is 2480 tall and A4
        /// is 2480 wide. None uses the parameterless guide.
        /// </summary>
        public Dictionary<MenuItem, DocumentGuide> PageGuides = new Dictionary<MenuItem, DocumentGuide>() { { new MenuItem() { Header = "None", IsCheckable = true}, new DocumentGuide() }, { new MenuItem() { Header = "A5 Portrait", IsCheckable = true}, new DocumentGuide(1748, 2480) }, { new MenuItem() { Header = "A5 Landscape", IsCheckable = true}, new DocumentGuide(2480, 1748) }, { new MenuItem() { Header = "A4 Portrait", IsCheckable = true}, new DocumentGuide(2480, 3508) }, { new MenuItem() { Header = "A4 Landscape", IsCheckable = true}, new DocumentGuide(3508, 2480) }, { new MenuItem() { Header = "A3 Portrait", IsCheckable = true}, new DocumentGuide(3508, 4960) }, { new MenuItem() { Header = "A3 Landscape", IsCheckable = true}, new DocumentGuide(4960, 3508) }, { new MenuItem() { Header = "A2 Portrait", IsCheckable = true}, new DocumentGuide(4960, 7016) }, { new MenuItem() { Header = "A2 Landscape", IsCheckable = true}, new DocumentGuide(7016, 4960) }, { new MenuItem() { Header = "A1 Portrait", IsCheckable = true}, new DocumentGuide(7016, 9933) }, { new MenuItem() { Header = "A1 Landscape", IsCheckable = true}, new DocumentGuide(9933, 7016) } };

        /// <summary>
        /// Filled on the first read of BubbleFillStyles and reused after that, so the same
        /// ComboBoxItem objects come back on every call.
        /// </summary>
        Dictionary<ComboBoxItem, FillStyle> _bubbleFillStyles;
        public Dictionary<ComboBoxItem, FillStyle> BubbleFillStyles
        {
            get
            {
                if (_bubbleFillStyles == null)
                {
                    _bubbleFillStyles = new Dictionary<ComboBoxItem, FillStyle>();

                    // Every fill icon is drawn in the same dark gray at 25 by 16, so the items
                    // differ only by fill pattern.
                    var color = SKColors.DarkGray;
                    var stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(FillStyleTable.GetIcon(FillStyle.Solid, color, 25, 16)) });
                    _bubbleFillStyles.Add(new ComboBoxItem() { Content = stackPanel }, FillStyle.Solid);
                    
                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(FillStyleTable.GetIcon(FillStyle.RadialGradientLight, color, 25, 16)) });
                    _bubbleFillStyles.Add(new ComboBoxItem() { Content = stackPanel }, FillStyle.RadialGradientLight);

                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(FillStyleTable.GetIcon(FillStyle.RadialGradientDark, color, 25, 16)) });
                    _bubbleFillStyles.Add(new ComboBoxItem() { Content = stackPanel }, FillStyle.RadialGradientDark);

                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(FillStyleTable.GetIcon(FillStyle.LinearGradientLight, color, 25, 16)) });
                    _bubbleFillStyles.Add(new ComboBoxItem() { Content = stackPanel }, FillStyle.LinearGradientLight);

                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(FillStyleTable.GetIcon(FillStyle.LinearGradientDark, color, 25, 16)) });
                    _bubbleFillStyles.Add(new ComboBoxItem() { Content = stackPanel }, FillStyle.LinearGradientDark);
                }
                return _bubbleFillStyles;
            }
        }

        Dictionary<ComboBoxItem, BorderStyle> _bubbleBorderStyles;
        public Dictionary<ComboBoxItem, BorderStyle> BubbleBorderStyles
        {
            get
            {
                if (_bubbleBorderStyles == null)
                {
                    _bubbleBorderStyles = new Dictionary<ComboBoxItem, BorderStyle>();

                    var stackPanel = new WrapPanel();
                    // Every border style icon uses thickness 3 at 60 by 16, so only the line
                    // pattern differs between items.
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(BorderStyleTable.GetIcon(BorderStyle.Solid, 3, 60, 16)) });
                    _bubbleBorderStyles.Add(new ComboBoxItem() { Content = stackPanel }, BorderStyle.Solid);

                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(BorderStyleTable.GetIcon(BorderStyle.Dashed, 3, 60, 16)) });
                    _bubbleBorderStyles.Add(new ComboBoxItem() { Content = stackPanel }, BorderStyle.Dashed);

                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(BorderStyleTable.GetIcon(BorderStyle.Dotted, 3, 60, 16)) });
                    _bubbleBorderStyles.Add(new ComboBoxItem() { Content = stackPanel }, BorderStyle.Dotted);

                    stackPanel = new WrapPanel();
                    stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(BorderStyleTable.GetIcon(BorderStyle.Fuzzy, 3, 60, 16)) });
                    _bubbleBorderStyles.Add(new ComboBoxItem() { Content = stackPanel }, BorderStyle.Fuzzy);
                }
                return _bubbleBorderStyles;
            }
        }

        Dictionary<ComboBoxItem, float> _bubbleBorderThickness;
        public Dictionary<ComboBoxItem, float> BubbleBorderThickness
        {
            get
            {
                if (_bubbleBorderThickness == null)
                {
                    _bubbleBorderThickness = new Dictionary<ComboBoxItem, float>();

                    // Each size becomes one item showing the number in a 20-wide text block next
                    // to a solid 60 by 16 border icon of that thickness. 0 is included, and 9, 11
                    // and 13 are not.
                    float[] sizes = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 10, 12, 14 };
                    foreach(var size in sizes)
                    {
                        var stackPanel = new WrapPanel();
                        stackPanel.Children.Add(new TextBlock() { Text = size.ToString(), Width = 20, Height = 16, FontSize = 12 });
                        stackPanel.Children.Add(new Image() { Source = ImageConverter.FromSKBitmap(BorderStyleTable.GetIcon(BorderStyle.Solid, size, 60, 16)) });
                        _bubbleBorderThickness.Add(new ComboBoxItem() { Content = stackPanel }, size);
                    }
                }
                return _bubbleBorderThickness;
            }
        }

        /// <summary>
        /// Each value is the percentage in its label divided by 100, e.g. 125% gives 1.25.
        /// </summary>
        public Dictionary<ComboBoxItem, float> ZoomOptions = new Dictionary<ComboBoxItem, float>() { { new ComboBoxItem() { Content = "25%"}, 0.25F }, { new ComboBoxItem() { Content = "50%"}, 0.50F }, { new ComboBoxItem() { Content = "75%"}, 0.75F }, { new ComboBoxItem() { Content = "100%"}, 1.00F }, { new ComboBoxItem() { Content = "125%"}, 1.25F }, { new ComboBoxItem() { Content = "150%"}, 1.50F }, { new ComboBoxItem() { Content = "175%"}, 1.75F }, { new ComboBoxItem() { Content = "200%"}, 2.00F }, { new ComboBoxItem() { Content = "250%"}, 2.50F }, { new ComboBoxItem() { Content = "300%"}, 3.00F } };

        Dictionary<MenuItem, Theme> _themes;
        /// <summary>
        /// Setting this makes the next read of Themes rebuild the list; the getter clears it again
        /// after rebuilding.
        /// </summary>
        public bool InvalidateThemesList { get; set; }
        public Dictionary<MenuItem, Theme> Themes
        {
            get
            {
                
                // A rebuild makes new MenuItem objects, so items and click handlers added to a
                // menu earlier do not belong to the new dictionary, and the menu must be filled
                // again.
                if (_themes == null || InvalidateThemesList)
                {
                    _themes = new Dictionary<MenuItem, Theme>();
                    _themes.Clear();

                    // User themes are loaded first, then global themes are appended to the same
                    // list; each theme's icon becomes its item's icon.
                    var themes = Theme.LoadFromDirectory(DataStorage.UserThemesDirectory);
                    themes.AddRange(Theme.LoadFromDirectory(DataStorage.GlobalThemesDirectory));
                        
                    foreach (var theme in themes)
                    {
                        var image = new Image();
                        image.Source = ImageConverter.FromSKImage(theme.Icon);
                        
                        _themes.Add(new MenuItem() { Header = theme.Name, Icon = image }, theme);
                    }

                    InvalidateThemesList = false;
                }
                return _themes;
            }
        }
        /// <summary>
        /// Checks every item whose value Equals item and unchecks the rest, so two entries with
        /// equal values would both end up checked. A null value in the dictionary throws on the
        /// Equals call.
        /// </summary>
        public static void CheckMenuItem<T>(Dictionary<MenuItem, T> dictionary, T item)
        {
            foreach (var menuItem in dictionary.Keys)
            {
                // menuItem comes from Keys, so the lookup always finds a value.
                dictionary.TryGetValue(menuItem, out T value);
                if (value.Equals(item))
                {
                    menuItem.IsChecked = true;
                }
                else
                {
                    menuItem.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Selects only the first item whose value matches; if none matches, the combo box keeps
        /// its current selection.
        /// </summary>
        public static void SelectComboboxItem<T>(Dictionary<ComboBoxItem, T> dictionary, ComboBox menu, T item)
        {
            foreach (var menuItem in dictionary.Keys)
            {
                dictionary.TryGetValue(menuItem, out T value);
                if (value.Equals(item))
                {
                    menu.SelectedItem = menuItem;
                    break;
                }
            }
        }
        /// <summary>
        /// Attaches handler to each item's Selected event before adding it, so the handler gets the
        /// ComboBoxItem as sender for a lookup in the same dictionary.
        /// </summary>
        public static void PopulateCombobox<T>(Dictionary<ComboBoxItem, T> dictionary, ComboBox menu, RoutedEventHandler handler)
        {
            foreach (var menuItem in dictionary.Keys)
            {
                menuItem.Selected += handler;
                menu.Items.Add(menuItem);
            }
        }
        /// <summary>
        /// Works like PopulateCombobox but hooks Click, which a menu item raises when it is chosen.
        /// </summary>
        public static void PopulateSubmenu<T>(Dictionary<MenuItem, T> dictionary, ItemsControl menu, RoutedEventHandler handler)
        {
            foreach (var menuItem in dictionary.Keys)
            {
                menuItem.Click += handler;
                menu.Items.Add(menuItem);
            }
        }
    }
}
