/*
 * Lets the user edit, in a window, the list of files and folders kept in the application's
 * WriteList, and shows their total size. The constructor and Cancel both build rows from
 * WriteList. The add and remove buttons change only the rows in LVCList. OK copies the rows' paths
 * back into WriteList, so edits are saved only there. Each change sums the row sizes into
 * Size_Label. ShowDialogEx runs the window modally and returns that label's final text.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Microsoft.Win32;

namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for FilesSelector.xaml
    /// </summary>
    public partial class FilesSelector : Window
    {
        /// <summary>
        /// One row of the list box: a shell icon, the last path segment for display, the full path
        /// that is saved back to WriteList, and the size in bytes (a file's length or a folder's
        /// summed contents).
        /// </summary>
        public class LVContainer
        {
            public ImageSource Img { get; set; }
            public string Name { get; set; }
            public string FullPath { get; set; }
            public decimal Size { get; set; }
        }
        
        /// <summary>
        /// The list box's ItemsSource, so adding or removing here updates the visible rows at once;
        /// row order is the order OK saves.
        /// </summary>
        private ObservableCollection<LVContainer> LVCList = new ObservableCollection<LVContainer>();

        public FilesSelector()
        {
            InitializeComponent();
            // Bound before the rows are added, so getSize, which reads Files_Listbox.Items, sees
            // every row.
            Files_Listbox.ItemsSource = LVCList;

            foreach (string f in (Application.Current as App).WriteList)
            {
                // A saved path that no longer exists is left out of the list.
                if(Directory.Exists(f))
                    LVCList.Add(new LVContainer { Img = GetIcon(f, true, true), Name = Parse(f), FullPath = f, Size = getdirectorySize(f)});
                else if (File.Exists(f))
                {
                    FileInfo file = new FileInfo(f);
                    
                    LVCList.Add(new LVContainer { Img = GetIcon(f, true, false), Name = Parse(f), FullPath = f, Size = file.Length});
                }
            }
            // Here, and after each add or remove, the label holds only the size text; OK and
            // Cancel add the "Size: " prefix when the window closes.
            Size_Label.Content = getSizeAdapted(getSize());
        }

        /// <summary>
        /// File attribute bits that GetIcon ORs into the dwFileAttributes argument of
        /// SHGetFileInfo.
        /// </summary>
        private const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
        private const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;
        private const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
        private const uint FILE_ATTRIBUTE_DEVICE = 0x00000040;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint FILE_ATTRIBUTE_TEMPORARY = 0x00000100;
        private const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
        private const uint FILE_ATTRIBUTE_COMPRESSED = 0x00000800;
        private const uint FILE_ATTRIBUTE_OFFLINE = 0x00001000;
        private const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000;
        private const uint FILE_ATTRIBUTE_ENCRYPTED = 0x00004000;
        private const uint FILE_ATTRIBUTE_VIRTUAL = 0x00010000;

        /// <summary>
        /// SHGetFileInfo flag bits that GetIcon ORs into the flags argument.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100; // get icon
        private const uint SHGFI_DISPLAYNAME = 0x000000200; // get display name
        private const uint SHGFI_TYPENAME = 0x000000400; // get type name
        private const uint SHGFI_ATTRIBUTES = 0x000000800; // get attributes
        private const uint SHGFI_ICONLOCATION = 0x000001000; // get icon location
        private const uint SHGFI_EXETYPE = 0x000002000; // return exe type
        private const uint SHGFI_SYSICONINDEX = 0x000004000; // get system icon index
        private const uint SHGFI_LINKOVERLAY = 0x000008000; // put a link overlay on icon
        private const uint SHGFI_SELECTED = 0x000010000; // show icon in selected state
        private const uint SHGFI_ATTR_SPECIFIED = 0x000020000; // get only specified attributes
        private const uint SHGFI_LARGEICON = 0x000000000; // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001; // get small icon
        private const uint SHGFI_OPENICON = 0x000000002; // get open icon
        private const uint SHGFI_SHELLICONSIZE = 0x000000004; // get shell size icon
        private const uint SHGFI_PIDL = 0x000000008; // pszPath is a pidl
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010; // use passed dwFileAttribute

        /// <summary>
        /// Laid out in sequence so it matches the native structure; the two strings marshal as
        /// fixed 260- and 80-character buffers, and GetIcon passes Marshal.SizeOf of this struct as
        /// the buffer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Reads the label's current text, so the caller gets display text such as "Size: 1.43 MB",
        /// not a number.
        /// </summary>
        public string Size
        {
            get {return Size_Label.Content.ToString();}
        }

        [DllImport("shell32")]
        private static extern int SHGetFileInfo(
        string pszPath, 
        uint dwFileAttributes, 
        out SHFILEINFO psfi, 
        uint cbFileInfo, 
        uint flags
        );

        [DllImport("user32")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns a small or large shell icon as a WPF image, or null when SHGetFileInfo returns
        /// zero.
        /// </summary>
        public static ImageSource GetIcon(string path, bool smallIcon, bool isDirectory)
        {
            // With SHGFI_USEFILEATTRIBUTES the shell picks the icon from the path's name and the
            // attributes passed below, without reading the item on disk, so isDirectory decides
            // whether a folder icon is shown.
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;
            if (smallIcon)
                flags |= SHGFI_SMALLICON;

            uint attributes = FILE_ATTRIBUTE_NORMAL;
            if (isDirectory)
                attributes |= FILE_ATTRIBUTE_DIRECTORY;

            SHFILEINFO info;
            // The bitmap is a copy, so the icon handle returned by the shell is destroyed once it
            // is made.
            if (0 != SHGetFileInfo(path, attributes, out info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), flags))
            {
                ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                DestroyIcon(info.hIcon);
                return icon;
            }

            return null;
        }
        

        private void AddFile_Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = "*.*";
            dialog.Filter = "All Files (*.*)|*.*"; 

            bool? result = dialog.ShowDialog();

            // ShowDialog returns a nullable bool, so a cancelled dialog (false or null) adds
            // nothing.
            if (result == true)
            {

                FileInfo file = new FileInfo(dialog.FileName);
                LVCList.Add(new LVContainer { Img = GetIcon(dialog.FileName, true, false), Name = Parse(dialog.FileName) , FullPath = dialog.FileName, Size = file.Length});
                Size_Label.Content = getSizeAdapted(getSize());
                                   
            }
        }
        /// <summary>
        ///  Returns the file name without the path
        /// </summary>
        /// <param name="s">string to parse</param>
        /// <returns>file name without the path</returns>
        private string Parse(string s)
        {
            // Only a backslash counts as a separator; a trailing one, as on a drive root, is
            // dropped so that D:\ gives D:.
            string[] parse = s.TrimEnd('\\').Split('\\');
            return parse[parse.Length - 1];
        }

        /// <summary>
        /// Divides by 1024 while the value is above 999 and moves one suffix up each time. Example:
        /// 1,500,000 becomes 1464.84 (KB), then 1.43, giving "1.43 MB". A value from 1000 to 1023
        /// bytes shows as "0.98 KB" to "1.00 KB".
        /// </summary>
        private string getSizeAdapted(decimal s)
        {
            string[] suffix = {"B", "KB", "MB", "GB","TB"};     //  Shortest to longest
            
            int i = 0;
            while (s > 999)
            {
                s /= 1024;
                i++;
            }

            return s.ToString("N2") + " " + suffix[i];            
        }

        /// <summary>
        /// Sums the Size of every row now in the list box, in bytes.
        /// </summary>
        private decimal getSize()
        {
            ItemCollection items = Files_Listbox.Items;
            decimal size = 0;

            foreach (LVContainer f in items)
            {
                size += f.Size;
            }

            return size;
        }

        /// <summary>
        /// Replaces WriteList with the rows' full paths in list order, so removed rows are dropped
        /// and added rows kept. The total is summed in the same pass instead of through getSize.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ItemCollection items = Files_Listbox.Items;
            decimal size = 0;

            (Application.Current as App).WriteList.Clear();

            foreach (LVContainer f in items)
            {
                (Application.Current as App).WriteList.Add(f.FullPath);
                size += f.Size;
            }

            Size_Label.Content = ("Size: " + getSizeAdapted(size));

            this.Close();
        }

        /// <summary>
        /// Returns the total bytes of all files under path, recursing into each subfolder. Only the
        /// subfolder calls are guarded, so an exception from reading the top folder itself reaches
        /// the caller.
        /// </summary>
        private long getdirectorySize(string path)
        {
            long result = 0 ;

            DirectoryInfo di = new DirectoryInfo(path);
            
            // Lists the files in this folder; each subfolder is summed in turn below, and one that
            // cannot be read adds nothing.
            FileInfo[] files = di.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    result += files[i].Length;
                }
                catch
                {
                }
                
            }
            foreach (DirectoryInfo sub in di.GetDirectories())
            {
                try
                {
                    result += getdirectorySize(sub.FullName);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            return result;
        }

        private void Adddirectory_Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {


                LVCList.Add(new LVContainer { Img = GetIcon(dialog.SelectedPath, true, true), Name = Parse(dialog.SelectedPath), FullPath = dialog.SelectedPath, Size = getdirectorySize(dialog.SelectedPath) });

                Size_Label.Content = getSizeAdapted(getSize());

            }
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected. Otherwise it indexes LVCList directly,
        /// because the list box shows that collection in the same order.
        /// </summary>
        private void Remove_Button_Click(object sender, RoutedEventArgs e)
        {
            int i = Files_Listbox.SelectedIndex;

            if(i != -1)
            {
                LVCList.RemoveAt(i);
                Size_Label.Content = getSizeAdapted(getSize());
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            LVCList.Clear();

            // Rebuilds the rows from the saved write list so that adds and removes made in this
            // session are discarded. A saved path that no longer exists is left out.
            foreach (string f in (Application.Current as App).WriteList)
            {
                if (Directory.Exists(f))
                    LVCList.Add(new LVContainer { Img = GetIcon(f, true, true), Name = Parse(f), FullPath = f, Size = getdirectorySize(f) });
                else if (File.Exists(f))
                {
                    FileInfo file = new FileInfo(f);

                    LVCList.Add(new LVContainer { Img = GetIcon(f, true, false), Name = Parse(f), FullPath = f, Size = file.Length });
                }
            }
            
           // The same "Size: " prefix as OK adds, so callers get one format.
           Size_Label.Content = "Size: " + getSizeAdapted(getSize());


           this.Close();
        }
        /// <summary>
        /// Blocks until the window closes, then returns the label text. OK and Cancel both leave it
        /// in the "Size: " form.
        /// </summary>
        public string ShowDialogEx()
        {
            this.ShowDialog();
            return this.Size;
        }
        
    }
}
