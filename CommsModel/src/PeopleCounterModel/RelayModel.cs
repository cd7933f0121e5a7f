/*
 * Converts between a unit's flash entries and in-memory relay settings, counter-to-relay
 * assignments and FET input settings, in both directions. ParseFlashSettings clears and rebuilds
 * RelaySettings, RelayCounters and FETInputs from the entries. The build version picks the layout:
 * the newer one packs each relay, including expansion relays on CANIO modules, into one entry,
 * while the older one keeps polarity, heartbeat and per-line words for two onboard relays in
 * separate entries. CreateFlashEntries turns the same three lists back into fresh entries in the
 * matching layout, so callers edit the lists between the two calls. Static lists of required IDs
 * gate parsing, and two helpers replace out-of-range heartbeat values with defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using static CommsModel.CommsObjectState;
using DorlaTia.BlackfinCore;
using UniversalModel;

namespace PeopleCounterModel
{
    /// <summary>
    /// Holds the relay, counter and FET lists that ParseFlashSettings fills and CreateFlashEntries
    /// serialises; one instance is meant to be parsed into, edited, then written back.
    /// </summary>
    internal class RelayModel
    {
        /// <summary>
        /// Heartbeat period limits used by ValidateHeartbeatPeriod; the default is also the period
        /// a disabled relay gets in ExtractRelaySettings, because its entry stores no period.
        /// </summary>
        private const ushort DEFAULT_HEARTBEAT_PERIOD = 300;
        private const short MIN_HEARTBEAT_PERIOD = 10;
        private const short MAX_HEARTBEAT_PERIOD = 600;

        /// <summary>
        /// Heartbeat pulse-width limits used by ValidateHeartbeatPulseWidth; the default is also
        /// given to disabled relays during parsing.
        /// </summary>
        private const ushort DEFAULT_HEARTBEAT_PULSEWIDTH = 400;
        private const short MIN_HEARTBEAT_PULSEWIDTH = 10;
        private const short MAX_HEARTBEAT_PULSEWIDTH = 1000;

        /// <summary>
        /// Width given to every counter built in the newer layout before a relay entry reassigns
        /// it, and to older-layout counters whose stored width is 0.
        /// </summary>
        private const ushort DEFAULT_LINE_PULSEWIDTH = 30;


        /// <summary>
        /// Filled once by the static constructor and shared by all instances; the newer-layout
        /// presence check and GetRequiredFlashSettingIDs both read it.
        /// </summary>
        private static readonly List<UInt16> RequiredNewFlashSettingIDs;
        /// <summary>
        /// Same IDs as RequiredNewFlashSettingIDs plus the two FET input IDs; used only for Gazelle
        /// units on builds past the FET minimum.
        /// </summary>
        private static readonly List<UInt16> RequiredNewFlashSettingsWithFETIDs;
        /// <summary>
        /// IDs the older layout must contain before the two onboard relays and per-line words are
        /// read.
        /// </summary>
        private static readonly List<UInt16> RequiredOldFlashSettingIDs;
        /// <summary>
        /// All three lists start empty, so a model that was never parsed writes no relay or FET
        /// entries.
        /// </summary>
        internal RelayModel()
        {
            RelaySettings = new List<RelaySettingsModel>();
            RelayCounters = new List<RelayCounterModel>();
            FETInputs = new List<FETInputModel>();
        }

        internal void Reset()
        {
        }

        /// <summary>
        /// Onboard relays come first (IDs 0 and 1) when a relay is present, followed by each
        /// expansion relay whose channel has output enabled.
        /// </summary>
        internal List<RelaySettingsModel> RelaySettings { get; set; }
        /// <summary>
        /// One entry per enabled counter or line; OnRelay holds the same AvailableRelay instance as
        /// the relay it is assigned to, or null when none is assigned.
        /// </summary>
        internal List<RelayCounterModel> RelayCounters { get; set; }
        /// <summary>
        /// Filled only for Gazelle units on builds past the FET minimum, always as input 0 followed
        /// by input 1.
        /// </summary>
        internal List<FETInputModel> FETInputs { get; set; }
        /// <summary>
        /// Rebuilds all three lists from entries. The newer layout first builds counters, then
        /// decodes each relay entry, which can move those counters onto that relay. The older
        /// layout decodes both onboard relays, then assigns each enabled line from the per-line
        /// word lists.
        /// </summary>
        internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, string buildVersion,
            IList<IndividualCountLineModel> lines, IList<IndividualCounterModel> counters, bool relayPresent, UnitGeneration unitGeneration)
        {
            // Clearing first keeps repeated parses from piling up. If a presence check below
            // throws, the lists are left empty.
            RelaySettings.Clear();
            RelayCounters.Clear();
            FETInputs.Clear();
            // Newer layout: packed relay entries and expansion relays. Older builds fall through
            // to the separate-entry layout, and only when a relay is present.
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                // The same build and generation test guards FET parsing further down, so the
                // required-ID check and the FET reads always agree.
                if(BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.GazelleInputFETMinBuildVersion) && unitGeneration == UnitGeneration.Gazelle )
                {
                    // The cross join counts matching pairs, so a duplicated KeyID in entries
                    // counts twice and can hide a missing one; the check passes only when the
                    // match count equals the required count exactly.
                    if (entries.SelectMany(entry => RequiredNewFlashSettingsWithFETIDs, (entry, required) => new { entry, required })
                        .Where(c => c.entry.KeyID == c.required).Select(c => c.entry).Count() != RequiredNewFlashSettingsWithFETIDs.Count)
                        throw new InvalidOperationException("RelayModel.ParseFlashSettings error matching required flash settings");
                }
                else
                {
                    // Without FET support the required set leaves out the FET IDs, so missing FET
                    // entries do not fail parsing here.
                    if (entries.SelectMany(entry => RequiredNewFlashSettingIDs, (entry, required) => new { entry, required })
                        .Where(c => c.entry.KeyID == c.required).Select(c => c.entry).Count() != RequiredNewFlashSettingIDs.Count)
                        throw new InvalidOperationException("RelayModel.ParseFlashSettings error matching required flash settings");
                }
   
                // Counters with type DISABLED get no RelayCounterModel. The rest keep the order of
                // the counters list and are matched later by Index, not by list position.
                for (int i = 0; i < counters.Count; i++)
                {
                    if (counters[i].CounterType != AvailableCounterTypes.DISABLED)
                    {
                        // The source counter is passed in. Index, Name and Enabled are then copied
                        // from it.
                        RelayCounterModel c = new RelayCounterModel(counters[i]);
                        c.Index = counters[i].CounterIndex;
                        c.Name = counters[i].CounterName;
                        c.Enabled = counters[i].RelayOutputEnabled;
                        c.PulseWidth = DEFAULT_LINE_PULSEWIDTH;
                        // Starts unassigned. Only a (line index, width) pair in a relay entry that
                        // is enabled in its flag word sets OnRelay.
                        c.OnRelay = null;
                        RelayCounters.Add(c);
                    }
                }

                // Without an onboard relay no onboard settings are built. Counters can then only
                // be claimed by expansion relays.
                if (relayPresent)
                {
                    RelaySettingsModel outModel0 = new RelaySettingsModel();
                    RelaySettingsModel outModel1 = new RelaySettingsModel();
                    RelaySettings.Add(outModel0);
                    RelaySettings.Add(outModel1);

                    // Onboard relays use IDs 0 and 1 with OnCANIO false. These AvailableRelay
                    // instances are the ones that counters point to after ExtractRelaySettings.
                    outModel0.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 0 };
                    var entry0 = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY0_SETTINGS);
                    ExtractRelaySettings(entry0, outModel0);
                    // Keeping the entry's KeyID lets CreateFlashEntries write this relay back
                    // under the same key.
                    outModel0.RelayFlashID = entry0.KeyID;


                    outModel1.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 1 };
                    var entry1 = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY1_SETTINGS);
                    ExtractRelaySettings(entry1, outModel1);
                    outModel1.RelayFlashID = entry1.KeyID;
                }

                // A nonzero CANIO_FOUND byte means expansion modules are present. Zero skips all
                // expansion relays, whatever the valid-channel bytes say.
                byte ciofound = FlashEntryHelpers.getByte(FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.CANIO_FOUND));
                if (ciofound != 0)
                {
                    var validChannelsSetting = FlashEntryHelpers.getByteList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.CANIO_VALID_CHANNELS));
                    // j is the position in validChannelsSetting, kept in step with the flash ID i.
                    ushort j = 0;
                    //Start at Module 0, Relay0
                    UInt16 startIndex = (ushort)FlashSettingsID.CANIO_MOD0_R0_SETTINGS;
                    // Walks the inclusive ID range from module 0 relay 0 to module 15 relay 1,
                    // which treats those IDs as consecutive. Checking only selected modules
                    // earlier does not guarantee that every ID in this range has an entry.
                    for (UInt16 i = (ushort)FlashSettingsID.CANIO_MOD0_R0_SETTINGS; i <= (ushort)FlashSettingsID.CANIO_MOD15_R1_SETTINGS; i++)
                    {
                        // validChannelsSetting is indexed in step with the flash ID, one byte per
                        // expansion relay from module 0 relay 0 upward; it must hold at least as
                        // many bytes as that ID range or the index runs past its end.
                        if (((validChannelsSetting[j] & CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED))
                        {
                            var entry = FlashEntryHelpers.FindFlashEntry(entries, i);
                            RelaySettingsModel rsm = new RelaySettingsModel();
                            // RelayID is the offset from the first expansion ID. For example, the
                            // third ID in the range, startIndex + 2, gives RelayID 2 with OnCANIO
                            // true.
                            rsm.RelayIndex = new AvailableRelay()
                            {
                                OnCANIO = true,
                                RelayID = i - startIndex
                            };
                            ExtractRelaySettings(entry, rsm);
                            // Expansion relays are listed only when their channel has output
                            // enabled, and are then marked enabled whatever their own flag word
                            // says.
                            rsm.Enabled = true;
                            rsm.RelayFlashID = i;
                            RelaySettings.Add(rsm);
                        }
                        // j advances for every ID, enabled or not, so skipped channels do not
                        // shift the later ones.
                        j++;
                    }
                }

                if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.GazelleInputFETMinBuildVersion) && unitGeneration == UnitGeneration.Gazelle)
                {
                    var fet0Entry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.INPUTFET0);
                    var fet1Entry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.INPUTFET1);
                    // Each FET entry is decoded independently. Identifier keeps the entry's KeyID
                    // for writing back.
                    FETInputModel fet0 = ParseFETInput(fet0Entry);
                    FETInputModel fet1 = ParseFETInput(fet1Entry);
                    FETInputs.Add(fet0);
                    FETInputs.Add(fet1);
                }
            }
            else if (relayPresent)
            {
                // Older builds parse only when a relay is present. Otherwise all three lists stay
                // empty.
                if (entries.SelectMany(entry => RequiredOldFlashSettingIDs, (entry, required) => new { entry, required })
                    .Where(c => c.entry.KeyID == c.required).Select(c => c.entry).Count() != RequiredOldFlashSettingIDs.Count)
                    throw new InvalidOperationException("RelayModel.ParseFlashSettings error matching required flash settings");
                
                // Both onboard relays are added before their fields are read, so RelaySettings
                // holds relay 0 then relay 1.
                RelaySettingsModel outModel0 = new RelaySettingsModel();
                RelaySettingsModel outModel1 = new RelaySettingsModel();
                RelaySettings.Add(outModel0);
                RelaySettings.Add(outModel1);

                outModel0.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 0 };
                var polarityEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY0_ACTIVE_HIGH);
                // Any nonzero byte counts as active high.
                outModel0.Polarity = FlashEntryHelpers.getByte(polarityEntry) > 0 ? true : false;
                var heartbeatPWEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY0_HEARTBEAT_PW);
                outModel0.HeartbeatPulseWidth = FlashEntryHelpers.getUShort(heartbeatPWEntry);
                // In the older layout the top bit of the pulse-width word carries the
                // heartbeat-enable flag; e.g. 0x8190 gives enabled with width 0x0190 (400).
                outModel0.HeartbeatEnabled = (outModel0.HeartbeatPulseWidth & 0x8000) == 0x8000 ? true : false;
                outModel0.HeartbeatPulseWidth = (ushort)(outModel0.HeartbeatPulseWidth & 0x7FFF);
                var heartbeatPeriodEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY0_HEARTBEAT_PERIOD);
                // The stored period is taken as is. Neither the period nor the width goes through
                // the Validate helpers here.
                outModel0.HeartbeatPeriod = FlashEntryHelpers.getUShort(heartbeatPeriodEntry);

                outModel1.RelayIndex = new AvailableRelay() { OnCANIO = false, RelayID = 1 };
                var polarityEntry2 = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY1_ACTIVE_HIGH);
                outModel1.Polarity = FlashEntryHelpers.getByte(polarityEntry2) > 0 ? true : false;
                var heartbeatPWEntry2 = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY1_HEARTBEAT_PW);
                outModel1.HeartbeatPulseWidth = FlashEntryHelpers.getUShort(heartbeatPWEntry2);
                outModel1.HeartbeatEnabled = (outModel1.HeartbeatPulseWidth & 0x8000) == 0x8000 ? true : false;
                outModel1.HeartbeatPulseWidth = (ushort)(outModel1.HeartbeatPulseWidth & 0x7FFF);
                var heartbeatPeriodEntry2 = FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.RELAY1_HEARTBEAT_PERIOD);
                outModel1.HeartbeatPeriod = FlashEntryHelpers.getUShort(heartbeatPeriodEntry2);


                // Both lists hold one signed 16-bit word per line. Together they encode which
                // relay each line uses and its pulse width.
                var counterPWs = FlashEntryHelpers.getShortList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.LINE_PULSE_WIDTHS));
                var counterRelays = FlashEntryHelpers.getShortList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)FlashSettingsID.LINE_ACTIVE_RELAY));

                // Sorting by Number fixes the slot order. Slot i in both word lists belongs to the
                // i-th line in this order.
                var orderedLines = lines.OrderBy(l => l.Number);


                // Lines are walked in Number order, and index i picks the matching slot in the
                // per-line lists, so those lists must have an element for every line.
                for (ushort i = 0; i < orderedLines.Count(); i++)
                {
                    IndividualCountLineModel line = orderedLines.ElementAt(i);
                    if (line.Enabled)
                    {
                        // Older-layout counters have no source counter model and take their fields
                        // from the line instead.
                        RelayCounterModel c = new RelayCounterModel(null);
                        c.Enabled = line.RelayOutputEnabled;
                        c.Index = i;
                        c.Name = line.Name;
                        // A zero relay selector puts the counter on relay 1 with the width from
                        // LINE_PULSE_WIDTHS (0 means the default 30); a nonzero selector puts it
                        // on relay 0 and the selector value itself becomes the pulse width.
                        if (counterRelays[i] == 0)
                        {
                            c.OnRelay = outModel1.RelayIndex;
                            if (counterPWs[i] == 0)
                            {
                                c.PulseWidth = DEFAULT_LINE_PULSEWIDTH;
                            }
                            else
                            {
                                c.PulseWidth = (ushort)counterPWs[i];
                            }
                        }
                        else
                        {
                            c.OnRelay = outModel0.RelayIndex;
                            // The signed selector is cast to ushort, so a negative word such as -1
                            // becomes 65535.
                            c.PulseWidth = (ushort)counterRelays[i];
                        }

                        RelayCounters.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one FET entry into a new model. fet.Filter must already hold at least two
        /// elements, or the two filter writes throw.
        /// </summary>
        private FETInputModel ParseFETInput(BlackfinFlashEntry fetData)
        {
            FETInputModel fet = new FETInputModel();
            List<UInt16> fetValues = FlashEntryHelpers.getUShortList(fetData);
            // Word 0 carries flags (bit 0 enabled, bit 1 polarity), word 1 the debounce period,
            // words 2 and 3 the two filter values; the entry must hold at least four words.
            fet.Enabled = (fetValues[0] & 0x0001) == 1 ? true : false;
            fet.Polarity = (fetValues[0] & 0x0002) == 2 ? true : false;
            fet.DebouncePeriod = fetValues[1];
            fet.Filter[0] = fetValues[2];
            fet.Filter[1] = fetValues[3];
            // The Identifier is what CreateFETInputFlashEntry uses as the KeyID when writing this
            // input back.
            fet.Identifier = fetData.KeyID;
            return fet;
        }

        /// <summary>
        /// Decodes one newer-layout relay entry into model: a flag word, then period and width,
        /// then (line index, pulse width) pairs. BinaryReader reads each word little-endian,
        /// matching the BinaryWriter in CreateFlashEntries.
        /// </summary>
        private void ExtractRelaySettings(BlackfinFlashEntry entry, RelaySettingsModel model)
        {
            using (MemoryStream ms = new MemoryStream(entry.Data))
            {
                BinaryReader br = new BinaryReader(ms);
                UInt16 relaySettings = br.ReadUInt16();
                // All three flags are reset first, so any flag word the branches below do not
                // match leaves them false.
                model.Enabled = false;
                model.Polarity = false;
                model.HeartbeatEnabled = false;

                // Bit 0 alone decides Enabled. The exact-value tests below then set the other two
                // flags.
                model.Enabled = (relaySettings & 0x0001) == 1 ? true : false;
                if (model.Enabled)
                {
                    // Only the exact values 3, 5 and 7 set the extra flags; any other value with
                    // bit 0 set (including bits above 0x0007) leaves Polarity and HeartbeatEnabled
                    // false.
                    if (relaySettings == 0x0003)
                    {
                        model.Polarity = true;
                    }
                    else if (relaySettings == 0x0005)
                    {
                        model.HeartbeatEnabled = true;
                    }
                    else if (relaySettings == 0x0007)
                    {
                        model.Polarity = true;
                        model.HeartbeatEnabled = true;
                    }
                }
                else
                {
                    // These mirror 3, 5 and 7 with bit 0 clear. For example, 0x0006 gives a
                    // disabled relay with polarity and heartbeat set.
                    if (relaySettings == 0x0002)
                    {
                        model.Polarity = true;
                    }
                    else if (relaySettings == 0x0004)
                    {
                        model.HeartbeatEnabled = true;
                    }
                    else if (relaySettings == 0x0006)
                    {
                        model.Polarity = true;
                        model.HeartbeatEnabled = true;
                    }
                    // A disabled relay stores only the flag word, so period and pulse width fall
                    // back to defaults (300 and 400) and no counter pairs are read.
                    model.HeartbeatPeriod = DEFAULT_HEARTBEAT_PERIOD;
                    model.HeartbeatPulseWidth = DEFAULT_HEARTBEAT_PULSEWIDTH;
                    return;
                }
                // Period and width are read raw, with no range check.
                model.HeartbeatPeriod = br.ReadUInt16();
                model.HeartbeatPulseWidth = br.ReadUInt16();
                // The remaining bytes up to KeySize are (line index, pulse width) pairs; each pair
                // moves the matching counter onto this relay. KeySize, not Data.Length, bounds the
                // read, because Data may be padded.
                while (br.BaseStream.Position < entry.KeySize)
                {
                    // Each pair is two 16-bit words. An odd number of bytes left before KeySize
                    // makes the second read run past the pair.
                    UInt16 lineIndex = br.ReadUInt16();
                    UInt16 pulseWidth = br.ReadUInt16();
                    // RelayCounters must be filled before this runs, which is why
                    // ParseFlashSettings builds the counters before extracting any relay entry.
                    foreach (RelayCounterModel counter in RelayCounters)
                    {
                        // A line index with no matching counter is skipped silently. Only the
                        // first counter with that Index is moved.
                        if (counter.Index == lineIndex)
                        {
                            counter.OnRelay = model.RelayIndex;
                            counter.PulseWidth = pulseWidth;
                            break;
                        }
                    }

                }
            }
        }
  
        /// <summary>
        /// Builds a new list of entries from the current model. The newer layout writes one entry
        /// per RelaySettings item, in list order, followed by the FET entries. The older layout
        /// writes four entries per onboard relay and also writes each line's RelayOutputEnabled
        /// back from its counter.
        /// </summary>
        internal List<BlackfinFlashEntry> CreateFlashEntries(string buildVersion, List<IndividualCountLineModel> lines, UnitGeneration unitGen)
        {
            List<BlackfinFlashEntry> newEntries = new List<BlackfinFlashEntry>();
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                foreach (RelaySettingsModel rsm in RelaySettings)
                {
                    BlackfinFlashEntry tmpEntry = new BlackfinFlashEntry();
                    // RelayFlashID must already be set, as ParseFlashSettings does. A relay added
                    // by hand without it is written under ID 0.
                    tmpEntry.KeyID = rsm.RelayFlashID;
                    // The buffer is fixed at 134 bytes: 6 header bytes leave room for 32 (index,
                    // width) pairs of 4 bytes. More counters on one relay than that would overflow
                    // the stream.
                    tmpEntry.Data = new byte[134];

                    using (MemoryStream ms = new MemoryStream(tmpEntry.Data))
                    {
                        BinaryWriter bw = new BinaryWriter(ms);

                        // This encoding mirrors ExtractRelaySettings: bit 0 enabled, bit 1
                        // polarity, bit 2 heartbeat. Heartbeat without polarity gives 5 or 4.
                        UInt16 relaySettings;
                        if (rsm.Enabled)
                        {
                            relaySettings = 1;
                            if (rsm.Polarity)
                            {
                                relaySettings = 3;
                                if (rsm.HeartbeatEnabled)
                                {
                                    relaySettings = 7;
                                }
                            }
                            else
                            {
                                if (rsm.HeartbeatEnabled)
                                {
                                    relaySettings = 5;
                                }
                            }
                        }
                        else
                        {
                            // Same encoding with bit 0 clear. For example, Polarity with
                            // HeartbeatEnabled gives 6.
                            relaySettings = 0;
                            if (rsm.Polarity)
                            {
                                relaySettings = 2;
                                if (rsm.HeartbeatEnabled)
                                {
                                    relaySettings = 6;
                                }
                            }
                            else
                            {
                                if (rsm.HeartbeatEnabled)
                                {
                                    relaySettings = 4;
                                }
                            }
                        }

                        bw.Write(relaySettings);
                        // A disabled relay writes only the flag word, matching the reader's early
                        // return.
                        if (rsm.Enabled)
                        {
                            // Period and width are written unchecked. Callers that want them in
                            // range must apply the Validate helpers first.
                            bw.Write(rsm.HeartbeatPeriod);
                            bw.Write(rsm.HeartbeatPulseWidth);
                            foreach (RelayCounterModel counter in RelayCounters)
                            {
                                // This is a reference comparison on AvailableRelay unless that
                                // type overrides ==; OnRelay is assigned from the same RelayIndex
                                // instances when parsing, which keeps the match working.
                                if (counter.OnRelay == rsm.RelayIndex)
                                {
                                    // ExtractRelaySettings reads each pair as two 16-bit words, so
                                    // Index and PulseWidth must each serialise as two bytes for
                                    // the entry to read back.
                                    bw.Write(counter.Index);
                                    bw.Write(counter.PulseWidth);
                                }
                            }
                        }
                        // KeySize records the bytes actually written, not the 134-byte buffer
                        // length.
                        tmpEntry.KeySize = (ushort)ms.Position;
                    }
                    newEntries.Add(tmpEntry);
                }

                // FET entries go after all relay entries and use the same build and generation
                // test as parsing.
                if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.GazelleInputFETMinBuildVersion) && unitGen == UnitGeneration.Gazelle)
                {
                    foreach (FETInputModel fetInput in FETInputs)
                    {
                        BlackfinFlashEntry newFETEntry = CreateFETInputFlashEntry(fetInput);
                        newEntries.Add(newFETEntry);
                    }
                }                
            }
            else
            {
                // Sorted by Index, so the n-th element is the n-th enabled line in the order
                // parsing created them.
                var sortedCounters = RelayCounters.OrderBy(c => c.Index);
                // In the older layout each onboard relay produces four entries, and KeyIDs are
                // assigned only after the data is written, based on RelayID.
                foreach (RelaySettingsModel rsm in RelaySettings)// only onboard relays currently represented
                {
                    // Only onboard relays 0 and 1 are written. Expansion relays in RelaySettings
                    // produce nothing in this layout.
                    if (!rsm.RelayIndex.OnCANIO && rsm.RelayIndex.RelayID <= 1)
                    {
                        // KeyIDs for these four entries are set further down, once the relay ID
                        // has been checked.
                        BlackfinFlashEntry polarityFlash = new BlackfinFlashEntry();
                        polarityFlash.Data = new byte[1];
                        using (MemoryStream ms = new MemoryStream(polarityFlash.Data))
                        {
                            BinaryWriter bw = new BinaryWriter(ms);
                            // Polarity is stored as one byte, 1 or 0. Parsing treats any nonzero
                            // byte as true.
                            bw.Write(rsm.Polarity == true ? (Byte)1 : (Byte)0);
                            polarityFlash.KeySize = (ushort)ms.Position;
                        }
                        newEntries.Add(polarityFlash);

                        BlackfinFlashEntry heartbeatPeriodFlash = new BlackfinFlashEntry();
                        heartbeatPeriodFlash.Data = new byte[2];
                        using (MemoryStream ms = new MemoryStream(heartbeatPeriodFlash.Data))
                        {
                            BinaryWriter bw = new BinaryWriter(ms);
                            // Period goes into its own two-byte entry, and width and the heartbeat
                            // flag into the next one.
                            bw.Write(rsm.HeartbeatPeriod);
                            heartbeatPeriodFlash.KeySize = (ushort)ms.Position;
                        }
                        newEntries.Add(heartbeatPeriodFlash);

                        BlackfinFlashEntry heartbeatWidthFlash = new BlackfinFlashEntry();
                        heartbeatWidthFlash.Data = new byte[2];
                        using (MemoryStream ms = new MemoryStream(heartbeatWidthFlash.Data))
                        {
                            BinaryWriter bw = new BinaryWriter(ms);
                            UInt16 pw;
                            if (rsm.HeartbeatEnabled)
                            {
                                // The heartbeat flag goes into the top bit, the reverse of how
                                // parsing splits it off.
                                pw = (ushort)(rsm.HeartbeatPulseWidth | 0x8000);

                            }
                            else
                            {
                                // The top bit is cleared here so a width with that bit set cannot
                                // read back as heartbeat enabled.
                                pw = (ushort)(rsm.HeartbeatPulseWidth & 0x7FFF);
                            }
                            bw.Write(pw);
                            heartbeatWidthFlash.KeySize = (ushort)ms.Position;
                        }
                        newEntries.Add(heartbeatWidthFlash);

                        BlackfinFlashEntry counterSetting = new BlackfinFlashEntry();
                        // 16 bytes hold eight 16-bit words, one per line; more lines than that
                        // would overflow the stream.
                        counterSetting.Data = new byte[16];
                        // Counts enabled lines seen so far and is used as the position in
                        // sortedCounters.
                        UInt16 enabledLineIndex = 0;
                        using (MemoryStream ms = new MemoryStream(counterSetting.Data))
                        {
                            BinaryWriter bw = new BinaryWriter(ms);
                            // Each disabled line writes 0 and does not advance enabledLineIndex, so enabledLineIndex indexes
                            // only enabled lines, matching how RelayCounters was built from
                            // enabled lines in Index order.
                            foreach (IndividualCountLineModel original in lines)
                            {
                                if (original.Enabled == false)
                                {
                                    bw.Write((UInt16)0);
                                }
                                else
                                {
                                    // ElementAt throws if there are fewer counters than enabled
                                    // lines.
                                    var counter = sortedCounters.ElementAt(enabledLineIndex);

                                    // For example, a counter on relay 0 with width 50 writes 50 in
                                    // relay 0's word list and 0 in relay 1's. Parsing then sees a
                                    // nonzero selector and puts it back on relay 0 with width 50.
                                    if (rsm.RelayIndex == counter.OnRelay)
                                    {
                                        bw.Write(counter.PulseWidth);
                                        // Writing back here is how the line's relay-output flag is
                                        // updated from the counter when saving.
                                        original.RelayOutputEnabled = counter.Enabled;
                                    }
                                    else
                                        bw.Write((UInt16)0);
                                    enabledLineIndex++;
                                }
                            }
                            counterSetting.KeySize = (ushort)ms.Position;
                        }
                        newEntries.Add(counterSetting);

                        // Any onboard relay whose ID is not 0 takes the relay 1 IDs. The filter
                        // above keeps that to ID 1.
                        if (rsm.RelayIndex.RelayID == 0)
                        {
                            polarityFlash.KeyID = (ushort)FlashSettingsID.RELAY0_ACTIVE_HIGH;
                            heartbeatPeriodFlash.KeyID = (ushort)FlashSettingsID.RELAY0_HEARTBEAT_PERIOD;
                            heartbeatWidthFlash.KeyID = (ushort)FlashSettingsID.RELAY0_HEARTBEAT_PW;
                            // Relay 0's line words go into LINE_ACTIVE_RELAY and relay 1's into
                            // LINE_PULSE_WIDTHS, the inverse of the mapping ParseFlashSettings
                            // reads.
                            counterSetting.KeyID = (ushort)FlashSettingsID.LINE_ACTIVE_RELAY;
                        }
                        else
                        {
                            polarityFlash.KeyID = (ushort)FlashSettingsID.RELAY1_ACTIVE_HIGH;
                            heartbeatPeriodFlash.KeyID = (ushort)FlashSettingsID.RELAY1_HEARTBEAT_PERIOD;
                            heartbeatWidthFlash.KeyID = (ushort)FlashSettingsID.RELAY1_HEARTBEAT_PW;
                            counterSetting.KeyID = (ushort)FlashSettingsID.LINE_PULSE_WIDTHS;
                        }
                    }                    
                }
            }
           
            return newEntries;
        }

        /// <summary>
        /// Packs a FET model into four 16-bit words in the order ParseFETInput reads them, with
        /// Enabled in bit 0 and Polarity in bit 1 of word 0.
        /// </summary>
        private BlackfinFlashEntry CreateFETInputFlashEntry(FETInputModel fet)
        {
            UInt16[] fetValues = new UInt16[4];
            UInt16 enableValue = 0x0000;
            if(fet.Enabled)
            {
                enableValue = (UInt16)(enableValue | 0x0001);
            }
            if(fet.Polarity)
            {
                enableValue = (UInt16)(enableValue | 0x0002);
            }
            fetValues[0] = enableValue;
            fetValues[1] = fet.DebouncePeriod;
            fetValues[2] = fet.Filter[0];
            fetValues[3] = fet.Filter[1];

            // Written under the model's Identifier, so an input parsed from INPUTFET1 is saved
            // back to INPUTFET1.
            return FlashEntryCreation.CreateUShortArrayFlashEntry(fet.Identifier, fetValues);

        }

        /// <summary>
        /// Builds a placeholder entry for the given ID. If such an entry reaches
        /// ExtractRelaySettings, the two zero bytes read as flag word 0, which decodes as a
        /// disabled relay with the default period and width.
        /// </summary>
        internal BlackfinFlashEntry CreateDefaultFlashSetting(UInt16 flashID)
        {
            var newEntry = new BlackfinFlashEntry();
            newEntry.KeyID = flashID;
            newEntry.Data = new byte[2];
            // KeySize 0 with a 2-byte buffer: the entry carries no data bytes.
            newEntry.KeySize = (UInt16)0;
            return newEntry;
        }


        /// <summary>
        /// The FET input IDs are not included here even for units that require them during parsing.
        /// </summary>
        internal static ReadOnlyCollection<UInt16> GetRequiredFlashSettingIDs(string buildVersion)
        {
            // Returns a read-only view over the shared static list, so callers cannot change it.
            // The version test matches ParseFlashSettings, but no generation check is made here.
            if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                return new ReadOnlyCollection<UInt16>(RequiredNewFlashSettingIDs);
            }
            else
            {
                return new ReadOnlyCollection<UInt16>(RequiredOldFlashSettingIDs);
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so the required-ID lists exist before any
        /// parse or GetRequiredFlashSettingIDs call. The newer list holds 14 IDs, the FET list 16
        /// and the older list 8.
        /// </summary>
        static RelayModel()
        {
            RequiredNewFlashSettingIDs = new List<UInt16>();
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY0_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY1_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD0_R0_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD0_R1_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD1_R0_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD1_R1_SETTINGS);
            // Only modules 0, 1, 3, 7 and 15 are required, while parsing walks every expansion
            // relay ID from module 0 to module 15.
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD3_R0_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD3_R1_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD7_R0_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD7_R1_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD15_R0_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_MOD15_R1_SETTINGS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_VALID_CHANNELS);
            RequiredNewFlashSettingIDs.Add((UInt16)FlashSettingsID.CANIO_FOUND);

            RequiredNewFlashSettingsWithFETIDs = new List<UInt16>();
            // AddRange copies the current IDs, so the FET list has the same 14 IDs plus the two
            // FET IDs.
            RequiredNewFlashSettingsWithFETIDs.AddRange(RequiredNewFlashSettingIDs);
            RequiredNewFlashSettingsWithFETIDs.Add((UInt16)FlashSettingsID.INPUTFET0);
            RequiredNewFlashSettingsWithFETIDs.Add((UInt16)FlashSettingsID.INPUTFET1);

            RequiredOldFlashSettingIDs = new List<UInt16>();
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.LINE_ACTIVE_RELAY);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY0_HEARTBEAT_PERIOD);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY0_HEARTBEAT_PW);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY0_ACTIVE_HIGH);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.LINE_PULSE_WIDTHS);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY1_HEARTBEAT_PERIOD);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY1_HEARTBEAT_PW);
            RequiredOldFlashSettingIDs.Add((UInt16)FlashSettingsID.RELAY1_ACTIVE_HIGH);
        }

        /// <summary>
        /// For example, 5 returns 400, 10 returns 10 and 1000 returns 1000.
        /// </summary>
        internal UInt16 ValidateHeartbeatPulseWidth(UInt16 pw)
        {
            // Values outside 10 to 1000 become the default 400 rather than being clamped to the
            // nearest bound.
            if (pw >= MIN_HEARTBEAT_PULSEWIDTH && pw <= MAX_HEARTBEAT_PULSEWIDTH)
                return pw;
            else
                return (DEFAULT_HEARTBEAT_PULSEWIDTH);
        }

        /// <summary>
        /// For example, 9 returns 300, 600 returns 600 and 601 returns 300.
        /// </summary>
        internal UInt16 ValidateHeartbeatPeriod(UInt16 p)
        {
            // Values outside 10 to 600 become the default 300 rather than being clamped.
            if (p >= MIN_HEARTBEAT_PERIOD && p <= MAX_HEARTBEAT_PERIOD)
                return p;
            else
                return (DEFAULT_HEARTBEAT_PERIOD);
        }

    }
}
