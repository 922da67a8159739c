/*
 * Reads the state of the disc in a given drive through an IMAPI2 MsftDiscFormat2Data bound to that
 * drive's recorder. It records whether the media is supported, whether it is blank, its capacity
 * in bytes and a readable type label. Any exception while querying, including a null disk, leaves
 * support and writeable false, size 0 and the type "ERROR". Isotocd builds one per burn click to
 * decide whether the chosen image can be written.
 */
using IMAPI2;

namespace SimpleCDBurner
{
    public class Media
    {
        #region Fields

        MsftDiscFormat2Data dataWriter;

        #endregion Fields

        #region Properties

        public bool support { get; private set;}
        public bool writeable { get; private set; }
        public string mediaType { get; private set; }
        public long size { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Passing null makes reading d.recorder throw inside the try, so this constructor always
        /// ends in the error state.
        /// </summary>
        public Media() : this(null) { }

        public Media(Disk d)
        {
            dataWriter = new MsftDiscFormat2Data();

            try
            {
                dataWriter.Recorder = d.recorder;

                support = dataWriter.IsCurrentMediaSupported(dataWriter.Recorder);
                // Only blank media counts as writeable; a disc that already holds data reports
                // false here even if it is rewritable.
                writeable = dataWriter.MediaPhysicallyBlank;
                // Converting to long before multiplying by the 2048-byte sector size keeps large
                // discs from overflowing int: 2,298,496 sectors gives 4,707,319,808 bytes.
                size = (long)dataWriter.TotalSectorsOnMedia * 2048;
                switch (dataWriter.CurrentPhysicalMediaType)
                {
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR:
                        mediaType = "CD-R";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDROM:
                        mediaType = "CD-ROM";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW:
                        mediaType = "CD-RW";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR:
                        mediaType = "DVD-R";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW:
                        mediaType = "DVD-RW";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER:
                        mediaType = "DVD-R Dual Layer media";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR:
                        mediaType = "DVD+R";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW:
                        mediaType = "DVD+RW";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER:
                        mediaType = "DVD+RW Dual Layer media";
                        break;
                   case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER:
                        mediaType = "DVD+R Dual Layer media";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM:
                        mediaType = "DVD-RAM";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDROM:
                        mediaType = "DVD-ROM";
                        break;
                    case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN:
                        mediaType = "UNKNOWN";
                        break;
                    // Physical types not named above get "NOT FOUND", which is kept separate from
                    // "UNKNOWN", the value the drive itself reports.
                    default:
                        mediaType = "NOT FOUND";
                        break;
                }
            }
            catch (System.Exception)
            {
                // Clearing every property keeps callers from seeing a partly filled object when a
                // later query fails.
                dataWriter = null;
                support = false;
                writeable = false;
                size = 0;
                mediaType = "ERROR";
            }
        }
        #endregion Constructors
    }
}
