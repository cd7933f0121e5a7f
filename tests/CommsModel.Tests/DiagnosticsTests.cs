using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DeviceStandIn;
using DorlaTia.BlackfinCore;
using PritaraTime;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// A unit's error state and diagnostic log through the diagnostics comms tasks, and the device
    /// model's errors-and-warnings jobs built on them.
    /// </summary>
    [Collection("units")]
    public sealed class DiagnosticsTests
    {
        private readonly UnitLink link;

        /// <summary>
        /// xUnit passes in the one UnitLink of the "units" collection, so every change a test makes
        /// to the units is seen by the classes that run after it.
        /// </summary>
        public DiagnosticsTests(UnitLink link)
        {
            this.link = link;
        }

        [Fact]
        public void ErrorsAndWarningsAreReadWrittenToTheDiagnosticLogFileAndReset()
        {
            CommsObjectState[] units = { this.link[1], this.link[2] };
            PeopleCounterAlgorithmLayerDeviceModel deviceModel = this.DeviceModel(units);
            StandInLogEntry oldest = this.link.Unit(1).DiagnosticLog[0];

            // The logs come back keyed by CAN id, then by each entry's log index.
            var read = this.link.Wait<Tuple<bool, Dictionary<int, Dictionary<uint, LogEntry>>>>(done =>
                deviceModel.GetNetworkErrorsAndWarnings(units, (pass, logs) => done(Tuple.Create(pass, logs))));

            Assert.True(read.Item1);
            Assert.Equal(this.link.Unit(1).DiagnosticLog.Select(e => e.Index), read.Item2[1].Keys.OrderBy(k => k));
            Assert.Equal(this.link.Unit(2).DiagnosticLog.Count, read.Item2[2].Count);

            // GetTempFileName creates an empty file, and File.Create truncates it again. The using
            // closes the stream before the XML is loaded.
            string path = Path.GetTempFileName();
            try
            {
                using (FileStream file = File.Create(path))
                {
                    PeopleCounterAlgorithmLayerDeviceModel.CreateDiagnosticLog(file, read.Item2);
                }
                XElement log = XDocument.Load(path).Root;
                Assert.Equal(new[] { "1", "2" }, log.Elements("Counter").Select(c => (string)c.Attribute("UnitID")));
                // Code holds the entry's log index in decimal.
                XElement entry = log.Element("Counter").Elements("Entry").Single(e => (string)e.Attribute("Code") == oldest.Index.ToString());
                // For example, a type of 0x20010 is written as "0x00020010".
                Assert.Equal("0x" + oldest.Type.ToString("X8"), (string)entry.Attribute("Type"));
                // The parsed timestamp is converted to UTC before it is compared, so the local
                // zone of the test machine does not matter.
                Assert.Equal(oldest.Time.PritaraTimeToDateTime(), DateTime.Parse((string)entry.Attribute("Timestamp")).ToUniversalTime());
                // Data is BitConverter's dash-separated hex; bytes { 9, 0 } give "09-00".
                Assert.Equal(BitConverter.ToString(oldest.Data), (string)entry.Attribute("Data"));
            }
            finally
            {
                File.Delete(path);
            }

            CommsTaskResult reset = this.link.Wait<CommsTaskResult>(done => deviceModel.ResetDeviceErrorsAndWarnings(units, done));

            Assert.Equal(CommsTaskResult.PASS, reset);
            Assert.Empty(this.link.Unit(1).DiagnosticLog);
            Assert.Empty(units[1].DiagnosticsLog.Entries);
        }

        [Fact]
        public void AUnitWithAnEmptyLogDoesNotHideTheOthersLogs()
        {
            CommsObjectState[] units = { this.link[1], this.link[2] };
            PeopleCounterAlgorithmLayerDeviceModel deviceModel = this.DeviceModel(units);
            // Unit 1's log is emptied first, so the read meets one empty log next to a filled one.
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(units[0], new ResetDeviceLogsCommsTask()).Result);
            lock (this.link.Unit(2).Sync)
            {
                this.link.Unit(2).AddDiagnostic(0x020010, new byte[] { 9, 0 });
            }

            var read = this.link.Wait<Tuple<bool, Dictionary<int, Dictionary<uint, LogEntry>>>>(done =>
                deviceModel.GetNetworkErrorsAndWarnings(units, (pass, logs) => done(Tuple.Create(pass, logs))));

            Assert.True(read.Item1);
            // Indexing [1] throws if the key is missing, so unit 1 must appear, with no entries.
            Assert.Empty(read.Item2[1]);
            Assert.Equal(this.link.Unit(2).DiagnosticLog.Select(e => e.Index), read.Item2[2].Keys.OrderBy(k => k));
        }

        /// <summary>
        /// The device model of the units' group, as the grouping makes it once their versions and
        /// world information are read.
        /// </summary>
        private PeopleCounterAlgorithmLayerDeviceModel DeviceModel(CommsObjectState[] units)
        {
            // The grouping needs each unit's build and world info, so both are read before the
            // group is made.
            Assert.Equal(CommsTaskResult.PASS, this.link.Execute(units, new GetBuildVersionCommsTask(), new GetWorldInfoCommsTask()).Result);
            return this.link.Run(() =>
            {
                var group = new VirtualBlackfinGroupModel();
                foreach (CommsObjectState unit in units)
                {
                    group.AddVirtualBlackfin(unit);
                }
                return new PeopleCounterAlgorithmLayerDeviceModel(group, this.link.Comms);
            });
        }
    }
}
