/*
 * Keeps the in-memory list of session download records and hands out a read-only view of it.
 * Records are found by matching session ID, frame count and local recorded start time; they can
 * also be created on demand, added from parsed XML or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using DorlaTia.BlackfinCore;
using PritaraTime;

namespace UniversalModel
{
    internal sealed class VideoMetaDataModel
    {
        private readonly List<VideoMetaData> downloadsMetaData;
        /// <summary>
        /// Wraps the same list, so it shows later additions and removals without copying.
        /// </summary>
        private readonly ReadOnlyCollection<VideoMetaData> readOnlyDownloadsMetaData;

        internal VideoMetaDataModel()
        {
            downloadsMetaData = new List<VideoMetaData>();
            readOnlyDownloadsMetaData = new ReadOnlyCollection<VideoMetaData>(downloadsMetaData);
        }

        internal ReadOnlyCollection<VideoMetaData> DownloadsMetaData { get { return readOnlyDownloadsMetaData; } }

        /// <summary>
        /// Returns the first record whose ID, frame count and RecordedDate all match, or null if
        /// none does. The recorded time is rebuilt as start time plus time zone offset, the same
        /// way FindOrCreate and the download model set RecordedDate, so exact equality holds.
        /// </summary>
        internal VideoMetaData FindMetaDataForVideoSession(VideoSession session)
        {
            VideoMetaData result = null;

            foreach (VideoMetaData md in downloadsMetaData)
            {
                DateTime localMetaDataRecordedTime = PritaraTimeConversion.PritaraTimeToDateTime(session.StartTime);
                localMetaDataRecordedTime = localMetaDataRecordedTime.Add(session.timeZoneOffset);
                
                if (md.SessionID == session.ID && md.TotalFrames == session.Frames && md.RecordedDate == localMetaDataRecordedTime)
                {
                    result = md;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// New records get -1 frames downloaded and empty file names. They are added to the store
        /// so the next lookup finds them.
        /// </summary>
        internal VideoMetaData FindOrCreateMetaDataForVideoSession(VideoSession session, string masterSerialNumber)
        {
            VideoMetaData result = null;

            result = FindMetaDataForVideoSession(session);
            if (result == null)
            {
                result = new VideoMetaData();
                result.MasterSerialNumber = masterSerialNumber;
                result.SessionID = session.ID;
                result.TotalFrames = session.Frames;
                result.FramesDownloaded = -1;
                result.RecordedDate = PritaraTimeConversion.PritaraTimeToDateTime(session.StartTime);
                result.RecordedDate = result.RecordedDate.Add(session.timeZoneOffset);
                result.DownloadedDate = DateTime.MinValue;
                result.RecordedEndTime = PritaraTimeConversion.PritaraTimeToDateTime(session.EndTime);
                result.RecordedEndTime = result.RecordedEndTime.Add(session.timeZoneOffset);
                
                downloadsMetaData.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Matching is by reference, since VideoMetaData does not override Equals, and Remove drops
        /// only the first occurrence.
        /// </summary>
        internal void RemoveMetaDataFromStore(VideoMetaData meta)
        {
            if (downloadsMetaData.Contains(meta))
            {
                downloadsMetaData.Remove(meta);
            }
        }

        /// <summary>
        /// Adds the parsed record without checking for an existing match; if parsing throws,
        /// nothing is added.
        /// </summary>
        internal VideoMetaData ParseMetaDataXML(XDocument meta)
        {
            VideoMetaData vmeta = new VideoMetaData();
            vmeta.ParseMetaData(meta);
            downloadsMetaData.Add(vmeta);
            return vmeta;
        }

        /// <summary>
        /// Adds the record only if this same instance is not already stored. Field changes need no
        /// further action, because the list holds the same object.
        /// </summary>
        internal void UpdateMetaData(VideoMetaData meta)
        {
            if (!downloadsMetaData.Contains(meta))
            {
                downloadsMetaData.Add(meta);
            }
        }
    }
}
