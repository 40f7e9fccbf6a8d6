/*
 * Catches exceptions that reach the WPF dispatcher unhandled, logs each to a new file, tells the
 * user, and lets the application keep running. The handler calls CreateErrorLog before showing the
 * message, so the log exists by the time the user reads that one was created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using LorreNor.Common;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            CreateErrorLog(e.Exception);
            MessageBox.Show("A fatal error occured: " + e.Exception.Message + "\nAn error log has been created.", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops the dispatcher from rethrowing it, so the app
            // survives after the message box closes.
            e.Handled = true;
        }

        private void CreateErrorLog(Exception ex)
        {
            var time = DateTime.Today;

            var path = string.Format("{0}/{1:0000}{2:00}{3:00}_", DataStorage.UserErrorLogDirectory, time.Year, time.Month, time.Day);
            long fileCount = 1;
            // The counter starts at 1; if the _1.log and _2.log files for today exist, this writes
            // _3.log.
            while (File.Exists(path + fileCount + ".log"))
                fileCount++;
            path = path + fileCount + ".log";

            var lines = new List<string>
            {
                "Version: " + Assembly.GetExecutingAssembly().GetName().Version,
                "OS: " + Environment.OSVersion,
                "64-bit OS: " + Environment.Is64BitOperatingSystem,
                "64-bit Proccess: " + Environment.Is64BitProcess,
                "Message: " + ex.Message,
                "Source: " + ex.Source,
                "Stack Trace: " + ex.StackTrace
            };

            int innerExceptionCount = 1;
            // Each pass moves one level deeper, numbering inner exceptions from 1 until the
            // innermost.
            while (ex.InnerException != null)
            {
                lines.Add("Inner Message " + innerExceptionCount + ": " + ex.InnerException.Message);
                lines.Add("Inner Source " + innerExceptionCount + ": " + ex.InnerException.Source);
                lines.Add("Inner Stack Trace " + innerExceptionCount + ": " + ex.InnerException.StackTrace);
                ex = ex.InnerException;
                innerExceptionCount++;
            }

            File.WriteAllLines(path, lines);
        }
    }
}
