/*
 * A WPF dialog that collects a licence key typed into five boxes, or pasted whole into the first,
 * and sends it to the Activator for activation or a trial start. Typing five characters moves
 * focus onward with a simulated Tab. A valid pasted key is split across the boxes. Both actions
 * lock the inputs while they run, store the returned result in Result, show a message, and close
 * the dialog only when the outcome counts as success.
 */
using System;

using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using LorreNor.Activation;

namespace LorreNor.Desktop
{
    public partial class ActivationDialog
    {
        /// <summary>
        /// Holds the outcome of the latest trial or activation attempt, and stays null until one of
        /// those handlers has finished.
        /// </summary>
        private ActivationResult _result;

        public ActivationResult Result { get { return _result; } }
        
        public ActivationDialog()
        {
            InitializeComponent();
            // Only key1 gets the paste handler, so a full key must be pasted into the first box to
            // be spread across all five.
            DataObject.AddPastingHandler(key1, OnPaste);
        }

        private void OnProxySettingsClick(object sender, RoutedEventArgs e)
        {
            var dialog = new ProxyDialog();
            dialog.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through the shell, and Handled stops the hyperlink
            // from navigating inside the dialog.
            var info = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(info);
            e.Handled = true;
        }

        private void OnKeyTextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            // A segment shorter than five characters is still incomplete, so focus stays put.
            if(box.Text.Length<5)
            {
                return;
            }
            // Injects a Tab key-down through the input manager so focus moves to the next control.
            // For example, typing "AB12C" into key2 moves focus to key3.
            var ev = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
            ev.RoutedEvent = Keyboard.KeyDownEvent;
            InputManager.Current.ProcessInput(ev);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Pasted content that is not text gets no special handling.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                return;
            }
            var data = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            // Accepts exactly five groups of five uppercase letters or digits joined by hyphens,
            // such as "ABCDE-12345-FGHIJ-67890-KLMNO". Lowercase letters or surrounding spaces
            // fail the match.
            var regex = new Regex("^([A-Z0-9]{5}-){4}[A-Z0-9]{5}$");
            if (!regex.IsMatch(data))
            {
                return;
            }
            // The regex guarantees exactly five parts, one per box.
            var keys = data.Split('-');
            key1.Text = keys[0];
            key2.Text = keys[1];
            key3.Text = keys[2];
            key4.Text = keys[3];
            key5.Text = keys[4];
        }

        private string GetEnteredKey()
        {
            // Rebuilds the hyphenated form that the paste handler splits apart.
            return key1.Text + "-" + key2.Text + "-" + key3.Text + "-" + key4.Text + "-" + key5.Text;
        }

        /// <summary>
        /// Disables both buttons and all key boxes so the key can't change and a second request
        /// can't start mid-call. StopProgress reverses each step.
        /// </summary>
        private void StartProgress()
        {
            progressBar.Visibility = Visibility.Visible;
            trialButton.IsEnabled = false;
            activateButton.IsEnabled = false;
            key1.IsEnabled = key2.IsEnabled = key3.IsEnabled = key4.IsEnabled = key5.IsEnabled = false;
        }

        private void StopProgress()
        {
            progressBar.Visibility = Visibility.Hidden;
            trialButton.IsEnabled = true;
            activateButton.IsEnabled = true;
            key1.IsEnabled = key2.IsEnabled = key3.IsEnabled = key4.IsEnabled = key5.IsEnabled = true;
        }

        private void OnStartTrialClick(object sender, RoutedEventArgs e)
        {
            StartProgress();
            var result = Activation.Activator.StartTrial();
            StopProgress();

            _result = result;
            // Each listed status gets one message box, and any other status shows nothing.
            switch (result.Status){
                case ActivationStatus.AlreadyActivated:
                    MessageBox.Show("JalbeTra is already activated!", "Activation", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case ActivationStatus.TrailStarted:
                    if (result.IsWithinTrialPeriod())
                    {
                        MessageBox.Show("JalbeTra is already activated!", "Activation", MessageBoxButton.OK, MessageBoxImage.Information);
                    }else
                    {
                        MessageBox.Show("JalbeTra trial period is over. Please purchase a licence to continue using JalbeTra.", "Activation", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case ActivationStatus.InvalidKey:
                    MessageBox.Show("An error occured during activation: " + result.Error, "Activation", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ActivationStatus.Undefined:
                    MessageBox.Show("An unknown error occured during activation", "Activation", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
            // Only a started trial still within its period closes the dialog. Any other outcome
            // leaves it open for another attempt.
            if (result.Status == ActivationStatus.TrailStarted && result.IsWithinTrialPeriod())
            {
                Close();
            }
        }

        private async void OnActivateClick(object sender, RoutedEventArgs e)
        {
            StartProgress();
            // Awaiting keeps the UI thread responsive while the request runs, and the controls
            // come back once it returns.
            var result = await Activation.Activator.Activate(GetEnteredKey());
            StopProgress();
            _result = result;
            switch (result.Status)
            {
                case ActivationStatus.AlreadyActivated:
                    MessageBox.Show("JalbeTra successfully activated!", "Activation", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case ActivationStatus.InvalidKey:
                    MessageBox.Show("An error occured during activation: " + result.Error, "Activation", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ActivationStatus.Undefined:
                    MessageBox.Show("An unknown error occured during activation", "Activation", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
            // AlreadyActivated is the only status that closes the dialog, leaving Result for the
            // caller to read.
            if (result.Status == ActivationStatus.AlreadyActivated)
            {
                Close();
            }
        }
    }
}
