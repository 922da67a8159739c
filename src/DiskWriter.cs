using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IMAPI2;
using IMAPI2FS;
using System.ComponentModel;
using System.Windows;

namespace SimpleCDBurner
{
    /// <summary>
    /// Turns IMAPI2 burn events into a percentage reported through the BackgroundWorker and a
    /// readable stage text in burnStatus.
    /// </summary>
    public class DiskWriter
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint SHCreateStreamOnFile(
            string pszFile,
            uint grfMode,
            out IStream ppstm);

        public BackgroundWorker Bworker;
        private double _progress;

        public string burnStatus { get; private set; }

        public double progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                // Setting progress always reports it to the worker, so Bworker must be assigned
                // before any update or this throws.
                Bworker.ReportProgress((int) _progress);
            }
        }

        private Disk currentDisk;

        /// <summary>
        /// The worker must have progress reporting enabled, or ReportProgress throws on the first
        /// update.
        /// </summary>
        public DiskWriter(ref BackgroundWorker w)
        {
            currentDisk = null;
            Bworker = w;

        }
        public DiskWriter(Disk d, ref BackgroundWorker w)
        {
            currentDisk = d;
            Bworker = w;
        }

        /// <summary>
        /// Writes an image named mediaName, holding the files and folders in paths, to the disk.
        /// </summary>
        public void Burn(string mediaName, List<string> paths, bool verify, bool close, bool eject)
        {
            Write(CreateImage(mediaName, paths), verify, close, eject);
        }

        /// <summary>
        /// Writes the ISO file to the disk as it is.
        /// </summary>
        public void BurnISO(string mediaName, string isoPath, bool verify, bool close, bool eject)
        {
            IStream stream;
            SHCreateStreamOnFile(isoPath, Win32.STGM_READ | Win32.STGM_SHARE_DENY_WRITE, out stream);
            Write(stream, verify, close, eject);
        }

        /// <summary>
        /// Saves an image named mediaName, holding the files and folders in paths, to isoPath. A
        /// folder path that ends in a separator, like D:\, puts its contents at the image's root.
        /// </summary>
        public void CreateISO(string mediaName, List<string> paths, string isoPath)
        {
            IStream stream = CreateImage(mediaName, paths);
            byte[] buffer = new byte[64 * 1024];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                using (FileStream file = File.Create(isoPath))
                {
                    int count;
                    do
                    {
                        stream.Read(buffer, buffer.Length, read);
                        count = Marshal.ReadInt32(read);
                        file.Write(buffer, 0, count);
                    } while (count > 0);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
        }

        private IStream CreateImage(string mediaName, List<string> paths)
        {
            MsftFileSystemImage image = new MsftFileSystemImage();
            image.VolumeName = mediaName;
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                    image.Root.AddTree(path, true);
                else
                {
                    IStream file;
                    SHCreateStreamOnFile(path, Win32.STGM_READ | Win32.STGM_SHARE_DENY_WRITE, out file);
                    image.Root.AddFile(Path.GetFileName(path), file);
                }
            }
            return image.CreateResultImage().ImageStream;
        }

        private void Write(IStream stream, bool verify, bool close, bool eject)
        {
            MsftDiscFormat2Data dataWriter = new MsftDiscFormat2Data();
            dataWriter.Recorder = currentDisk.recorder;
            dataWriter.ForceMediaToBeClosed = close;
            if (verify)
                dataWriter.BurnVerificationLevel = IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_FULL;
            dataWriter.Update += BurnStatus;
            dataWriter.Write(stream);
            if (eject)
                currentDisk.recorder.EjectMedia();
        }


        private void BurnStatus(object sender, dynamic p)
        {
            try
            {
                // The event argument is read late-bound, so a missing member or a failed cast
                // throws at runtime and ends up in the catch below.
                switch ((int) p.CurrentAction)
                {
                    case (int) IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_CALIBRATING_POWER:
                        burnStatus = "Calibrating Power (OPC)";
                        break;
                    case (int) IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_COMPLETED:
                        burnStatus = "Completed the burn";
                        break;
                    case (int)IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_FINALIZATION:
                        burnStatus = "Finishing the writing";
                        break;
                    case (int) IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_FORMATTING_MEDIA:
                        burnStatus = "Formatting media";
                        break;
                    case (int)IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_INITIALIZING_HARDWARE:
                        burnStatus = "Initializing Hardware";
                        break;
                    case (int)IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_VALIDATING_MEDIA:
                        burnStatus = "Validating media";
                        break;
                    case (int) IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_VERIFYING:
                        burnStatus = "Verifying the data";
                        break;
                    case (int) IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_WRITING_DATA:
                        // Sectors written so far in this session, measured from the start address;
                        // for example 5000 of 20000 sectors gives 25 percent.
                        dynamic writtenSectors = p.LastWrittenLba - p.StartLba;
                        // If the sector count is zero this yields infinity or NaN, and casting
                        // that to int for the progress report gives an undefined value.
                        progress = ((double)writtenSectors / p.SectorCount) * 100;
                        // The progress setter has already reported this value, so the same
                        // percentage is reported twice.
                        Bworker.ReportProgress((int) progress);
                        burnStatus = "Burning data";
                        break;
                    default:
                        burnStatus = "Unknown action";
                        break;
                }
            }
            catch (Exception)
            {
                // Any failure while reading the event, including reporting progress, leaves only
                // this generic status with no detail.
                burnStatus = "Error";
            }
        }

        /// <summary>
        /// Native constants and shell and stream entry points; the flag values follow the Windows
        /// SDK headers.
        /// </summary>
        private class Win32
        {
            public const uint SHGFI_ICON = 0x100;
            public const uint SHGFI_LARGEICON = 0x0; // 'Large icon
            public const uint SHGFI_SMALLICON = 0x1; // 'Small icon

            public const UInt32 FILE_ATTRIBUTE_NORMAL = 0x80;

            //  we will need some of the constants
            public const uint STGM_DELETEONRELEASE = 0x04000000;
            public const uint STGM_SHARE_DENY_WRITE = 0x00000020;
            public const uint STGM_SHARE_DENY_NONE = 0x00000040;
            public const uint STGM_READ = 0x00000000;

            [DllImport("shell32.dll")]
            public static extern IntPtr SHGetFileInfo(
                   string pszPath,
                   uint dwFileAttributes,
                   ref SHFILEINFO psfi,
                   uint cbSizeFileInfo,
                   uint uFlags);

            [DllImport("user32.dll")]
            public static extern bool DestroyIcon(IntPtr handle);

            /// <summary>
            /// PreserveSig is false, so a failing result code is thrown as an exception instead of
            /// being returned.
            /// </summary>
            [DllImport("shlwapi.dll", EntryPoint = "SHCreateStreamOnFileW", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
            public static extern void SHCreateStreamOnFile(
                    string fileName,
                    uint mode,
                    ref IStream stream);
        }

        /// <summary>
        /// Contains information about a file object.
        /// </summary>
        private struct SHFILEINFO
        {
            /// <summary>
            /// Handle to the icon that represents the file. You are responsible for freeing this
            /// icon when you are done.
            /// </summary>
            public IntPtr hIcon;

            /// <summary>
            /// Index of the icon image within the system image list.
            /// </summary>
            public IntPtr iIcon;

            /// <summary>
            /// Array of values indicating the attributes of the file object. For information about
            /// these values, see the IShellFolder::GetAttributesOf method.
            /// </summary>
            public uint dwAttributes;

            /// <summary>
            /// String containing the name of the file as it appears in the Windows Shell, or the
            /// path and file name of the file that contains the icon representing the file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            /// <summary>
            /// String describing the type of file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
    }
}
