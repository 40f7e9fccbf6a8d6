/*
 * Runs find and replace-all against the current document from a small window. Each handler first
 * checks that the query box is not empty, then calls the controller returned by the stored
 * delegate. Find also selects every hit and hands the hits to the canvas, and closing the window
 * takes them off the canvas again.
 */
using System;
using System.Linq;
using System.Windows;
using LorreNor.Common;
using LorreNor.Document;
using LorreNor.Desktop.Properties;
using System.Windows.Controls;

namespace LorreNor.Desktop
{
    /// <summary>
    ///     Interaction logic for FindAndReplaceDialog.xaml
    /// </summary>
    public partial class FindAndReplaceDialog : Window
    {
        /// <summary>
        /// Held as delegates and called on each click, so the dialog works on whatever controller
        /// and canvas the owner returns at that moment rather than ones fixed at construction.
        /// </summary>
        Func<DocumentController> _getController;
        Func<Canvas> _getCanvas;

        // --- Public instance methods ---
        public FindAndReplaceDialog(Func<DocumentController> getController, Func<Canvas> getCanvas)
        {
            InitializeComponent();

            _getController = getController;
            _getCanvas = getCanvas;
        }

        private bool ValidateInput()
        {
            bool isValid = query.Text.Length > 0;

            if (!isValid) MessageBox.Show("Please enter a search term", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

            return isValid;
        }

        private void OnFindClick(object sender, RoutedEventArgs e)
        {
            if (ValidateInput())
            {
                var results = _getController().Find(this.query.Text);
                // Clearing the selection first keeps the old selection from staying mixed in with
                // the hits selected by the loop below.
                _getController().Deselect();
                _getCanvas().SearchResults = results;
                results.ForEach((item) => _getController().SelectObject(item));
                MessageBox.Show(results.Count() + " items found.", "Find Replace", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Null removes the results handed over by OnFindClick, so they stay on the canvas only
            // until the window closes.
            _getCanvas().SearchResults = null;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnReplaceAllClick(object sender, RoutedEventArgs e)
        {
            if (ValidateInput()) MessageBox.Show(_getController().FindReplace(this.query.Text, this.replace.Text) + " items have been replaced.", "Find Replace", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
