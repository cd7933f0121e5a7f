/*
 * Keeps the ordered list of count line models for one counter and converts it to and from firmware
 * flash entries. It picks one of two layouts by comparing the build version with
 * CANIOSupportMinBuildVersion. Newer builds use a block of line definition keys, each paired with
 * a name string key; older builds use a smaller block of definition keys and derive names from the
 * slot. ParseFlashSettings fills the list from entries, GetFreeDisabledCountLineModel and
 * RemoveCountLine are used while editing, and CreateFlashEntries writes the list back out by slot
 * position. Compaction, which moves enabled lines to the front, runs only for older builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using System.IO;
using System.Windows;

using DorlaTia.BlackfinCore;

namespace PeopleCounterModel
{
    // this model holds all the countlines in order, and creates flash entries
    // it makes sure that the countlines that are enabled are at the start of the list

    internal class CountLinesModel
    {
        /// <summary>
        /// Definition keys that must be present for builds the version check does not treat as
        /// newer; filled once by the static constructor.
        /// </summary>
        private static readonly List<UInt16> RequiredOldFlashSettingIDs;
        /// <summary>
        /// Keys required for newer builds: every name string key first, then every definition key,
        /// each taken as an inclusive enum range.
        /// </summary>
        private static readonly List<UInt16> RequiredNewFlashSettingIDs;


        /// <summary>
        /// Lines in the order ParseFlashSettings adds them, ascending by key; CreateFlashEntries
        /// reads them back by key offset, so position in this list stands for the slot.
        /// </summary>
        private readonly List<IndividualCountLineModel> m_countLines;
        internal List<IndividualCountLineModel> CountLines { get { return m_countLines; } }



        /// <summary>
        /// Builds both required-key lists once, walking each inclusive enum range one key at a
        /// time.
        /// </summary>
        static CountLinesModel()
        {
            RequiredOldFlashSettingIDs = new List<UInt16>();
            for (UInt16 keyID = (ushort)Flash_Countlines.FKE_LINEDEF0; keyID <= (ushort)Flash_Countlines.FKE_LINEDEF7; ++keyID)
            {
                RequiredOldFlashSettingIDs.Add(keyID);
            }

            RequiredNewFlashSettingIDs = new List<UInt16>();
            for (UInt16 keyID = (ushort)Flash_Countlines.FKE_COUNTER_LINESTR00; keyID <= (ushort)Flash_Countlines.FKE_COUNTER_LINESTR15; ++keyID)
            {
                RequiredNewFlashSettingIDs.Add(keyID);
            }
            for (UInt16 keyID = (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF00; keyID <= (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF15; ++keyID)
            {
                RequiredNewFlashSettingIDs.Add(keyID);
            }
        }


        internal CountLinesModel()
        {
            m_countLines = new List<IndividualCountLineModel>();
        }

        internal void Reset()
        {
            // Only the contents are dropped; the list instance is kept, so references obtained
            // from CountLines still see later changes.
            m_countLines.Clear();
        }



        // this method returns the flash setting IDs that must be present for the given build version
        internal static ReadOnlyCollection<UInt16> GetRequiredFlashSettings(string buildVersion)
        {
            // Newer builds need both name and definition keys, and other builds only the old
            // definition keys. The shared static list is wrapped read-only so callers cannot
            // change it.
            if (UniversalModel.BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, UniversalModel.BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
            {
                return new ReadOnlyCollection<ushort>(RequiredNewFlashSettingIDs);
            }

            return new ReadOnlyCollection<ushort>(RequiredOldFlashSettingIDs);
        }


        // this method returns the first countline that has a disabled flag. it's used just before a countline 
        // is added and enabled
        internal IndividualCountLineModel GetFreeDisabledCountLineModel()
        {
            // Returns the first disabled line in list order, or null when the list is empty or
            // every line is enabled. In older builds, compaction keeps disabled lines after
            // enabled ones, so this picks the slot just past the last enabled line.
            foreach (IndividualCountLineModel countline in m_countLines)
            {
                if (countline.Enabled == false)
                {
                    return countline;
                }
            }

            return null;
        }


        // this method disables and resets a countline model object, and then calls below compacting countlines method
        // to make sure the enabled countlines are the first ones in the countlines list
        internal void RemoveCountLine(IndividualCountLineModel countlineModel)
        {
            if (countlineModel == null)
            {
                throw new ArgumentNullException("countlineModel", System.Reflection.MethodInfo.GetCurrentMethod().Name + " countlineModel can not be null");
            }

            // Newer builds store each name in its own key, so Disable clears the name too. Older
            // builds name lines by slot ("Line N"), so the name stays with the slot.
            if (UniversalModel.BuildVersionValidator.BuildRevisionGreaterThan(countlineModel.PhysicalParentBuildVersion, UniversalModel.BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
            {
                countlineModel.Disable();
            }
            else
            {
                countlineModel.DisableKeepName();
            }


            // Compaction does nothing for newer builds, whose lines stay in their own slots.
            CompactCountlinesList(countlineModel.PhysicalParentBuildVersion);
        }


        // this method is used to move enabled countlines to the start of the list
        internal void CompactCountlinesList(String buildVersion)
        {
            // Only older builds are compacted. Each pass finds the first disabled slot and the
            // first enabled slot after it, then copies the enabled line's data, not its name, down
            // into the gap. Example: [E, D, E, D] becomes [E, E, D, D] after one move; the next
            // pass finds no enabled line after slot 2 and stops.
            if (UniversalModel.BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, UniversalModel.BuildVersionValidator.CANIOSupportMinBuildVersion) == false)
            {
                Boolean doneCompacting = false;
                while (doneCompacting == false)
                {
                    Int32 firstDisabledIndex = -1;
                    Int32 firstEnabledIndex = -1;
                    for (Int32 i = 0; i < CountLines.Count; ++i)
                    {
                        if (CountLines[i].Enabled == false)
                        {
                            firstDisabledIndex = i;
                            break;
                        }
                    }

                    if (firstDisabledIndex == -1)
                    {
                        doneCompacting = true;
                    }
                    else
                    {
                        for (Int32 i = firstDisabledIndex; i < CountLines.Count; ++i)
                        {
                            if (CountLines[i].Enabled == true)
                            {
                                firstEnabledIndex = i;
                                break;
                            }
                        }

                        // A disabled slot with no enabled line after it means the list is already
                        // compact.
                        if (firstEnabledIndex == -1)
                        {
                            doneCompacting = true;
                        }
                        else
                        {
                            // Names belong to slots, so only points, flags and mode move. The
                            // source slot is then disabled, so a later pass cannot pick it again
                            // as an enabled line.
                            CountLines[firstDisabledIndex].MoveDataToHereWithoutName(CountLines[firstEnabledIndex]);
                            CountLines[firstEnabledIndex].DisableKeepName();
                        }
                    }
                }

                // Clears points and mode from lines that were already disabled. The older parse
                // reads points even for disabled lines, and the older branch of CreateFlashEntries
                // would write them back out.
                foreach (IndividualCountLineModel countline in CountLines)
                {
                    if (countline.Enabled == false)
                    {
                        countline.DisableKeepName();
                    }
                }
            }
        }


        // this method reads flash entries from the briefcase, and creates countlines from them. it also makes
        // sure we're loading from the right version flash settings
        internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, String buildVersion)
        {
            // Parsing replaces the whole list. If the required-key check below throws, the list is
            // left empty.
            CountLines.Clear();


            if (UniversalModel.BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, UniversalModel.BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
            {
                var requiredEntries = from entry in entries
                                      from required in RequiredNewFlashSettingIDs
                                      select new { entry, required };

                // Pairs every entry with every required key and counts the matches. The count
                // equals the required total when each required key appears once; a missing key or
                // a repeated one changes the count and the parse is rejected.
                if (requiredEntries.Where((c) => (c.entry.KeyID == c.required)).Select((c) => c.entry).Count() != RequiredNewFlashSettingIDs.Count)
                {
                    throw new InvalidOperationException("CountLinesModel.ParseFlashSettings error matching required flash settings");
                }

                // Name key and definition key advance together, so slot n reads its name from
                // LINESTR00 + n for the definition at LINEDEF00 + n.
                UInt16 nameKeyID = (ushort)Flash_Countlines.FKE_COUNTER_LINESTR00;
		        UInt16 keyID = (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF00;
		        while (keyID <= (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF15)
                {
                    BlackfinFlashEntry entry = FlashEntryHelpers.FindFlashEntry(entries, keyID);

                    // A line key with no data is kept as a disabled line, so the list holds all 16
                    // lines in slot order.
                    if ((entry != null) && (entry.Data != null))
                    {
                        // Newer definition layout: byte 0 is the enabled flag, byte 1 is the count
                        // mode, then pairs of Int16 X and Y, which BinaryReader reads
                        // little-endian.
                        using (MemoryStream ms = new MemoryStream(entry.Data))
			            {
                            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(ms);

                            IndividualCountLineModel countline = new IndividualCountLineModel(keyID, buildVersion);
                            // The newer definition carries no relay flag, so every line parsed in
                            // this branch has relay output off.
                            countline.RelayOutputEnabled = false;

                            Byte enabled = binaryReader.ReadByte();
                            if (enabled >= 1)
                            {
                                countline.Enabled = true;
                            }
                            else
                            {
                                countline.Enabled = false;
                            }


                            // The high nibble is the main mode and the low nibble the sub-mode.
                            // Example: 0x21 gives main 2, sub 1, so DEFERRED; 0x10 gives
                            // IMMEDIATE_ANTI_DITHER; 0x20 falls to the last deferred branch,
                            // DEFERRED_COUNT_U_TURNS; any main mode other than 1 or 2, such as
                            // 0x00, gives NOT_SET.
                            Byte countModeHalves = binaryReader.ReadByte();
                            {
                                Byte mainCountMode = (Byte)((countModeHalves >> 4) & 0x0f);
                                Byte subCountMode = (Byte)(countModeHalves & 0x0f);
                                if (mainCountMode == 1)
                                {
                                    if (subCountMode == 0)
                                    {
                                        countline.CountMode = CountMode.IMMEDIATE_ANTI_DITHER;
                                    }
                                    else
                                    {
                                        countline.CountMode = CountMode.IMMEDIATE;
                                    }
                                }
                                else if (mainCountMode == 2)
                                {
                                    if (subCountMode == 1)
                                    {
                                        countline.CountMode = CountMode.DEFERRED;
                                    }
                                    else if (subCountMode == 2)
                                    {
                                        countline.CountMode = CountMode.DEFERRED_ONLY_COUNT_U_TURNS;
                                    }   
                                    else
                                    {
                                        countline.CountMode = CountMode.DEFERRED_COUNT_U_TURNS;
                                    }
                                }
                                else
                                {
                                    countline.CountMode = CountMode.NOT_SET;
                                }
                            }


                            // Points are read only for enabled lines; for disabled ones any
                            // remaining bytes are ignored.
                            if (countline.Enabled == true)
                            {
                                // KeySize counts the two header bytes plus four bytes per point,
                                // so the loop runs (KeySize - 2) / 4 times, rounded up. Example:
                                // KeySize 10 reads at offsets 0 and 4, giving two points.
                                for (Int32 pointByteOffset = 0; pointByteOffset < (entry.KeySize - 2); pointByteOffset += 4)
                                {
                                    Point newPoint = new Point();
                                    newPoint.X = (double)binaryReader.ReadInt16();
                                    newPoint.Y = (double)binaryReader.ReadInt16();

                                    countline.CountlinePoints.Add(newPoint);
                                }
                            }


                            countline.Name = FlashEntryHelpers.getString(FlashEntryHelpers.FindFlashEntry(entries, nameKeyID));
                            CountLines.Add(countline);
			            }
                    }
                    else
                    {
                        // Even with no definition data, the slot keeps the name read from its
                        // paired string key.
                        IndividualCountLineModel countline = new IndividualCountLineModel(keyID, buildVersion);
                        countline.RelayOutputEnabled = false;
                        countline.Enabled = false;
                        countline.Name = FlashEntryHelpers.getString(FlashEntryHelpers.FindFlashEntry(entries, nameKeyID));
                        CountLines.Add(countline);
                    }

                    ++keyID;
                    ++nameKeyID;
                }
            }
            else
            {
                var requiredEntries = from entry in entries
                                      from required in RequiredOldFlashSettingIDs
                                      select new { entry, required };

                if (requiredEntries.Where((c) => (c.entry.KeyID == c.required)).Select((c) => c.entry).Count() != RequiredOldFlashSettingIDs.Count)
                {
                    throw new InvalidOperationException("CountLinesModel.ParseFlashSettings error matching required flash settings");
                }


                const String OLD_DEFAULT_COUNTLINE_NAME_START = "Line";
		        UInt16 keyID = (ushort)Flash_Countlines.FKE_LINEDEF0;
		        while( keyID <= (ushort)Flash_Countlines.FKE_LINEDEF7)
		        {
                    BlackfinFlashEntry entry = FlashEntryHelpers.FindFlashEntry(entries, keyID);

                    // Unlike the newer branch, a key with no data adds no line here, so later
                    // lines move down and the list can hold fewer lines than there are keys.
                    if ((entry != null) && (entry.Data != null))
                    {
                        using (MemoryStream ms = new MemoryStream(entry.Data))
			            {
                            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(ms);

                            IndividualCountLineModel countline = new IndividualCountLineModel(keyID, buildVersion);

                            // Older enabled byte: 0 means disabled, 3 means enabled with relay
                            // output, and any other nonzero value means enabled without relay.
                            Byte enabled = binaryReader.ReadByte();
                            if (enabled > 0)
                            {
                                countline.Enabled = true;

                                if (enabled == 3)
                                {
                                    countline.RelayOutputEnabled = true;
                                }
                                else
                                {
                                    countline.RelayOutputEnabled = false;
                                }
                            }
                            else
                            {
                                countline.Enabled = false;
                                countline.RelayOutputEnabled = false;
                            }

                            // The older layout stores an explicit point count byte after the
                            // enabled byte, and points are read whether or not the line is
                            // enabled.
                            Byte pointCount = binaryReader.ReadByte();
                            for (Byte pointIndex = 0; pointIndex < pointCount; pointIndex++)
                            {
                                Point newPoint = new Point();
                                newPoint.X = (double)binaryReader.ReadInt16();
                                newPoint.Y = (double)binaryReader.ReadInt16();

                                countline.CountlinePoints.Add(newPoint);
                            }


                            UInt16 index = (UInt16)(keyID - (ushort)Flash_Countlines.FKE_LINEDEF0 + 1);
				            countline.Name = OLD_DEFAULT_COUNTLINE_NAME_START + " " + index.ToString();

			                CountLines.Add(countline);
			            }
                    }

		            ++keyID;
		        }
            }
        }

        // this method creates flash entries from the countlines - it's used when calibrating
        internal IList<BlackfinFlashEntry> CreateFlashEntries(String buildVersion)
        {
            List<BlackfinFlashEntry> flashEntries = new List<BlackfinFlashEntry>();

            if (UniversalModel.BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, UniversalModel.BuildVersionValidator.CANIOSupportMinBuildVersion) == true)
            {
                for (UInt16 keyID = (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF00; keyID <= (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF15; ++keyID)
                {
                    // The list must already hold a line for every newer definition key, in slot
                    // order, as the newer parse leaves it; a shorter list makes the indexer throw.
                    IndividualCountLineModel countline = CountLines[keyID - (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF00];
                    if (countline != null)
                    {
                        BlackfinFlashEntry flashEntryKey = new BlackfinFlashEntry();
                        flashEntryKey.KeyID = keyID;
                        // Fixed 66-byte buffer: 2 header bytes, plus 15 points of two Int16 values
                        // (60 bytes), plus 4 more. A MemoryStream over a fixed array cannot grow,
                        // so writing more than 16 points throws.
                        flashEntryKey.Data = new byte[(((1 + 1) + ((1 + 1) * 2 * 15)) + 4)];

                        using (MemoryStream ms = new MemoryStream(flashEntryKey.Data))
                        {
                            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);

                            if (countline.Enabled == true)
                            {
                                // Written as 1, which the newer parse reads as enabled because it
                                // accepts any value of 1 or more.
                                writer.Write((Byte)1);
                            }
                            else
                            {
                                writer.Write((Byte)0);
                            }

                            // Writes the same nibble encoding the parser reads: IMMEDIATE 0x11,
                            // IMMEDIATE_ANTI_DITHER 0x10, DEFERRED 0x21, DEFERRED_COUNT_U_TURNS
                            // 0x20, DEFERRED_ONLY_COUNT_U_TURNS 0x22 and NOT_SET 0x00. Each mode
                            // therefore comes back unchanged after a write and a parse.
                            switch (countline.CountMode)
                            {
                                case CountMode.DEFERRED:
                                {
                                    writer.Write((Byte)((2 << 4) | (1)));
                                    break;
                                }
                                case CountMode.DEFERRED_COUNT_U_TURNS:
                                {
                                    writer.Write((Byte)((2 << 4) | (0)));
                                    break;
                                }
                                case CountMode.DEFERRED_ONLY_COUNT_U_TURNS:
                                    {
                                        writer.Write((Byte)((2 << 4) | (2)));
                                        break;
                                    }
                                case CountMode.IMMEDIATE:
                                {
                                    writer.Write((Byte)((UInt16)(1 << 4) | (1)));
                                    break;
                                }
                                case CountMode.IMMEDIATE_ANTI_DITHER:
                                {
                                    writer.Write((Byte)((UInt16)(1 << 4) | (0)));
                                    break;
                                }
                                case CountMode.NOT_SET:
                                {
                                    writer.Write((Byte)0);
                                    break;
                                }
                            }


                            // Points are written only for enabled lines, matching the parser. Each
                            // coordinate is cast to Int16, which drops any fraction, and is
                            // written as the two raw bytes from BitConverter in the machine's byte
                            // order.
                            if (countline.Enabled == true)
                            {
                                foreach (Point point in countline.CountlinePoints)
                                {
                                    Int16 convert16X = (Int16)point.X;
                                    writer.Write(BitConverter.GetBytes(convert16X));

                                    Int16 convert16Y = (Int16)point.Y;
                                    writer.Write(BitConverter.GetBytes(convert16Y)); 
                                }
                            }

                            // KeySize is the length actually written (2 + 4 per point), not the
                            // 66-byte buffer length; the parser works out the point count from it.
                            flashEntryKey.KeySize = (UInt16)ms.Position;
                        }


                        // The name key offset matches the definition key offset, so slot n writes
                        // its name to LINESTR00 + n. The output list alternates a definition entry
                        // and a name entry for each slot.
                        BlackfinFlashEntry countlineNameEntry = FlashEntryCreation.CreateStringFlashEntry
                                                        ((UInt16)((ushort)Flash_Countlines.FKE_COUNTER_LINESTR00 + (UInt16)(keyID - (ushort)Flash_Countlines.FKE_COUNTER_LINEDEF00)), countline.Name);


                        flashEntries.Add(flashEntryKey);
                        flashEntries.Add(countlineNameEntry);
                    }
                }
            }
            else
            { 
		        for (UInt16 keyID = (ushort)Flash_Countlines.FKE_LINEDEF0; keyID <= (ushort)Flash_Countlines.FKE_LINEDEF7; ++keyID)
		        {
			        // Older builds index the list by offset from FKE_LINEDEF0, so the list must
			        // hold a line for each older key or the indexer throws.
			        IndividualCountLineModel countline = CountLines[keyID - (ushort)Flash_Countlines.FKE_LINEDEF0];
			        if (countline != null)
			        {
                        BlackfinFlashEntry flashEntryKey = new BlackfinFlashEntry();
                        flashEntryKey.KeyID = keyID;
                        flashEntryKey.Data = new byte[(((1 + 1) + ((1 + 1) * 2 * 15)) + 4)];

                        using (MemoryStream ms = new MemoryStream(flashEntryKey.Data))
				        {
                            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);

                            // The enabled byte uses the older code the parser reads: 3 with relay,
                            // 1 without relay, 0 for disabled.
                            if (countline.Enabled == true)
                            {
                                if (countline.RelayOutputEnabled == true)
                                {
                                    writer.Write((Byte)3);
                                }
                                else
                                {
                                    writer.Write((Byte)1);
                                }
                            }
                            else
                            {
                                writer.Write((Byte)0);
                            }


                            // The point count takes one byte, and points are written even for
                            // disabled lines, so a disabled line writes whatever points it still
                            // holds.
                            Byte pointCount = (Byte)countline.CountlinePoints.Count;
                            writer.Write(pointCount);
                            foreach (Point point in countline.CountlinePoints)
                            {  
                                Int16 convert16X = (Int16)point.X;
                                writer.Write(BitConverter.GetBytes(convert16X));

                                Int16 convert16Y = (Int16)point.Y;
                                writer.Write(BitConverter.GetBytes(convert16Y));  
                            }

			                // KeySize here is 2 + 4 × the point count.
			                flashEntryKey.KeySize = (UInt16)ms.Position;
				        }

			            flashEntries.Add(flashEntryKey);
                    }
                }
            }


            return flashEntries;
        }
    }
}
