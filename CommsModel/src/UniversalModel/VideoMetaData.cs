/*
 * Holds the record for one downloaded video session and saves and loads it as a single Session
 * element of XML. It keeps MD5 hex digests of the video and index files so later changes on disk
 * can be detected. Completion is judged in one of two ways: by byte addresses against totals when
 * Mk2DownloadMethod is set, otherwise by comparing the downloaded and total frame counts.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace UniversalModel
{
    internal class VideoMetaData
    {
        /// <summary>
        /// A value of -1 in FramesDownloaded and in both Mk2 addresses marks a download that has
        /// not started. IsPartialDownload relies on this, and the Mk2 resume logic treats -1 as
        /// offset 0.
        /// </summary>
        internal VideoMetaData()
        {
            MasterSerialNumber = String.Empty;
            TotalFrames = 0;
            SessionID = 0;
            FramesDownloaded = -1;
            VideoFileName = String.Empty;
            IndexTableFileName = String.Empty;
            PreviewImageFileName = String.Empty;
            RecordedDate = DateTime.MinValue;
            DownloadedDate = DateTime.MinValue;
            RecordedEndTime = DateTime.MinValue;
            DataCRC = String.Empty;
            IndexCRC = String.Empty;
            Mk2DownloadMethod = false;
            Mk2VDTAddress = -1;
            Mk2VDTTotalSize = 0;
            Mk2VDFAddress = -1;
            Mk2VDFTotalSize = 0;
        }

        public string MasterSerialNumber { get; set; }
        public uint TotalFrames { get; set; }
        public int SessionID { get; set; }
        public long FramesDownloaded { get; set; }

        // Information pertaining to the Mk2 VDT/VDF download method
        public bool Mk2DownloadMethod { get; set; }
        public long Mk2VDTAddress { get; set; }
        public long Mk2VDTTotalSize { get; set; }
        public long Mk2VDFAddress { get; set; }
        public long Mk2VDFTotalSize { get; set; }

        public string VideoFileName { get; set; }
        public string IndexTableFileName { get; set; }
        public string PreviewImageFileName { get; set; }
        public DateTime RecordedDate { get; set; }
        public DateTime RecordedEndTime { get; set; }
        public DateTime DownloadedDate { get; set; }
        public string DataCRC { get; set; }
        public string IndexCRC { get; set; }

        /// <summary>
        /// True only when DataCRC holds the literal marker text CORRUPT instead of a digest; a null
        /// DataCRC would throw here.
        /// </summary>
        public bool IsCorrupted
        {
            get
            {
                return DataCRC.Equals("CORRUPT");
            }
        }

        /// <summary>
        /// Reads every Session element under VideoMetaData elements and requires exactly one,
        /// otherwise it throws InvalidOperationException. All core elements must exist, because
        /// Element returns null and reading Value on it throws. The Mk2 elements are optional and
        /// default to false or 0, not to the constructor's -1. Values are copied into this instance
        /// rather than replacing it, so existing references see them.
        /// </summary>
        internal void ParseMetaData(XDocument meta)
        {
            // Dates are parsed with the invariant culture and adjusted to UTC, so a value written
            // with an offset comes back as UTC.
            var results = meta.Descendants("VideoMetaData").Elements("Session").Select(xml => new VideoMetaData
            {
                MasterSerialNumber = xml.Element("MasterSerialNumber").Value,
                SessionID = int.Parse(xml.Element("SessionID").Value),
                TotalFrames = uint.Parse(xml.Element("TotalFrames").Value),
                FramesDownloaded = long.Parse(xml.Element("FramesDownloaded").Value),
                VideoFileName = xml.Element("VideoFileName").Value,
                IndexTableFileName = xml.Element("IndexTableFileName").Value,
                PreviewImageFileName = xml.Element("PreviewImageFileName").Value,
                RecordedDate = DateTime.Parse(xml.Element("RecordedDate").Value, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),
                RecordedEndTime = DateTime.Parse(xml.Element("RecordedEndTime").Value, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),
                DownloadedDate = DateTime.Parse(xml.Element("DownloadedDate").Value, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),
                DataCRC = xml.Element("DataCRC").Value,
                IndexCRC = xml.Element("IndexCRC").Value,
                Mk2DownloadMethod = xml.Element("Mk2DownloadMethod") != null ? bool.Parse(xml.Element("Mk2DownloadMethod").Value) : false,
                Mk2VDTAddress = xml.Element("Mk2VDTAddress") == null ? 0 : long.Parse(xml.Element("Mk2VDTAddress").Value),
                Mk2VDTTotalSize = xml.Element("Mk2VDTTotalSize") == null ? 0 : long.Parse(xml.Element("Mk2VDTTotalSize").Value),
                Mk2VDFAddress = xml.Element("Mk2VDFAddress") == null ? 0 : long.Parse(xml.Element("Mk2VDFAddress").Value),
                Mk2VDFTotalSize = xml.Element("Mk2VDFTotalSize") == null ? 0 : long.Parse(xml.Element("Mk2VDFTotalSize").Value)
            }).ToList();

            if (results.Count > 1 || results.Count == 0)
            {
                throw new InvalidOperationException("Incorrect number of meta data sections");
            }

            MasterSerialNumber = results[0].MasterSerialNumber;
            SessionID = results[0].SessionID;
            TotalFrames = results[0].TotalFrames;
            FramesDownloaded = results[0].FramesDownloaded;
            VideoFileName = results[0].VideoFileName;
            IndexTableFileName = results[0].IndexTableFileName;
            PreviewImageFileName = results[0].PreviewImageFileName;
            RecordedDate = results[0].RecordedDate;
            RecordedEndTime = results[0].RecordedEndTime;
            DownloadedDate = results[0].DownloadedDate;
            DataCRC = results[0].DataCRC;
            IndexCRC = results[0].IndexCRC;
            Mk2DownloadMethod = results[0].Mk2DownloadMethod;
            Mk2VDTAddress = results[0].Mk2VDTAddress;
            Mk2VDTTotalSize = results[0].Mk2VDTTotalSize;
            Mk2VDFAddress = results[0].Mk2VDFAddress;
            Mk2VDFTotalSize = results[0].Mk2VDFTotalSize;
        }

        /// <summary>
        /// Builds the XML that ParseMetaData reads back, using the same element names. XElement
        /// writes the DateTime values in round-trip ISO 8601 form.
        /// </summary>
        internal XDocument CreateMetaData()
        { 
            XDocument doc = new XDocument(
                new XElement("VideoMetaData",
                    new XElement("Session",
                        new XElement("MasterSerialNumber", MasterSerialNumber),
                        new XElement("SessionID", SessionID),
                        new XElement("TotalFrames", TotalFrames),
                        new XElement("FramesDownloaded", FramesDownloaded),
                        new XElement("VideoFileName", VideoFileName),
                        new XElement("IndexTableFileName", IndexTableFileName),
                        new XElement("PreviewImageFileName", PreviewImageFileName),
                        new XElement("RecordedDate", RecordedDate),
                        new XElement("RecordedEndTime", RecordedEndTime),
                        new XElement("DownloadedDate", DownloadedDate),
                        new XElement("DataCRC", DataCRC),
                        new XElement("IndexCRC", IndexCRC),
                        new XElement("Mk2DownloadMethod", Mk2DownloadMethod),
                        new XElement("Mk2VDTAddress", Mk2VDTAddress),
                        new XElement("Mk2VDTTotalSize", Mk2VDTTotalSize),
                        new XElement("Mk2VDFAddress", Mk2VDFAddress),
                        new XElement("Mk2VDFTotalSize", Mk2VDFTotalSize)
                )));

            return doc;
        }

        /// <summary>
        /// The cheap checks run first: both names are set, both files exist and both stored digests
        /// are non-empty. Only then are the files hashed and compared, so any change to either file
        /// after CRCVideoSession makes this return false.
        /// </summary>
        internal bool IsVideoSessionValid()
        {
            if (String.IsNullOrEmpty(VideoFileName)) { return false; }
            if (String.IsNullOrEmpty(IndexTableFileName)) { return false; }
            if (!File.Exists(VideoFileName)) { return false; }
            if (!File.Exists(IndexTableFileName)) { return false; }
            if (String.IsNullOrEmpty(DataCRC)) { return false; }
            if (String.IsNullOrEmpty(IndexCRC)) { return false; }

            string dataHash = CreateHashForFile(VideoFileName);
            string indexTableHash = CreateHashForFile(IndexTableFileName);

            return (dataHash == DataCRC) && (indexTableHash == IndexCRC);
        }

        /// <summary>
        /// Overwrites both stored digests with fresh MD5 hashes of the current files. File.OpenRead
        /// throws if either name is empty or the file is missing.
        /// </summary>
        internal void CRCVideoSession()
        {
            string dataHash = CreateHashForFile(VideoFileName);
            string indexTableHash = CreateHashForFile(IndexTableFileName);

            DataCRC = dataHash;
            IndexCRC = indexTableHash;
        }

        /// <summary>
        /// In Mk2 mode both addresses must reach their totals. Example: VDT 5000 of 5000 and VDF
        /// 12000 of 20000 gives false. In the other mode, done means FramesDownloaded equals
        /// TotalFrames.
        /// </summary>
        internal bool IsFileDownloaded()
        {
            if (Mk2DownloadMethod)
            {
                return (Mk2VDFAddress >= Mk2VDFTotalSize) && !(Mk2VDTAddress < Mk2VDTTotalSize);
            }

            return (TotalFrames == FramesDownloaded);
        }

        /// <summary>
        /// A complete download is never partial. In Mk2 mode any byte fetched for either file
        /// counts; in the other mode any FramesDownloaded value other than -1, including 0, counts.
        /// </summary>
        internal bool IsPartialDownload()
        {
            if (IsFileDownloaded())
            {
                return false;
            }
            
            if (Mk2DownloadMethod)
            {
                return Mk2VDFAddress > 0 || Mk2VDTAddress > 0;
            }

            return FramesDownloaded != -1;
        }
        
        /// <summary>
        /// Writes each hash byte as two lowercase hex digits, so a 16-byte MD5 gives a 32-character
        /// string that is compared as text with the stored digest.
        /// </summary>
        private string CreateHashForFile(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                using (var md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(stream);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sb.Append(hash[i].ToString("x2"));
                    }

                    return sb.ToString();
                }
            }
        }
    }
}
