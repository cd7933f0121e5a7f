/*
 * Writes settings through the people counter layer's device model, then reads them back from a
 * unit's settings table. ValidatedNetwork builds three units, makes the first a Gazelle IP master,
 * and runs the wizard once to get a validated layer. That layer is shared by every test in the
 * collection, so all tests change the same device model. Each write test makes its changes inside
 * Wizard.Write and calls the matching Write...Settings with done, then checks for PASS. It then
 * reads raw flash entries with ReadSettingsTable and parses them into fresh models, so each check
 * goes through the unit rather than through the edited model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommsModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PritaraTime;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Three stand-in units validated once into a people counter layer, as the wizard leaves them
    /// for the settings screens. The master is a Gazelle IP master with a Bluetooth module (UART1
    /// speed 0, extension module 2), so relays, FET inputs and Bluetooth are all in play.
    /// </summary>
    public sealed class ValidatedNetwork : IDisposable
    {
        public ValidatedNetwork()
        {
            // The delegate adjusts the first unit's settings when the link is built; the trailing
            // arguments give the three units.
            this.Comms = new UnitLink(network =>
            {
                network.Units[0].MakeGazelleIPMaster();
                network.Units[0].Settings[0x801] = new byte[] { 0 };
                network.Units[0].Settings[0x803] = new byte[] { 2 };
            }, 1, 2, 3);
            NetworkLayerModel model;
            // ValidatedLayer runs the wizard against the link and returns the layer, with the
            // network model coming back through the out parameter.
            this.Layer = Wizard.ValidatedLayer(this.Comms, out model);
            this.Model = model;
        }

        internal UnitLink Comms { get; private set; }

        internal NetworkLayerModel Model { get; private set; }

        internal PeopleCounterAlgorithmLayer Layer { get; private set; }

        internal CommsObjectState Master
        {
            // The master is taken from the validated group, so tests read settings from the unit
            // the layer writes to.
            get { return this.Layer.GroupModel.Master; }
        }

        public void Dispose()
        {
            // As a collection fixture, this runs once, after every test in the collection has
            // finished.
            this.Comms.Dispose();
        }
    }

    /// <summary>
    /// Binds the fixture to the collection name used by CounterSettingsTests, so xUnit creates a
    /// single ValidatedNetwork for all of its tests.
    /// </summary>
    [CollectionDefinition("validated network")]
    public class ValidatedNetworkCollection : ICollectionFixture<ValidatedNetwork>
    {
    }

    /// <summary>
    /// A counter's settings as the settings screens change them: the device model's create,
    /// modify and remove calls, then Write...Settings to the unit; each is read back from the
    /// unit's settings table.
    /// </summary>
    [Collection("validated network")]
    public class CounterSettingsTests
    {
        private readonly ValidatedNetwork network;

        public CounterSettingsTests(ValidatedNetwork network)
        {
            this.network = network;
        }

        private PeopleCounterAlgorithmLayerDeviceModel DeviceModel
        {
            get { return this.network.Layer.DeviceModel; }
        }

        private string Build
        {
            // The master's build version is passed to each parser along with the table read from
            // the master.
            get { return this.network.Master.BuildVersion; }
        }

        [Fact]
        public void CountLinesAndRegistersOfEachTypeAreWrittenAndReadBack()
        {
            // The delegate makes the model changes and ends with a write call that is given done;
            // Write returns the CommsTaskResult compared below.
            CommsTaskResult result = Wizard.Write(this.network.Comms, done =>
            {
                PeopleCounterAlgorithmLayerDeviceModel model = this.DeviceModel;
                // Parsing first loads the unit's current lines and registers into the shared model
                // before anything is created.
                model.ParseFlashSettings();
                // Item1 of each create and modify call is the success flag and is asserted true.
                Assert.True(model.CreateBasicLineCounter("Exit").Item1);
                List<IndividualCountLineModel> lines = model.CountLines.CountLines.Where(line => line.Enabled).ToList();
                Assert.True(model.CreateSequentialRegister("Through", lines).Item1);
                Assert.True(model.CreateAlternativeRegister("Either", lines).Item1);
                Assert.True(model.CreateBasicExternalRegister("Door", 2).Item1);
                Assert.True(model.CreateTamperRegister("Tamper").Item1);
                var basics = model.Counters.Counters.Where(c => c.CounterType == AvailableCounterTypes.BASIC_LINE).ToList();
                // Sums the first two basic line registers, with the second flagged true. It reads
                // back as "C0;C1,-;", so the flagged register is subtracted.
                Assert.True(model.CreateSummationRegister("Net", new Dictionary<IndividualCounterModel, bool> { { basics[0], false }, { basics[1], true } }).Item1);
                IndividualCounterModel through = model.Counters.Counters.Single(c => c.CounterType == AvailableCounterTypes.SEQUENTIAL);
                // Reversing the line order turns L0,L1 into L1,L0 while keeping the T,G,* tail, as
                // the read-back expects.
                Assert.True(model.ModifySequentialRegister(through, "Back through", lines.AsEnumerable().Reverse()).Item1);
                IndividualCounterModel door = model.Counters.Counters.Single(c => c.CounterType == AvailableCounterTypes.BASIC_EXTERNAL);
                // The external input changes from 2 to 3, which reads back as E3.
                Assert.True(model.ModifyBasicExternalRegister(door, "Side door", 3).Item1);
                IndividualCounterModel tamper = model.Counters.Counters.Single(c => c.CounterType == AvailableCounterTypes.TAMPER);
                // Tamper has no dependants, so removal succeeds, and it is absent from the
                // read-back registers.
                Assert.Equal(PeopleCounterAlgorithmLayerDeviceModel.CounterCountlineRemoveResult.CCRSState.SUCCESS, model.RemoveCounterAndAssociatedEntities(tamper).State);
                model.WriteCountlineAndCounterSettings(done);
            });

            Assert.Equal(CommsTaskResult.PASS, result);
            IList<BlackfinFlashEntry> table = Wizard.ReadSettingsTable(this.network.Comms, this.network.Master);
            var counters = new CountersModel();
            counters.ParseFlashEntries(table, this.Build);
            var countLines = new CountLinesModel();
            countLines.ParseFlashSettings(table, this.Build);
            Assert.Equal(new[] { "Line 1", "Exit" }, countLines.CountLines.Where(line => line.Enabled).Select(line => line.Name));
            Assert.Equal(
                new[] { "BASIC_LINE Line 1 L0;", "BASIC_LINE Exit L1;", "SEQUENTIAL Back through L1,L0,T,G,*;", "ALTERNATIVE Either L0,L1,|,G,*,S;", "BASIC_EXTERNAL Side door E3;", "SUMMATION Net C0;C1,-;" },
                counters.Counters.Where(c => c.CounterType != AvailableCounterTypes.DISABLED)
                    .Select(c => c.CounterType + " " + c.CounterName + " " + c.CounterScript.CreateCounterScriptString()));
            // The table still yields 32 registers; unused ones are DISABLED and were filtered out
            // of the comparison above.
            Assert.Equal(32, counters.Counters.Count);
        }

        [Fact]
        public void ARegisterOthersDependOnIsNotRemovedAndNamesAreChecked()
        {
            // Nothing here is written, so the unit is left as it was. ParseFlashSettings is called
            // again at the end, after the edits.
            this.network.Comms.Run(() =>
            {
                PeopleCounterAlgorithmLayerDeviceModel model = this.DeviceModel;
                model.ParseFlashSettings();
                IndividualCounterModel line1 = model.Counters.Counters[0];
                Assert.True(model.CreateSummationRegister("Twice", new Dictionary<IndividualCounterModel, bool> { { line1, false } }).Item1);

                var removal = model.RemoveCounterAndAssociatedEntities(line1);
                // A register that another register refers to is kept: the state is DEPENDANTS, the
                // list names Twice, and its type stays BASIC_LINE.
                Assert.Equal(PeopleCounterAlgorithmLayerDeviceModel.CounterCountlineRemoveResult.CCRSState.DEPENDANTS, removal.State);
                Assert.Equal("Twice", Assert.Single(removal.Dependants).CounterName);
                Assert.Equal(AvailableCounterTypes.BASIC_LINE, line1.CounterType);
                // Removing the first count line is refused in the same way, since its register now
                // has a dependant.
                Assert.Equal(PeopleCounterAlgorithmLayerDeviceModel.CounterCountlineRemoveResult.CCRSState.DEPENDANTS,
                    model.RemoveCountLineAndAssociatedCounter(model.CountLines.CountLines[0]).State);

                // Twice is already taken, and "a|b" is rejected; '|' is the character that
                // separates a name from its script in register entries.
                Assert.Equal(PeopleCounterAlgorithmLayerDeviceModel.VALID_COUNTER_NAME.ALREADY_EXISTS, model.IsCounterNameValid("Twice", false));
                Assert.Equal(PeopleCounterAlgorithmLayerDeviceModel.VALID_COUNTER_NAME.INVALID, model.IsCounterNameValid("a|b", false));
                Assert.Equal(PeopleCounterAlgorithmLayerDeviceModel.VALID_COUNTER_NAME.VALID, model.IsCounterNameValid("Lobby", false));
                model.ParseFlashSettings();
            });
        }

        [Fact]
        public void RelaysCanIOChannelsAndFetInputsAreWrittenAndReadBack()
        {
            CommsTaskResult result = Wizard.Write(this.network.Comms, done =>
            {
                PeopleCounterAlgorithmLayerDeviceModel model = this.DeviceModel;
                model.ParseFlashSettings();
                model.CANIO.CANIOID = 9;
                model.CANIO.Channels[0].State = CANIOChannelModel.ChannelState.OUTPUT;
                model.CANIO.Channels[1].State = CANIOChannelModel.ChannelState.INPUT;
                model.CANIO.Channels[1].EnablePullUp = true;
                // Channel 1 becomes an input with pull-up and a pulse gate from 20 to 400; these
                // are read back as nullable ushorts.
                model.CANIO.Channels[1].MinPulseWidthGate = 20;
                model.CANIO.Channels[1].MaxPulseWidthGate = 400;
                RelaySettingsModel relay = model.Relay.RelaySettings[0];
                relay.Enabled = true;
                relay.Polarity = true;
                relay.HeartbeatEnabled = true;
                relay.HeartbeatPeriod = 60;
                relay.HeartbeatPulseWidth = 250;
                RelayCounterModel onRelay = model.Relay.RelayCounters[0];
                onRelay.Enabled = true;
                // The relay counter points at the first relay's index, and ApplySettings is called
                // on it before the write.
                onRelay.OnRelay = relay.RelayIndex;
                onRelay.PulseWidth = 150;
                onRelay.ApplySettings();
                // Only the second FET input is enabled, with a debounce of 25; the first stays
                // off, as the read-back expects.
                model.Relay.FETInputs[1].Enabled = true;
                model.Relay.FETInputs[1].DebouncePeriod = 25;
                model.WriteRelayAndCANIOSettings(done);
            });

            Assert.Equal(CommsTaskResult.PASS, result);
            IList<BlackfinFlashEntry> table = Wizard.ReadSettingsTable(this.network.Comms, this.network.Master);
            var canIO = new CANIOModel();
            canIO.ParseFlashSettings(table, this.Build);
            var counters = new CountersModel();
            counters.ParseFlashEntries(table, this.Build);
            var countLines = new CountLinesModel();
            countLines.ParseFlashSettings(table, this.Build);
            var relays = new RelayModel();
            // RelayModel parsing needs the count lines and registers parsed from the same table,
            // plus the unit generation, Gazelle here to match the master.
            relays.ParseFlashSettings(table, this.Build, countLines.CountLines, counters.Counters, true, CommsObjectState.UnitGeneration.Gazelle);

            Assert.Equal(9, canIO.CANIOID);
            Assert.Equal(CANIOChannelModel.ChannelState.OUTPUT, canIO.Channels[0].State);
            // Values are boxed into object arrays so that one Equal covers them all. Each literal
            // is cast to its property's type, because a boxed int does not equal a boxed ushort.
            Assert.Equal(new object[] { CANIOChannelModel.ChannelState.INPUT, true, (ushort?)20, (ushort?)400 },
                new object[] { canIO.Channels[1].State, canIO.Channels[1].EnablePullUp, canIO.Channels[1].MinPulseWidthGate, canIO.Channels[1].MaxPulseWidthGate });
            RelaySettingsModel readRelay = relays.RelaySettings[0];
            Assert.Equal(new object[] { true, true, true, (ushort)60, (ushort)250 },
                new object[] { readRelay.Enabled, readRelay.Polarity, readRelay.HeartbeatEnabled, readRelay.HeartbeatPeriod, readRelay.HeartbeatPulseWidth });
            // Three relays read back with ids 0, 1 and 0, and the third's index lies on the CANIO
            // rather than on the unit.
            Assert.Equal(new[] { 0, 1, 0 }, relays.RelaySettings.Select(r => r.RelayIndex.RelayID));
            Assert.True(relays.RelaySettings[2].RelayIndex.OnCANIO);
            RelayCounterModel readCounter = relays.RelayCounters[0];
            Assert.True(readCounter.Enabled);
            // Same rather than Equal: the parsed counter must refer to the very RelayIndex object
            // held by the relay.
            Assert.Same(readRelay.RelayIndex, readCounter.OnRelay);
            Assert.Equal(150, readCounter.PulseWidth);
            Assert.Equal(new[] { false, true }, relays.FETInputs.Select(fet => fet.Enabled));
            Assert.Equal(25, relays.FETInputs[1].DebouncePeriod);
        }

        [Fact]
        public void TuningSettingsAreWrittenAndReadBack()
        {
            CommsTaskResult result = Wizard.Write(this.network.Comms, done =>
            {
                // Tuning is changed on the model as it stands, without parsing the flash settings
                // first.
                AdvancedTuningSettingsModel tuning = this.DeviceModel.AdvancedTuningSettingsModel;
                tuning.IsCoupleCountingEnabled = true;
                tuning.IsDeferredInitialisationEnabled = true;
                tuning.IsExtendedGroupingModeEnabled = true;
                tuning.DiscriminationSensitivity = 42;
                this.DeviceModel.WriteAdvancedTuningSettings(done);
            });

            Assert.Equal(CommsTaskResult.PASS, result);
            var read = new AdvancedTuningSettingsModel();
            read.ParseFlashSettings(Wizard.ReadSettingsTable(this.network.Comms, this.network.Master), this.Build);
            Assert.Equal(new object[] { true, true, true, (ushort)42 },
                new object[] { read.IsCoupleCountingEnabled, read.IsDeferredInitialisationEnabled, read.IsExtendedGroupingModeEnabled, read.DiscriminationSensitivity });
            // The nodes receive the tuning too, but only deferred initialisation and extended
            // grouping are checked on them.
            Assert.NotEmpty(this.network.Layer.GroupModel.Nodes);
            foreach (CommsObjectState node in this.network.Layer.GroupModel.Nodes)
            {
                var nodeRead = new AdvancedTuningSettingsModel();
                nodeRead.ParseFlashSettings(Wizard.ReadSettingsTable(this.network.Comms, node), node.BuildVersion);
                Assert.Equal(new[] { true, true }, new[] { nodeRead.IsDeferredInitialisationEnabled, nodeRead.IsExtendedGroupingModeEnabled });
            }
        }

        [Fact]
        public void AnIrc4ProductReadsExtendedGroupingFromAnEarlierBuildThanOthers()
        {
            var entries = new List<BlackfinFlashEntry> { FlashEntryCreation.CreateStringFlashEntry(13, "IRC4-100"), FlashEntryCreation.CreateShortFlashEntry(11, 1) };
            var irc4 = new AdvancedTuningSettingsModel();
            irc4.ParseFlashSettings(entries, "42.4.1.400");
            Assert.True(irc4.IsExtendedGroupingModeEnabled);

            entries[0] = FlashEntryCreation.CreateStringFlashEntry(13, "PC-IP");
            entries[1] = FlashEntryCreation.CreateShortFlashEntry(11, 2);
            var other = new AdvancedTuningSettingsModel();
            // With a different product string and entry value at the same build, extended grouping
            // reads as disabled.
            other.ParseFlashSettings(entries, "42.4.1.400");
            Assert.False(other.IsExtendedGroupingModeEnabled);
        }

        [Fact]
        public void InstallationSettingsWithTheirTimeZoneAreWrittenToEveryUnitAndReadBack()
        {
            // The first zone that supports DST is chosen with ApplyDST false, so the read-back
            // shows the flag stayed off on a DST zone.
            PritaraTimeZoneInfo zone = PritaraTimeZoneInfo.TimeZones.First(z => z.SupportsDST);
            CommsTaskResult result = Wizard.Write(this.network.Comms, done =>
            {
                InstallationSettingsModel installation = this.DeviceModel.InstallationSettingsModel;
                installation.SiteName = "North mall";
                installation.SiteID = "0042";
                installation.UserString = "Level 2";
                installation.LogInterval = 300;
                installation.TimeZone = new PritaraTimeZone(zone) { ApplyDST = false };
                this.DeviceModel.WriteInstallationSettings(done);
            });

            Assert.Equal(CommsTaskResult.PASS, result);
            // Installation settings go to every unit except tools, so each unit's table is read
            // and checked separately.
            foreach (CommsObjectState unit in this.network.Layer.GroupModel.AllUnitsMinusTools)
            {
                var read = new InstallationSettingsModel();
                read.ParseFlashSettings(Wizard.ReadSettingsTable(this.network.Comms, unit), unit.BuildVersion);
                Assert.Equal(new object[] { "North mall", "0042", "Level 2", 300, zone.TimeZoneID, false },
                    new object[] { read.SiteName, read.SiteID, read.UserString, read.LogInterval, read.TimeZone.TimeZoneID, read.TimeZone.ApplyDST });
            }
        }

        [Fact]
        public void BluetoothSettingsAreWrittenAndReadBack()
        {
            var uuid = new Guid("0f3c2a44-9d1b-4e6a-8c77-31d5e2b0a9f1");
            CommsTaskResult result = Wizard.Write(this.network.Comms, done =>
            {
                // The model must report Bluetooth, which the fixture's master setup is there to
                // provide.
                Assert.True(this.DeviceModel.BluetoothCapable);
                BluetoothSettings bluetooth = this.DeviceModel.BluetoothModel.Settings;
                bluetooth.ClassicMode = BluetoothClassicEnum.MacAddressScanning;
                bluetooth.LowEnergyMode = BluetoothLowEnergyEnum.iBeacon;
                bluetooth.SPPTimeout = 120;
                bluetooth.UUID = uuid;
                bluetooth.Major = 7;
                bluetooth.Minor = 11;
                bluetooth.TxPower = BluetoothTxPowerEnum.Minus4;
                bluetooth.AdInterval = 100;
                bluetooth.AdTimeout = 30;
                this.DeviceModel.WriteBluetoothSettings(done);
            });

            Assert.Equal(CommsTaskResult.PASS, result);
            var read = new BluetoothModel();
            // BluetoothModel parses the table without a build version, unlike the other models
            // here.
            read.ParseFlashEntries(Wizard.ReadSettingsTable(this.network.Comms, this.network.Master));
            BluetoothSettings back = read.Settings;
            // SPPTimeout is compared as a uint and the other numbers as ushorts, because the boxed
            // types must match for Equal to pass.
            Assert.Equal(new object[] { BluetoothClassicEnum.MacAddressScanning, BluetoothLowEnergyEnum.iBeacon, 120u, uuid, (ushort)7, (ushort)11, BluetoothTxPowerEnum.Minus4, (ushort)100, (ushort)30 },
                new object[] { back.ClassicMode, back.LowEnergyMode, back.SPPTimeout, back.UUID, back.Major, back.Minor, back.TxPower, back.AdInterval, back.AdTimeout });
        }
    }
}
