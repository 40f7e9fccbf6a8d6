/*
 * Shows a proxy settings form built from FormDialog, seeded from the saved UseProxy, ProxyURL and
 * ProxyPort settings, and saves the values the form leaves in its template.
 */
using System.Linq;
using System.Windows;
using LorreNor.Desktop.Properties;

namespace LorreNor.Desktop
{
    public class ProxyDialog
    {
        FormDialog.FormDialogTemplate _template;
        FormDialog _dialog;
        public ProxyDialog()
        {
            _template = new FormDialog.FormDialogTemplate()
            {
                FieldNames = { "Use a proxy server", "Address:", "Port:" },
                FieldTypes = { FormDialog.FormDialogTemplate.TYPE_CHECKBOX, FormDialog.FormDialogTemplate.TYPE_TEXT, FormDialog.FormDialogTemplate.TYPE_TEXT },
                Title = "Proxy Server",
                FieldValues = { Settings.Default.UseProxy, Settings.Default.ProxyURL, Settings.Default.ProxyPort }
            };
            _dialog = new FormDialog(_template);
        }
        public void ShowDialog()
        {
            _dialog.ShowDialog();
            // Index 0 is the checkbox and index 2 the port text, matching the order of FieldNames.
            // When the proxy is on, a port containing any non-digit stops the save; an empty port
            // passes, since All is true for no characters. If the dialog was not confirmed, the
            // template still holds the loaded settings, which are saved back unchanged.
            if ((bool)_template.FieldValues[0] && !(_template.FieldValues[2] as string).All(char.IsDigit))
            {
                MessageBox.Show("Specified port number is not valid!", "Proxy", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Settings.Default.UseProxy = (bool)_template.FieldValues[0];
            Settings.Default.ProxyURL = _template.FieldValues[1] as string;
            Settings.Default.ProxyPort = _template.FieldValues[2] as string;
            Settings.Default.Save();
        }
    }
}
