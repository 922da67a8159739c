/*
 * Builds an ISO image file from files and folders chosen by the user, with no drive involved. The
 * app-wide WriteList is emptied when the page opens and filled through FilesSelector. The output
 * path comes from a save dialog. Burn_Button_Click copies the list, attaches this page's handlers
 * to the shared BackgroundWorker and starts it. CreateISO runs off the UI thread, and the
 * completion handler detaches the handlers before reporting the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for Isofromfiles.xaml
    /// </summary>
    public partial class Isofromfiles : Page
    {
        /// <summary>
        /// Null until a path is chosen; a null or empty value blocks the start.
        /// </summary>
        public string ISOPath_FILE;
        /// <summary>
        /// Shared with the other pages, so at most one run of any kind can happen at a time.
        /// </summary>
        BackgroundWorker worker = ((App)Application.Current).worker;
        /// <summary>
        /// Holds the added lambda so the completion handler can remove that same instance.
        /// </summary>
        DoWorkEventHandler doWorkHandler;
        public Isofromfiles()
        {
            // After the layout loads, WriteList is emptied so that paths chosen on another page do
            // not flow into this image.
            InitializeComponent();
            ((App)Application.Current).WriteList.Clear();
        }
        private void Start_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Start());
        }
        private void Filestocd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Filestocd());
        }
        private void Isotocd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isotocd());
        }
        private void Isofromcd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromcd());
        }
        private void About_Menu_Click(object sender, RoutedEventArgs e)
        {
            Help help = new Help();
            help.ShowDialog();
        }

        /// <summary>
        /// Display-only shortening: "D:\out\img.iso" gives "D:\...\img.iso". A name with no
        /// backslash, such as "img.iso", gives "img.iso\...\img.iso".
        /// </summary>
        string Parse(string s)
        {
            string[] split = s.Split('\\');
            return split[0] + "\\" + "..." + "\\" + split[split.Length - 1];
        }
        private void ISOPath_Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".iso";
            saveFileDialog.Filter = "File iso (*.iso)|*.iso";
            if (saveFileDialog.ShowDialog() == true)
            {
                ISOPath_FILE = saveFileDialog.FileName;
                ISOPath.Content = Parse(ISOPath_FILE);

            }
        }

        private void FilesPath_Button_Click(object sender, RoutedEventArgs e)
        {
            FilesSelector selector = new FilesSelector();
            Size_Label.Content = selector.ShowDialogEx();
        }
        // Backgorund worker to create new thread for burning
        private void worker_DoWork(ref DiskWriter DW, string mediaName, List<string> Path, string ISOPath)
        {
            DW.progress = 0;
            // The button is disabled through the Dispatcher because this code runs on the worker
            // thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                Burn_Button.IsEnabled = false));
            DW.CreateISO(mediaName, Path, ISOPath);
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaching here lets a later run on the shared worker start with only its own
            // handlers.
            worker.DoWork -= doWorkHandler;
            worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
            worker.ProgressChanged -= worker_ProgressChanged;

            Write_ProgressBar.Value = 100;
            // Any exception thrown by CreateISO arrives here as e.Error and is shown in place of
            // the success message.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            else
                MessageBox.Show("ISO File was created.", "WinBurner", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Write_ProgressBar.Value = 0;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                Burn_Button.IsEnabled = true));
        }

        private void Burn_Button_Click(object sender, RoutedEventArgs e)
        {
            // A run already on the shared worker, from this page or another, ignores the click.
            if (worker.IsBusy)
                return;

            // Snapshot of the selection, so later edits to WriteList on the UI thread do not
            // change the list the worker thread reads.
            List<string> tmpWL = new List<string>();
            foreach (string s in ((App)Application.Current).WriteList) { tmpWL.Add(s); }
            // Both a target path and at least one selected path are required.
            if (!String.IsNullOrEmpty(ISOPath_FILE) &&((App)Application.Current).WriteList.Count != 0 )
            {
                // No disk is passed, since the image is built only from the selected files.
                DiskWriter DW = new DiskWriter(null, ref worker);
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                string mediaName = string.IsNullOrEmpty(VolumeName_TextBox.Text) ? " " : VolumeName_TextBox.Text;

                /// Start Burning on new Thread
                doWorkHandler = (obj, f) => worker_DoWork(ref DW, mediaName, tmpWL, ISOPath_FILE);
                // The delegate is added for this run only and removed again in
                // worker_RunWorkerCompleted.
                worker.DoWork += doWorkHandler;
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync(DW);
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            }
            else
            {
                // With no path chosen, only the path message is shown, even if the file list is
                // also empty.
                if (String.IsNullOrEmpty(ISOPath_FILE))
                    MessageBox.Show("Path to create the iso file is not selected.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if (((App)Application.Current).WriteList.Count == 0)
                    MessageBox.Show("Files to create the iso file is not selected.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);

            }
        }
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Write_ProgressBar.Value = e.ProgressPercentage;
        }
    }
}
