/*
 * Binds an IMAPI2 recorder to one drive id and caches, once, whether the data format supports that
 * recorder and the drive's first mount path; ToString joins that path with the recorder's vendor
 * and product ids.
 */
using IMAPI2;

namespace SimpleCDBurner
{
    /// <summary>
    /// One drive, read once at construction. The drive lists show it through ToString.
    /// </summary>
    public class Disk
    {
        #region Properties

        public MsftDiscRecorder2 recorder { get; private set; }
        public bool support { get; private set; }
        public string volumeName { get; private set; }

        #endregion Properties

        #region Constructors

        public Disk(string recorderId)
        {
            recorder = new MsftDiscRecorder2();
            recorder.InitializeDiscRecorder(recorderId);
            // Checked only here, so a drive that changes later keeps its first answer.
            support = new MsftDiscFormat2Data().IsRecorderSupported(recorder);
            volumeName = recorder.VolumePathNames[0];
        }

        #endregion Constructors

        #region Methods

        public override string ToString()
        {
            return volumeName + " " + recorder.VendorId + " " + recorder.ProductId;
        }

        #endregion Methods
    }
}
