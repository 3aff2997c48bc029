/*
 * Downloads an update file into a given folder, then starts it and shuts the application down. The
 * progress window, the WebClient and its callbacks are all created on the UI dispatcher, so the
 * download events can set the progress bar directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace DalreMex
{
    /// <summary>
    /// Downloads a newer installer from its blob URL, with a progress window, then runs it and closes the program.
    /// </summary>
    public static class SoftwareUpdater
    {
        public static void UpdatewProgress(string blobUrl, string downloadPath)
        {
            // The saved file keeps the URL's file name: a URL ending in setup.msi, saved to folder
            // D, becomes D\setup.msi.
            var file = Path.Combine(downloadPath, Path.GetFileName(new Uri(blobUrl).LocalPath));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var progressBar = new ProgressBar { Height = 20, Margin = new Thickness(10) };
                var window = new Window
                {
                    Title = "Downloading update",
                    Width = 400,
                    SizeToContent = SizeToContent.Height,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = progressBar
                };
                var client = new WebClient();
                client.DownloadProgressChanged += (s, e) => progressBar.Value = e.ProgressPercentage;
                client.DownloadFileCompleted += (s, e) =>
                {
                    // The client and the window are released first, whether the download succeeded
                    // or not.
                    client.Dispose();
                    window.Close();
                    // On failure the error message is shown, and the file is neither run nor is
                    // the program closed.
                    if (e.Error != null)
                    {
                        MessageBox.Show(e.Error.Message);
                        return;
                    }
                    // Process.Start opens the file with its associated program, and then the whole
                    // application exits.
                    Process.Start(file);
                    Application.Current.Shutdown();
                };
                window.Show();
                client.DownloadFileAsync(new Uri(blobUrl), file);
            }));
        }
    }
}
