using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using CommsModel;
using CommsModel.Tests;
using DetectorModel.Translations;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using UniversalModel;
using Xunit;

namespace UnitJobs.Tests
{
    /// <summary>Recordings on the unit's SD card: sessions, schedules, delete, format and the two download methods.</summary>
    public class RecordingTests : IClassFixture<UnitLink>
    {
        private readonly UnitLink link;

        public RecordingTests(UnitLink link)
        {
            this.link = link;
        }

        /// <summary>A video model on a unit whose version and settings tables have been read, as the program reads them on connecting.</summary>
        private VideoModel Model(byte address)
        {
            // Both units are read on every call, whichever address is asked for. link[1] is passed
            // as the model's second state in every case.
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(new[] { this.link[1], this.link[2] }, new GetBuildVersionCommsTask(), new GetAllFlashCommsTask()).Result);
            return this.link.Run(() => new VideoModel(this.link[address], this.link[1], this.link.Comms) { MetaDataStore = new VideoMetaDataModel() });
        }

        private CommsTaskResult Gather(VideoModel model)
        {
            return this.link.Wait<CommsTaskResult>(done => model.GatherVideoSessionsAndVideoSchedules(done));
        }

        private static string Md5(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Lowercase hex of the MD5 hash, the form compared with the DataCRC and IndexCRC
                // elements.
                return string.Concat(md5.ComputeHash(File.ReadAllBytes(path)).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public void SessionsAndSchedulesAreReadWrittenAndDeleted()
        {
            StandInUnit unit = this.link.Unit(2);
            VideoModel model = this.Model(2);
            Assert.Equal(CommsTaskResult.PASS, this.Gather(model));
            Assert.Equal(unit.VideoSessions.Select(s => s.Id), model.VideoSessions.Select(s => s.ID));
            Assert.Equal(unit.VideoSessions.Select(s => s.Frames), model.VideoSessions.Select(s => s.Frames));

            uint now = unit.UnitTime;
            // Starts one hour and ends two hours after the unit's clock; 1 and 60 are passed to
            // VideoSchedule as given.
            var schedule = new VideoSchedule(1, now + 3600, now + 7200, 60);
            Assert.True(model.ValidateNewSchedule(schedule, now).Item1);
            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => model.WriteScheduleToUnit(schedule, done)));
            Assert.Equal(now + 3600, unit.VideoSchedules.Single().StartTime);

            // Gathering again shows the written schedule is read back equal.
            Assert.Equal(CommsTaskResult.PASS, this.Gather(model));
            Assert.Equal(schedule, model.VideoSchedules.Single());
            // now+5000 to now+9000 overlaps the stored now+3600 to now+7200 window, so the overlap
            // error is expected.
            var clash = new VideoSchedule(1, now + 5000, now + 9000, 60);
            Assert.Equal(Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP, model.ValidateNewSchedule(clash, now).Item2);
            // A start 10 s before the unit's clock gives the past error.
            Assert.Equal(Translations.VALIDATE_VIDEO_SCHEDULE_ERROR_PAST, model.ValidateNewSchedule(new VideoSchedule(1, now - 10, now + 10, 60), now).Item2);

            VideoSession first = model.VideoSessions.First();
            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => model.DeleteVideoSession(first, done)));
            Assert.DoesNotContain(unit.VideoSessions, s => s.Id == first.ID);
        }

        [Fact]
        public void FormattingTheCardClearsTheSessions()
        {
            StandInUnit unit = this.link.Unit(1);
            lock (unit.Sync)
            {
                // The card gets a capacity before it is formatted.
                unit.StorageCapacityKB = 1024;
            }
            VideoModel model = this.Model(1);

            Assert.Equal(CommsTaskResult.PASS, this.link.Wait<CommsTaskResult>(done => model.FormatSDCard(done, null)));

            Assert.Empty(unit.VideoSessions);
        }

        [Fact]
        public void ADownloadedSessionIsWrittenWithItsMetaData()
        {
            StandInUnit unit = this.link.Unit(2);
            lock (unit.Sync)
            {
                // A 30-frame session that started ten minutes before the unit's clock.
                unit.VideoSessions.Add(new StandInVideoSession { Id = 7, StartTime = unit.UnitTime - 600, Frames = 30 });
            }
            VideoModel model = this.Model(2);
            Assert.Equal(CommsTaskResult.PASS, this.Gather(model));
            VideoSession session = model.VideoSessions.Single(s => s.ID == 7);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string data = Path.Combine(folder, "v.dat"), index = Path.Combine(folder, "v.idx"), meta = Path.Combine(folder, "v.xml");
                VideoDownloadModelBase download = this.link.Run(() => model.CreateVideoDownloader(session, data, index, meta));
                // For this unit the model picks the plain downloader, not the Mark2 one.
                Assert.IsType<VideoDownloadModel>(download);

                // CompletionHandler is set before StartDownload, so the completion cannot be
                // missed.
                CommsTaskResult result = this.link.Wait<CommsTaskResult>(done => { download.CompletionHandler = done; download.StartDownload(); });

                Assert.Equal(CommsTaskResult.PASS, result);
                Assert.Equal(VideoDownloadModelBase.DownloadState.Downloaded, download.State);
                XElement saved = XDocument.Load(meta).Root.Element("Session");
                // The metadata records the frames downloaded and the MD5 of both files.
                Assert.Equal("30", saved.Element("FramesDownloaded").Value);
                Assert.Equal(Md5(data), saved.Element("DataCRC").Value);
                Assert.Equal(Md5(index), saved.Element("IndexCRC").Value);
                Assert.True(download.MetaData.IsVideoSessionValid());
            }
            finally
            {
                // Removes the folder and its files even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AMark2DownloadIsTheUnitsFilesWithTheirMetaData()
        {
            StandInUnit unit = this.link.Unit(1);
            var standInSession = new StandInVideoSession { Id = 9, StartTime = unit.UnitTime - 9000, Frames = 6000 };
            lock (unit.Sync)
            {
                unit.VideoSessions.Add(standInSession);
            }
            VideoModel model = this.Model(1);
            Assert.Equal(CommsTaskResult.PASS, this.Gather(model));
            VideoSession session = model.VideoSessions.Single(s => s.ID == 9);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string data = Path.Combine(folder, "v.vdf"), index = Path.Combine(folder, "v.vdt"), meta = Path.Combine(folder, "v.xml");
                // Built directly rather than through CreateVideoDownloader, with a fresh metadata
                // object and the given serial text.
                var download = this.link.Run(() => new VideoDownloadModelMark2(this.link[1], this.link.Comms, session, new VideoMetaData(), data, index, meta, "serial"));

                // The user stops the download while the data file, the second one, is transferred,
                // then starts it again, and it goes on where it stopped.
                CommsTaskResult stopped = this.link.Wait<CommsTaskResult>(done =>
                {
                    download.CompletionHandler = done;
                    download.ProgressHandler = percent =>
                    {
                        // Stops at the first progress of 20 % or more that arrives while the state
                        // is still Downloading.
                        if (percent >= 20 && download.State == VideoDownloadModelBase.DownloadState.Downloading)
                        {
                            download.StopDownload();
                        }
                    };
                    download.StartDownload();
                });
                // A download stopped this way still completes with PASS but is not marked as
                // downloaded.
                Assert.Equal(CommsTaskResult.PASS, stopped);
                Assert.False(download.MetaData.IsFileDownloaded());

                // Cleared so the restart runs to the end.
                download.ProgressHandler = null;
                CommsTaskResult result = this.link.Wait<CommsTaskResult>(done => { download.CompletionHandler = done; download.StartDownload(); });

                Assert.Equal(CommsTaskResult.PASS, result);
                Assert.Equal(unit.SessionData(standInSession), File.ReadAllBytes(data));
                Assert.Equal(unit.SessionIndexTable(standInSession), File.ReadAllBytes(index));
                XElement saved = XDocument.Load(meta).Root.Element("Session");
                Assert.Equal(Md5(data), saved.Element("DataCRC").Value);
                // The metadata records that the Mark2 method was used.
                Assert.Equal("true", saved.Element("Mk2DownloadMethod").Value);
                Assert.True(download.MetaData.IsFileDownloaded());
            }
            finally
            {
                // Removes the folder and its files even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
