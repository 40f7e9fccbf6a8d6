/*
 * Compares the update server's latest version with the running program's and, as a small window,
 * downloads the installer to the temp folder and starts it. The constructor builds the window, and
 * its Loaded event starts Download. Download sends progress to the bar and hands
 * OnDownloadComplete to Server.DownloadFile as its completion handler. The Cancel button's token
 * is shared with that download. CheckForUpdates is static and needs no window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LorreNor.Common;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Checks the update server for a newer version, and as a window downloads its installer with
    /// a progress bar, then runs it.
    /// </summary>
    public class DownloadUpdate : Window
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly ProgressBar _progress = new ProgressBar { Height = 20, Maximum = 100 };
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        private readonly string _installer;

        public DownloadUpdate(string url, string version)
        {
            Title = "Update JalbeTra";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            _installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            _status.Text = "Downloading JalbeTra " + version + "...";
            var cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            cancel.Click += (sender, e) => _cancellation.Cancel();
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(_status);
            panel.Children.Add(_progress);
            panel.Children.Add(cancel);
            Content = panel;

            // The download starts only once the window is loaded, so the progress bar is on screen
            // for its first report.
            Loaded += async (sender, e) => await Download(url);
        }

        /// <summary>
        /// Calls back with whether the server's version is newer than this program's, whether the
        /// server could not be asked, and the server's version.
        /// </summary>
        public static async Task CheckForUpdates(Action<bool, bool, JalbeTraVersion> callback)
        {
            JalbeTraVersion latest;
            try
            {
                latest = await Server.GetLatestJalbeTraVersion();
            }
            catch (Exception)
            {
                // If the server cannot be asked, the version passed is null, so callers must not
                // read it when the second flag is true.
                callback(false, true, null);
                return;
            }
            var current = new JalbeTraVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString(3), "");
            callback(latest.CompareTo(current) > 0, false, latest);
        }

        private async Task Download(string url)
        {
            try
            {
                // Progress<double> reports on the context it was created on, here the UI thread,
                // so the bar can be set directly; values fit its range of 0 to 100.
                await Server.DownloadFile(url, new Progress<double>(percent => _progress.Value = percent), OnDownloadComplete, _cancellation.Token, _installer);
            }
            catch (Exception)
            {
                // A failed or cancelled download is reported by OnDownloadComplete.
            }
        }

        private void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download shows no message and runs nothing; it only closes the window.
            if (e.Error != null && !e.Cancelled)
            {
                MessageBox.Show("The update could not be downloaded: " + e.Error.Message, "Update", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (!e.Cancelled)
            {
                Process.Start(_installer);
            }
            Close();
        }
    }
}
