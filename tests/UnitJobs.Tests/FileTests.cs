using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommsModel;
using CommsModel.Tests;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using UniversalModel;
using Xunit;
using static DorlaTia.BlackfinCore.CountLogCommands;
using static DorlaTia.BlackfinCore.FilesystemCommands;

namespace UnitJobs.Tests
{
    /// <summary>Files on a unit: directory contents, file information, file download and the Bluetooth log download.</summary>
    public class FileTests : IClassFixture<UnitLink>
    {
        private readonly UnitLink link;

        public FileTests(UnitLink link)
        {
            this.link = link;
        }

        /// <summary>Runs a download off the user interface thread, as the program's download thread does.</summary>
        private static T OffUiThread<T>(Action<Action<T>> start)
        {
            T result = default(T);
            var done = new ManualResetEvent(false);
            // result is written before done.Set, and WaitOne returning orders that write before
            // the read below.
            new Thread(() => start(value => { result = value; done.Set(); })).Start();
            Assert.True(done.WaitOne(30000), "the download did not stop");
            return result;
        }

        [Fact]
        public void DirectoryContentsAndFileInformationAreTheUnits()
        {
            StandInUnit unit = this.link.Unit(1);
            lock (unit.Sync)
            {
                // Keyed by directory and file number; the 777 bytes give the size checked at the
                // end.
                unit.Files[Tuple.Create(StandInUnit.DirDvrVdf, (ushort)9)] = new byte[777];
            }
            var model = this.link.Run(() => new DirectoryContentsModel(this.link[1], this.link.Comms));

            CommsTaskResult listed = this.link.Wait<CommsTaskResult>(done => model.GetDirectoryContents(DirectoryIDs.DVRVDF, done));
            CommsTaskResult described = this.link.Wait<CommsTaskResult>(done => model.GetFileInformation(DirectoryIDs.DVRVDF, 9, done));

            Assert.Equal(CommsTaskResult.PASS, listed);
            // The listing must hold file 9 and nothing else.
            Assert.Equal(new ushort[] { 9 }, model.DirectoryContents.FileIdentifiers);
            Assert.Equal(CommsTaskResult.PASS, described);
            Assert.Equal(777u, model.FileDesc.Size);
        }

        [Fact]
        public void AFileDownloadedToDiskIsTheUnitsFileByteForByte()
        {
            // Adding i >> 7 keeps the pattern from repeating every 256 bytes: byte 1 is 131, and
            // byte 128 is (128·131 + 1) mod 256 = 129, so an offset error shows up as wrong bytes.
            byte[] content = Enumerable.Range(0, 30000).Select(i => (byte)(i * 131 + (i >> 7))).ToArray();
            StandInUnit unit = this.link.Unit(1);
            lock (unit.Sync)
            {
                unit.Files[Tuple.Create(StandInUnit.DirDvrVdt, (ushort)4)] = content;
            }
            string path = Path.GetTempFileName();
            try
            {
                var model = new FileDownloadModel(this.link[1], this.link.Comms);
                Tuple<bool, uint> stopped;
                // The stream is disposed before the file is read back, so every written byte is
                // flushed to disk.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    // The description names the directory, file 4, a zero and the content length;
                    // the callback reports success and the address reached.
                    stopped = OffUiThread<Tuple<bool, uint>>(done => model.GetFile(
                        new FileDownloadDescription(DirectoryIDs.DVRVDT, 4, 0, (uint)content.Length), 0, stream, (ok, address) => done(Tuple.Create(ok, address)), null));
                }

                Assert.True(stopped.Item1);
                // The final address must cover at least the whole content.
                Assert.True(stopped.Item2 >= content.Length);
                Assert.Equal(content, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ADownloadOfAFileTheUnitLacksStopsAsFailed()
        {
            var model = new FileDownloadModel(this.link[1], this.link.Comms);

            Tuple<bool, uint> stopped = OffUiThread<Tuple<bool, uint>>(done => model.GetFile(
                new FileDownloadDescription(DirectoryIDs.DVRVDT, 321, 0, 100), 0, new MemoryStream(), (ok, address) => done(Tuple.Create(ok, address)), null));

            Assert.False(stopped.Item1);
            // A missing file fails with no address reached.
            Assert.Equal(0u, stopped.Item2);
        }

        [Fact]
        public void TheBluetoothLogIsDownloadedAndParsed()
        {
            // Built on unit 2 on the UI thread. The index query runs there too, while the entry
            // download runs on its own thread.
            var model = this.link.Run(() => new BluetoothDownloadModel(this.link[2], this.link.Comms));
            Tuple<CommsTaskResult, AddressEntry, AddressEntry> indexes = this.link.Wait<Tuple<CommsTaskResult, AddressEntry, AddressEntry>>(done =>
                model.GetBluetoothAddressIndexes(GeneralLogType.BluetoothRAM, (result, first, last) => done(Tuple.Create(result, first, last))));
            Assert.Equal(CommsTaskResult.PASS, indexes.Item1);

            Tuple<BluetoothDownloadModel.BluetoothDataGatherResult, LogEntryList> entries = OffUiThread<Tuple<BluetoothDownloadModel.BluetoothDataGatherResult, LogEntryList>>(done =>
                model.GetBluetoothEntries(DirectoryIDs.BluetoothLogRAM, indexes.Item2, indexes.Item3, (result, list) => done(Tuple.Create(result, list))));

            Assert.Equal(BluetoothDownloadModel.BluetoothDataGatherResult.Pass, entries.Item1);
            Assert.Equal(this.link.Unit(2).BluetoothLogs[0].Count, entries.Item2.Count);
        }
    }
}
