/*
 * Builds one Disk per recorder id the IMAPI2 disc master enumerates, in enumeration order; no
 * drives gives an empty list, and a Disk constructor that throws aborts the whole DiskManager.
 */
using System.Collections.Generic;
using IMAPI2;

namespace SimpleCDBurner
{
    /// <summary>
    /// The drives, read once at construction.
    /// </summary>
    public class DiskManager
    {
        #region Properties

        public List<Disk> disksHandle { get; private set; }

        public int count
        {
            get { return disksHandle.Count; }
        }

        #endregion Properties

        #region Constructors

        public DiskManager()
        {
            disksHandle = new List<Disk>();
            foreach (string recorderId in new MsftDiscMaster2())
                disksHandle.Add(new Disk(recorderId));
        }

        #endregion Constructors
    }
}
