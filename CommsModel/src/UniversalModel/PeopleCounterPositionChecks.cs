/*
 * Checks where people-counting units are placed and reports PASS, WARNINGS or ERRORS, each with
 * text messages. ValidateHeightsXandY checks each unit's height against bands chosen by its lens,
 * and its X and Y against fixed limits. It then merges the per-unit results so that any error
 * hides all warnings. CheckUnitPositions compares every pair of eligible units through
 * isOverlapping, which places a coverage square and a smaller square sized by CalculateMinOverlap
 * around each unit, then sorts the units into lists by the code returned. It then joins the
 * overlapping units into connected groups and builds gap, overlap and separation warnings through
 * the message helpers, which use the Translations labels.
 */
namespace UniversalModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using DorlaTia.BlackfinCore;
    using global::CommsModel;
    using DetectorModel.Translations;

    /// <summary>
    /// Holds no fields, so each call works only from the sequence passed to it. CheckUnitPositions
    /// walks that sequence several times, so the sequence has to yield the same units on every
    /// pass.
    /// </summary>
    internal static class PeopleCounterPositionChecks
    {
        /// <summary>
        /// Types of warnings that can arise from posisiton checks
        /// </summary>
        private enum ValidationResult
        {
            /// <summary>
            /// WARNING_MAXOVERLAP is formatted by MessageWithTwoUnits, WARNING_GAP by
            /// MessageWithGrouping, and WARNING_SEPERATION by MessageWithUnitList or
            /// MessageWithTwoUnits. Any other pairing of value and helper yields an empty string.
            /// </summary>
            WARNING_MAXOVERLAP,
            WARNING_GAP,
            WARNING_SEPERATION,
        }
        
    
        /// <summary>
        /// Hold the results of the position checks
        /// </summary>
        internal class UnitPositioningResults
        {
            /// <summary>
            /// Current result of checks
            /// </summary>
            internal enum ResultEnum
            {
                /// <summary>
                /// ERRORS is the worst outcome and PASS the best. The aggregation code compares
                /// these values only with ==, so nothing here relies on their numeric order.
                /// </summary>
                ERRORS = 0,
                WARNINGS,
                PASS,
            }

            /// <summary>
            /// All the warning messages currently created from the position checks
            /// </summary>
            internal List<string> WarningStrings { get; set; }

            /// <summary>
            /// All the error messages currently created from the position checks
            /// </summary>
            internal List<string> ErrorStrings { get; set; }

            /// <summary>
            /// Starts as PASS and is lowered by the checks. When ValidateHeightsXandY aggregates,
            /// it fills only ErrorStrings for an ERRORS result and only WarningStrings for a
            /// WARNINGS result, so callers should read the list that matches Result.
            /// </summary>
            internal ResultEnum Result { get; set; }

            /// <summary>
            /// Both lists start empty rather than null, so every check can Add or AddRange into
            /// them directly. A result that nobody changes reads as a PASS with no messages.
            /// </summary>
            internal UnitPositioningResults()
            {
                WarningStrings = new List<string>();
                ErrorStrings = new List<string>();
                Result = ResultEnum.PASS;
            }
        }


        /// <summary>
        /// Check that all units heights/x/y are OK
        /// Each comms object is checked in turn, then errors/warnings are aggregated at the end.
        /// </summary>
        /// <param name="commsObjects"></param>
        /// <returns></returns>
        internal static UnitPositioningResults ValidateHeightsXandY(IEnumerable<CommsObjectState> commsObjects)
        {
            // Keeps one result per unit, so the final pass can decide the overall outcome from the
            // worst unit and copy only the messages of that severity.
            List<UnitPositioningResults> validationResults = new List<UnitPositioningResults>();

            foreach (CommsObjectState commsObject in commsObjects)
            {
                // Each unit's result is put in the list before its checks run, so the Result and
                // messages set below are what the aggregation loop later reads.
                UnitPositioningResults unitResult = new UnitPositioningResults();
                unitResult.Result = UnitPositioningResults.ResultEnum.PASS;
                validationResults.Add(unitResult);

                // Every supported lens sets all four thresholds in the switch below; the zeros are
                // only starting values.
                int warningThresholdMax = 0;
                int warningThresholdMin = 0;
                int errorThresholdMax = 0;
                int errorThresholdMin = 0;

                // Each lens has a narrow warning band nested inside a wider error band, both
                // measured in the units of Height. For TRK_LENS_60, a height from 250 to 450
                // passes, 220 to 249 or 451 to 480 gives a warning, and anything below 220 or
                // above 480 is an error.
                switch (commsObject.Lens)
                {
                    case LensType.TRK_LENS_60:
                        warningThresholdMin = 250;
                        warningThresholdMax = 450;
                        errorThresholdMin = 220;
                        errorThresholdMax = 480;
                        break;
                    case LensType.TRK_LENS_50:
                        warningThresholdMin = 320;
                        warningThresholdMax = 550;
                        errorThresholdMin = 280;
                        errorThresholdMax = 590;
                        break;
                    case LensType.TRK_LENS_40:
                        warningThresholdMin = 400;
                        warningThresholdMax = 700;
                        errorThresholdMin = 350;
                        errorThresholdMax = 750;
                        break;
                    case LensType.TRK_LENS_20:
                        warningThresholdMin = 800;
                        warningThresholdMax = 1450;
                        errorThresholdMin = 700;
                        errorThresholdMax = 1550;
                        break;
                    case LensType.TRK_LENS_90:
                        warningThresholdMin = 250;
                        warningThresholdMax = 450;
                        errorThresholdMin = 225;
                        errorThresholdMax = 475;
                        break;
                    default:
                        // An unsupported lens ends the whole method here and returns only this
                        // unit's result. Units after it are not checked, and results already
                        // gathered for earlier units are not part of the returned value.
                        unitResult.Result = UnitPositioningResults.ResultEnum.ERRORS;
                        unitResult.ErrorStrings.Add("ID: " + commsObject.CanID + " Unsupported lens type");
                        return unitResult;
                }
                // Example for TRK_LENS_50 with Height 300: the height lies inside 280 to 590, so
                // the outer test passes, but it is below 320, so the unit gets a height warning
                // and its X and Y are never examined.
                if (commsObject.Height >= errorThresholdMin && commsObject.Height <= errorThresholdMax)
                {
                    // The checks form one else-if chain, so each unit gets at most one message. A
                    // height warning hides any X or Y problem, and an X error hides a Y error.
                    if (commsObject.Height < warningThresholdMin || commsObject.Height > warningThresholdMax)
                    {
                        unitResult.Result = UnitPositioningResults.ResultEnum.WARNINGS;
                        unitResult.WarningStrings.Add("ID: " + commsObject.CanID + " Height in warning range");
                    }
                    else if (commsObject.X < -10000 || commsObject.X > 10000)
                    {
                        // X and Y must each lie within -10000 to 10000 inclusive. These limits are
                        // tested only when the height is inside the warning band.
                        unitResult.Result = UnitPositioningResults.ResultEnum.ERRORS;
                        unitResult.ErrorStrings.Add("ID: " + commsObject.CanID + " X not in valid range");
                    }
                    else if (commsObject.Y < -10000 || commsObject.Y > 10000)
                    {
                        unitResult.Result = UnitPositioningResults.ResultEnum.ERRORS;
                        unitResult.ErrorStrings.Add("ID: " + commsObject.CanID + " Y not in valid range");
                    }
                }
                else
                {
                    // A height outside the error band is reported without looking at X or Y.
                    unitResult.Result = UnitPositioningResults.ResultEnum.ERRORS;
                    unitResult.ErrorStrings.Add("ID: " + commsObject.CanID + " Height invalid");
                }
            }

            // Count the number of unit failures to determine our final result
            int resultErrors = 0;
            int resultWarnings = 0;
            // Each unit holds a single Result, so it is counted as an error or as a warning, never
            // both; PASS units are not counted.
            foreach (UnitPositioningResults currentResult in validationResults)
            {
                if (currentResult.Result == UnitPositioningResults.ResultEnum.ERRORS)
                {
                    ++resultErrors;
                }
                else if (currentResult.Result == UnitPositioningResults.ResultEnum.WARNINGS)
                {
                    ++resultWarnings;
                }
            }

            // Aggregate our unit tests into our final result message, starting with our worst case error/warning
            UnitPositioningResults finalResult = new UnitPositioningResults();
            finalResult.Result = UnitPositioningResults.ResultEnum.PASS;
            // Errors take precedence. When any unit has ERRORS, only error messages are copied and
            // every warning is dropped; warnings are reported only when no unit has an error.
            if (resultErrors > 0)
            {
                finalResult.Result = UnitPositioningResults.ResultEnum.ERRORS;
                foreach (UnitPositioningResults currentResult in validationResults)
                {
                    if (currentResult.Result == UnitPositioningResults.ResultEnum.ERRORS)
                    {
                        finalResult.ErrorStrings.AddRange(currentResult.ErrorStrings);
                    }
                }
            }
            else if (resultWarnings > 0)
            {
                finalResult.Result = UnitPositioningResults.ResultEnum.WARNINGS;
                foreach (UnitPositioningResults currentResult in validationResults)
                {
                    if (currentResult.Result == UnitPositioningResults.ResultEnum.WARNINGS)
                    {
                        finalResult.WarningStrings.AddRange(currentResult.WarningStrings);
                    }
                }
            }

            // An empty input sequence never enters the loop, so it returns PASS with empty message
            // lists.
            return finalResult;
        }


        /// <summary>
        /// Check for: overlapping coverage, coverage gaps, units that are too seperated
        /// </summary>
        /// <param name="commsObjects"></param>
        /// <returns></returns>
        internal static UnitPositioningResults CheckUnitPositions(IEnumerable<CommsObjectState> commsObjects)
        {
            // overlapWarnings only collects overlap messages. They are later moved into the warnings,
            // so this method never returns ERRORS.
            List<string> WarningStrings = new List<string>();
            List<string> overlapWarnings = new List<string>();

            // units with separation problems
            List<byte> unitsWithSeperation = new List<byte>();
            // half completed pairs of units with overlapping problems, they should come in pairs, but dont always
            List<byte> unitsWithHalfPairProblems = new List<byte>();
            // units with warnings individually i.e. overlapping too much with another unit
            List<byte> unitsWithIndividualProblems = new List<byte>();
            // pairs of units with overlapping problems (stored in groups of 2)
            List<byte> overlappingPairs = new List<byte>();
            // groups of units, which can be either contiguous, or with gaps
            List<List<byte>> groups = new List<List<byte>>();
            // return the results of the checks
            UnitPositioningResults UnitsSeperatedResult = new UnitPositioningResults();

            // abort everything if no units are connected
            if (Enumerable.Count(commsObjects) == 0)
            {
                // An empty sequence throws instead of returning a result. With exactly one unit,
                // the else-if below is false and the untouched PASS result is returned, since
                // there is no pair to compare.
                throw new Exception("AllVirtualBlackfins can not be empty");
            }
            // if only a single unit is connected then ignore all these position checks
            else if (Enumerable.Count(commsObjects) > 1)
            {
                // first perform all the test for things like overlapping coverage and gaps in coverage
                foreach (CommsObjectState commsObject in commsObjects)
                {
                    // check that only physical people counters are checked and that the build is not advanced detector tech or virtual camera.
                    // otherwise we will also end up testing with the advanced detector / valcam unit into the equation
                    if (commsObject.Board != "ValCam" && commsObject.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion && commsObject.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                    {
                        // The inner loop starts again from the first unit, so every pair of
                        // eligible units is compared twice, once in each order. Objects sharing a
                        // CanID are never compared with each other. The Contains checks and the
                        // CanID ordering tests below stop the double visits from adding
                        // duplicates.
                        foreach (CommsObjectState nextCommsObject in commsObjects)
                        {
                            // only check physcial people counters and not the virtual camera in the unit testing and when units are not the same
                            if (nextCommsObject.CanID != commsObject.CanID && nextCommsObject.Board != "ValCam" && nextCommsObject.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion && nextCommsObject.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                            {
                                // make the comparison
                                int overlappingResult = isOverlapping(commsObject, nextCommsObject);
                                // add all and any unit groupings if a unit is overlapping/too seperated
                                if (overlappingResult != 0)
                                {
                                    // Only the visit where the first unit has the lower CanID
                                    // records the pair, so overlappingPairs holds each unordered
                                    // pair once, as two consecutive bytes with the lower CanID
                                    // first. Every nonzero code means the coverage squares meet,
                                    // so all such pairs later link their units into one group.
                                    if (commsObject.CanID < nextCommsObject.CanID)
                                    {
                                        overlappingPairs.Add(commsObject.CanID);
                                        overlappingPairs.Add(nextCommsObject.CanID);
                                    }
                                    // isOverlapping returns 3 or 4 when the smaller min-overlap
                                    // squares do not meet. It returns 5 or 6 when they meet and
                                    // both per-axis edge distances are below the smaller
                                    // min-overlap radius, and 7 or 8 otherwise. The even code of
                                    // each pair means the coverage overlap area passed the limit,
                                    // and only those cases add a two-unit overlap message.
                                    switch (overlappingResult)
                                    {
                                        // Results of comparing two units for safe distances of coverage
                                        // Overlapping coverage is just too much
                                        case 3:
                                            // Both units have a warning that they over overlapping too much, but are safe for coverage
                                            if (!unitsWithIndividualProblems.Contains(commsObject.CanID))
                                            {
                                                unitsWithIndividualProblems.Add(commsObject.CanID);
                                            }
                                            if (!unitsWithIndividualProblems.Contains(nextCommsObject.CanID))
                                            {
                                                unitsWithIndividualProblems.Add(nextCommsObject.CanID);
                                            }
                                            break;
                                        case 4:
                                            // Both units are overlapping but are safe for coverage
                                            if (!unitsWithIndividualProblems.Contains(commsObject.CanID))
                                            {
                                                unitsWithIndividualProblems.Add(commsObject.CanID);
                                            }
                                            if (!unitsWithIndividualProblems.Contains(nextCommsObject.CanID))
                                            {
                                                unitsWithIndividualProblems.Add(nextCommsObject.CanID);
                                            }
                                            if (commsObject.CanID < nextCommsObject.CanID)
                                            {
                                                overlapWarnings.Add(MessageWithTwoUnits(ValidationResult.WARNING_MAXOVERLAP, commsObject.CanID, nextCommsObject.CanID));
                                            }
                                            break;
                                        // 5 and 6 mean the units will have half pairs
                                        case 5:
                                        // Half-pair units are only collected here. Further down
                                        // they move into the separation warning list, but only if
                                        // they are not also in unitsWithSeperation.
                                        case 6:
                                            if (!unitsWithHalfPairProblems.Contains(commsObject.CanID))
                                            {
                                                unitsWithHalfPairProblems.Add(commsObject.CanID);
                                            }
                                            if (!unitsWithHalfPairProblems.Contains(nextCommsObject.CanID))
                                            {
                                                unitsWithHalfPairProblems.Add(nextCommsObject.CanID);
                                            }
                                            // half pairs that also overlap too much are given a unit overlapping warning
                                            if (overlappingResult == 6)
                                            {
                                                if (commsObject.CanID < nextCommsObject.CanID)
                                                {
                                                    overlapWarnings.Add(MessageWithTwoUnits(ValidationResult.WARNING_MAXOVERLAP, commsObject.CanID, nextCommsObject.CanID));
                                                }
                                            }
                                            break;
                                        // the distance between the units are too far apart, and both are safe for coverage
                                        case 7:
                                            // Both units have been detected to be too far seperated from each other
                                            if (!unitsWithSeperation.Contains(commsObject.CanID))
                                            {
                                                unitsWithSeperation.Add(commsObject.CanID);
                                            }
                                            if (!unitsWithSeperation.Contains(nextCommsObject.CanID))
                                            {
                                                unitsWithSeperation.Add(nextCommsObject.CanID);
                                            }
                                            break;
                                        case 8:
                                            // both units are too far seperated and also get the overlapping warning
                                            if (!unitsWithSeperation.Contains(commsObject.CanID))
                                            {
                                                unitsWithSeperation.Add(commsObject.CanID);
                                            }
                                            if (!unitsWithSeperation.Contains(nextCommsObject.CanID))
                                            {
                                                unitsWithSeperation.Add(nextCommsObject.CanID);
                                            }
                                            if (commsObject.CanID < nextCommsObject.CanID)
                                            {
                                                overlapWarnings.Add(MessageWithTwoUnits(ValidationResult.WARNING_MAXOVERLAP, commsObject.CanID, nextCommsObject.CanID));
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Builds groups from the recorded pairs. Each pair member goes into a group that
                // already holds it, or, for the first member of a pair, a group holding its
                // partner; otherwise a new group is made. Every pair that mentions the unit is
                // then pulled into that group.
                if (overlappingPairs.Count > 0)
                {
                    bool groupedAlready = false;
                    int groupIndex = 0;
                    for (int i = 0; i < overlappingPairs.Count; i++)
                    {
                        byte currUnit = overlappingPairs[i];
                        groupedAlready = false;

                        // Pairs sit at even and odd indexes, so an even index guarantees that
                        // overlappingPairs[i + 1] exists and is this unit's partner.
                        bool isCurrUnitFirstInPair = i % 2 == 0;

                        // find overlapping units already in groups and add to it
                        for (int existingGroupIndex = 0; existingGroupIndex < groups.Count; existingGroupIndex++)
                        {
                            // if grouping already has unit or it should but not yet created, use this one
                            if (groups[existingGroupIndex].Contains(currUnit) || (isCurrUnitFirstInPair == true && groups[existingGroupIndex].Contains(overlappingPairs[i + 1])))
                            {
                                // The first matching group wins. A unit that is in two groups at
                                // this point is reconciled by the merge step below.
                                groupIndex = existingGroupIndex;
                                groupedAlready = true;
                                break;
                            }
                        }

                        // otherwise create a new group
                        if (!groupedAlready)
                        {
                            List<byte> group = new List<byte>();
                            group.Add(currUnit);
                            groups.Add(group);

                            groupIndex = groups.Count - 1;
                        }

                        // group it
                        for (int j = 0; j < overlappingPairs.Count(); j += 2)
                        {
                            // Example: with pairs (1,2) and (2,3), handling unit 2 pulls 1, 2 and
                            // 3 into the same group, because both pairs mention it.
                            if (overlappingPairs[j] == currUnit || overlappingPairs[j + 1] == currUnit)
                            {
                                if (!groups[groupIndex].Contains(overlappingPairs[j]))
                                {
                                    groups[groupIndex].Add(overlappingPairs[j]);
                                }

                                if (!groups[groupIndex].Contains(overlappingPairs[j + 1]))
                                {
                                    groups[groupIndex].Add(overlappingPairs[j + 1]);
                                }
                            }
                        }
                    }
                    // Merges any two groups that share a unit and restarts the scan after each
                    // merge. The loop ends when a full scan finds no shared unit, which leaves
                    // disjoint connected sets. Example: {1,2} and {2,3} become {1,2,3}.
                    if (groups.Count > 1)
                    {
                        // combined groups that share common units
                        bool combinedGroups;
                        do
                        {
                            combinedGroups = false;
                            for (int i = 0; i < groups.Count; ++i)
                            {
                                for (int j = i + 1; j < groups.Count; ++j)
                                {
                                    bool foundUnitInCommon = false;
                                    foreach (byte unitA in groups[i])
                                    {
                                        foreach (byte unitB in groups[j])
                                        {
                                            if (unitA == unitB)
                                            {
                                                foundUnitInCommon = true;
                                                break;
                                            }
                                        }
                                        if (foundUnitInCommon)
                                        {
                                            break;
                                        }
                                    }
                                    if (foundUnitInCommon)
                                    {
                                        foreach (byte unit in groups[j])
                                        {
                                            if (!groups[i].Contains(unit))
                                            {
                                                groups[i].Add(unit);
                                            }
                                        }
                                        // Group j is removed only after its units are copied into
                                        // group i. The breaks that follow stop both loops from
                                        // going on with indexes that RemoveAt has shifted.
                                        groups.RemoveAt(j);
                                        combinedGroups = true;
                                        break;
                                    }
                                }
                                if (combinedGroups)
                                {
                                    break;
                                }
                            }
                        } while (combinedGroups);
                    }
                }

                // make sure all loose ends not in a group are added into a single group
                foreach (CommsObjectState commsObject in commsObjects)
                {
                    // but check that only physical people counters are checked and that the build is not advanced detector tech or virtual camera.
                    // otherwise we will also end up testing with the advanced detector / valcam unit into the equation
                    if (commsObject.Board != "ValCam" && commsObject.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion && commsObject.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL)
                    {
                        // Each eligible unit that overlaps no other unit gets a group of its own.
                        // After this, every eligible unit is in exactly one group, and ineligible
                        // units are in none.
                        bool isUnitGroupped = false;
                        foreach (List<byte> group in groups)
                        {
                            if (group.Contains(commsObject.CanID))
                            {
                                isUnitGroupped = true;
                                break;
                            }
                        }
                        if (!isUnitGroupped)
                        {
                            List<byte> group = new List<byte>();
                            group.Add(commsObject.CanID);
                            groups.Add(group);
                        }
                    }
                }

                // check if there are gaps in coverage
                if (Enumerable.Count(groups) > 1)
                {
                    // More than one group means the eligible units split into sets whose coverage
                    // never links, so one gap warning lists every group. Example: if 1 overlaps 2
                    // and 3 overlaps nothing, the groups are {1, 2} and {3}, and a single gap
                    // warning names both.
                    WarningStrings.Add(MessageWithGrouping(ValidationResult.WARNING_GAP, groups));
                }

                // add the messages for units overlapping too much
                if (overlapWarnings.Count > 0)
                {
                    // Warnings come back in a fixed order: the gap warning first, then one overlap
                    // message per pair, then the combined separation list.
                    WarningStrings.AddRange(overlapWarnings);
                }

                // add half paired units that are not too far seperated, together with their partners
                foreach (byte unit in unitsWithHalfPairProblems)
                {
                    // Each half-pair unit that was not also flagged as too separated joins the
                    // separation list. For each recorded pair whose first, lower-CanID member is
                    // this unit, the partner is added as well, whatever code that pair got.
                    if (!unitsWithSeperation.Contains(unit))
                    {
                        if (!unitsWithIndividualProblems.Contains(unit))
                        {
                            unitsWithIndividualProblems.Add(unit);
                        }
                        for (int i = 0; i < overlappingPairs.Count(); i += 2)
                        {
                            if (overlappingPairs[i] == unit)
                            {
                                if (!unitsWithIndividualProblems.Contains(overlappingPairs[i + 1]))
                                {
                                    unitsWithIndividualProblems.Add(overlappingPairs[i + 1]);
                                }
                            }
                        }
                    }
                }

                UnitsSeperatedResult.Result = UnitPositioningResults.ResultEnum.PASS;
                if (unitsWithIndividualProblems.Count > 0)
                {
                    // Sorting by CanID puts the units in the message in ascending order, whatever
                    // order they were found in.
                    unitsWithIndividualProblems.Sort();
                    WarningStrings.Add(MessageWithUnitList(ValidationResult.WARNING_SEPERATION, unitsWithIndividualProblems));
                }

                // Only WARNINGS or PASS can result here, and a PASS result carries no messages.
                if (WarningStrings.Count > 0)
                {
                    UnitsSeperatedResult.Result = UnitPositioningResults.ResultEnum.WARNINGS;
                    UnitsSeperatedResult.WarningStrings.AddRange(WarningStrings);
                }
            }

            // PASS also comes back unchanged when none or only one of the units passes the
            // eligibility filter, because then no pair is compared and at most one group exists.
            return UnitsSeperatedResult;
        }

        /// <summary>
        /// Compares two units as axis-aligned squares centred on X and Y. The first test uses
        /// coverage squares of half-width MaxCoverage; the second uses smaller squares whose
        /// half-width comes from CalculateMinOverlap. It returns 0 when the coverage squares do not
        /// meet and otherwise one of 3 to 8, because the values 1 and 2 are only intermediate
        /// results that the second test refines.
        /// </summary>
        private static int isOverlapping(CommsObjectState unit1, CommsObjectState unit2)
        {

            int result = 0;
            // Generate dimensions
            int unit1MinX = unit1.X - unit1.WorldInfo.MaxCoverage;
            int unit1MaxX = unit1.X + unit1.WorldInfo.MaxCoverage;
            int unit1MinY = unit1.Y - unit1.WorldInfo.MaxCoverage;
            int unit1MaxY = unit1.Y + unit1.WorldInfo.MaxCoverage;

            int unit2MinX = unit2.X - unit2.WorldInfo.MaxCoverage;
            int unit2MaxX = unit2.X + unit2.WorldInfo.MaxCoverage;
            int unit2MinY = unit2.Y - unit2.WorldInfo.MaxCoverage;
            int unit2MaxY = unit2.Y + unit2.WorldInfo.MaxCoverage;

            // Determine if the line between the camera views cross, then determine if they overlap
            // i.e the x-axis (1:camera 1, 2:camera 2: 1,2:intersect)
            //   1212
            //  X-axis (1 must be greater or less than 2 on both ends for there to be no intersection with the line)
            if (unit1MaxX >= unit2MinX && unit1MinX <= unit2MaxX && unit1MaxY >= unit2MinY && unit1MinY <= unit2MaxY)
            {
                // For partly overlapping squares, the smaller edge distance is the overlap width.
                // Example: unit 1 at X 0 and unit 2 at X 150, both with MaxCoverage 100, span
                // -100..100 and 50..250. The two distances are 350 and 50, so minX is 50; with
                // equal Y, minY is 200 and the area is 10000.
                int minX = System.Math.Abs(unit1MinX - unit2MaxX) > System.Math.Abs(unit2MinX - unit1MaxX) ? System.Math.Abs(unit2MinX - unit1MaxX) : System.Math.Abs(unit1MinX - unit2MaxX);
                int minY = System.Math.Abs(unit1MinY - unit2MaxY) > System.Math.Abs(unit1MaxY - unit2MinY) ? System.Math.Abs(unit1MaxY - unit2MinY) : System.Math.Abs(unit1MinY - unit2MaxY);
                int areaOfOverlap = minX * minY;
    
                // 2 × MaxCoverage² is half the area of that unit's coverage square, whose side is
                // 2 × MaxCoverage. In the example above the limit is 20000, so an area of 10000
                // leaves the result at 1.
                int unit1clearanceCircle = unit1.WorldInfo.MaxCoverage * unit1.WorldInfo.MaxCoverage * 2;
                int unit2clearanceCircle = unit2.WorldInfo.MaxCoverage * unit2.WorldInfo.MaxCoverage * 2;

                // Exceeding the limit of either unit is enough to mark the pair as overlapping too
                // much.
                if (areaOfOverlap > unit1clearanceCircle || areaOfOverlap > unit2clearanceCircle)
                {
                    result = 2; // overlap too much
                }
                else // overlapping but OK
                {
                    result = 1;
                }

                // calculate if the boundaries overlapping
                double unit1MinOverlap = CalculateMinOverlap(unit1);
                // Each radius depends on that unit's own lens and height, so the two units can get
                // different radii.
                double unit2MinOverlap = CalculateMinOverlap(unit2);

                double overlapUnit1MinX = unit1.X - unit1MinOverlap;
                double overlapUnit1MaxX = unit1.X + unit1MinOverlap;
                double overlapUnit1MinY = unit1.Y - unit1MinOverlap;
                double overlapUnit1MaxY = unit1.Y + unit1MinOverlap;

                double overlapUnit2MinX = unit2.X - unit2MinOverlap;
                double overlapUnit2MaxX = unit2.X + unit2MinOverlap;
                double overlapUnit2MinY = unit2.Y - unit2MinOverlap;
                double overlapUnit2MaxY = unit2.Y + unit2MinOverlap;

                // Same inclusive square test as above, now applied to the min-overlap squares in
                // double precision.
                if (overlapUnit1MaxX >= overlapUnit2MinX && overlapUnit1MinX <= overlapUnit2MaxX && overlapUnit1MaxY >= overlapUnit2MinY && overlapUnit1MinY <= overlapUnit2MaxY)
                {
                    // do they overlap so much that they are duplicating each others position
                    double overlapMinX = System.Math.Abs(overlapUnit1MinX - overlapUnit2MaxX) > System.Math.Abs(overlapUnit2MinX - overlapUnit1MaxX) ? System.Math.Abs(overlapUnit2MinX - overlapUnit1MaxX) : System.Math.Abs(overlapUnit1MinX - overlapUnit2MaxX);
                    double overlapMinY = System.Math.Abs(overlapUnit1MinY - overlapUnit2MaxY) > System.Math.Abs(overlapUnit1MaxY - overlapUnit2MinY) ? System.Math.Abs(overlapUnit1MaxY - overlapUnit2MinY) : System.Math.Abs(overlapUnit1MinY - overlapUnit2MaxY);

                    // unit head overlapping
                    if (System.Math.Max(overlapMinX, overlapMinY) < System.Math.Min(unit1MinOverlap, unit2MinOverlap))
                    {
                        // The odd/even split from the area test is kept: a result of 1 maps to the
                        // odd code and 2 to the even one, giving 5 or 6 here and 7 or 8 in the
                        // else branch.
                        if (result == 1)
                        {
                            result = 5;
                        }
                        else if (result == 2)
                        {
                            result = 6;
                        }
                    }
                    else
                    {
                        if (result == 1)
                        {
                            result = 7;
                        }
                        else if (result == 2)
                        {
                            result = 8;
                        }
                    }
                }
                else
                {
                    // The min-overlap squares do not meet, so the area result maps to 3 or 4.
                    if (result == 1)
                    {
                        result = 3;
                    }
                    else if (result == 2)
                    {
                        result = 4;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a radius from a per-lens straight line in height. The height is divided by 100,
        /// fed into the lens's line, halved, then multiplied back by 100 so isOverlapping can
        /// compare it directly with X and Y. An unsupported lens leaves 0, which gives a zero-sized
        /// square.
        /// </summary>
        private static double CalculateMinOverlap(CommsObjectState vbf)
        {
            // Example for TRK_LENS_60 at Height 300: 0.979027823 × 3.0 − 0.369109627 ≈ 2.568,
            // halved to ≈ 1.284, and returned as ≈ 128.4.
            double perspectiveValue = vbf.Height / 100.0d;

            double minOverlap = 0.0d;
            switch (vbf.Lens)
            {
                case LensType.TRK_LENS_20:
                {
                        minOverlap = 0.288903548304638*perspectiveValue - 0.137123940571479;
                        minOverlap *= 0.5; // as we treat min overlap as radius
                        break;
                }
                case LensType.TRK_LENS_40:
                {
                        minOverlap = 0.621520483630245 * perspectiveValue - 0.323717471264623;
                        minOverlap *= 0.5; // as we treat min overlap as radius
                        break;
                }
                case LensType.TRK_LENS_50:
                {
                        minOverlap = 0.800458785755749 * perspectiveValue - 0.38844499661278;
                        minOverlap *= 0.5; // as we treat min overlap as radius
                        break;
                }
                case LensType.TRK_LENS_60:
                {
                        minOverlap = 0.979027823 * perspectiveValue - 0.369109627;
                        minOverlap *= 0.5; // as we treat min overlap as radius
                        break;
                }
                case LensType.TRK_LENS_90:
                {
                        minOverlap = 1.956569 * perspectiveValue - 0.95413;
                        minOverlap *= 0.5; // as we treat min overlap as radius
                        break;
                }
            }
            return minOverlap *= 100.0d;
        }

        /// <summary>
        /// Builds the translated label followed by both CanIDs, for example the label plus " 3, 7".
        /// Every caller passes the lower CanID first. Any problem other than the two handled cases
        /// returns an empty string.
        /// </summary>
        private static string MessageWithTwoUnits(ValidationResult Problem, byte Unit1, byte Unit2)
        {
            string Message = "";
            switch (Problem)
            {
                case ValidationResult.WARNING_MAXOVERLAP:
                    Message = DetectorModel.Translations.Translations.VALIDATION_WARNING_MAXOVERLAP + " " + Unit1.ToString() + ", " + Unit2.ToString();
                    break;
                case ValidationResult.WARNING_SEPERATION:
                    Message = DetectorModel.Translations.Translations.VALIDATION_WARNING_SEPARATIONS + " " + Unit1.ToString() + ", " + Unit2.ToString();
                    break;
            }
            return Message;
        }

        /// <summary>
        /// Formats every group as braces around its comma-separated CanIDs and places the result
        /// between the gap label and VALIDATION_WARNING_IDENT. Example: groups {1, 2} and {3} give
        /// "{1, 2}, {3}, " before trimming.
        /// </summary>
        private static string MessageWithGrouping(ValidationResult Problem, List<List<byte>> groups)
        {
            string Message = "";
            StringBuilder text = new StringBuilder();
            foreach (List<byte> list in groups)
            {
                text.Append("{");
                for (int i =0; i< list.Count(); i++ )
                {
                    text.Append(list[i].ToString());
                    if (i != list.Count() - 1)
                    {
                        text.Append(", ");
                    }
                }
                text.Append("}, ");
            }
            // Removes the comma of the final ", " but keeps its space, so the example becomes "{1,
            // 2}, {3} ". With no groups, Length - 2 is negative and Remove throws; the only caller
            // avoids this by passing more than one group.
            text.Remove(text.Length - 2, 1);
            if (Problem == ValidationResult.WARNING_GAP)
            {
                // Only WARNING_GAP produces text; any other problem returns an empty string even
                // though the groups were formatted.
                Message = DetectorModel.Translations.Translations.VALIDATION_WARNING_GAP + " " + text.ToString() + " " + DetectorModel.Translations.Translations.VALIDATION_WARNING_IDENT; 
            }
            return Message;
        }

        /// <summary>
        /// Lists unit CanIDs after a label, using the plural label for several units and the
        /// singular label for one. An empty list returns an empty string before any label is
        /// chosen.
        /// </summary>
        private static string MessageWithUnitList(ValidationResult Problem, List<byte> Units)
        {
            string Message = "";
            if (Units.Count <= 0)
            {
                return Message;
            }

            if (Problem == ValidationResult.WARNING_SEPERATION)
            {
                StringBuilder text = new StringBuilder();
                if (Units.Count > 1)
                {
                    text.Append(DetectorModel.Translations.Translations.VALIDATION_WARNING_SEPARATIONS);
                }
                else if (Units.Count == 1)
                {
                    text.Append(DetectorModel.Translations.Translations.VALIDATION_WARNING_SEPARATION);
                }
                text.Append(" ");
                int count = 0;
                foreach (byte unit in Units)
                {
                    text.Append(unit.ToString());
                    // The pre-increment makes count the number of units written so far, so no
                    // separator follows the last one. Example: units 2 and 5 give the plural label
                    // plus " 2, 5".
                    if (++count != Units.Count)
                    {
                        text.Append(", ");
                    }
                }
                Message = text.ToString();
            }
            return Message;
        }
    }
}
