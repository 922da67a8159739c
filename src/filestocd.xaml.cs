using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for Filestocd.xaml
    /// </summary>
    public partial class Filestocd : Page
    {
        /// <summary>
        /// Each page makes its own DiskManager, so the drive list is read again every time the page
        /// is opened.
        /// </summary>
        public DiskManager DM = new DiskManager();
        /// <summary>
        /// The worker is shared through App by every page, so handlers must be removed when a run
        /// ends or the next page would run this page's work too.
        /// </summary>
        BackgroundWorker worker = ((App)Application.Current).worker;
        DoWorkEventHandler doWorkHandler;
        public Filestocd()
        {
            InitializeComponent();
            // The first drive is selected only when one was found, so with no drives SelectedItem
            // stays null.
            DiskList_Combobox.ItemsSource = DM.disksHandle;
            if (DM.count > 0)
                DiskList_Combobox.SelectedIndex = 0;
            ((App)Application.Current).WriteList.Clear();
        }
        private void Start_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Start());
        }
        private void Isotocd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isotocd());
        }
        private void Isofromcd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromcd());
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
        private void FilesPath_Button_Click(object sender, RoutedEventArgs e)
        {
            FilesSelector selector = new FilesSelector();
            // The selector dialog fills the shared WriteList and returns the text shown as the
            // selection size.
            Size_Label.Content = selector.ShowDialogEx();
        }

        /// <summary>
        /// Sums the byte lengths of every file under the folder and all its subfolders; a file
        /// whose length cannot be read, or a subfolder that cannot be read, adds nothing.
        /// </summary>
        long getdirectorySize(string path)
        {
            long directorySize = 0;
            
            DirectoryInfo filedata = new DirectoryInfo(path);
            //Get all the Files inside this Directory; its subfolders are summed below.
            FileInfo[] filePaths = filedata.GetFiles();
            for (int i = 0; i < filePaths.Length; i++)
            { 
                try
                {
                    directorySize += filePaths[i].Length;
                        
                }
                catch
                    { }
            }
            foreach (DirectoryInfo sub in filedata.GetDirectories())
            {
                try
                {
                    directorySize += getdirectorySize(sub.FullName);
                }
                catch (UnauthorizedAccessException)
                    { }
            }
            return directorySize;
        }
        /// <summary>
        /// Total bytes of the chosen paths, with folders counted by their whole contents. A path
        /// that no longer exists adds nothing.
        /// </summary>
        long getSize(ObservableCollection<string> wl)
        {
            long size = 0;
            foreach (string s in wl)
            {
                if (Directory.Exists(s))
                {
                    size += getdirectorySize(s);
                }
                else if (File.Exists(s))
                {
                    FileInfo fi = new FileInfo(s);
                    size += fi.Length;

                }
            }
            return size;
        }
        
        // Backgorund worker to create new thread for burning
        private void worker_DoWork(ref DiskWriter DW, string mediaName, List<string> Path, bool Verify, bool Close, bool Eject)
        {
            DW.progress = 0;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                Burn_Button.IsEnabled = false));
            DW.Burn(mediaName, Path, Verify, Close, Eject);
        }
        /// <summary>
        /// Removes the handlers added in Burn_Button_Click, so the next run on the shared worker
        /// does not fire this page's work and progress twice. A burn that threw shows its error.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            worker.DoWork -= doWorkHandler;
            worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
            worker.ProgressChanged -= worker_ProgressChanged;

            Write_ProgressBar.Value = 100;
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            else
                MessageBox.Show("Burning Successfully Completed.", "WinBurner", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Write_ProgressBar.Value = 0;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                Burn_Button.IsEnabled = true));
        }
        
        private void Burn_Button_Click(object sender, RoutedEventArgs e)
        {
            // A run already on the shared worker, from this page or another, ignores the click.
            if (worker.IsBusy)
                return;
            // Size is taken before the checks so the "too large" message can compare it with the
            // media size.
            long size = getSize(((App)Application.Current).WriteList);
            List<string> tmpWL = new List<string>();
            // The work gets a copy of the list, so changes to WriteList during the burn do not
            // reach the worker thread.
            foreach (string k in ((App)Application.Current).WriteList) { tmpWL.Add(k); }
            // SelectedItem is null when no drive was listed, which counts as an unsupported device.
            Disk d = (Disk)DiskList_Combobox.SelectedItem;
            Media m = new Media(d);

            if (d != null && d.support && m.support && m.writeable &&
                ((App)Application.Current).WriteList.Count != 0 // Files Selected
                && m.size >= size )  // Size of Media must be Bigger than Files
            {
                DiskWriter DW = new DiskWriter(d, ref worker);
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;


                /// Get Burn Settings
                bool verify = Verify_Checkbox.IsChecked == true ? true : false;
                bool close = Close_Checkbox.IsChecked == true ? true : false;
                bool eject = Eject_Checkbox.IsChecked == true ? true : false;

                // An empty volume name is replaced by a single space, so Burn never gets an empty
                // name.
                string mediaName = string.IsNullOrEmpty(VolumeName_TextBox.Text) ? " " : VolumeName_TextBox.Text;
                /// Start Burning on new Thread
                doWorkHandler = (obj, f) => worker_DoWork(ref DW, mediaName, tmpWL, verify, close, eject);
                worker.DoWork += doWorkHandler;
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                // ProgressChanged is subscribed after the start, so an early progress report may
                // not reach the bar.
                worker.RunWorkerAsync(DW);
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            }
            else
            { 
                // The messages follow the order of the checks above, so only the first failing
                // condition is reported.
                if(d == null || !d.support)
                    MessageBox.Show("Device not supported.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if(!m.support)
                    MessageBox.Show("Media not supported.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if(!m.writeable)
                    MessageBox.Show("Media not writable.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if(((App)Application.Current).WriteList.Count==0)
                    MessageBox.Show("Files not selected.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
                else if(m.size < size)
                    MessageBox.Show("Too large file size.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {   
            Write_ProgressBar.Value = e.ProgressPercentage;  
        }
    }
}
