using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;

namespace Updater
{
    public partial class MainWindow : Window
    {
        ObservableCollection<string> messages = new ObservableCollection<string>();
        private readonly string oldAppPath = Directory.GetCurrentDirectory();
        private readonly string newAppPath = Directory.GetCurrentDirectory() + "/Updates";
        // Keeps the pending timer referenced, so the garbage collector cannot collect it before it fires.
        private Timer timer;

        public MainWindow()
        {
            InitializeComponent();
            messageListBox.ItemsSource = messages;
            // New messages go to index 0, so the list shows the newest first.
            messages.Insert(0, "Centurion updater starting...");
            // Fires once after 3000 ms on a thread-pool thread, giving the main application time
            // to exit before its files are overwritten.
            timer = new Timer(new TimerCallback(StartUpdating), null, 3000, Timeout.Infinite);
            messages.Insert(0, "Waiting for Centurion to close...");
        }

        private void StartUpdating(object state)
        {
            // The timer callback runs off the UI thread; the collection bound to the list box must
            // be changed on the dispatcher thread.
            this.Dispatcher.Invoke(() =>
            {
                HandleUpdate();
            });
        }

        private void HandleUpdate()
        {
            messages.Insert(0, "Updating...");
            try
            {
                ReplaceFiles(newAppPath, oldAppPath);
            }
            catch (Exception e)
            {
                messages.Insert(0, "Update failed: "+e.Message);
            }
        }

        private void ReplaceFiles(string sourceDirectory, string destinationDirectory)
        {
            // Get all files in the source directory
            try
            {
                // Only top-level files are copied; subdirectories under Updates are skipped.
                string[] files = Directory.GetFiles(sourceDirectory);

                // Copy each file to the destination directory, overwriting existing files
                foreach (string sourceFile in files)
                {
                    string fileName = Path.GetFileName(sourceFile);
                    string destinationFile = Path.Combine(destinationDirectory, fileName);
                    File.Copy(sourceFile, destinationFile, true);
                    messages.Insert(0, fileName + " updated");
                }
            } 
            catch (Exception e)
            {
                messages.Insert(0, "File replacement failed: "+e.Message);
                // Hands the failure on to HandleUpdate, so no success is reported and nothing is restarted.
                throw;
            }

            messages.Insert(0, "Centurion updated!");
            // Delays exit by 1000 ms so the final messages can appear.
            timer = new Timer(new TimerCallback(ExitApp), null, 1000, Timeout.Infinite);
            Process.Start(Directory.GetCurrentDirectory() +"/Centurion v1.0.exe");
            messages.Insert(0, "Closing Updater...");
        }

        private void ExitApp(object state)
        {
            Environment.Exit(0);
        }
    }
}
