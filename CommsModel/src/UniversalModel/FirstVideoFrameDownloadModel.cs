namespace UniversalModel
{
    using System;
    using System.IO;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    using CommsModel;
    using DorlaTia.BlackfinCore;

    /// <summary>
    /// Downloads and extracts the first jpeg frame from a video
    /// </summary>
    internal class FirstVideoFrameDownloadModel : VideoDownloadModel
    {
        /// <summary>
        /// the video meta data final destination
        /// </summary>
        private VideoMetaData finalMetaData;

        /// <summary>
        /// the frame final destination
        /// </summary>
        private readonly string jpegLocation = string.Empty;

        /// <summary>
        /// the metadata final destination
        /// </summary>
        private readonly string finalMetaDataLocation = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirstVideoFrameDownloadModel"/> class.
        /// </summary>
        /// <param name="videoUnit">The video unit.</param>
        /// <param name="commsManager">The comms manager.</param>
        /// <param name="session">The session.</param>
        /// <param name="metaData">The meta data.</param>
        /// <param name="masterSerialNumber">The master serial number.</param>
        /// <param name="metaDataLocation">The meta data location.</param>
        /// <param name="jpegLocation">The jpeg location.</param>
        internal FirstVideoFrameDownloadModel(CommsObjectState videoUnit, CommsManager commsManager, VideoSession session, VideoMetaData metaData,
                                              string masterSerialNumber, string metaDataLocation, string jpegLocation)
            : base(videoUnit, commsManager, session, new VideoMetaData(), GetTempFileName(), GetTempFileName(), GetTempFileName(), masterSerialNumber)
        {
            this.jpegLocation = jpegLocation;
            this.finalMetaDataLocation = metaDataLocation;
            this.finalMetaData = metaData;
        }

        /// <summary>
        /// clean up all files
        /// </summary>
        internal override void Cleanup()
        {
            base.Cleanup();

            try
            {
                // Temp files are deleted quietly; a failure to delete is ignored.
                File.Delete(this.MetaDataPath);
                File.Delete(this.IndexPath);
                File.Delete(this.DataPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// do nothing
        /// </summary>
        /// <param name="val">value to set</param>
        protected override void UpdateMetaDataFramesDownloaded(uint val)
        {
        }

        /// <summary>
        /// if the frame can be extracted, write it out to the local machine
        /// </summary>
        /// <param name="frame">frame to process</param>
        protected override void ProcessFrame(VideoSessionFrame frame)
        {
            // Frames without image data are skipped, so the download continues until one decodes.
            if (frame.Frame != null)
            {
                var bitmap = frame.Frame.GetBitmap();

                using (var stream = File.Create(this.jpegLocation))
                {
                    var enc = new JpegBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bitmap));
                    enc.Save(stream);
                }

                // The metadata points at the preview before it is serialised.
                this.finalMetaData.PreviewImageFileName = this.jpegLocation;                    

                XDocument metaDataXml = this.finalMetaData.CreateMetaData();

                // write out the xml
                using (var stream = new FileStream(this.finalMetaDataLocation, FileMode.Create, FileAccess.ReadWrite))
                {
                    metaDataXml.Save(stream);
                }

                // One frame is enough, so the download stops and the temp files are removed.
                this.StopDownload();
                this.Cleanup();
            }
        }

        /// <summary>
        /// get a temp file name
        /// </summary>
        /// <returns>
        /// a temp file name
        /// </returns>
        private static string GetTempFileName()
        {
            try
            {
                // Path.GetTempFileName creates an empty file and throws if the temp folder is
                // unwritable or full.
                return Path.GetTempFileName();
            }
            catch (Exception)
            {
                //Temp file in app data if temp folder is not accessible
                var appdataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                        "Veltrasoft\\Temp");
                var tempFileName = System.IO.Path.Combine(appdataFolder, Guid.NewGuid().ToString());
                // Creates the folder first so the empty placeholder file can be made, matching
                // GetTempFileName which also leaves a created file.
                Directory.CreateDirectory(appdataFolder);
                File.Create(System.IO.Path.Combine(tempFileName)).Dispose();
                return tempFileName;
            }
        }

    }
}
