/*
 * Shows a message-of-the-day page in an embedded browser and lets the user hide messages up to a
 * given number. IgnoreMOTD fetches the latest number from the server into the static latest and
 * reports whether the saved setting already reaches it. Closing with the box ticked stores latest,
 * so IgnoreMOTD must run before the window is shown, or 0 is saved.
 */
using System;
using System.Windows;
using LorreNor.Document;
using LorreNor.Common;
using LorreNor.Desktop.Properties;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading.Tasks;

namespace LorreNor.Desktop
{
    public partial class MOTD : Window
    {
        static int latest;
        public MOTD()
        {
            InitializeComponent();
            // The page of the message whose number GetLatestMOTD reads, on the same server.
            webBrowser.Navigate("http://updates.example/app5/motd/windows.html");
        }
        private void OnWebBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // Uses the loaded page's title as the window title; if the script call fails, the
                // title stays as it was.
                string title = webBrowser.InvokeScript("eval", "document.title.toString()") as string;
                Title = title;
            }
            catch (Exception)
            {
               
            }
        }
        void OnOKClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (dontShowAgain.IsChecked == true)
            {
                Properties.Settings.Default.MOTD = latest;
                Properties.Settings.Default.Save();
            }
        }

        static public async Task<bool> IgnoreMOTD()
        {
            latest = await GetLatestMOTD();
            return (LorreNor.Desktop.Properties.Settings.Default.MOTD >= latest); 
        }
        
        static async Task<int> GetLatestMOTD()
        {
            var str = await Server.GetRequestAsync("http://updates.example/app5/motd/windows.dat");
            try
            {
                latest = Convert.ToInt32(str);
                return latest;
            }
            catch 
            {
                // Text that does not parse gives -1, so any saved value of -1 or more makes
                // IgnoreMOTD return true.
                latest = -1;
                return -1;
            }
        }

    }
}
