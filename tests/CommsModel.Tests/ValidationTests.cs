using System;
using System.Collections.Generic;
using System.Linq;
using CommsModel;
using DeviceStandIn;
using UniversalModel;
using Xunit;

namespace CommsModel.Tests
{
    /// <summary>
    /// Network validation as the wizard runs it (NetworkLayerModel with the topology grouping, then
    /// the people counter layer made by the registered factories), against stand-in units on one
    /// link.
    /// </summary>
    public class ValidationTests
    {
        [Fact]
        public void ANetworkIsValidatedIntoAPeopleCounterLayerAndAMisplacedUnitIsMovedBySetUnitPositions()
        {
            // Unit 3 hangs too low for its lens, so the layer stops at VALIDATE_POSITION.
            using (var comms = new UnitLink(n => n.Units[2].Settings[0x1800] = StandInUnit.FlashShort(100), 1, 2, 3))
            {
                NetworkLayerModel model;
                // The network model is created inside ValidateNetwork and returned through out.
                List<string> steps = Wizard.ValidateNetwork(comms, out model);

                Assert.Equal("PASS CREATE_GROUPINGS", steps.Last());
                Assert.DoesNotContain(steps, step => step.StartsWith("FAIL"));
                // Validation must leave exactly one algorithm, a people counter layer.
                var layer = Assert.IsType<PeopleCounterAlgorithmLayer>(Assert.Single(model.AllAlgorithms));
                Assert.Equal(1, layer.GroupModel.Master.CanID);
                // Unit 1 is the master, and the other two become nodes in ascending CAN id.
                Assert.Equal(new byte[] { 2, 3 }, layer.GroupModel.Nodes.Select(node => node.CanID));

                // Nodes[1] is unit 3, the one set to height 100.
                CommsObjectState low = layer.GroupModel.Nodes[1];
                // The asserts below show where the tuple lands: its first item, 500, goes to key
                // 0x1801, and its third, 300, to the height entry 0x1800.
                var positions = new Dictionary<CommsObjectState, Tuple<short, short, short>> { { low, Tuple.Create((short)500, (short)0, (short)300) } };
                // The first write of the positions meets unit 3 silent; Retry writes them again.
                steps = Wizard.ValidateLayer(comms, layer, positions, step => comms.Unit(3).Silent = step == "FAIL VALIDATE_POSITION FAILED");

                Assert.Contains("FAIL VALIDATE_POSITION FAILED", steps);
                int failed = steps.IndexOf("FAIL VALIDATE_POSITION FAILED") + 1;
                // The step right after the failure is the failed write, and the one after it is
                // the retry that passes.
                Assert.StartsWith("FAIL CONFIGURE_POSITION", steps[failed]);
                Assert.Equal("PASS CONFIGURE_POSITION", steps[failed + 1]);
                // After the retry, validation goes on to SET_DIAGNOSTICS_STREAMING as its last
                // step.
                Assert.Equal("PASS SET_DIAGNOSTICS_STREAMING", steps.Last());
                Assert.Equal(StandInUnit.FlashShort(300), comms.Network.Unit(3).StoredSettings[0x1800]);
                Assert.Equal(StandInUnit.FlashShort(500), comms.Network.Unit(3).StoredSettings[0x1801]);
                // Every unit, not just the moved one, must end with 0x120 among its active table
                // entries.
                Assert.All(comms.Network.Units, unit => Assert.Contains((ushort)0x120, unit.ActiveTableEntries));
            }
        }

        [Fact]
        public void AValidationCameraWithALowerCanIdThanTheMasterIsGroupedWithIt()
        {
            using (var comms = new UnitLink(n => n.Units[1].Build = 47, 5, 2))
            {
                NetworkLayerModel model;
                List<string> steps = Wizard.ValidateNetwork(comms, out model);

                Assert.Equal("PASS CREATE_GROUPINGS", steps.Last());
                var layer = Assert.IsType<PeopleCounterAlgorithmLayer>(Assert.Single(model.AllAlgorithms));
                Assert.Same(comms[2], layer.GroupModel.Master.ValCam);
            }
        }
    }

    /// <summary>
    /// Network validation's changes to a network: new ids on a clash, a new relay master.
    /// </summary>
    public class NetworkChangeTests
    {
        [Fact]
        public void AnIdClashFailsCheckIdsAndSetIDsMovesOneUnitToAFreeId()
        {
            // Two units share address 2. The second one gets RandomId 777 so the two can be told
            // apart.
            using (var comms = new UnitLink(n => n.Units[2].RandomId = 777, 1, 2, 2))
            {
                NetworkLayerModel model;
                // Passing SET_IDS makes the run end there, which is why exactly two steps are
                // expected.
                List<string> steps = Wizard.ValidateNetwork(comms, out model, NetworkLayerModel.ValidationState.SET_IDS);

                Assert.Equal(new[] { "FAIL CHECK_IDS FAILED_ID_CLASH", "PASS SET_IDS" }, steps);
                Assert.Equal(new byte[] { 1, 2, 3 }, comms.Network.Units.Select(unit => unit.Address).OrderBy(a => a));
                Assert.Equal(new byte[] { 1, 2, 3 }, comms.Comms.CommsObjects.Select(unit => unit.CanID).OrderBy(a => a));
                // Key 1 of the moved unit holds its new id, 3.
                Assert.Equal(StandInUnit.FlashShort(3), comms.Network.Unit(3).StoredSettings[1]);
            }
        }

        [Fact]
        public void ChangeRelayMasterMovesTheCountingSettingsToTheNewMaster()
        {
            using (var comms = new UnitLink(1, 2, 3))
            {
                NetworkLayerModel model;
                // Validation stops at CHECK_RELAY_PRESENT, so the model knows the relay layout
                // before the master changes.
                List<string> steps = Wizard.ValidateNetwork(comms, out model, NetworkLayerModel.ValidationState.CHECK_RELAY_PRESENT);
                Assert.Equal("PASS CHECK_RELAY_PRESENT", steps.Last());
                CommsObjectState newMaster = comms.Comms.FindCommsObject(2);

                // The change goes to every comms object except tools.
                Tuple<CommsTaskResult, List<string>> result = comms.Wait<Tuple<CommsTaskResult, List<string>>>(done =>
                    model.ChangeRelayMaster(newMaster, comms.Comms.CommsObjectsMinusTools, (r, errors) => done(Tuple.Create(r, errors))));

                Assert.Equal(CommsTaskResult.PASS, result.Item1);
                StandInUnit oldUnit = comms.Network.Unit(1);
                StandInUnit newUnit = comms.Network.Unit(2);
                // Key 0x1806 swaps: 2 on the old master, 1 on the new one.
                Assert.Equal(new byte[] { 2 }, oldUnit.StoredSettings[0x1806]);
                Assert.Equal(new byte[] { 1 }, newUnit.StoredSettings[0x1806]);
                Assert.Equal(new byte[] { 3, 1 }, newUnit.StoredSettings[0x1805]);
                Assert.Equal(StandInUnit.FlashString("Line 1|L0;"), newUnit.StoredSettings[0x1E10]);
                // The old master's 0x1E10 and 0x1C10 match its defaults again, so no copy of the
                // moved settings stays behind.
                Assert.Equal(oldUnit.Defaults[0x1E10], oldUnit.StoredSettings[0x1E10]);
                Assert.Equal(oldUnit.Defaults[0x1C10], oldUnit.StoredSettings[0x1C10]);
            }
        }
    }

    /// <summary>Three stand-in units (1 the master) connected once for a test class.</summary>
    public sealed class ThreeUnits : IDisposable
    {
        /// <summary>
        /// xUnit builds this fixture once for ValidationFailureTests, so all theory cases share one
        /// connection.
        /// </summary>
        public ThreeUnits()
        {
            this.Comms = new UnitLink(1, 2, 3);
        }

        internal UnitLink Comms { get; private set; }

        public void Dispose()
        {
            this.Comms.Dispose();
        }
    }

    /// <summary>
    /// Each check of network validation refuses a network that breaks its rule, with its own
    /// result; the stand-in is changed for one run and put back.
    /// </summary>
    public class ValidationFailureTests : IClassFixture<ThreeUnits>
    {
        private readonly UnitLink comms;

        public ValidationFailureTests(ThreeUnits units)
        {
            this.comms = units.Comms;
        }

        [Theory]
        [InlineData("unsupported build", "FAIL CHECK_BUILD_VERSIONS FAILED_CHECK_BUILD_VERSION")]
        [InlineData("relay board among IP and CAN boards", "FAIL CHECK_BUILD_VERSIONS FAILED_CHECK_MIXED_NETWORK")]
        [InlineData("fatal error", "FAIL CHECK_ERROR_STATE FAILED_NETWORK_FATAL_ERROR")]
        [InlineData("newer protocol", "FAIL CHECK_PROTOCOL_VERSIONS FAILED_CHECK_PROTOCOL_VERSION")]
        [InlineData("unknown lens", "FAIL CHECK_LENS_TYPE FAILED_CHECK_LENS_TYPE")]
        [InlineData("two relay masters", "FAIL CHECK_RELAY_PRESENT FAILED_RELAY_CHECK_TOO_MANY_MASTERS")]
        public void ABrokenRuleStopsValidationAtItsCheck(string fault, string failure)
        {
            StandInUnit unit = this.comms.Network.Unit(2);
            // Break returns the undo for its change, so each case leaves the network as it found
            // it.
            Action undo = this.Break(unit, fault);
            try
            {
                NetworkLayerModel model;
                List<string> steps = Wizard.ValidateNetwork(this.comms, out model);

                Assert.Equal(failure, steps.Last());
                // Exactly one FAIL step is allowed, the check that stopped validation; all earlier
                // checks pass.
                Assert.Single(steps, step => step.StartsWith("FAIL"));
            }
            finally
            {
                // The undo runs in finally under the Sync lock, so a failed case does not break
                // the cases after it.
                lock (unit.Sync)
                {
                    undo();
                }
            }
        }

        private Action Break(StandInUnit unit, string fault)
        {
            lock (unit.Sync)
            {
                // Any fault text not matched by a case falls to the default, the two-masters
                // change.
                switch (fault)
                {
                    case "unsupported build":
                        unit.Revision = 200;
                        return () => unit.Revision = 600;
                    case "relay board among IP and CAN boards":
                        unit.BoardByte = 4;
                        return () => unit.BoardByte = 3;
                    case "fatal error":
                        unit.ErrorLevel = 0x21;
                        return () => unit.ErrorLevel = 0;
                    case "newer protocol":
                        unit.ProtocolVersion = 4;
                        return () => unit.ProtocolVersion = 3;
                    case "unknown lens":
                        // 9 is also the lens value the position checks report as an unsupported
                        // lens type.
                        unit.Settings[0x1803] = new byte[] { 9 };
                        return () => unit.Settings[0x1803] = new byte[] { 1 };
                    default:
                        // Relay boards throughout, and a second unit flagged as the master.
                        foreach (StandInUnit each in this.comms.Network.Units)
                        {
                            each.BoardByte = 4;
                        }
                        // Unit 2's 0x1806 is set to 1, the value the new master held after
                        // ChangeRelayMaster. This gives the network two masters.
                        unit.Settings[0x1806] = new byte[] { 1 };
                        return () =>
                        {
                            foreach (StandInUnit each in this.comms.Network.Units)
                            {
                                // Board bytes go back to 5 for the master and 3 for every other
                                // unit, and unit 2's 0x1806 back to 2.
                                each.BoardByte = (byte)(each.IsMaster ? 5 : 3);
                            }
                            unit.Settings[0x1806] = new byte[] { 2 };
                        };
                }
            }
        }
    }
}
