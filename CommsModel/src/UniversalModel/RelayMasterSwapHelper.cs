/*
 * Moves relay-related settings from the current master to a new master and prepares the flash
 * writes for both units. Settings are parsed from the current master's flash entries using its
 * build version. They are then re-encoded for the new master's build version and unit generation.
 * The old master instead gets default entries for every key those models require, plus the list
 * key. The result maps each of the two units to the list of flash entries to write to it.
 */
using System.Collections.Generic;
using System.Linq;
using PeopleCounterModel;
using CommsModel;
using DorlaTia.BlackfinCore;

namespace UniversalModel
{
    static class RelayMasterSwapHelper
    {

        // This function swaps the masters around.  It passes back a dictionary the the old actions that needed to occur on flash.
        internal static Dictionary<CommsObjectState, List<BlackfinFlashEntry>> SwapMasters(
            CommsObjectState newMaster, CommsObjectState currentMaster, IEnumerable<CommsObjectState> otherNodes)
        {
            // Get the relay settings on the current master
            // Create new flash entries from those properties on the new master
            // Create new flash entries from other settings and mark them for default.

            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> flashChanges = new Dictionary<CommsObjectState,List<BlackfinFlashEntry>>();

            CANIOModel canController = new CANIOModel();
            CountLinesModel countLinesModel = new CountLinesModel();
            CountersModel countersModel = new CountersModel();
            RelayModel relayModel = new RelayModel();

            canController.ParseFlashSettings(currentMaster.FlashEntries, currentMaster.BuildVersion);
            countLinesModel.ParseFlashSettings(currentMaster.FlashEntries, currentMaster.BuildVersion);
            countersModel.ParseFlashEntries(currentMaster.FlashEntries, currentMaster.BuildVersion);
            // Relay parsing takes the parsed count lines and counters, so the count-line and
            // counter parses above must run first.
            relayModel.ParseFlashSettings(currentMaster.FlashEntries, currentMaster.BuildVersion, countLinesModel.CountLines, countersModel.Counters, true, currentMaster.UnitGen);

            List<BlackfinFlashEntry> newMasterFlashData = new List<BlackfinFlashEntry>();
            List<BlackfinFlashEntry> oldMasterFlashData = new List<BlackfinFlashEntry>();
            
            newMasterFlashData.AddRange(canController.CreateFlashEntries(newMaster.BuildVersion));
            newMasterFlashData.AddRange(countersModel.CreateFlashEntries(newMaster.BuildVersion));
            newMasterFlashData.AddRange(countLinesModel.CreateFlashEntries(newMaster.BuildVersion));
            newMasterFlashData.AddRange(relayModel.CreateFlashEntries(newMaster.BuildVersion, countLinesModel.CountLines, newMaster.UnitGen));

            // The CAN ID list holds every other node followed by the current master's ID, so the
            // outgoing master comes last. It is written to the new master under key 6149.
            var canIds = otherNodes.Select(cos => cos.CanID).ToList();
            canIds.Add(currentMaster.CanID);

            newMasterFlashData.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 1));
            newMasterFlashData.Add(FlashEntryCreation.CreateByteArrayFlashEntry((ushort)6149, canIds.ToArray()));

            List<ushort> defaultFlashIds = new List<ushort>();

            // The default key list is built from the current master's build version, so it covers
            // the keys that unit held for these models. Key 6149 is included so the old master's
            // copy of the list is defaulted too.
            defaultFlashIds.Add( (ushort)6149 );
            defaultFlashIds.AddRange( CANIOModel.GetRequiredFlashSettings( currentMaster.BuildVersion ) );
            defaultFlashIds.AddRange( CountersModel.GetRequiredFlashSettingIDs( currentMaster.BuildVersion ) );
            defaultFlashIds.AddRange( CountLinesModel.GetRequiredFlashSettings( currentMaster.BuildVersion ) );
            defaultFlashIds.AddRange( RelayModel.GetRequiredFlashSettingIDs( currentMaster.BuildVersion ) );

            oldMasterFlashData.Add(FlashEntryCreation.CreateByteFlashEntry(6150, 2));
            oldMasterFlashData.AddRange(FlashEntryCreation.CreateDefaultEntries(defaultFlashIds));

            // Dictionary.Add throws ArgumentException if newMaster and currentMaster are the same
            // object, since both become keys.
            flashChanges.Add(newMaster, newMasterFlashData);
            flashChanges.Add(currentMaster, oldMasterFlashData);

            return flashChanges;
        }
    }
}
