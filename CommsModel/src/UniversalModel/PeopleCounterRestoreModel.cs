/*
 * Validates, parses and applies people-counter restore files. ParseRestoreFile reads an XML backup
 * into CommsObjectState units with their flash entries; the backup is plain in version 1.0, and in
 * 2.0 to 4.0 it is an encrypted, CRC-checked CDATA section. ValidatePhysicalNetworkAgainstFileData
 * checks those parsed units against the live network, and RestoreUnit writes one file unit's
 * entries to one live unit through a comms task queue. Parsing must come first, since validation
 * refuses anything whose ParseRestoreInfo.Result is not PASS. RestoreUnit rechecks
 * AreUnitsCompatible itself, may convert older-format entries in place, then strips keys held in
 * the three lists built by the constructor, which are the only state the class keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Xml;

using CommsModel;
using DorlaTia;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.VirtualBlackfin;

using System.Security.Cryptography;

namespace UniversalModel
{
    /// <summary>
    /// Holds no per-file state: the three key lists are filled once in the constructor and only
    /// read afterwards, so one instance can serve repeated parse, validate and restore calls.
    /// </summary>
    sealed class PeopleCounterRestoreModel
    {
        /// <summary>
        /// Keys 7168 to 7175, 7177 and 11264 to 11271 from the older format. The pre-CAN IO
        /// conversion reads most of them while converting, then leaves all of them out when it
        /// copies the remaining old entries across. Order does not matter, as the list is only used
        /// with Contains.
        /// </summary>
        private readonly List<ushort> oldFlashSettings;
        /// <summary>
        /// Keys removed from every restore, whatever the source and target units, before the
        /// entries are sent.
        /// </summary>
        private readonly List<ushort> filteredSettingsAllCases;
        /// <summary>
        /// Keys 18432 to 18436, removed from a restore when the Bluetooth capability is missing on
        /// either the target or the file unit.
        /// </summary>
        private readonly List<ushort> filteredSettingsBluetooth;

        internal PeopleCounterRestoreModel()
        {
            oldFlashSettings = new List<ushort>();
            oldFlashSettings.Add((ushort)(7168 + 9));
            oldFlashSettings.Add((ushort)(7168 + 0));
            oldFlashSettings.Add((ushort)(7168 + 1));
            oldFlashSettings.Add((ushort)(7168 + 2));
            oldFlashSettings.Add((ushort)(7168 + 3));
            oldFlashSettings.Add((ushort)(7168 + 4));
            oldFlashSettings.Add((ushort)(7168 + 5));
            oldFlashSettings.Add((ushort)(7168 + 6));
            oldFlashSettings.Add((ushort)(7168 + 7));
            oldFlashSettings.Add((ushort)(11264 + 1));
            oldFlashSettings.Add((ushort)(11264 + 2));
            oldFlashSettings.Add((ushort)(11264 + 3));
            oldFlashSettings.Add((ushort)(11264 + 0));
            oldFlashSettings.Add((ushort)(11264 + 5));
            oldFlashSettings.Add((ushort)(11264 + 6));
            oldFlashSettings.Add((ushort)(11264 + 7));
            oldFlashSettings.Add((ushort)(11264 + 4));

            filteredSettingsAllCases = new List<ushort>();
            filteredSettingsAllCases.Add((ushort)(6));
            filteredSettingsAllCases.Add((ushort)(7));
            filteredSettingsAllCases.Add((ushort)(9));
            filteredSettingsAllCases.Add((ushort)(10));
            filteredSettingsAllCases.Add((ushort)(12));
            filteredSettingsAllCases.Add((ushort)(13));
            filteredSettingsAllCases.Add((ushort)(18));
            filteredSettingsAllCases.Add((ushort)(1030));
            filteredSettingsAllCases.Add((ushort)(2051));
            filteredSettingsAllCases.Add((ushort)(2049));
            filteredSettingsAllCases.Add((ushort)(12288));
            filteredSettingsAllCases.Add((ushort)(12289));
            filteredSettingsAllCases.Add((ushort)(12298));

            filteredSettingsBluetooth = new List<ushort>();
            filteredSettingsBluetooth.Add((ushort)(18432));
            filteredSettingsBluetooth.Add((ushort)(18433));
            filteredSettingsBluetooth.Add((ushort)(18434));
            filteredSettingsBluetooth.Add((ushort)(18435));
            filteredSettingsBluetooth.Add((ushort)(18436));
        }

        /// <summary>
        /// Returns (true, empty) when the parsed file may be restored onto the live network,
        /// otherwise (false, reason) from the first rule that fails. The parse must have passed and
        /// a live master must exist. The first file master must then pass AreUnitsCompatible
        /// against that live master. Each file unit must pass the board and master-type rules
        /// without mixing network types, and finally each live unit is checked against the types
        /// seen in the file.
        /// </summary>
        internal System.Tuple<bool, string> ValidatePhysicalNetworkAgainstFileData(ParseRestoreInfo parseResults, IEnumerable<CommsObjectState> physicalUnits, IEnumerable<CommsObjectState> fileData)
        {
            // These flags collect the board types seen so far among file units. Each mixed-type
            // test compares the current unit with earlier ones, and the live-unit loop later
            // compares against all of them.
            bool relayPresent = false;
            bool canPresent = false;
            bool ipPresent = false;
            bool canMasterPresent = false;

            if (parseResults.Result == ParseRestoreResult.PASS)
            {
                CommsObjectState foundLiveMaster = null;
                // Only the first live unit flagged as master is used; any further live masters are
                // not looked at.
                foreach (CommsObjectState liveUnit in physicalUnits)
                {
                    if (liveUnit.WorldInfo.Master)
                    {
                        foundLiveMaster = liveUnit;
                        break;
                    }
                }

                if (foundLiveMaster == null)
                {
                    return new System.Tuple<bool, String>(false, "No physical master present, required for processing");
                }

                // Only the first file master is compared. If the file has no master this loop does
                // nothing and validation carries on without the compatibility check.
                foreach (CommsObjectState fileUnit in fileData)
                {
                    if (fileUnit.WorldInfo.Master)
                    {
                        System.Tuple<bool, String> results = AreUnitsCompatible(foundLiveMaster, fileUnit);
                        if (!results.Item1)
                        {
                            return results;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // validate inputs

                // various checks are made and return where appropriate 

                // number of masters

                // master types match
                // VIP - VIP, CM4 - CM4, CAN Master - CAN

                // no mixed types
                // no relay AND canmaster
                // no Relay AND IP
                // no IP and CAN Master

                // file data must have valid board type

                foreach (CommsObjectState fileUnit in fileData)
                {
                    // File units whose main image Build equals MajorCANIOBuildVersion skip every
                    // board, master-type and mixed-type rule below and set none of the presence
                    // flags, so they never cause a mixed-type failure here.
                    if (fileUnit.MainImage.Build != BuildVersionValidator.MajorCANIOBuildVersion)
                    {
                        // Any other unit without a known board string makes the whole file
                        // unusable, as the type rules below depend on it.
                        if ((fileUnit.Board == null) || (fileUnit.Board == String.Empty) || (fileUnit.Board == "Unknown"))
                        {
                            return new System.Tuple<bool, String>(false, "Board type information not found, cannot use restore file");
                        }

                        // only do master type check for master unit that exists in file
                        if (fileUnit.WorldInfo.Master)
                        {
                            // if master type does not match
                            if (fileUnit.UnitGen != foundLiveMaster.UnitGen)
                            {
                                // gazelle master 
                                if (fileUnit.UnitGen == CommsObjectState.UnitGeneration.Gazelle)
                                {
                                    // file master is vip ip
                                    if ((fileUnit.Board == "Video IP Master") || (fileUnit.Board == "IP Master") || (fileUnit.Board == "IP (Unverified)"))
                                    {
                                        // live master is CAN/CM4
                                        if (foundLiveMaster.Board != "IP")
                                        {
                                            // Master types are compared here only when file and
                                            // live masters differ in UnitGen. A
                                            // UnitGeneration.Gazelle file master with any of the
                                            // three IP-style board names is accepted only when the
                                            // live master's Board is exactly "IP".
                                            return new System.Tuple<bool, String>(false, "Master types do not match");
                                        }
                                        // else this is allowed so do nothing
                                    }
                                    else if (fileUnit.Board == "CAN Master")
                                    {
                                        // A Gazelle file "CAN Master" needs a live "CAN Master";
                                        // any other Gazelle file master board falls through to the
                                        // unhandled-case failure.
                                        if (foundLiveMaster.Board != "CAN Master")
                                        {
                                            return new System.Tuple<bool, String>(false, "Master types do not match");
                                        }
                                        // else this is allowed so do nothing
                                    }
                                    else
                                    {
                                        // unhandled case
                                        return new System.Tuple<bool, String>(false, "Unhandled case");
                                    }
                                }
                                else
                                {
                                    // file master is CAN/CM4
                                    if ((foundLiveMaster.Board == "Video IP Master") || (foundLiveMaster.Board == "IP Master") || (foundLiveMaster.Board == "IP (Unverified)"))
                                    {
                                        // For a non-Gazelle file master the live board decides. An
                                        // IP-style live master needs a file board of "IP": a file
                                        // "IP" onto a live "Video IP Master" passes, while a file
                                        // "CAN Master" fails.
                                        if (fileUnit.Board != "IP")
                                        {
                                            return new System.Tuple<bool, String>(false, "Master types do not match");
                                        }
                                    }
                                    else if (foundLiveMaster.Board == "CAN Master")
                                    {
                                        if (fileUnit.Board != "CAN Master")
                                        {
                                            return new System.Tuple<bool, String>(false, "Master types do not match");
                                        }
                                    }
                                    else if (foundLiveMaster.Board == "Relay")
                                    {
                                        // A live relay master needs a relay file master. Live
                                        // boards other than the IP-style names, CAN Master and
                                        // Relay reach the unhandled-case failure.
                                        if (fileUnit.Board != "Relay")
                                        {
                                            return new System.Tuple<bool, String>(false, "Master types do not match");
                                        }
                                    }
                                    else
                                    {
                                        // unhandled case
                                        return new System.Tuple<bool, String>(false, "Unhandled case");
                                    }
                                }
                            }
                            else
                            {
                                // CAN master updated to new CAN IO, therefore board type mismatch could occur
                                if (fileUnit.Board != foundLiveMaster.Board)
                                {
                                    // With matching UnitGen the board strings must be exactly
                                    // equal, so no IP-style name matching happens in this branch.
                                    return new System.Tuple<bool, String>(false, "Master types do not match");
                                }
                            }
                        }

                        // check mixed types
                        if (fileUnit.Board == "Relay")
                        {
                            // Relay may not appear with any CAN node, IP or CAN master in the
                            // file. The later types repeat the check from their side, so the
                            // failure is found whichever unit comes first.
                            relayPresent = true;
                            if (canPresent || ipPresent || canMasterPresent)
                            {
                                return new System.Tuple<bool, String>(false, "Mixed type network is invalid");
                            }
                        }
                        if (fileUnit.Board == "CAN Node")
                        {
                            // CAN nodes are refused only alongside a relay; they may sit with IP
                            // or CAN master units.
                            canPresent = true;
                            if (relayPresent)
                            {
                                return new System.Tuple<bool, String>(false, "Mixed type network is invalid");
                            }
                        }
                        if (fileUnit.Board == "IP")
                        {
                            // IP and CAN master exclude each other and relay. File units in the
                            // order IP, CAN Master fail at the CAN Master; in the reverse order
                            // they fail at the IP.
                            ipPresent = true;
                            if (relayPresent || canMasterPresent)
                            {
                                return new System.Tuple<bool, String>(false, "Mixed type network is invalid");
                            }
                        }
                        if (fileUnit.Board == "CAN Master")
                        {
                            canMasterPresent = true;
                            if (relayPresent || ipPresent)
                            {
                                return new System.Tuple<bool, String>(false, "Mixed type network is invalid");
                            }
                        }

                    }
                }

                // check current for mixed types
                // relay and any other types is not allowed
                foreach (CommsObjectState unit in physicalUnits)
                {
                    // Compares each live unit's board with the types collected from the file; a
                    // live "CAN Node" or any other board is not checked here.
                    if (unit.Board == "Relay")
                    {
                        if (canMasterPresent || ipPresent || canPresent)
                        {
                            return new System.Tuple<bool, String>(false, "Invalid network configuration");
                        }
                    }
                    else if (unit.Board == "IP")
                    {
                        if (relayPresent || canMasterPresent)
                        {
                            return new System.Tuple<bool, String>(false, "Invalid network configuration");
                        }
                    }
                    else if (unit.Board == "CAN Master")
                    {
                        if (relayPresent || ipPresent)
                        {
                            return new System.Tuple<bool, String>(false, "Invalid network configuration");
                        }
                    }
                }
                // Every rule passed, and the message is empty on success.
                return new System.Tuple<bool, String>(true, String.Empty);
            }
            else
            {
                // Nothing else is checked when the parse did not pass.
                return new System.Tuple<bool, String>(false, "Parse failed");
            }
        }

        /// <summary>
        /// Checks one live unit against one file unit and returns (true, empty), or (false, reason)
        /// for the first rule that fails. The rules run in order: build support, master role, lens,
        /// then generation. RestoreUnit also calls this and throws instead of returning the reason.
        /// </summary>
        internal System.Tuple<bool, string> AreUnitsCompatible(CommsObjectState liveUnit, CommsObjectState fileUnit)
        {
            // Rejects a file unit whose build is past CANIOSupportMinBuildVersion when the live
            // unit's build is not. The opposite case, an older file onto a newer unit, passes here
            // and is converted later in RestoreUnit.
            if ((BuildVersionValidator.BuildRevisionGreaterThan(fileUnit.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion)) &&
                (!BuildVersionValidator.BuildRevisionGreaterThan(liveUnit.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion)))
            {
                return new System.Tuple<bool, String>(false, "Units are not compatible");
            }

            // unit must match with options
            if ((liveUnit.WorldInfo.Master && !fileUnit.WorldInfo.Master) || (!liveUnit.WorldInfo.Master && fileUnit.WorldInfo.Master))
            {
                // Fails when exactly one of the two units is a master.
                return new System.Tuple<bool, String>(false, "Units are not compatible");
            }

            // Lens values must be equal.
            if (liveUnit.Lens != fileUnit.Lens)
            {
                return new System.Tuple<bool, String>(false, "Unit are not compatible");
            }

            // Only a Gazelle file unit onto an Eagle live unit is refused; every other pairing of
            // generations passes.
            if (fileUnit.UnitGen == CommsObjectState.UnitGeneration.Gazelle)
            {
                if (liveUnit.UnitGen == CommsObjectState.UnitGeneration.Eagle)
                {
                    return new System.Tuple<bool, String>(false, "Unit generation mismatch");
                }
            }

            return new System.Tuple<bool, String>(true, String.Empty);
        }

        /// <summary>
        /// Sends the file unit's flash entries, minus filtered keys, to unitToRestoreTo and passes
        /// the queue's result to completionHandler, which may be null. Throws
        /// InvalidOperationException when AreUnitsCompatible fails, before anything is sent. When
        /// the pre-CAN IO conversion runs, newData's own flash entries may be replaced, so the
        /// caller's file unit can be changed by this call.
        /// </summary>
        internal void RestoreUnit(CommsManager commsManager, CommsObjectState unitToRestoreTo, CommsObjectState newData, Action<CommsTaskResult> completionHandler, bool restoreGazelleIP)
        {
            var compatabilityRslts = AreUnitsCompatible(unitToRestoreTo, newData);
            if (!compatabilityRslts.Item1)
            {
                throw new InvalidOperationException("Units are not compatible");
            }

            // Converts only when the target is past CANIOSupportMinBuildVersion and the file data
            // is not; AreUnitsCompatible has already refused the opposite direction.
            if ((BuildVersionValidator.BuildRevisionGreaterThan(unitToRestoreTo.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion)) && 
                (!BuildVersionValidator.BuildRevisionGreaterThan(newData.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion)))
            {
                // The conversion rewrites newData's entries before they are copied below, so the
                // converted set is what gets filtered and sent.
                ConvertPreCANIOVirtualBlackfin(newData);
            }

            // A separate list, so the removals below affect only what is sent and not newData's
            // own entries.
            var flashEntries = new List<BlackfinFlashEntry>();
            flashEntries.AddRange(newData.FlashEntries);

            // Unless restoreGazelleIP is set, a Gazelle file unit loses keys 15360 to 15370 and
            // 16384 to 16389; the loop upper bounds are exclusive.
            if ((!restoreGazelleIP) && (newData.UnitGen == CommsObjectState.UnitGeneration.Gazelle))
            {
                for (ushort settingID = 15360; settingID < 15371; settingID++)
                {
                    // Remove returns false and changes nothing when the found value is not in the
                    // list, so absent keys are simply skipped.
                    flashEntries.Remove(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, settingID));
                }

                for (ushort settingID = 16384; settingID < 16390; settingID++)
                {
                    flashEntries.Remove(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, settingID));
                }
            }

            // Each always-filtered key is removed if present; a listed key that is missing is
            // skipped.
            foreach (var key in filteredSettingsAllCases)
            {
                BlackfinFlashEntry preexistingEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, key);
                if (preexistingEntry != null)
                {
                    flashEntries.Remove(preexistingEntry);
                }
            }

            // frequency is excluded except in the case where the relay is the only present unit
            if ((unitToRestoreTo.UnitGen == CommsObjectState.UnitGeneration.Eagle) && (unitToRestoreTo.Board == "Relay") &&
                (newData.UnitGen == CommsObjectState.UnitGeneration.Eagle) && (newData.Board == "Relay"))
            {
                // no filter
            }
            else
            {
                // Key 6150 stays only when target and file unit are both Eagle generation with
                // Board "Relay"; in every other pairing it is removed.
                BlackfinFlashEntry preexistingEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 6150);
                if (preexistingEntry != null)
                {
                    flashEntries.Remove(preexistingEntry);
                }
            }

            DetectorModel.Models.Capabilities.Capability.Bluetooth cap = new DetectorModel.Models.Capabilities.Capability.Bluetooth();

            try
            {
                // Bluetooth keys are removed when either unit lacks the capability. If
                // IsSupportedBy throws, the empty catch leaves these keys in the list and the
                // restore goes on.
                if ((!cap.IsSupportedBy(unitToRestoreTo)) || (!cap.IsSupportedBy(newData)))
                {
                    foreach (var key in filteredSettingsBluetooth)
                    {
                        BlackfinFlashEntry preexistingEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, key);
                        if (preexistingEntry != null)
                        {
                            flashEntries.Remove(preexistingEntry);
                        }
                    }
                }
            }
            catch
            {

            }
            // Builds one queue that sets every remaining entry, then runs it against the single
            // target unit.
            var taskQueue = CommsTaskQueueCreation.CreateSetFlashEntriesTaskQueue(flashEntries);

            // The callback passes on only the overall CommsTaskResult; the per-unit result data is
            // not forwarded.
            commsManager.ExecuteCommsTaskQueue(taskQueue, new List<CommsObjectState> { unitToRestoreTo }, delegate(CommsTaskResult setResult, Dictionary<CommsObjectState, List<string>> setResultData)
            {
                if (completionHandler != null)
                {
                    completionHandler(setResult);
                }
            });
        }

        /// <summary>
        /// Carries the outcome and the file version of a parse; ParseRestoreFile sets Version to
        /// the version found in the file.
        /// </summary>
        internal class ParseRestoreInfo
        {
            /// <summary>
            /// A new instance starts as PASS, the first enum member, so each failure path sets FAIL
            /// explicitly.
            /// </summary>
            internal ParseRestoreResult Result
            { get; set; }
            internal String Version
            { get; set; }
        }

        /// <summary>
        /// Reads the stream until it meets a PCSSettings element whose version attribute is 1.0 to
        /// 4.0, then hands the reader to the matching parser, which appends units to unitsInFile.
        /// Returns FAIL if no such element is found. Exceptions thrown outside the
        /// encrypted-section handling, including those from XmlReader, are not caught here and
        /// reach the caller.
        /// </summary>
        internal ParseRestoreInfo ParseRestoreFile(Stream fileData, List<CommsObjectState> unitsInFile)
        {
            ParseRestoreInfo parseInfo = new ParseRestoreInfo();
            parseInfo.Version = String.Empty;
            // The using disposes fileData, so the caller's stream is closed once parsing ends,
            // whatever the outcome.
            using (fileData)
            {
                using (XmlReader reader = XmlReader.Create(fileData))
                {
                    bool done = false;
                    while (reader.Read() && (done == false))
                    {
                        XmlNodeType nType = reader.NodeType;

                        // Below is the format of the XML file
                        // The root node is PCSSettings
                        // WorldInfo will include units that are connected to eachother
                        // PCSSettings have units in it in the form of CounterSettings
                        // Each one of these contains number of entries (FlashEntry)
                        // Each FlashEntry has a key (KeyID), and a blob of data (Data) that is encoded in hex with '-' seperating each
                        // CounterSettings will have set attributes associated with it as well.
                        if (nType == XmlNodeType.Element)
                        {
                            if (reader.Name == "PCSSettings")
                            {
                                if (reader.HasAttributes)
                                {
                                    while (reader.MoveToNextAttribute())
                                    {
                                        // An unrecognised version value is not a failure by
                                        // itself: scanning continues and ends in FAIL if nothing
                                        // else matches.
                                        if (reader.Name == "version")
                                        {
                                            if (reader.Value == "1.0")
                                            {
                                                // The inner parsers return their own
                                                // ParseRestoreInfo and Version is set again here. A
                                                // 2.0 file therefore reports "2.0", even though its
                                                // decrypted content goes through the 1.0 parser,
                                                // which sets "1.0".
                                                ParseRestoreInfo rslt = ParseRestoreV1File(reader, unitsInFile);
                                                rslt.Version = "1.0";
                                                return rslt;
                                            }
                                            else if (reader.Value == "2.0")
                                            {
                                                ParseRestoreInfo rslt = ParseRestoreV2File(reader, unitsInFile);
                                                rslt.Version = "2.0";
                                                return rslt;
                                            }
                                            else if (reader.Value == "3.0")
                                            {
                                                ParseRestoreInfo rslt = ParseRestoreV3File(reader, unitsInFile);
                                                rslt.Version = "3.0";
                                                return rslt;
                                            }
                                            else if (reader.Value == "4.0")
                                            {
                                                ParseRestoreInfo rslt = ParseRestoreV4File(reader, unitsInFile);
                                                rslt.Version = "4.0";
                                                return rslt;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the document ends without a supported version.
            parseInfo.Result = ParseRestoreResult.FAIL;
            return parseInfo;
        }

        /// <summary>
        /// Only two outcomes; no reason for a failure is carried.
        /// </summary>
        internal enum ParseRestoreResult
        {
            PASS,
            FAIL
        }

        /// <summary>
        /// Parses the body of a PCSSettings element, from the reader's current position, into units
        /// added to unitsInFile. Each CounterSettings element starts a new unit, and each following
        /// FlashEntry is added to the latest unit. Any unknown element or attribute returns FAIL at
        /// once and leaves units parsed so far in unitsInFile. Reaching the end of input returns
        /// PASS, even with no units.
        /// </summary>
        private ParseRestoreInfo ParseRestoreV1File(XmlReader reader, List<CommsObjectState> unitsInFile)
        {
            CommsObjectState parsedUnitData = null;
            BlackfinFlashEntry parsedFlashEntry = null;
            ParseRestoreInfo parseInfo = new ParseRestoreInfo();
            parseInfo.Version = "1.0";

            // Parse the elements of the XML
            while (reader.Read())
            {
                // Get the type of element for the node
                XmlNodeType nType = reader.NodeType;
                // Only element nodes are inspected; end tags, text and whitespace are passed over.
                if (nType == XmlNodeType.Element)
                {
                    // skip terminating element
                    if (reader.Name == "WorldInfo")
                    {
                    }
                    // if its a counter element means it is a unit and it can possibly have attributes
                    // they are pcs specific attributes so as long as they are ALL there we should be good
                    // if anything is missing or wrong we should refuse to accept the file
                    else if (reader.Name == "CounterSettings")
                    {
                        // A new unit replaces the previous one as the target for later FlashEntry
                        // elements. MainImage gets an empty version in case no Build attribute
                        // follows.
                        parsedUnitData = new CommsObjectState(null);
                        parsedUnitData.MainImage = new FirmwareVersion();

                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "UnitType")
                                {
                                    if (parsedUnitData != null)
                                    {
                                        // UnitType must be exactly "master" or "node"; any other
                                        // value fails the file.
                                        if (reader.Value == "master")
                                        {
                                            parsedUnitData.WorldInfo.Master = true;
                                        }
                                        else if (reader.Value == "node")
                                        {
                                            parsedUnitData.WorldInfo.Master = false;
                                        }
                                        else
                                        {
                                            parseInfo.Result = ParseRestoreResult.FAIL;
                                            return parseInfo;
                                        }
                                    }
                                }
                                else if (reader.Name == "Board")
                                {
                                    if (parsedUnitData != null)
                                    {
                                        parsedUnitData.Board = reader.Value;
                                    }
                                }
                                else if (reader.Name == "Build")
                                {
                                    if (parsedUnitData != null)
                                    {
                                        string[] parts = reader.Value.Split('.');
                                        FirmwareVersion fw = new FirmwareVersion();
                                        fw.Build = UInt16.Parse(parts[0]);
                                        fw.Major = byte.Parse(parts[1]);
                                        fw.Minor = UInt16.Parse(parts[2]);
                                        fw.Revision = UInt16.Parse(parts[3]);
                                        parsedUnitData.MainImage = fw;
                                    }
                                }
                                else if (reader.Name == "DSPVar")
                                {
                                    if (parsedUnitData != null)
                                    {
                                        // DSPVar is parsed as a decimal byte; values above 255
                                        // throw.
                                        byte dspVariant = byte.Parse(reader.Value);
                                        parsedUnitData.DSPVariant = dspVariant;
                                    }
                                }
                                else
                                {
                                    // Any attribute name other than the four handled ones rejects
                                    // the file.
                                    parseInfo.Result = ParseRestoreResult.FAIL;
                                    return parseInfo;
                                }
                            }
                        }
                        else
                        {
                            // A CounterSettings element with no attributes is rejected.
                            parseInfo.Result = ParseRestoreResult.FAIL;
                            return parseInfo;
                        }

                        // check for the ValCam revision and don't add it to the collection - we can't restore this
                        if ((parsedUnitData.Board != "ValCam"))
                        {
                            // Units with Board "ValCam" are left out of unitsInFile but remain the
                            // current unit, so their FlashEntry elements are read and then dropped
                            // with them.
                            unitsInFile.Add(parsedUnitData);
                        }

                    }
                    // if the element is of type FlashEntry then get the properties within it.
                    // just try parsing them all - if any fail or we see more than expected then reject the file
                    else if (reader.Name == "FlashEntry")
                    {
                        parsedFlashEntry = new BlackfinFlashEntry();
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "KeyID")
                                {
                                    // KeyID and KeySize are decimal text; Data is hex with
                                    // optional '-' separators, decoded by ExtractHexBytes.
                                    parsedFlashEntry.KeyID = Convert.ToUInt16(reader.Value);
                                }
                                else if (reader.Name == "KeySize")
                                {
                                    parsedFlashEntry.KeySize = Convert.ToUInt16(reader.Value);
                                }
                                else if (reader.Name == "Data")
                                {
                                    parsedFlashEntry.Data = ExtractHexBytes(reader.Value);
                                }
                                else
                                {
                                    parseInfo.Result = ParseRestoreResult.FAIL;
                                    return parseInfo;
                                }
                            }
                            // A FlashEntry seen before any CounterSettings has no unit to join and
                            // is dropped.
                            if (parsedUnitData != null)
                            {
                                parsedUnitData.UpsertFlashEntry(parsedFlashEntry);
                            }
                        }
                        else
                        {
                            parseInfo.Result = ParseRestoreResult.FAIL;
                            return parseInfo;
                        }
                    }
                    else
                    {
                        // unexpected element in the xml file
                        parseInfo.Result = ParseRestoreResult.FAIL;
                        // Any element name outside WorldInfo, CounterSettings and FlashEntry fails
                        // the file. The enclosing PCSSettings start element is already behind the
                        // reader, so it does not reach this check.
                        return parseInfo;
                    }
                }
            }

            // The whole remaining document was read without a rejected element.
            parseInfo.Result = ParseRestoreResult.PASS;
            return parseInfo;
        }

        /// <summary>
        /// Versions 2.0, 3.0 and 4.0 share one format and differ only in the version string passed
        /// on.
        /// </summary>
        private ParseRestoreInfo ParseRestoreV2File(XmlReader reader, List<CommsObjectState> unitsInFile)
        {
            return ParseRestoreSummaryStyleBackupFile(reader, unitsInFile, "2.0");
        }

        private ParseRestoreInfo ParseRestoreV3File(XmlReader reader, List<CommsObjectState> unitsInFile)
        {
            return ParseRestoreSummaryStyleBackupFile(reader, unitsInFile, "3.0");
        }

        private ParseRestoreInfo ParseRestoreV4File(XmlReader reader, List<CommsObjectState> unitsInFile)
        {
            return ParseRestoreSummaryStyleBackupFile(reader, unitsInFile, "4.0");
        }

        /// <summary>
        /// Reads the outer file of versions 2.0 to 4.0: a Summary element that is skipped, a Data
        /// element whose CRC attribute holds a decimal byte, and a CDATA section of hex-encoded
        /// encrypted XML. The CDATA is decrypted and its UTF-8 bytes are run through CRC8. On a
        /// match the inner XML is parsed as a 1.0 PCSSettings document and that result is returned.
        /// A mismatch skips the section and reading carries on, ending in FAIL if no section
        /// matches.
        /// </summary>
        private ParseRestoreInfo ParseRestoreSummaryStyleBackupFile(XmlReader reader, List<CommsObjectState> unitsInFile, string version)
        {
            // Holds the CRC from the most recent Data element; each CDATA section is checked
            // against whatever value was last read.
            byte crcByte = 0;
            ParseRestoreInfo parseInfo = new ParseRestoreInfo();
            parseInfo.Version = version;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Summary")
                        {
                            // Skip moves past the whole Summary subtree, so none of its child
                            // elements reach the unexpected-element check.
                            reader.Skip(); // skip summary
                        }
                        else if (reader.Name == "Data")
                        {
                            // GetAttribute returns null when CRC is missing, and byte.Parse then
                            // throws. This sits outside the try below, so the exception leaves
                            // ParseRestoreFile.
                            crcByte = byte.Parse(reader.GetAttribute("CRC"));
                        }
                        else
                        {
                            // unexpected element in the xml file
                            parseInfo.Result = ParseRestoreResult.FAIL;
                            return parseInfo;
                        }
                        break;
                    case XmlNodeType.CDATA:
                        try
                        {
                            // Exceptions from decryption, the CRC and the inner parse inside this
                            // try are turned into FAIL rather than thrown.
                            string decodedXMLData = DecodeData(reader.Value);
                            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(decodedXMLData));
                            // The CRC covers the decrypted text re-encoded as UTF-8, not the hex
                            // or the encrypted bytes.
                            CRC.CRC8 crcHelper = new CRC.CRC8();
                            for (int i = 0; i < stream.Length; i++)
                            {
                                int nextByte = stream.ReadByte();
                                crcHelper.PutByte((byte)nextByte);
                            }
                            byte crcVal = crcHelper.Done();
                            // On a mismatch nothing is parsed and the outer loop continues with
                            // the next node.
                            if (crcVal == crcByte)
                            {
                                using (TextReader sr = new StringReader(decodedXMLData))
                                {
                                    using (XmlReader pcsReader = XmlReader.Create(sr))
                                    {
                                        while (pcsReader.Read())
                                        {
                                            XmlNodeType nType = pcsReader.NodeType;
                                            if (nType == XmlNodeType.Element)
                                            {
                                                // The first element of the decrypted XML must be
                                                // PCSSettings; anything else fails.
                                                if (pcsReader.Name == "PCSSettings")
                                                {
                                                    // The inner reader is on the PCSSettings start
                                                    // element, so the 1.0 parser begins with its
                                                    // children; its ParseRestoreInfo is returned
                                                    // directly.
                                                    return ParseRestoreV1File(pcsReader, unitsInFile);
                                                }
                                                else
                                                {
                                                    // unexpected element in the xml file
                                                    parseInfo.Result = ParseRestoreResult.FAIL;
                                                    return parseInfo;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            parseInfo.Result = ParseRestoreResult.FAIL;
                            return parseInfo;
                        }
                        break;
                }
            }

            // Reached when the input ends with no CDATA section that passed the CRC check.
            parseInfo.Result = ParseRestoreResult.FAIL;
            return parseInfo;
        }

        /// <summary>
        /// Turns the CDATA's hex text into bytes, decrypts them with AES and reads the plaintext as
        /// text with StreamReader's default UTF-8 decoding. A wrong key, bad padding or altered
        /// bytes make the decryptor throw, and the caller turns that into FAIL.
        /// </summary>
        string DecodeData(string dataIn)
        {
            string output = String.Empty;
            MemoryStream memoryStream = new MemoryStream(ExtractHexBytes(dataIn));
            using (Aes aes = new AesManaged())
            {
                // Key and IV both come from Rfc2898DeriveBytes (PBKDF2) over the same two fixed
                // strings, with the password and salt roles swapped. Every file is therefore
                // decoded with one fixed key and IV pair.
                Rfc2898DeriveBytes keyDerive = new Rfc2898DeriveBytes("someRandomValue", Encoding.UTF8.GetBytes("AnotherRandomValue"));
                Rfc2898DeriveBytes ivDerive = new Rfc2898DeriveBytes("AnotherRandomValue", Encoding.UTF8.GetBytes("someRandomValue"));
                // 16 bytes each gives an AES-128 key and the 128-bit IV AES requires; AesManaged's
                // defaults, CBC mode with PKCS7 padding, are used.
                aes.Key = keyDerive.GetBytes(16);
                aes.IV = ivDerive.GetBytes(16);
                // Decryption happens as ReadToEnd pulls bytes through the CryptoStream.
                using (CryptoStream cs = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (TextReader sr = new StreamReader(cs))
                    {
                        output = sr.ReadToEnd();
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Converts hex text to bytes. For "0A-FF-1", the '-' characters are removed to give
        /// "0AFF1", then 5 / 2 = 2 pairs give {0x0A, 0xFF} and the odd trailing character is
        /// ignored. Any other non-hex character throws FormatException, and an empty string gives
        /// an empty array.
        /// </summary>
        private byte[] ExtractHexBytes(string data)
        {
            StringBuilder sb = new StringBuilder();
            string newStr = string.Empty;
            foreach (char c in data)
            {
                // remove any unwanted char
                if (c != '-')
                    sb.Append(c);
            }
            newStr = sb.ToString();

            // calculate length of char[] to hold hex bytes
            int length = newStr.Length / 2;
            // Create a byte array
            byte[] bytes = new byte[length];
            // we may have some trailing chars so just keep count seperately
            int counter = 0;
            // counter steps two characters per byte, so byte i comes from characters 2i and 2i+1.
            for (int i = 0; i < length; i++)
            {
                // Create a string array to hold the hex bytes
                string hexData = newStr.Substring(counter, 2);
                // Convert the number expressed in base-16 to an integer.
                bytes[i] = byte.Parse(hexData, System.Globalization.NumberStyles.HexNumber);
                counter += 2;
            }
            return bytes;
        }

        /// <summary>
        /// Rewrites a file unit's flash entries, in place on vbf, from the format used before
        /// CANIOSupportMinBuildVersion into the newer layout. Each old per-counter table at 7168 to
        /// 7175 becomes a table at 7184 plus its index, with two generated names. Counter status,
        /// CAN IO and unused keys are reset, and old relay Bluetooth settings at 11264 to 11271
        /// become entries 11280 and 11281. Kept old entries are merged with the new ones, sorted by
        /// KeyID and written back after vbf is cleared.
        /// </summary>
        private void ConvertPreCANIOVirtualBlackfin(CommsObjectState vbf)
        {

            // we will potentially change the entire set of allowable flash entries
            // this means we do not bother changing what is in the flash entries and just clear the list
            // then proceed as normal
            var flashEntries = vbf.FlashEntries;

            // Without an FKE_OPMODE entry nothing is converted and vbf keeps its entries
            // unchanged.
            var opModeEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_Countlines.FKE_OPMODE);

            // if there is nothing in here, nothing will convert
            if (opModeEntry == null)
            {
                return;
            }

            var entries = new List<BlackfinFlashEntry>();

            // create a list to describe blue/red from old format
            ushort stream2key;
            bool bluetoothPresent = false;
            // One colour byte per counter, later written as FKE_COUNTER_STATUS. Indices 0 to 7
            // come from the old tables and indices up to 31 are zeroed below.
            byte[] counterColours = new byte[PeopleCounterAlgorithmLayerDeviceModel.MaxCountersCanIO];

            // The opmode short carries two 4-bit fields. 0x0312 gives installedHigh 3 from bits 8
            // to 11 and installedLow 2 from bits 0 to 3; bits 4 to 7 and 12 to 15 are ignored.
            short installedBlocks = PeopleCounterModel.FlashEntryHelpers.getShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_Countlines.FKE_OPMODE));
            short installedHigh = (short)((installedBlocks >> 8) & 0x0f);
            short installedLow = (short)(installedBlocks & 0x0f);

            // stream2key is the counter index 0 to 7 for old keys 7168 to 7175. Keys that are
            // missing or have no data add nothing, so no new entry at 7184 plus that index is
            // created for them.
            for (ushort stream1key = 7168; stream1key <= 7175; stream1key++)
            {
                stream2key = (ushort)(stream1key - 7168);

                var currentTable = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, stream1key);
                if ((currentTable != null) && (currentTable.Data != null))
                {
                    using (var ms = new MemoryStream(currentTable.Data))
                    {
                        var reader = new BinaryReader(ms);

                        // BinaryReader reads little-endian, so stored bytes 02 04 give firstShort
                        // 0x0402: numKeypoints 4 from the high byte and colorScheme 2 from the low
                        // byte.
                        var firstShort = reader.ReadUInt16();
                        var numKeypoints = (byte)((firstShort >> 8) & 0xff);
                        var colorScheme = (byte)(firstShort & 0xff);

                        // colour scheme being 0 is class 0 no matter what, seen in test units but are due to bad firmware
                        if (colorScheme > 0)
                        {
                            // Relay units keep their old colour scheme and flag Bluetooth when it
                            // is 3; every other board's non-zero scheme becomes colour 1.
                            if (vbf.Board == "Relay")
                            {
                                if (colorScheme == 3)
                                {
                                    bluetoothPresent = true;
                                }

                                counterColours[stream2key] = colorScheme;
                            }
                            else
                            {
                                // always red for CAN/IP/etc
                                counterColours[stream2key] = 1;
                            }

                            // Builds the new-format table for this counter at 7184 plus the
                            // counter index, so old key 7170 becomes 7186.
                            var newTable = new BlackfinFlashEntry();

                            // each keypoint is a pair of 2-byte quantities after the leading short
                            newTable.KeyID = (ushort)(7184 + stream2key);
                            // Fixed 66-byte buffer: a 2-byte header plus up to 16 keypoints of 4
                            // bytes. The MemoryStream cannot grow, so writing more than 16
                            // keypoints would throw.
                            newTable.Data = new byte[66];

                            using (var ms2 = new MemoryStream(newTable.Data))
                            {
                                var writer = new BinaryWriter(ms2);

                                // The header has bit 0 set, installedLow in bits 8 to 11 and
                                // installedHigh in bits 12 to 15; installedLow 2 with
                                // installedHigh 3 gives 0x3201.
                                var writeShort = (ushort)(0x0001 | (installedLow << 8) | (installedHigh << 12));
                                writer.Write(writeShort);

                                // copy out the keypoints
                                for (byte i = 0; i < numKeypoints; i++)
                                {
                                    // Keypoints are copied unchanged; an old table shorter than
                                    // numKeypoints implies makes ReadInt16 throw.
                                    var a = reader.ReadInt16();
                                    var b = reader.ReadInt16();

                                    writer.Write(a);
                                    writer.Write(b);
                                }

                                // KeySize is the number of bytes actually written, 2 + 4 ×
                                // numKeypoints (18 for 4 keypoints), while Data keeps its full
                                // 66-byte length.
                                newTable.KeySize = (ushort)ms2.Position;
                            }

                            entries.Add(newTable);

                            // create a new name for this counter as well, old devices did not have this and was static
                            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)(7424 + stream2key), String.Format("Line {0}", stream2key + 1)));
                            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)(7696 + stream2key), String.Format("Line {0}|L{1};", stream2key + 1, stream2key)));

                        }
                        else
                        {
                            // A zero colour scheme marks the counter unused: its table is a short
                            // 0, its names are empty and its colour is 0.
                            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((ushort)(7184 + stream2key), 0));

                            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)(7424 + stream2key), String.Empty));
                            counterColours[stream2key] = 0;

                            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)(7696 + stream2key), String.Empty));
                        }
                    }
                }
            }

            // other colours are always default
            for (stream2key = 8; stream2key <= 31; stream2key++)
            {
                // Indices 8 to 31 are always 0, since only indices 0 to 7 are taken from old
                // tables.
                counterColours[stream2key] = 0;
            }

            // The colour array becomes the counter status entry.
            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_Countlines.FKE_COUNTER_STATUS, counterColours));

            // always clear whatever it is from the file
            for (stream2key = 7192; stream2key <= 7199; stream2key++)
            {
                // Keys 7192 to 7199 are reset to 0 whatever the file held.
                entries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(stream2key, (short)0));
            }

            // clear strings that are no longer used
            for (stream2key = 7432; stream2key <= 7439; stream2key++)
            {
                // Name keys 7432 to 7439 are emptied here and 7704 to 7727 below. With 7424 to
                // 7431 and 7696 to 7703 written per counter above, these name ranges are fully
                // rewritten.
                entries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry(stream2key, String.Empty));
            }

            for (stream2key = 7704; stream2key <= 7727; stream2key++)
            {
                entries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry(stream2key, String.Empty));
            }

            // clear some things that were never used
            for (stream2key = 11282; stream2key <= 11291; stream2key++)
            {
                // Keys 11282 to 11291 are reset to 0.
                entries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(stream2key, (short)0));
            }

            // The CAN IO id is reset to 0 and the CAN IO config to ten zero bytes.
            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteFlashEntry((ushort)Flash_CANIO.FKE_CANIO_ID, (byte)0));

            byte[] byteCounts = new byte[10];
            entries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_CANIO.FKE_CANIO_CONFIG, byteCounts));

            // if the old bluetooth is present we need to convert the settings to the new system new format
            if (bluetoothPresent)
            {
                // Direction 0 settings come from old keys 11264 to 11267 and direction 1 from
                // 11268 to 11271. Each FindFlashEntry result goes straight to a get helper with no
                // null check here.
                var decision_method = PeopleCounterModel.FlashEntryHelpers.getByte(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11264));
                // Key 11267 packs two fields: bit 15 is the 1D flag and bits 0 to 14 the height
                // scale, so 0x8123 gives 1D 1 and scale 0x0123.
                var dir0_1D = (byte)((PeopleCounterModel.FlashEntryHelpers.getShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11267)) >> 15) & 0x01);
                var dir0_heightCorrection = PeopleCounterModel.FlashEntryHelpers.getUShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11266));
                var dir0_heightScale = (ushort)(PeopleCounterModel.FlashEntryHelpers.getUShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11267)) & 0x7fff);
                // Key 11265 holds one decision boundary per counter index.
                var dir0_decisionBoundary = PeopleCounterModel.FlashEntryHelpers.getShortList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11265));

                var entry_dir0 = new BlackfinFlashEntry();
                entry_dir0.KeyID = (ushort)11280;
                // 134 bytes is a 6-byte header of three shorts plus up to 32 (index, boundary)
                // pairs of 4 bytes each.
                entry_dir0.Data = new byte[134];

                using (var ms = new MemoryStream(entry_dir0.Data))
                {
                    var writer = new BinaryWriter(ms);

                    // Bit 0 is always set, decision_method is shifted to bit 1 and the 1D flag to
                    // bit 2, so decision_method 1 with 1D 1 gives 0x0007.
                    var writeShort = (ushort)(0x0001 | ((decision_method) << 1) | (dir0_1D << 2));

                    writer.Write(writeShort);
                    writer.Write(dir0_heightCorrection);
                    writer.Write(dir0_heightScale);
                    // Only counters with a colour above 1 and a non-zero boundary are written, as
                    // index then boundary. The entry therefore lists just counters that kept relay
                    // colour schemes 2 or 3.
                    for (ushort i = 0; i < dir0_decisionBoundary.Count; i++)
                    {
                        if ((counterColours[i] > 1) && (dir0_decisionBoundary[i] != 0))
                        {
                            writer.Write(i);
                            writer.Write((ushort)dir0_decisionBoundary[i]);
                        }
                    }

                    // KeySize counts only the bytes written, for example 6 + 4 × 2 = 14 with two
                    // boundaries.
                    entry_dir0.KeySize = (ushort)ms.Position;
                }

                entries.Add(entry_dir0);

                // Same layout for direction 1, read from keys 11268 to 11271 and written to 11281,
                // reusing the direction 0 variables.
                decision_method = PeopleCounterModel.FlashEntryHelpers.getByte(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11268));
                var dir1_1D = (byte)((PeopleCounterModel.FlashEntryHelpers.getShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11271)) >> 15) & 0x01);
                dir0_heightCorrection = PeopleCounterModel.FlashEntryHelpers.getUShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11270));
                dir0_heightScale = (ushort)(PeopleCounterModel.FlashEntryHelpers.getUShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11271)) & 0x7fff);
                dir0_decisionBoundary = PeopleCounterModel.FlashEntryHelpers.getShortList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, 11269));

                entry_dir0 = new BlackfinFlashEntry();
                entry_dir0.KeyID = (ushort)11281;
                entry_dir0.Data = new byte[134];

                using (var ms = new MemoryStream(entry_dir0.Data))
                {
                    var writer = new BinaryWriter(ms);

                    var writeShort = (ushort)(0x0001 | ((decision_method) << 1) | (dir1_1D << 2));

                    writer.Write(writeShort);
                    writer.Write(dir0_heightCorrection);
                    writer.Write(dir0_heightScale);
                    for (ushort i = 0; i < dir0_decisionBoundary.Count; i++)
                    {
                        if ((counterColours[i] > 1) && (dir0_decisionBoundary[i] != 0))
                        {
                            writer.Write(i);
                            writer.Write((ushort)dir0_decisionBoundary[i]);
                        }
                    }
                    entry_dir0.KeySize = (ushort)ms.Position;
                }
                entries.Add(entry_dir0);

            }
            else
            {
                // Without old Bluetooth, both direction entries are written as short 0.
                entries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((ushort)11280, (short)0));
                entries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((ushort)11281, (short)0));
            }

            // go through the list, taking everything that is not in the set of old keys we no longer care about

            foreach (var backup in flashEntries.Where(x => (oldFlashSettings.Contains(x.KeyID) == false)).ToList())
            {
                // Every old entry outside oldFlashSettings is carried over after the converted
                // ones, including any whose KeyID matches a converted entry.
                entries.Add(backup);
            }

            // OrderBy is stable, so where a KeyID appears twice the converted entry stays ahead of
            // the carried-over one, and both reach UpsertFlashEntry in that order.
            var entryList = entries.OrderBy(e => e.KeyID).ToList();
            // now set the new flash entries
            vbf.ClearFlashEntries();
            foreach (var entry in entryList)
            {
                vbf.UpsertFlashEntry(entry);
            }
        }


    }
}
