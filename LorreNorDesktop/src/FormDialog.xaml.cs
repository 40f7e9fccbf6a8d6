/*
 * Builds a window of input controls at run time from a template and writes the entered values back
 * into that same template. The constructor walks FieldNames, picks a control by the matching
 * FieldTypes code, seeds it from FieldValues when a value exists at that index, and keeps it in
 * _fields. OK clears FieldValues and refills it in field order from those controls before setting
 * DialogResult, so callers read the results from the template object they passed in.
 */
using System;
using System.Windows;
using LorreNor.Common;
using LorreNor.Document;
using LorreNor.Desktop.Properties;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Interaction logic for FormDialog.xaml
    /// </summary>
    public partial class FormDialog : Window
    {
        /// <summary>
        /// Holds three parallel lists, where entry i of FieldTypes and FieldValues belongs to entry
        /// i of FieldNames. FieldTypes needs at least as many entries as FieldNames. FieldValues
        /// may be shorter, and a field without a value starts empty or unchecked.
        /// </summary>
        public class FormDialogTemplate
        {
            public List<string> FieldNames = new List<string>();
            public List<int> FieldTypes = new List<int>();
            public List<object> FieldValues = new List<object>();
            public String Title = "";
            /// <summary>
            /// Type codes compared against FieldTypes entries; a label shows its name as wrapped
            /// text instead of beside an input.
            /// </summary>
            public static int TYPE_TEXT = 0;
            public static int TYPE_PASSWORD = 1;
            public static int TYPE_LABEL = 2;
            public static int TYPE_CHECKBOX = 3;
            public FormDialogTemplate() { }
        }
        FormDialogTemplate _template;
        UIElement[] _fields;
        public FormDialog(FormDialogTemplate template)
        {
            _template = template;
            InitializeComponent();

            // One slot per field in the same order, so OnOKClick reads the controls back in the
            // order the values were given.
            _fields = new UIElement[_template.FieldNames.Count];
            for (int i = 0 ; i < _template.FieldNames.Count ; i++)
            {
                StackPanel sp = new StackPanel();

                if (_template.FieldTypes.ElementAt(i) == FormDialogTemplate.TYPE_TEXT)
                {
                    Label lbl = new Label();
                    lbl.Content = _template.FieldNames.ElementAt(i);
                    sp.Children.Add(lbl);

                    var textBox = new TextBox();
                    if (_template.FieldValues.Count > i)
                    {
                        // A value that is not a string becomes null here, which leaves the box
                        // empty.
                        textBox.Text = _template.FieldValues[i] as string;
                    }
                    textBox.Padding = new Thickness(3);
                    _fields[i] = textBox;
                    sp.Children.Add(textBox);
                }
                else
                if (_template.FieldTypes.ElementAt(i) == FormDialogTemplate.TYPE_PASSWORD)
                {
                    Label lbl = new Label();
                    lbl.Content = _template.FieldNames.ElementAt(i);
                    sp.Children.Add(lbl);

                    // Password boxes are never filled from FieldValues, so they always open empty.
                    var passwordBox = new PasswordBox();
                    passwordBox.Padding = new Thickness(3);
                    _fields[i] = passwordBox;
                    sp.Children.Add(passwordBox);
                }
                else
                if (_template.FieldTypes.ElementAt(i) == FormDialogTemplate.TYPE_LABEL)
                {
                    var textBlock = new TextBlock();
                    textBlock.TextWrapping = TextWrapping.Wrap;
                    textBlock.Text = _template.FieldNames.ElementAt(i);
                    textBlock.Padding = new Thickness(3);
                    _fields[i] = textBlock;
                    sp.Children.Add(textBlock);
                }
                else
                if (_template.FieldTypes.ElementAt(i) == FormDialogTemplate.TYPE_CHECKBOX)
                {
                    var cb = new CheckBox();
                    cb.Content = _template.FieldNames.ElementAt(i);
                    cb.Padding = new Thickness(3);
                    if (_template.FieldValues.Count > i)
                    {
                        // The cast requires a bool at this index; any other value throws.
                        cb.IsChecked = (bool)_template.FieldValues[i];
                    }
                    _fields[i] = cb;
                    sp.Children.Add(cb);
                }
            
                container.Children.Add(sp);
            }
            this.Title = _template.Title;
        }
        void OnOKClick(object sender, RoutedEventArgs e)
        {
            _template.FieldValues.Clear();
            foreach (UIElement field in _fields)
            {
                if (field is TextBox)
                {
                    var tb = field as TextBox;
                    _template.FieldValues.Add(tb.Text);
                }
                else
                if (field is PasswordBox)
                {
                    var pb = field as PasswordBox;
                    // Stores the SecureString rather than plain text, so callers get that type at
                    // this index.
                    _template.FieldValues.Add(pb.SecurePassword);
                }
                else
                if (field is TextBlock)
                {
                    var tb = field as TextBlock;
                    _template.FieldValues.Add(tb.Text);
                }
                else
                if (field is CheckBox)
                {
                    var cb = field as CheckBox;
                    // IsChecked is a nullable bool, so boxing turns a set value into a plain bool
                    // and an unset one into null.
                    _template.FieldValues.Add(cb.IsChecked);
                }
            }
            DialogResult = true;
        }
    }
}
