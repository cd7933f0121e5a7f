/*
 * Tests the mounting checks of PeopleCounterPositionChecks on comms objects built in memory, with
 * no link to units. Unit fills each object with a firmware version, a board name, settings entries
 * for height, X, zero and the lens, and a coverage of 150. ValidateHeightsXandY judges each unit's
 * own values, and CheckUnitPositions judges how neighbours lie along X. A result is PASS, WARNINGS
 * or ERRORS, with one text per finding that starts with the unit's id.
 */
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using UniversalModel;
using Xunit;
using Results = UniversalModel.PeopleCounterPositionChecks.UnitPositioningResults;

namespace CommsModel.Tests
{
    /// <summary>
    /// The mounting checks the layer's VALIDATE_POSITION step and the configuration wizard run:
    /// height, X and Y for each unit's lens, then the coverage of neighbouring units. The units
    /// are comms objects holding the settings and world info a validated network gives them.
    /// </summary>
    public class PositionCheckTests
    {
        [Fact]
        public void HeightsOutsideTheLensRangeAreErrorsAndNearItsEdgesWarnings()
        {
            Assert.Equal(Results.ResultEnum.PASS, Heights(Unit(1, height: 300), Unit(2, height: 450)).Result);

            // With the default 60 lens, 230 gives a warning where 300 and 450 pass.
            Results warning = Heights(Unit(1, height: 300), Unit(2, height: 230));
            Assert.Equal(Results.ResultEnum.WARNINGS, warning.Result);
            Assert.Equal(new[] { "ID: 2 Height in warning range" }, warning.WarningStrings);

            // Errors outrank warnings and hide them.
            Results errors = Heights(Unit(1, height: 100), Unit(2, height: 230), Unit(3, height: 300, x: 20000));
            // Unit 1's height of 100 and unit 3's X of 20000 are errors. Unit 2's warning height
            // of 230 is then not listed.
            Assert.Equal(Results.ResultEnum.ERRORS, errors.Result);
            Assert.Equal(new[] { "ID: 1 Height invalid", "ID: 3 X not in valid range" }, errors.ErrorStrings);
            Assert.Empty(errors.WarningStrings);

            // Only unit 1's lens error is expected, though unit 2 stands at 100, the height that
            // made unit 1 invalid above.
            Results lens = Heights(Unit(1, height: 300, lens: 9), Unit(2, height: 100));
            Assert.Equal(new[] { "ID: 1 Unsupported lens type" }, lens.ErrorStrings);
        }

        [Fact]
        public void NeighbouringCoverageIsCheckedForGapsAndOverlaps()
        {
            Assert.Equal(Results.ResultEnum.PASS, PeopleCounterPositionChecks.CheckUnitPositions(new[] { Unit(1, x: 0), Unit(2, x: 200) }).Result);
            // A single unit has no neighbours to compare, so it passes.
            Assert.Equal(Results.ResultEnum.PASS, PeopleCounterPositionChecks.CheckUnitPositions(new[] { Unit(1, x: 0) }).Result);

            // Units 0 and 200 apart are covered together, while unit 3 at 2000 stands apart. The
            // warning names the two groups {1, 2} and {3}.
            Results gap = PeopleCounterPositionChecks.CheckUnitPositions(new[] { Unit(1, x: 0), Unit(2, x: 200), Unit(3, x: 2000) });
            Assert.Equal(Results.ResultEnum.WARNINGS, gap.Result);
            Assert.Contains(gap.WarningStrings, warning => warning.Contains("{1, 2}, {3}"));
            Assert.Empty(gap.ErrorStrings);

            // Two units at the same X give a warning that ends with their ids.
            Results onTop = PeopleCounterPositionChecks.CheckUnitPositions(new[] { Unit(1, x: 0), Unit(2, x: 0) });
            Assert.Equal(Results.ResultEnum.WARNINGS, onTop.Result);
            Assert.Contains(onTop.WarningStrings, warning => warning.EndsWith(" 1, 2"));
        }

        private static Results Heights(params CommsObjectState[] units)
        {
            return PeopleCounterPositionChecks.ValidateHeightsXandY(units);
        }

        /// <summary>A people counter unit as validation leaves it: build, settings table, world info.</summary>
        private static CommsObjectState Unit(byte id, short height = 300, short x = 0, byte lens = (byte)LensType.TRK_LENS_60)
        {
            // Unit numbers the object by id only; the other two arguments are zero.
            var unit = new CommsObjectState(new VirtualBlackfin(id, 0, 0));
            unit.MainImage = new VirtualBlackfin.FirmwareVersion { Build = 42, Major = 4, Minor = 1, Revision = 600 };
            unit.Board = "CAN Node";
            // Keys 0x1800, 0x1801 and 0x1803 take the height, X and lens parameters, and 0x1802 is
            // always zero.
            unit.UpsertFlashEntry(FlashEntryCreation.CreateShortFlashEntry(0x1800, height));
            unit.UpsertFlashEntry(FlashEntryCreation.CreateShortFlashEntry(0x1801, x));
            unit.UpsertFlashEntry(FlashEntryCreation.CreateShortFlashEntry(0x1802, 0));
            unit.UpsertFlashEntry(FlashEntryCreation.CreateByteFlashEntry(0x1803, lens));
            // Every unit gets the same coverage, so the tests vary only height, X and lens.
            unit.WorldInfo.MaxCoverage = 150;
            return unit;
        }
    }
}
