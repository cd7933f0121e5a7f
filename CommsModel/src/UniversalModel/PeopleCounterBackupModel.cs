using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using System.Xml;

using DorlaTia;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
    /// <summary>
    /// Represents a People Counter XML backup file that represents an entire unit group
    /// </summary>
    internal sealed class PeopleCounterBackupModel
    {
        /// <summary>
        /// Dictionary maps flash entry key IDs to friendly string names supported by the PC
        /// </summary>
        private readonly Dictionary<ushort, string> flashCompareIDToStringMapping;

        internal PeopleCounterBackupModel()
        {
            flashCompareIDToStringMapping = new Dictionary<ushort, string>();
            SetupMappings();
        }

        internal void BackupFile(VirtualBlackfinGroupModel vbg, Stream streamToSaveTo)
        {
            // Note that this stream will throw an ArgumentException if it is not 
            // writable, but no expectation that it is not writable
            using (TextWriter writer = new StreamWriter(streamToSaveTo))
            {
                if (vbg.Master.UnitGen == CommsModel.CommsObjectState.UnitGeneration.Gazelle)
                {
                    writer.Write(CreateV4BackupFile(vbg).ToString());
                }
                else if (BuildVersionValidator.BuildRevisionGreaterThan(vbg.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    writer.Write(CreateV3BackupFile(vbg).ToString());
                }
                else
                {
                    writer.Write(CreateV2BackupFile(vbg).ToString());
                }
            }
        }

        #region Pack XML helper functions

        /// <summary>
        /// Create a version 4 backup file from a Virtual Blackfin Group.
        /// 
        /// This is the latest version of the backup file. Gazelle units use this format only. It is a summary
        /// file that contains a separate XML element for each unit that is part of the model. The actual data
        /// contents of the file is encrypted within this file using a static AES key. This has been done to
        /// protect the integrity of the backup data.
        /// </summary>
        private StringBuilder CreateV4BackupFile(VirtualBlackfinGroupModel vbg)
        {
            return CreateSummaryStyleBackupFile(vbg, "4.0");
        }

        /// <summary>
        /// Create a version 3 backup file from a Virtual Blackfin Group.
        /// 
        /// This format is used by units with a build newer than the minimum CANIO supported build when version 4.0 is not appropriate.
        /// </summary>
        private StringBuilder CreateV3BackupFile(VirtualBlackfinGroupModel vbg)
        {
            return CreateSummaryStyleBackupFile(vbg, "3.0");
        }

        /// <summary>
        /// Create a version 2 backup file from a Virtual Blackfin Group.
        /// 
        /// This is the format used by firmware without CANIO support.
        /// </summary>
        private StringBuilder CreateV2BackupFile(VirtualBlackfinGroupModel vbg)
        {
            return CreateSummaryStyleBackupFile(vbg, "2.0");
        }

        private StringBuilder CreateSummaryStyleBackupFile(VirtualBlackfinGroupModel vbg, string version)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;

            // We need to encrypt the contents of the actual data so users can't tamper with it. 
            // First we create the V1 file and compute the crc that will be appended to the summary file.
            StringBuilder encData = CreateV1BackupFile(vbg);

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("PCSSettings");
                writer.WriteAttributeString("version", version);
                writer.WriteStartElement("Summary");

                // Write out each unit as a different element
                foreach (CommsModel.CommsObjectState obj in vbg.AllUnitsMinusTools)
                {
                    writer.WriteStartElement("Unit");
                    writer.WriteAttributeString("ID", obj.CanID.ToString());

                    writer.WriteStartElement("Settings");

                    // Write out settings for each unit
                    foreach (BlackfinFlashEntry entry in obj.FlashEntries)
                    {
                        // If it is a countline, we need to build the countline string and convert it to a friendly name
                        if ((entry.KeyID & 7168) == 7168)
                        {
                            // Only do countlines for non r11
                            if (!BuildVersionValidator.BuildRevisionGreaterThan(obj.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                            {
                                if (entry.KeyID == (ushort)Flash_Countlines.FKE_OPMODE)
                                {
                                    string key = FlashSettingToDisplayName(entry).Replace(" ", "-").Replace("(", string.Empty).Replace(")", string.Empty);
                                    string value = string.Empty;

                                    short mode = PeopleCounterModel.FlashEntryHelpers.getShort(entry);

                                    value = CreateOPModeSummary(mode);
                                    writer.WriteElementString(key, value);
                                }
                                else
                                {
                                    CreateCountlineSummary(writer, entry);
                                }
                            }
                        }
                        // If it is a relay entry, same story as above
                        else if ((entry.KeyID & 11264) == 11264)
                        {
                            if (!BuildVersionValidator.BuildRevisionGreaterThan(obj.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                            {
                                CreateRelaySummary(writer, entry);
                            }
                        }
                        // Skip node list on backups, as config file restore cannot use it
                    else if (entry.KeyID != 6149 &&
                        entry.KeyID != (ushort)Flash_CANIO.FKE_CANIO_CONFIG && 
                        entry.KeyID != (ushort)Flash_CANIO.FKE_CANIO_ID &&
                        entry.KeyID != (ushort)Flash_CANIO.FKE_CANIO_PWGATE)
                        {
                            string key = FlashSettingToDisplayName(entry).Replace(" ", "-").Replace("(", string.Empty).Replace(")", string.Empty);
                            string value = string.Empty;
                            if (!string.IsNullOrEmpty(key))
                            {
                                // Special handling of timezone
                                if (entry.KeyID == (ushort)Flash_General.GENERAL_TIMEZONE)
                                {

                                    value = CreateTimezoneSummary(entry);
                                }
                                else
                                {
                                    StringBuilder s = new StringBuilder();
									// Should only have one item for these entries, wrote it this way defensively
                                    foreach (object o in PeopleCounterModel.FlashEntryHelpers.getValues(entry))
                                    {
                                        s.Append(o.ToString() + " ");
                                    }
                                    value = s.ToString().Replace("\0", string.Empty).Trim();
                                }

                                // If it's a valid string, output it as xml setting under the current unit
                                writer.WriteElementString(key, value);
                            }
                        }
                    }

                    // Add extra settings needed by the PC from the unit
                    if (obj.WorldInfo.Master)
                    {
                        writer.WriteElementString("Log-Interval", PeopleCounterModel.FlashEntryHelpers.getULong(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(obj.FlashEntries, (ushort)Flash_Countlines.FKE_LOGPERIOD)).ToString());
                    }

                    // Graft on CANIO settings for CANIO supported units
                    if (BuildVersionValidator.BuildRevisionGreaterThan(obj.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion) && obj.WorldInfo.Master == true)
                    {
                        CreateCountlineSummaryCANIO(writer, obj.FlashEntries);
                        CreateCounterSummaryCANIO(writer, obj.FlashEntries, obj.BuildVersion);
                        CreateRelaySummaryCANIO(writer, obj.FlashEntries);
                        CreateCANIOSummaryCANIO(writer, obj.FlashEntries);
                    }

                    // Graft on gazelle settings for gazelle supported units
                    if (obj.UnitGen == CommsModel.CommsObjectState.UnitGeneration.Gazelle && obj.WorldInfo.Master == true)
                    {
                        if (obj.Board == "IP Master" ||
                            obj.Board == "Video IP Master" ||
                            obj.Board == "IP (Unverified)")
                        {
                            CreateGazelleIPSummary(writer, obj.FlashEntries);
                        }
                    }

                    writer.WriteEndElement();
                    // Close Settings element
                    writer.WriteEndElement();
                    // Close Unit element
                }

                writer.WriteEndElement();
                // Close Unit summary element

                // Add our encrypted data here
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(encData.ToString()));
                CRC.CRC8 summaryCrc = new CRC.CRC8();

                for (int i = 0; i < ms.Length; i++)
                {
                    int b = ms.ReadByte();
                    summaryCrc.PutByte((byte)b);
                }

                writer.WriteStartElement("Data");
                writer.WriteAttributeString("CRC", summaryCrc.Done().ToString());

                writer.WriteCData(EncodeData(encData.ToString()));
                writer.WriteEndElement();

                writer.WriteEndElement();
                // Close PCS element

                writer.Flush();
            }

            return sb;
        }

        /// <summary>
        /// Version 1 contains the raw contents of the older "flash settings" file.
        /// </summary>
        private StringBuilder CreateV1BackupFile(VirtualBlackfinGroupModel vbg)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("PCSSettings");
                writer.WriteAttributeString("version", "1.0");
                writer.WriteStartElement("WorldInfo");
                writer.WriteAttributeString("numCounters", vbg.AllUnitsMinusTools.Count.ToString("D"));

                // Each settings block represents a unit, master or a node
                foreach (CommsModel.CommsObjectState obj in vbg.AllUnitsMinusTools)
                {
                    // Create new settings block for each unit
                    writer.WriteStartElement("CounterSettings");

                    // Write whether we are a master or a node
                    if (obj.WorldInfo.Master)
                    {
                        writer.WriteAttributeString("UnitType", "master");
                    }
                    else
                    {
                        writer.WriteAttributeString("UnitType", "node");
                    }

                    writer.WriteAttributeString("Board", obj.Board);
                    writer.WriteAttributeString("Build", obj.BuildVersion);
                    writer.WriteAttributeString("DSPVar", obj.DSPVariant.ToString());

                    // Per unit write out the details of each flash entry
                    foreach (BlackfinFlashEntry entry in obj.FlashEntries)
                    {
                        writer.WriteStartElement("FlashEntry");
                        writer.WriteAttributeString("KeyID", entry.KeyID.ToString("D"));
                        writer.WriteAttributeString("KeySize", entry.KeySize.ToString("D"));
                        writer.WriteAttributeString("Data", BitConverter.ToString(entry.Data));
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.Flush();
            }

            return sb;
        }

        /// <summary>
        /// Convert a flash entry read from the World Info screen into a user friendly string name for the SDC
        /// </summary>
        private string FlashSettingToDisplayName(BlackfinFlashEntry entry)
        {
            IEnumerable<string> nameColl = (from FilterFlashEntry in flashCompareIDToStringMapping where FilterFlashEntry.Key == entry.KeyID select FilterFlashEntry.Value);

            if (nameColl.Count() == 1)
            {
                return nameColl.First();
            }
            else
            {
                // All flash entries should be enumerated, so this is for debugging 
                // (currently events in the db need translation too, so it can help us see what's un-translated)
                return string.Empty;
            }
        }

        #endregion

        #region CANIO IP Setting functions

        private void CreateGazelleIPSummary(System.Xml.XmlWriter writer, IEnumerable<BlackfinFlashEntry> flashEntries)
        {
            IPSettingsModel settings = new IPSettingsModel(null, null);
            settings.ParseGazelleIPFlashEntries(flashEntries);

            writer.WriteStartElement("IPSettings");
            writer.WriteElementString("DHCP", settings.DHCPEnabled.ToString());
            if (!settings.DHCPEnabled)
            {
                writer.WriteElementString("Address", settings.IPAddress == null ? string.Empty : settings.IPAddress.ToString());
                writer.WriteElementString("Subnet", settings.SubnetMask == null ? string.Empty : settings.SubnetMask.ToString());
                writer.WriteElementString("Gateway", settings.Gateway == null ? string.Empty : settings.Gateway.ToString());
                writer.WriteElementString("DNS1", settings.DNS1 == null ? string.Empty : settings.DNS1.ToString());
                writer.WriteElementString("DNS2", settings.DNS2 == null ? string.Empty : settings.DNS2.ToString());
                writer.WriteElementString("DNS3", settings.DNS3 == null ? string.Empty : settings.DNS3.ToString());
            }

            int clientId = 1;
            foreach (IPSettingsModel.ClientConfigSettings clientConfig in settings.ClientConfigSettingsList)
            {
                writer.WriteStartElement("Client_config_" + clientId.ToString());
                writer.WriteElementString("Enabled", clientConfig.ClientEnabled.ToString());
                if (clientConfig.ClientEnabled)
                {
                    if (clientConfig.ClientIPAddress != null)
                    {
                        writer.WriteElementString("IPAddress", clientConfig.ClientIPAddress.ToString());
                    }
                    if (!string.IsNullOrEmpty(clientConfig.ClientHostname))
                    {
                        writer.WriteElementString("Hostname", clientConfig.ClientHostname);
                    }
                    writer.WriteElementString("Port", clientConfig.ClientPort.ToString());
                    writer.WriteElementString("Timeout", clientConfig.ClientTimeout.ToString());
                }

                writer.WriteEndElement();
                clientId++;
            }

            writer.WriteEndElement();
        }

        #endregion

        #region Summary functions

        private string CreateOPModeSummary(short mode)
        {
            StringBuilder sb = new StringBuilder();

            byte operatingMode = (byte)((mode >> 8) & 0xFF);
            byte antided = (byte)(mode & 0xFF);

            if (1 == operatingMode)
            {
                sb.Append(DetectorModel.Translations.Translations.COUNT_MODE_IMMEDIATE);
                if (antided == 0)
                {
                    sb.Append("-" + DetectorModel.Translations.Translations.COUNT_MODE_ANTI_DITHER);
                }
            }
            else if (2 == operatingMode)
            {
                sb.Append(DetectorModel.Translations.Translations.COUNT_MODE_DEFERRED);
                if (antided == 0)
                {
                    sb.Append("-" + DetectorModel.Translations.Translations.COUNT_MODE_U_TURNS);
                }
            }

            return sb.ToString().Replace("\0", string.Empty).Trim();
        }

        private string CreateTimezoneSummary(BlackfinFlashEntry entry)
        {
            PritaraTime.PritaraTimeZone zone = PritaraTime.PritaraTimeZone.FromFlashTable(PeopleCounterModel.FlashEntryHelpers.getUShort(entry));
            StringBuilder sb = new StringBuilder();

            sb.Append(zone.DisplayName);
            sb.Append("-DST-");
            if (zone.ApplyDST == true)
            {
                sb.Append("ON");
            }
            else
            {
                sb.Append("OFF");
            }

            return sb.ToString().Replace("\0", string.Empty).Trim();
        }

        private void CreateRelaySummary(System.Xml.XmlWriter writer, BlackfinFlashEntry entry)
        {
            StringBuilder output = new StringBuilder();

            switch (entry.KeyID)
            {
                case 11264:
                    if (PeopleCounterModel.FlashEntryHelpers.getByte(entry) > 0)
                    {
                        writer.WriteElementString("Relay1Polarity", "Normally-Closed");
                    }
                    else
                    {
                        writer.WriteElementString("Relay1Polarity", "Normally-Open");
                    }
                    break;

                case 11265:
                    List<short> pulseWidths = PeopleCounterModel.FlashEntryHelpers.getShortList(entry);
                    for (int i = 0; i < 2; i++)
                    {
                        output.Append(pulseWidths[i] + " ");
                    }

                    writer.WriteElementString("Relay1CountlinePulseWidths", output.ToString().Trim());
                    break;

                case 11266:
                    short heartBeatPeriod = PeopleCounterModel.FlashEntryHelpers.getShort(entry);
                    writer.WriteElementString("Relay1HeartBeatPeriod", heartBeatPeriod.ToString());
                    break;

                case 11267:
                    ushort hbValue = PeopleCounterModel.FlashEntryHelpers.getUShort(entry);
                    if ((hbValue & 0x8000) == 0x8000)
                    {
                        writer.WriteElementString("Relay1HeartbeatEnabled", "True");
                    }
                    else
                    {
                        writer.WriteElementString("Relay1HeartbeatEnabled", "False");
                    }

                    writer.WriteElementString("Relay1HeartbeatPulseWidth", (hbValue & 0x7FFF).ToString());
                    break;

                case 11268:
                    if (PeopleCounterModel.FlashEntryHelpers.getByte(entry) > 0)
                    {
                        writer.WriteElementString("Relay2Polarity", "Normally-Closed");
                    }
                    else
                    {
                        writer.WriteElementString("Relay2Polarity", "Normally-Open");
                    }
                    break;

                case 11269:
                    List<short> pulseWidths2 = PeopleCounterModel.FlashEntryHelpers.getShortList(entry);
                    for (int i = 0; i < 2; i++)
                    {
                        output.Append(pulseWidths2[i] + " ");
                    }

                    writer.WriteElementString("Relay2CountlinePulseWidths", output.ToString().Trim());
                    break;

                case 11270:
                    short heartBeatPeriod2 = PeopleCounterModel.FlashEntryHelpers.getShort(entry);
                    writer.WriteElementString("Relay2HeartBeatPeriod", heartBeatPeriod2.ToString());
                    break;

                case 11271:
                    ushort hbValue2 = PeopleCounterModel.FlashEntryHelpers.getUShort(entry);
                    if ((hbValue2 & 0x8000) == 0x8000)
                    {
                        writer.WriteElementString("Relay2HeartbeatEnabled", "True");
                    }
                    else
                    {
                        writer.WriteElementString("Relay2HeartbeatEnabled", "False");
                    }

                    writer.WriteElementString("Relay2HeartbeatPulseWidth", (hbValue2 & 0x7FFF).ToString());
                    break;
            }
        }

        #endregion

        #region CANIO functions

        /// <summary>
        /// Takes the condensed entries for CANI relay settings and pulls the data out of them in a format suitable to the PC side model
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="entries"></param>
        private void CreateRelaySummaryCANIO(System.Xml.XmlWriter writer, IList<BlackfinFlashEntry> entries)
        {
            BlackfinFlashEntry entry1 = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, 11280);

            if (entry1 != null)
            {
                CreateRelaySummaryHelper(writer, entry1, false, 1);
            }

            BlackfinFlashEntry entry2 = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, 11281);

            if (entry2 != null)
            {
                CreateRelaySummaryHelper(writer, entry2, false, 2);
            }

			// CANIO relays follow the second relay key, their displayed index counts up from 1
			ushort start = 11281;

			for (ushort i = 11282; i <= 11291; i++)
			{
				BlackfinFlashEntry entry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, i);
				if (entry != null)
				{
					bool bEnabled = false;

					// read first value for enabling
					using (MemoryStream mStream = new MemoryStream(entry.Data))
					{
						BinaryReader bReader = new BinaryReader(mStream);

						ushort polarity = bReader.ReadUInt16();

						// normal here includes both enabled scenarios
						if (polarity >= (ushort)(0x0001))
							bEnabled = true;
					}

					// only process if required
					if (bEnabled == true)
					{
						CreateRelaySummaryHelper(writer, entry, true, (ushort)(i - start));
                    }
                }
            }
        }

        /// <summary>
        /// Takes the raw flash entry (from flash file or unit) and converts it into user friendly xml counterpart for the backup file
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="entry"></param>
        /// <param name="canIo"></param>
        private void CreateRelaySummaryHelper(System.Xml.XmlWriter writer, BlackfinFlashEntry entry, bool canIo, ushort index)
        {
            // Write out a common element named Relay#, with #=1 for flash key 11280 and Relay #=2 for flash key 11281
            writer.WriteStartElement("Relay" + index);
            writer.WriteAttributeString("OnCANIO", canIo.ToString());

            // Derive backup relay settings from blackfin flash entry
            using (MemoryStream ms = new MemoryStream(entry.Data))
            {
                BinaryReader br = new BinaryReader(ms);

                // Every canio relay flash key payload should contain at least 2 varibles of ushort 
                ushort polarity = br.ReadUInt16();
                bool enabled = false;
                bool noc = false;
                bool heartbeatEnabled = false;

                // normal here includes both enabled scenarios
                if (polarity >= (ushort)(0x0001))
                    enabled = true;

                // Enabled values: 0x0003 normally closed, 0x0005 heartbeat, 0x0007 normally closed w/heartbeat, others normally open
                if (enabled == true)
                {
                    if (polarity == 3)
                    {
                        noc = true;
                    }
                    // This isn't nice, but need for backwards compatibility
                    else if (polarity == 5)
                    {
                        heartbeatEnabled = true;
                    }
                    // mixed state that shouldn't be possible
                    else if (polarity == 7)
                    {
                        noc = true;
                        heartbeatEnabled = true;
                    }
                }

				// Write out boolean attributes for each
				writer.WriteAttributeString("Enabled", enabled.ToString());
				writer.WriteElementString("Polarity", noc == true ? "NormallyClosed" : "Normally-Open");
                writer.WriteElementString("HeartbeatEnabled", heartbeatEnabled.ToString());

                // Register list, may be null too, depends on whether or not any registers are actually defined in flash
                if (enabled == true)
                {
                    ushort heartbeatPeriod = br.ReadUInt16();
                    ushort heartbeatPulseWidth = br.ReadUInt16();
                    writer.WriteElementString("HeartbeatPeriod", heartbeatPeriod.ToString());
                    writer.WriteElementString("HeartbeatPulseWidth", heartbeatPulseWidth.ToString());

                    writer.WriteStartElement("CountersOnRelay");
                    // While we haven't reached the end of the data
                    while (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        ushort register = br.ReadUInt16();
                        ushort pw = br.ReadUInt16();

                        writer.WriteStartElement("Register");
                        writer.WriteAttributeString("Number", (register + 1).ToString());
                        writer.WriteAttributeString("PulseWidth", pw.ToString());
                        writer.WriteEndElement();
                    }
                    // Close register list
                    writer.WriteEndElement();
                }
            }

            // Close relay element
            writer.WriteEndElement();
        }

        #endregion

        #region Countline functions

        #region Helper methods

        #region Extract functions

        /// <summary>
        /// Decodes a countline from a blackin flash entry.
        /// This decode statement is really only useful for raw flash entry data, not data that's already been parsed from a unit
        /// </summary>
        private DorlaTia.BlackfinCore.FlashCountline ExtractCountlineInfo(DorlaTia.BlackfinCore.BlackfinFlashEntry entry)
        {
            DorlaTia.BlackfinCore.FlashCountline fc = new DorlaTia.BlackfinCore.FlashCountline();
            using (MemoryStream ms = new MemoryStream(entry.Data))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    fc.lineNumber = entry.KeyID;
                    fc.Status = br.ReadByte();
                    fc.NumVertices = br.ReadByte();
                    fc.PointList.Clear();
                    for (byte i = 0; i < fc.NumVertices; i++)
                    {
                        BlackfinPoint pt = new BlackfinPoint();
                        pt.ThePoint = new Point((double)br.ReadInt16(), (double)br.ReadInt16());
                        fc.PointList.Add(pt);
                    }
                }
            }
            return fc;
        }

        #endregion

        private void CreateCountlineSummaryHelper(int index, System.Xml.XmlWriter writer, BlackfinFlashEntry entry)
        {
            FlashCountline fc = ExtractCountlineInfo(entry);

            writer.WriteStartElement("CountLine" + (index + 1).ToString());
            // Write the enabled state
            if ((fc.Status & 0x01) == 0x01)
            {
                writer.WriteAttributeString("Enabled", "True");
            }
            else
            {
                writer.WriteAttributeString("Enabled", "False");
            }

			// Write the relay state
			if ((fc.Status & 0x2) == 0x2)
            {
                writer.WriteAttributeString("RelayEnabled", "True");
            }
            else
            {
                writer.WriteAttributeString("RelayEnabled", "False");
            }

            // Write the count line string
            StringBuilder sb = new StringBuilder();
            foreach (DorlaTia.BlackfinCore.BlackfinPoint pt in fc.PointList)
            {
                sb.Append(pt.ThePoint.X.ToString() + " " + pt.ThePoint.Y.ToString() + " ");
            }
            writer.WriteElementString("Points", sb.ToString().Trim());

            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Pull out the countline string of the blackfin flash entry and break them down into user friendly XML elements
        /// </summary>
        private void CreateCountlineSummary(System.Xml.XmlWriter writer, BlackfinFlashEntry entry)
        {
            switch (entry.KeyID)
            {
                case (ushort)Flash_Countlines.FKE_LINEDEF0:
                    CreateCountlineSummaryHelper(0, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF1:
                    CreateCountlineSummaryHelper(1, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF2:
                    CreateCountlineSummaryHelper(2, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF3:
                    CreateCountlineSummaryHelper(3, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF4:
                    CreateCountlineSummaryHelper(4, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF5:
                    CreateCountlineSummaryHelper(5, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF6:
                    CreateCountlineSummaryHelper(6, writer, entry);
                    break;

                case (ushort)Flash_Countlines.FKE_LINEDEF7:
                    CreateCountlineSummaryHelper(7, writer, entry);
                    break;
            }
        }

        /// <summary>
        /// Takes the condensed entries and breaks them down into a per count line basis
        /// </summary>
        /// <param name="writer"></param>
        private void CreateCountlineSummaryCANIO(System.Xml.XmlWriter writer, IList<BlackfinFlashEntry> entries)
        {
            ushort lineStringKey = 7424;
            ushort lineNumberBase = 7183; // This constonat isn't defined in the peoplecountermodel.keyconstants, so it is defined here since it is used as an index offset

            // Go through each line string entry and assign it to a backup counterpart
            // In newg r11 firmware, only one virtual line can exist per a master-node unit,
            // but since our backup file format hasn't been refactored, we still need to "backup"
            // what up unil r11 was able to store.
            for (ushort i = 7184; i <= 7199; i++, lineStringKey++)
            {
                BlackfinFlashEntry lineStatus = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, i);

                ushort index = (ushort)(i - lineNumberBase);

                if (lineStatus != null && lineStatus.Data != null)
                {
                    bool enabled;
                    // first byte of the line settings is the enabled state
                    using (MemoryStream ms = new MemoryStream(lineStatus.Data))
                    {
                        BinaryReader reader = new BinaryReader(ms);

                        if (reader.ReadByte() >= 1)
                        {
                            enabled = true;
                        }
                        else
                        {
                            enabled = false;
                            continue;
                        }

                        writer.WriteStartElement("CountLine" + index.ToString());
                        writer.WriteAttributeString("Enabled", enabled.ToString());

                        // Derive count event mode from byte
                        // Given a byte of 0x12: 1 = countmode (type), 2 = countmode (opmode)
                        byte countMode = reader.ReadByte();
                        byte type = (byte)((countMode >> 4) & 0x0F);
                        byte opmode = (byte)(countMode & 0x0F);

                        StringBuilder events = new StringBuilder();
                        if (type == 1)
                        {
                            events.Append(DetectorModel.Translations.Translations.COUNT_MODE_IMMEDIATE);
                            if (opmode == 0)
                            {
                                events.Append("-" + DetectorModel.Translations.Translations.COUNT_MODE_ANTI_DITHER);
                            }
                        }
                        else if (type == 2)
                        {
                            events.Append(DetectorModel.Translations.Translations.COUNT_MODE_DEFERRED);
                            if (opmode == 2)
                            {
                                events.Append("-" + DetectorModel.Translations.Translations.COUNT_MODE_U_TURNS_ONLY);
                            }
                            else if (opmode == 0)
                            {
                                events.Append("-" + DetectorModel.Translations.Translations.COUNT_MODE_U_TURNS);
                            }
                        }

                        writer.WriteElementString("CountMode", events.ToString());

                        // if enabled, read out data
                        if (enabled == true)
                        {
                            // The remaining data is a list of x, y coordinate pairs
                            // 2 bytes to an integer, etc ... repeated twice
                            StringBuilder values = new StringBuilder();
                            while (reader.BaseStream.Position < reader.BaseStream.Length)
                            {
                                short x = reader.ReadInt16();
                                short y = reader.ReadInt16();
                                values.Append(x.ToString() + " " + y.ToString() + " ");
                            }
                            writer.WriteElementString("Points", values.ToString().Trim());
                        }
                        writer.WriteElementString("LineString", PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, lineStringKey)));
                        writer.WriteEndElement();
                    }
                }
            }
        }

        private void CreateCounterSummaryCANIO(System.Xml.XmlWriter writer, IList<BlackfinFlashEntry> entries, string buildVersion)
        {
            ushort registerNumberBase = 7695;
            ushort registerNumber, statusIndex;

            List<byte> counterStatus = new List<byte>();

            // Have to create a countermodel with all the current countlines to describe the counter rules
            PeopleCounterModel.CountersModel allCounters = new PeopleCounterModel.CountersModel();
            allCounters.ParseFlashEntries(entries, buildVersion);

            // Handle counter status
            BlackfinFlashEntry counterStatusEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_Countlines.FKE_COUNTER_STATUS);

            if (counterStatusEntry != null)
            {
                counterStatus = PeopleCounterModel.FlashEntryHelpers.getByteList(counterStatusEntry);
            }

            // Handle counter rules
            for (ushort i = 7696; i <= 7727; i++)
            {
                registerNumber = (ushort)(i - registerNumberBase);
                statusIndex = (ushort)(i - 7696);
                
                // Handle counter status per counter rule
                if (counterStatus.Count > statusIndex)  // Only necessary status is necessary, can't always exist
                {
                    byte status = counterStatus[statusIndex];

                    if (status <= 0) continue; //skip if status is disabled

                    writer.WriteStartElement("Register" + registerNumber.ToString());
                    writer.WriteAttributeString("Enabled", "True");

                    if (status == 3)
                    {
                        writer.WriteAttributeString("RelayOutputEnabled", "True");
                    }
                    else
                    {
                        writer.WriteAttributeString("RelayOutputEnabled", "False");
                    }
                }
                else
                {
                    writer.WriteStartElement("Register" + registerNumber.ToString());
                    writer.WriteAttributeString("Enabled", "False");
                    writer.WriteAttributeString("RelayOutputEnabled", "False");
                }

                // Handle counter rules
                BlackfinFlashEntry counterRuleEntry = PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, i);

                if (counterRuleEntry != null && counterRuleEntry.Data != null)
                {
                    // Adorable inner loop here to generate the friendly string for the counter rules
                    PeopleCounterModel.IndividualCounterModel matchingCounter = null;

                    foreach (PeopleCounterModel.IndividualCounterModel counter in allCounters.Counters)
                    {
                        if (counter.CounterFlashID == counterRuleEntry.KeyID)
                        {
                            matchingCounter = counter;
                            break;
                        }
                    }

                    writer.WriteElementString("Rule", matchingCounter.FriendlyName());
                }

                writer.WriteEndElement();
            }

        }

        #endregion

        /// <summary>
        /// Writes CANIO specific settings associated with a given unit
        /// </summary>
        private void CreateCANIOSummaryCANIO(System.Xml.XmlWriter writer, IList<BlackfinFlashEntry> entries)
        {
            // Unit ID (On CANIO Board).
            writer.WriteStartElement("CANIO");
            byte canioid = PeopleCounterModel.FlashEntryHelpers.getByte(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_ID));
            writer.WriteAttributeString("ID", canioid.ToString());

            // Channel Config Bits. It's a list of bytes. One byte for each channel.
            // Shorthand channel functionality of the above list-of-bytes channel configuration bits.
            List<byte> configs = PeopleCounterModel.FlashEntryHelpers.getByteList(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_CONFIG));
            ushort channelindex = 0;
            foreach (byte b in configs)
            {
                // Check: Input and output
                if ((b & (PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED | PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED)) == (PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED | PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED))
                {
                    writer.WriteStartElement("Channel");
                    writer.WriteAttributeString("Index", channelindex.ToString());
                    writer.WriteAttributeString("State", "Input Output");
                }
                // Check: Input only
                else if ((b & PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED) == PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED)
                {
                    writer.WriteStartElement("Channel");
                    writer.WriteAttributeString("Index", channelindex.ToString());
                    writer.WriteAttributeString("State", "Input");
                }
                // Check: Output only.
                else if ((b & PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED) == PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED)
                {
                    writer.WriteStartElement("Channel");
                    writer.WriteAttributeString("Index", channelindex.ToString());
                    writer.WriteAttributeString("State", "Output");
                }
                else
                {
                    // Neither input nor output enabled, skip this channel
                    channelindex++;
                    continue;
                }

                // Write the attributes that are common to the channel, regardless of the state
                if ((b & PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED) == PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED)
                {
                    writer.WriteAttributeString("EnablePullUp", "True");
                }
                else
                {
                    writer.WriteAttributeString("EnablePullUp", "False");
                }

                if ((b & PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_POLARITY) == PeopleCounterModel.CANIOChannelModel.CHANNEL_FLAG_POLARITY)
                {
                    writer.WriteAttributeString("Polarity", "Normally-Closed");
                }
                else
                {
                    writer.WriteAttributeString("Polarity", "Normally-Open");
                }

                // Close channel element and continue iteration
                writer.WriteEndElement();
                channelindex++;
            }

            // Close CANIO element
            writer.WriteEndElement();
        }

        #region Mapping and initialization

        private void SetupMappings()
        {
            flashCompareIDToStringMapping.Add(6144, DetectorModel.Translations.Translations.MOUNTING_HEIGHT);
            flashCompareIDToStringMapping.Add(6145, DetectorModel.Translations.Translations.X);
            flashCompareIDToStringMapping.Add(6146, DetectorModel.Translations.Translations.Y);
            flashCompareIDToStringMapping.Add(6151, DetectorModel.Translations.Translations.ADVANCED_COUPLE_COUNTING);
            flashCompareIDToStringMapping.Add(6153, DetectorModel.Translations.Translations.ADVANCED_DISCRIMINATION_SENSITIVITY);
            flashCompareIDToStringMapping.Add(6149, DetectorModel.Translations.Translations.NODE_LIST);
            flashCompareIDToStringMapping.Add(5122, DetectorModel.Translations.Translations.ADVANCED_ANTI_GHOST);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_OPMODE, DetectorModel.Translations.Translations.COUNT_MODE);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LOGPERIOD, DetectorModel.Translations.Translations.LOG_INTERVAL);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF0, DetectorModel.Translations.Translations.COUNT_LINE_1);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF1, DetectorModel.Translations.Translations.COUNT_LINE_2);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF2, DetectorModel.Translations.Translations.COUNT_LINE_3);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF3, DetectorModel.Translations.Translations.COUNT_LINE_4);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF4, DetectorModel.Translations.Translations.COUNT_LINE_5);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF5, DetectorModel.Translations.Translations.COUNT_LINE_6);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF6, DetectorModel.Translations.Translations.COUNT_LINE_7);
            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_LINEDEF7, DetectorModel.Translations.Translations.COUNT_LINE_8);

            ushort countLineBase = 7184;
            for (ushort i = 7184; i <= 7199; i++)
            {
                ushort index = (ushort)((i - countLineBase) + 1);
                flashCompareIDToStringMapping.Add(i, DetectorModel.Translations.Translations.COUNT_LINE + index);
            }

            ushort lineStringsBase = 7424;
            for (ushort i = 7424; i <= 7439; i++)
            {
                ushort index = (ushort)((i - lineStringsBase) + 1);
                flashCompareIDToStringMapping.Add(i, DetectorModel.Translations.Translations.LINE_STRING + index);
            }

            flashCompareIDToStringMapping.Add((ushort)Flash_Countlines.FKE_COUNTER_STATUS, DetectorModel.Translations.Translations.COUNTER_STATUS);

            ushort counterRuleBase = 7696;
            for (ushort i = 7696; i <= 7727; i++)
            {
                ushort index = (ushort)((i - counterRuleBase) + 1);
                flashCompareIDToStringMapping.Add(i, DetectorModel.Translations.Translations.COUNTER_RULE + index);
            }

            // Need to check the canio relays too.
            flashCompareIDToStringMapping.Add(11280, DetectorModel.Translations.Translations.RELAY_1);
            flashCompareIDToStringMapping.Add(11281, DetectorModel.Translations.Translations.RELAY_2);

            ushort canioRelayBase = 11282;
            for (ushort i = 11282; i <= 11291; i++)
            {
                ushort index = (ushort)((i - canioRelayBase) + 1);
                flashCompareIDToStringMapping.Add(i, DetectorModel.Translations.Translations.CANIO_RELAY + index);
            }

            flashCompareIDToStringMapping.Add((ushort)Flash_CANIO.FKE_CANIO_ID, DetectorModel.Translations.Translations.CANIO_ID);
            flashCompareIDToStringMapping.Add((ushort)Flash_CANIO.FKE_CANIO_CONFIG, DetectorModel.Translations.Translations.CANIO_CONFIG);
            flashCompareIDToStringMapping.Add((ushort)Flash_CANIO.FKE_CANIO_PWGATE, DetectorModel.Translations.Translations.CANIO_PWGATE);

            flashCompareIDToStringMapping.Add(11, DetectorModel.Translations.Translations.ADVANCED_SUPERMARKET);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_NAME, DetectorModel.Translations.Translations.UNIT_DESCRIPTOR);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_COMMS_ID, DetectorModel.Translations.Translations.COMMS_ID);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_DEVICE_ID, DetectorModel.Translations.Translations.DEVICE_ID);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_SITE_NAME, DetectorModel.Translations.Translations.SITE_NAME);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_SITE_ID, DetectorModel.Translations.Translations.SITE_ID);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION, DetectorModel.Translations.Translations.LOCALE);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_TIMEZONE, DetectorModel.Translations.Translations.TIME_ZONE);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_USER_STRING, DetectorModel.Translations.Translations.USER_STRING);
            flashCompareIDToStringMapping.Add(11265, DetectorModel.Translations.Translations.RELAY1_COUNTLINE_PW);
            flashCompareIDToStringMapping.Add(11266, DetectorModel.Translations.Translations.RELAY1_HEARTBEAT_PERIOD);
            flashCompareIDToStringMapping.Add(11267, DetectorModel.Translations.Translations.RELAY1_HEARTBEAT_PW);
            flashCompareIDToStringMapping.Add(11264, DetectorModel.Translations.Translations.RELAY1_POLARITY);
            flashCompareIDToStringMapping.Add(11269, DetectorModel.Translations.Translations.RELAY2_COUNTLINE_PW);
            flashCompareIDToStringMapping.Add(11270, DetectorModel.Translations.Translations.RELAY2_HEARTBEAT_PERIOD);
            flashCompareIDToStringMapping.Add(11271, DetectorModel.Translations.Translations.RELAY2_HEARTBEAT_PW);
            flashCompareIDToStringMapping.Add(11268, DetectorModel.Translations.Translations.RELAY2_POLARITY);
            flashCompareIDToStringMapping.Add((ushort)Flash_General.GENERAL_PRODUCT_ID, DetectorModel.Translations.Translations.PRODUCT_ID);
        }

        #endregion

        #region Encryption functions

        /// <summary>
        /// Takes in the data that will be written to the middle of the XML file
        /// and pulls it through an AES encryption algorithm. It is returned
        /// as a hex encoded string, ensuring integrity for the backup.
        /// </summary>
        /// <param name="dataIn">Raw data to encrypt.</param>
        /// <returns>Encrypted data represented as a hex encoded string.</returns>
        private string EncodeData(string dataIn)
        {
            // Access the base stream directly
            MemoryStream input = new MemoryStream();
            String encoded = string.Empty;

            using (System.Security.Cryptography.Aes aesAlgo = new System.Security.Cryptography.AesManaged())
            {
                System.Security.Cryptography.Rfc2898DeriveBytes sKey = new System.Security.Cryptography.Rfc2898DeriveBytes("someRandomValue", System.Text.Encoding.UTF8.GetBytes("AnotherRandomValue"));
                System.Security.Cryptography.Rfc2898DeriveBytes sIV = new System.Security.Cryptography.Rfc2898DeriveBytes("AnotherRandomValue", System.Text.Encoding.UTF8.GetBytes("someRandomValue"));

                aesAlgo.Key = sKey.GetBytes(16);
                aesAlgo.IV = sIV.GetBytes(16);

                using (System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(input, aesAlgo.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    using (TextWriter wStream = new StreamWriter(cStream))
                    {
                        wStream.Write(dataIn);
                        wStream.Flush();

                        cStream.FlushFinalBlock();

                        encoded = BitConverter.ToString(input.ToArray());
                    }
                }
            }

            return encoded;
        }

        #endregion
    }
}
