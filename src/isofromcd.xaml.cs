/*
 * Builds an ISO image file from the disc in a chosen drive. The constructor lists the drives from
 * DiskManager and empties the app-wide WriteList. ISOPath_Button_Click picks the target path.
 * Burn_Button_Click checks the drive, the media and the path, then attaches this page's handlers
 * to the app-wide BackgroundWorker and starts it. DoWork calls CreateISO off the UI thread,
 * ProgressChanged moves the bar, and RunWorkerCompleted detaches every handler, reports the
 * outcome and re-enables the button.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;

namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for Isofromcd.xaml
    /// </summary>
    public partial class Isofromcd : Page
    {
        /// <summary>
        /// Stays null until the save dialog returns true; Burn_Button_Click refuses to start while
        /// it is null or empty.
        /// </summary>
        public string ISOPath_FILE;
        public DiskManager DM = new DiskManager();
        /// <summary>
        /// One worker shared by every page, so handlers are added for each run and removed in
        /// worker_RunWorkerCompleted.
        /// </summary>
        BackgroundWorker worker = ((App)Application.Current).worker;
        /// <summary>
        /// Keeps the exact delegate that was added, because removing a newly built lambda with -=
        /// would not match it and would leave the old one attached.
        /// </summary>
        DoWorkEventHandler doWorkHandler;
        public Isofromcd()
        {
            InitializeComponent();
            DiskList_Combobox.ItemsSource = DM.disksHandle;
            // Only selects when at least one drive exists; otherwise SelectedItem stays null, and
            // Burn_Button_Click treats that as an unsupported device.
            if (DM.count > 0)
                DiskList_Combobox.SelectedIndex = 0;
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
        private void Isofromfile_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromfiles());
        }
        private void About_Menu_Click(object sender, RoutedEventArgs e)
        {
            Help help = new Help();
            help.ShowDialog();
        }


        /// <summary>
        /// Shortens a path to its first and last segments for display, e.g. "C:\Users\me\disk.iso"
        /// splits into 4 parts and becomes "C:\...\disk.iso".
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
                // The full path is kept for CreateISO; the label shows only the shortened form.
                ISOPath_FILE = saveFileDialog.FileName;
                ISOPath.Content = Parse(ISOPath_FILE);

            }
        }
        // Backgorund worker to create new thread for burning
        private void worker_DoWork(ref DiskWriter DW, string mediaName, List<string> Path, string ISOPath)
        {
            DW.progress = 0;
            // DoWork runs on a thread-pool thread, and WPF controls may only be touched on the UI
            // thread, so the button change is queued through the Dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                Burn_Button.IsEnabled = false));
            DW.CreateISO(mediaName, Path, ISOPath);
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Without these removals, the next run on the shared worker would also fire this
            // page's work, completion and progress handlers again.
            worker.DoWork -= doWorkHandler;
            worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
            worker.ProgressChanged -= worker_ProgressChanged;

            Write_ProgressBar.Value = 100;
            // e.Error holds any exception that CreateISO threw inside DoWork.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            else
                MessageBox.Show("ISO File was created.", "WinBurner", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // MessageBox.Show blocks, so the bar stays full until the message is dismissed and
            // only then resets.
            Write_ProgressBar.Value = 0;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                Burn_Button.IsEnabled = true));
        }


        private void Burn_Button_Click(object sender, RoutedEventArgs e)
        {
            // A run already on the shared worker, from this page or another, ignores the click.
            if (worker.IsBusy)
                return;
            // SelectedItem is null when no drive is listed, which counts as an unsupported device.
            Disk d = (Disk)DiskList_Combobox.SelectedItem;
            List<string> tmpWL = new List<string>();
            // The source list holds only the drive's volumeName; with no drive it holds null, but
            // the check below then fails before the list is used.
            tmpWL.Add(d?.volumeName);
            Media m = new Media(d);
            if (d != null && d.support && m.support && !String.IsNullOrEmpty(ISOPath_FILE))
            {
                DiskWriter DW = new DiskWriter(d, ref worker);
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                string mediaName = string.IsNullOrEmpty(VolumeName_TextBox.Text) ? " " : VolumeName_TextBox.Text;

                /// Start Burning on new Thread
                doWorkHandler = (obj, f) => worker_DoWork(ref DW, mediaName, tmpWL,ISOPath_FILE);
                worker.DoWork += doWorkHandler;
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync(DW);
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            }
            else
            { 
                // Reports the first failing condition, in the same order as the check above.
                if(d == null || !d.support)
                    MessageBox.Show("Device not supported.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if(!m.support)
                    MessageBox.Show("Media not supported.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if(String.IsNullOrEmpty(ISOPath_FILE))
                    MessageBox.Show("Path to create the iso file is not selected.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);

            }
        }
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Write_ProgressBar.Value = e.ProgressPercentage;
        }
    }
}
