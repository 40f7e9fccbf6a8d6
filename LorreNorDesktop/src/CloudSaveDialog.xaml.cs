/*
 * A dialog listing existing file names. In save mode it returns a typed, validated name; with
 * isSaving false it returns the name picked from the list. Filename is meaningful only after
 * ShowDialog returns true, and setting DialogResult closes the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LorreNor.Desktop {
  public partial class CloudSaveDialog : Window {

    private string _filename;
    private bool _isSaving;
    public string Filename => _filename;


    public CloudSaveDialog(List<string> files, bool isSaving = true) {
      InitializeComponent();
      fileList.ItemsSource = files;
      _isSaving = isSaving;
      if (!isSaving) saveForm.Visibility = Visibility.Collapsed;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e) {
      if (_isSaving) {
        // get name
        String name = filename.Text;
        // check name
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
          MessageBox.Show("File name entered contains invalid characters", "Error", MessageBoxButton.OK,
            MessageBoxImage.Hand);
          // The dialog stays open so the name can be corrected.
          return;
        }
        // The extension check is case-sensitive: "notes" becomes "notes.opm", but "notes.OPM"
        // becomes "notes.OPM.opm".
        if (!name.EndsWith(".opm")) name += ".opm";
        _filename = name;
        DialogResult = true;
      } else {
        // selected item in list
        if (fileList.SelectedItem != null) {
          _filename = fileList.SelectedItem as string;
          DialogResult = true;
        } else {
          // Pressing OK with nothing selected closes the dialog as cancelled.
          DialogResult = false;
        }
      }
    }

    private void fileList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      // Picking an existing file copies its name into the box and selects the text, so typing
      // replaces it and reusing that name needs only OK.
      filename.Text = fileList.SelectedItem as string;
      filename.SelectAll();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) {
      DialogResult = false;
    }
  }
}
