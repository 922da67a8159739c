/*
 * Lets the user pick an .iso file and a drive, checks that the drive and its inserted media can
 * take the image, and burns it on the app-wide BackgroundWorker. Burn_Button_Click validates the
 * choice, builds a DiskWriter, attaches this page's DoWork, completion and progress handlers, and
 * starts the run. worker_DoWork runs off the UI thread and sends button changes back through the
 * Dispatcher. worker_RunWorkerCompleted detaches the handlers, reports success or the error, and
 * re-enables the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;

namespace SimpleCDBurner
{
    public partial class Isotocd : Page
    {
        #region Fields

        public string ISOPath_FILE;
        public DiskManager DM = new DiskManager();

        /// <summary>
        /// The app-wide worker, shared with MainWindow, which cancels it when the window closes.
        /// Handlers added in Burn_Button_Click are removed when the run completes.
        /// </summary>
        BackgroundWorker worker = (Application.Current as App).worker;
        /// <summary>
        /// Stored so that worker_RunWorkerCompleted can remove this exact delegate instance;
        /// unsubscribing a newly written lambda would not match the one that was added.
        /// </summary>
        DoWorkEventHandler doWorkHandler;

        #endregion Fields

        #region Constructors

        public Isotocd()
        {
            InitializeComponent();
            // Selecting index 0 only when DM reports disks keeps SelectedIndex from pointing past
            // an empty list.
            DiskList_Combobox.ItemsSource = DM.disksHandle;
            if(DM.count>0)
                DiskList_Combobox.SelectedIndex = 0;
            // With an empty path, File.Exists returns false in Burn_Button_Click, so clicking Burn
            // before browsing shows "ISO file not selected."
            ISOPath_FILE = "";
            (Application.Current as App).WriteList.Clear();
        }

        #endregion Constructors

        #region Methods

        private void Start_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Start());
        }

        private void Filestocd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Filestocd());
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
            Help h = new Help();
            h.ShowDialog();
        }

        /// <summary>
        /// Keeps the first and last backslash-separated parts for a short label, e.g.
        /// "C:\Images\Old\disk.iso" becomes "C:\...\disk.iso"; a path with no backslash repeats
        /// itself on both sides.
        /// </summary>
        string Parse(string s)
        {
            string[] split = s.Split('\\');
            return split[0] + "\\...\\" + split[split.Length - 1];
        }

        private void ISOPath_Button_Click(object sender, RoutedEventArgs e)
        {
            // create an OpenFileDialog instance and initialize it
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ".iso";
            openFileDialog.Filter = "File iso (*.iso)|*.iso";

            // show the dialog
            Nullable<bool> result = openFileDialog.ShowDialog();

            // if you have selected a file, the result will be true otherwise it will be false
            if (result == true)
            {
                ISOPath_FILE = openFileDialog.FileName;
                ISOPath.Content = Parse(ISOPath_FILE);
            }
        }

        /// <summary>
        /// Runs on the worker thread, so UI controls may only be touched through the Dispatcher; an
        /// exception thrown by BurnISO reaches worker_RunWorkerCompleted as e.Error.
        /// </summary>
        void worker_DoWork(ref DiskWriter DW, string mediaName, string ISOPath, bool Verify, bool Close, bool Eject)
        {
            // Resets the writer's progress before the burn starts.
            DW.progress = 0;
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                Burn_Button.IsEnabled = false;
            }));
            DW.BurnISO(mediaName, ISOPath, Verify, Close, Eject);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is shared app-wide, so handlers left attached would also run on the next
            // RunWorkerAsync started by any page, giving a second burn and duplicate messages.
            worker.DoWork -= doWorkHandler;
            worker.RunWorkerCompleted -= worker_RunWorkerCompleted;
            worker.ProgressChanged -= worker_ProgressChanged;

            // The bar shows full while the modal message box is open and drops to 0 only after the
            // user dismisses it, because MessageBox.Show blocks until it is closed.
            Write_ProgressBar.Value = 100;
            if (e.Error != null)
                System.Windows.MessageBox.Show(e.Error.Message, "Error Message",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            else
                System.Windows.MessageBox.Show("Burning Successfully Completed.", "WinBurner",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            Write_ProgressBar.Value = 0;

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                Burn_Button.IsEnabled = true;
            }));
        }

        private void Burn_Button_Click(object sender, RoutedEventArgs e)
        {
            // A run already on the shared worker, from this page or another, ignores the click.
            if (worker.IsBusy)
                return;
            // A missing or empty path gives null here, which later selects the "ISO file not
            // selected." message.
            FileInfo file = File.Exists(ISOPath_FILE) ? new FileInfo(ISOPath_FILE) : null;
            Disk disk = (Disk)DiskList_Combobox.SelectedItem;

            Media media = new Media(disk);
            // Both sides are in bytes: media.size is sectors times 2048, so 1000 free sectors
            // (2,048,000 bytes) take an image of at most that length. The else-if chain below
            // checks the same conditions in the same order, so exactly one message explains the
            // first failed check.
            if (disk != null && disk.support && media.support && media.writeable && file != null && media.size >= file.Length)
            {
                DiskWriter DW = new DiskWriter(disk, ref worker);

                // Set on every run because the shared worker may have been configured by another
                // page.
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;

                // IsChecked is a nullable bool, so an indeterminate (null) box counts as
                // unchecked.
                bool verify = Verify_Checkbox.IsChecked == true ? true : false;
                bool close = Close_Checkbox.IsChecked == true ? true : false;
                bool eject = Eject_Checkbox.IsChecked == true ? true : false;
                // An empty volume name is replaced by a single space before it is passed to
                // BurnISO.
                string mediaName = string.IsNullOrEmpty(VolumeName_TextBox.Text) ? " " : VolumeName_TextBox.Text;
                // The lambda captures DW and the options at click time and ignores the DoWork
                // arguments, so later edits to the checkboxes or text box do not change a running
                // burn.
                doWorkHandler = (obj, f) => worker_DoWork(ref DW, mediaName, ISOPath_FILE, verify, close, eject);
                worker.DoWork += doWorkHandler;
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync(DW);
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            }
            else if (disk == null || !disk.support)
                System.Windows.MessageBox.Show("Device not supported.", "Error Message",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            else if (!media.support)
                System.Windows.MessageBox.Show("Media not supported.", "Error Message",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            else if (!media.writeable)
                System.Windows.MessageBox.Show("Media not writable.", "Error Message",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            else if (file == null)
                System.Windows.MessageBox.Show("ISO file not selected.", "Error Message",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            else if (media.size < file.Length)
                System.Windows.MessageBox.Show("Too large file size.", "Error Message",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        /// <summary>
        /// Raised on the UI thread by the BackgroundWorker, so the progress bar can be set
        /// directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Write_ProgressBar.Value = e.ProgressPercentage;
        }

        #endregion Methods
    }
}
