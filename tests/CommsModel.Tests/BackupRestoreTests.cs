/*
 * Exercises the backup and restore models end to end on the shared validated network. Backup
 * serialises the group into an in-memory XML file, and the tests read it back either as XML or
 * through PeopleCounterRestoreModel. ParseRestoreFile has to run first: it fills the list of file
 * units and returns the parse info that ValidatePhysicalNetworkAgainstFileData, AreUnitsCompatible
 * and RestoreUnit work from. The tests cover the file's summary, a full restore of the master
 * after a setting changes, files that must be refused, and unit pairs that must not be restored
 * onto each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Backing a validated network up to a file (PeopleCounterBackupModel) and restoring a unit
    /// from it (PeopleCounterRestoreModel), as the backup and restore screens do.
    /// </summary>
    [Collection("validated network")]
    public class BackupRestoreTests
    {
        /// <summary>
        /// Shared by every test in the collection, so a test that changes a unit leaves it as it
        /// found it; the restore test asserts the original site name at its end.
        /// </summary>
        private readonly ValidatedNetwork network;

        public BackupRestoreTests(ValidatedNetwork network)
        {
            this.network = network;
        }

        private VirtualBlackfinGroupModel Group
        {
            get { return this.network.Layer.GroupModel; }
        }

        [Fact]
        public void ABackupSummarisesEachUnit()
        {
            XElement file = XElement.Parse(Encoding.UTF8.GetString(this.Backup()));

            // The master is a Gazelle unit, so the file is a version 4 backup.
            Assert.Equal("4.0", (string)file.Attribute("version"));
            // Units are listed in Summary in ID order 1, 2, 3, and only the first one carries a
            // Log-Interval setting.
            List<XElement> units = file.Element("Summary").Elements("Unit").ToList();
            Assert.Equal(new[] { "1", "2", "3" }, units.Select(unit => (string)unit.Attribute("ID")));
            Assert.Equal(new[] { true, false, false }, units.Select(unit => unit.Element("Settings").Element("Log-Interval") != null));
        }

        [Fact]
        public void AUnitIsRestoredFromABackupOfItsNetwork()
        {
            // The backup is taken before the site name is changed, so the file still holds the
            // original name that the restore must put back.
            byte[] file = this.Backup();
            CommsObjectState master = this.network.Master;
            string site = this.ReadInstallation(master).SiteName;
            // Writes a different site name to the master through the device model, so the restore
            // below has something to undo.
            Assert.Equal(CommsTaskResult.PASS, Wizard.Write(this.network.Comms, done =>
            {
                this.network.Layer.DeviceModel.InstallationSettingsModel.SiteName = "Moved elsewhere";
                this.network.Layer.DeviceModel.WriteInstallationSettings(done);
            }));

            var restore = new PeopleCounterRestoreModel();
            var fileUnits = new List<CommsObjectState>();
            // Parsing fills fileUnits with one unit per Unit in the file and returns the result
            // and version that validation needs next.
            PeopleCounterRestoreModel.ParseRestoreInfo parsed = restore.ParseRestoreFile(new MemoryStream(file), fileUnits);
            Assert.Equal(PeopleCounterRestoreModel.ParseRestoreResult.PASS, parsed.Result);
            Assert.Equal("4.0", parsed.Version);
            Assert.Equal(3, fileUnits.Count);
            // Validation against the live units, tools excluded, gives true with an empty message
            // when the file matches the network.
            Assert.Equal(Tuple.Create(true, string.Empty), restore.ValidatePhysicalNetworkAgainstFileData(parsed, this.Group.AllUnitsMinusTools, fileUnits));
            // Single requires exactly one master among the file units and throws if there are none
            // or several.
            CommsObjectState fileMaster = fileUnits.Single(unit => unit.WorldInfo.Master);
            Assert.True(restore.AreUnitsCompatible(master, fileMaster).Item1);

            // RestoreUnit reports through a callback, so Wait supplies the callback and blocks
            // until the result arrives.
            CommsTaskResult result = this.network.Comms.Wait<CommsTaskResult>(done => restore.RestoreUnit(this.network.Comms.Comms, master, fileMaster, done, false));

            Assert.Equal(CommsTaskResult.PASS, result);
            // The name read back from the unit, not the cached model, must equal the one from
            // before the change.
            Assert.Equal(site, this.ReadInstallation(master).SiteName);
        }

        [Fact]
        public void AFileThatIsNotABackupOrWhoseCheckFailsIsRefused()
        {
            var restore = new PeopleCounterRestoreModel();
            string backup = Encoding.UTF8.GetString(this.Backup());
            // The CRC attribute of Data is bumped by one modulo 256, which keeps it in 0 to 255:
            // 17 becomes 18 and 255 becomes 0.
            string crc = XElement.Parse(backup).Element("Data").Attribute("CRC").Value;
            string wrongCrc = backup.Replace("CRC=\"" + crc + "\"", "CRC=\"" + ((int.Parse(crc) + 1) % 256) + "\"");

            // Four inputs: a different root element, version 9.0, a 4.0 file with only an empty
            // Summary, and the real backup with its CRC altered. Each must fail, add no units, and
            // fail validation.
            foreach (string notABackup in new[] { "<Settings version=\"4.0\" />", "<PCSSettings version=\"9.0\" />", "<PCSSettings version=\"4.0\"><Summary /></PCSSettings>", wrongCrc })
            {
                var units = new List<CommsObjectState>();
                PeopleCounterRestoreModel.ParseRestoreInfo parsed = restore.ParseRestoreFile(new MemoryStream(Encoding.UTF8.GetBytes(notABackup)), units);
                Assert.Equal(PeopleCounterRestoreModel.ParseRestoreResult.FAIL, parsed.Result);
                Assert.Empty(units);
                Assert.False(restore.ValidatePhysicalNetworkAgainstFileData(parsed, this.Group.AllUnitsMinusTools, units).Item1);
            }

            // A file that is not XML at all throws; the restore screen catches it as a failed parse.
            Assert.ThrowsAny<XmlException>(() => restore.ParseRestoreFile(new MemoryStream(Encoding.UTF8.GetBytes("counts,1,2,3")), new List<CommsObjectState>()));
        }

        [Fact]
        public void UnitsOfAnotherRoleOrLensOrANetworkWithoutItsMasterAreNotRestored()
        {
            var restore = new PeopleCounterRestoreModel();
            var fileUnits = new List<CommsObjectState>();
            PeopleCounterRestoreModel.ParseRestoreInfo parsed = restore.ParseRestoreFile(new MemoryStream(this.Backup()), fileUnits);
            CommsObjectState fileMaster = fileUnits.Single(unit => unit.WorldInfo.Master);
            CommsObjectState fileNode = fileUnits.First(unit => !unit.WorldInfo.Master);
            CommsObjectState liveNode = this.Group.Nodes[0];

            // A master and a node are not compatible in either direction; two nodes are
            // compatible.
            Assert.False(restore.AreUnitsCompatible(this.network.Master, fileNode).Item1);
            Assert.False(restore.AreUnitsCompatible(liveNode, fileMaster).Item1);
            Assert.True(restore.AreUnitsCompatible(liveNode, fileNode).Item1);
            // Writing a lens type into setting 0x1803 of the file node makes it incompatible with
            // the live node it matched a moment ago.
            fileNode.UpsertFlashEntry(FlashEntryCreation.CreateByteFlashEntry(0x1803, (byte)LensType.TRK_LENS_40));
            Assert.False(restore.AreUnitsCompatible(liveNode, fileNode).Item1);
            // The incompatible pair makes RestoreUnit throw at the call itself, which is why the
            // callback can be null.
            Assert.Throws<InvalidOperationException>(() => restore.RestoreUnit(this.network.Comms.Comms, liveNode, fileNode, null, false));
            // Validating against the nodes alone fails because the file's master has no live
            // counterpart.
            Assert.False(restore.ValidatePhysicalNetworkAgainstFileData(parsed, this.Group.Nodes, fileUnits).Item1);
        }

        private byte[] Backup()
        {
            var stream = new MemoryStream();
            // BackupFile runs through the fixture's Comms.Run. MemoryStream.ToArray still returns
            // the bytes even if the stream has been closed.
            this.network.Comms.Run(() => new PeopleCounterBackupModel().BackupFile(this.Group, stream));
            return stream.ToArray();
        }

        private InstallationSettingsModel ReadInstallation(CommsObjectState unit)
        {
            var read = new InstallationSettingsModel();
            // The settings table is read fresh from the unit and parsed for its build version, so
            // the result reflects the unit itself rather than the layer's model.
            read.ParseFlashSettings(Wizard.ReadSettingsTable(this.network.Comms, unit), unit.BuildVersion);
            return read;
        }
    }
}
