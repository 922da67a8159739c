// Stand-in for Windows' IMAPI2 and IMAPI2FS (COM) and the optical drive, which cannot be had off
// Windows. Only the members SimpleCDBurner calls. The drives are folders listed in the environment
// variable IMAPI2_DRIVES, separated by Path.PathSeparator; what a folder holds is the disc in that
// drive. The ISO 9660 image with Joliet is built and read by DiscUtils.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DiscUtils.Iso9660;
using IMAPI2FS;

namespace IMAPI2
{
    /// <summary>
    /// Lists fewer media types than IMAPI2, which also names disk, HD DVD and Blu-ray types.
    /// </summary>
    public enum IMAPI_MEDIA_PHYSICAL_TYPE
    {
        IMAPI_MEDIA_TYPE_UNKNOWN,
        IMAPI_MEDIA_TYPE_CDROM,
        IMAPI_MEDIA_TYPE_CDR,
        IMAPI_MEDIA_TYPE_CDRW,
        IMAPI_MEDIA_TYPE_DVDROM,
        IMAPI_MEDIA_TYPE_DVDRAM,
        IMAPI_MEDIA_TYPE_DVDPLUSR,
        IMAPI_MEDIA_TYPE_DVDPLUSRW,
        IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER,
        IMAPI_MEDIA_TYPE_DVDDASHR,
        IMAPI_MEDIA_TYPE_DVDDASHRW,
        IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER,
        IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER
    }

    public enum IMAPI_BURN_VERIFICATION_LEVEL
    {
        IMAPI_BURN_VERIFICATION_NONE,
        IMAPI_BURN_VERIFICATION_FULL
    }

    /// <summary>
    /// Enumerates the ids of the drives, which are the folders listed in IMAPI2_DRIVES.
    /// </summary>
    public class MsftDiscMaster2 : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            string drives = Environment.GetEnvironmentVariable("IMAPI2_DRIVES") ?? "";
            return drives.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries).GetEnumerator();
        }
    }

    public class MsftDiscRecorder2
    {
        internal string folder;
        internal bool ejected;

        /// <summary>
        /// Fixed strings here; IMAPI2 reports the drive's own vendor and product ids.
        /// </summary>
        public string VendorId { get { return "IMAPI2"; } }
        public string ProductId { get { return "Folder drive"; } }

        /// <summary>
        /// The folder with a trailing separator, as Windows gives D:\.
        /// </summary>
        public string[] VolumePathNames
        {
            // Always exactly one path here; IMAPI2 lists the drive's actual mount points, which
            // may be none.
            get { return new[] { folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar }; }
        }

        public void InitializeDiscRecorder(string recorderUniqueId)
        {
            folder = recorderUniqueId;
        }

        /// <summary>
        /// Opens the tray: this recorder has no disc from now on.
        /// </summary>
        public void EjectMedia()
        {
            // Only a flag that nothing here clears, while the folder keeps its files; IMAPI2 opens
            // the physical tray.
            ejected = true;
        }
    }

    /// <summary>
    /// What Update hands its handlers. Public, since callers read it late-bound.
    /// </summary>
    public class DiscFormat2DataEventArgs
    {
        /// <summary>
        /// Only these four members; IMAPI2's update arguments also carry elapsed, remaining and
        /// total time and buffer usage.
        /// </summary>
        public IMAPI_FS_BURN_ACTION CurrentAction { get; internal set; }
        public int StartLba { get; }
        public int SectorCount { get; internal set; }
        public int LastWrittenLba { get; internal set; }
    }

    public class MsftDiscFormat2Data
    {
        public MsftDiscRecorder2 Recorder { get; set; }
        /// <summary>
        /// Never read here, so the media is not closed, though a filled folder no longer counts as
        /// blank anyway; in IMAPI2 this closes the disc against further sessions.
        /// </summary>
        public bool ForceMediaToBeClosed { get; set; }
        /// <summary>
        /// Any level other than NONE runs the full byte comparison; this enum lacks IMAPI2's QUICK
        /// level.
        /// </summary>
        public IMAPI_BURN_VERIFICATION_LEVEL BurnVerificationLevel { get; set; }
        public event EventHandler<object> Update;

        public bool IsRecorderSupported(MsftDiscRecorder2 recorder)
        {
            // Only checks that the folder exists; IMAPI2 asks whether the drive can write this
            // data format.
            return Directory.Exists(recorder.folder);
        }

        public bool IsCurrentMediaSupported(MsftDiscRecorder2 recorder)
        {
            return !recorder.ejected && Directory.Exists(recorder.folder);
        }

        public bool MediaPhysicallyBlank
        {
            // Blank means the folder is empty, and Recorder must be set first; IMAPI2 reads the
            // blank state from the disc itself.
            get { return !Directory.EnumerateFileSystemEntries(Recorder.folder).Any(); }
        }

        /// <summary>
        /// A 700 MB CD-R: 80 minutes of 75 sectors a second.
        /// </summary>
        public int TotalSectorsOnMedia { get { return 80 * 60 * 75; } }

        public IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType
        {
            // Always CD-R here, whatever the folder holds; IMAPI2 reports the media it detects.
            get { return IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR; }
        }

        /// <summary>
        /// Burns the ISO 9660 image in data: its files are laid out in the drive's folder.
        /// </summary>
        public void Write(IStream data)
        {
            Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_VALIDATING_MEDIA);
            if (!IsCurrentMediaSupported(Recorder) || !MediaPhysicallyBlank)
                throw new InvalidOperationException("There is no blank media in the drive.");
            MemoryStream image = ComStream.ReadAll(data);
            int sectors = (int)((image.Length + 2047) / 2048);
            if (sectors > TotalSectorsOnMedia)
                throw new InvalidOperationException("The image is larger than the media.");

            Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_INITIALIZING_HARDWARE);
            Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_CALIBRATING_POWER);
            using (CDReader reader = new CDReader(image, true, true))
            {
                string[] files = reader.GetFiles("", "*.*", SearchOption.AllDirectories);
                foreach (string dir in reader.GetDirectories("", "*.*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(OnDisc(dir));
                for (int i = 0; i < files.Length; i++)
                {
                    Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_WRITING_DATA, sectors, (int)((long)sectors * i / files.Length));
                    using (Stream source = reader.OpenFile(files[i], FileMode.Open))
                    using (Stream target = File.Create(OnDisc(files[i])))
                        source.CopyTo(target);
                }
                Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_WRITING_DATA, sectors, sectors);
                Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_FINALIZATION);

                if (BurnVerificationLevel != IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_NONE)
                {
                    Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_VERIFYING);
                    foreach (string file in files)
                    {
                        MemoryStream burned = new MemoryStream();
                        using (Stream source = reader.OpenFile(file, FileMode.Open))
                            source.CopyTo(burned);
                        if (!burned.ToArray().SequenceEqual(File.ReadAllBytes(OnDisc(file))))
                            throw new IOException("Verification failed: " + file);
                    }
                }
            }
            Raise(IMAPI_FS_BURN_ACTION.IMAPI_FS_BURN_ACTION_COMPLETED);
        }

        string OnDisc(string pathInImage)
        {
            return Path.Combine(Recorder.folder, pathInImage.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Reports a stage; the data is written from the first sector on, so StartLba is 0.
        /// </summary>
        void Raise(IMAPI_FS_BURN_ACTION action, int sectorCount = 0, int lastWrittenLba = 0)
        {
            Update?.Invoke(this, new DiscFormat2DataEventArgs
            {
                CurrentAction = action, SectorCount = sectorCount, LastWrittenLba = lastWrittenLba
            });
        }
    }

    /// <summary>
    /// An IStream over a .NET stream; only Read is served.
    /// </summary>
    internal class ComStream : IStream
    {
        readonly Stream stream;

        public ComStream(Stream stream)
        {
            this.stream = stream;
        }

        public static MemoryStream ReadAll(IStream source)
        {
            MemoryStream all = new MemoryStream();
            byte[] buffer = new byte[64 * 1024];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                int count;
                do
                {
                    source.Read(buffer, buffer.Length, read);
                    count = Marshal.ReadInt32(read);
                    all.Write(buffer, 0, count);
                } while (count > 0);
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
            all.Position = 0;
            return all;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int count = stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, count);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }
        public void SetSize(long libNewSize) { throw new NotSupportedException(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { throw new NotSupportedException(); }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new NotSupportedException(); }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }
}

namespace IMAPI2FS
{
    public enum IMAPI_FS_BURN_ACTION
    {
        IMAPI_FS_BURN_ACTION_UNKNOWN,
        IMAPI_FS_BURN_ACTION_VALIDATING_MEDIA,
        IMAPI_FS_BURN_ACTION_FORMATTING_MEDIA,
        IMAPI_FS_BURN_ACTION_INITIALIZING_HARDWARE,
        IMAPI_FS_BURN_ACTION_CALIBRATING_POWER,
        IMAPI_FS_BURN_ACTION_WRITING_DATA,
        IMAPI_FS_BURN_ACTION_FINALIZATION,
        IMAPI_FS_BURN_ACTION_COMPLETED,
        IMAPI_FS_BURN_ACTION_VERIFYING
    }

    public class FsiDirectoryItem
    {
        readonly CDBuilder builder;

        internal FsiDirectoryItem(CDBuilder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Adds the folder's contents, under a folder of its name when includeBaseDirectory is set
        /// and the path does not end in a separator (as D:\ does).
        /// </summary>
        public void AddTree(string sourceDirectory, bool includeBaseDirectory)
        {
            string baseName = includeBaseDirectory ? Path.GetFileName(sourceDirectory) : "";
            string root = sourceDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (baseName != "")
                builder.AddDirectory(baseName);
            foreach (string dir in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
                builder.AddDirectory(InImage(baseName, dir.Substring(root.Length)));
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                builder.AddFile(InImage(baseName, file.Substring(root.Length)), file);
        }

        public void AddFile(string path, IStream fileData)
        {
            builder.AddFile(path, IMAPI2.ComStream.ReadAll(fileData).ToArray());
        }

        static string InImage(string baseName, string relativePath)
        {
            string path = relativePath.Replace(Path.DirectorySeparatorChar, '\\');
            return baseName == "" ? path : baseName + "\\" + path;
        }
    }

    public class FileSystemImageResult
    {
        public IStream ImageStream { get; internal set; }
    }

    public class MsftFileSystemImage
    {
        readonly CDBuilder builder = new CDBuilder { UseJoliet = true };

        public MsftFileSystemImage()
        {
            Root = new FsiDirectoryItem(builder);
        }

        public string VolumeName { get; set; }
        public FsiDirectoryItem Root { get; private set; }

        public FileSystemImageResult CreateResultImage()
        {
            builder.VolumeIdentifier = VolumeName;
            return new FileSystemImageResult { ImageStream = new IMAPI2.ComStream(builder.Build()) };
        }
    }
}
