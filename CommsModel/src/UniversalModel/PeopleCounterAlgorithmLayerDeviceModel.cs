/*
 * Keeps the people-counting configuration of one unit group in memory and moves it to and from the
 * units. The constructor builds one sub-model per settings area from the group's master, nodes and
 * video units. ParseFlashSettings refills those sub-models from the master's flash entries and
 * sets the module and Bluetooth capability flags that the write methods read later, so it has to
 * run before them. The counter and count-line create, modify and remove methods only edit the
 * sub-models in memory, through the parser classes. The Write methods turn the sub-models back
 * into flash entries and send them through ExecuteSetCommsTaskQueue, and several comms calls
 * record their cancellation token in a shared list that completion callbacks prune and
 * CancelAllComms cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using PeopleCounterModel;
using DorlaTia.BlackfinCore;
using CommsModel;
using System.Reflection;
using Translations = DetectorModel.Translations;
using System.Xml.Linq;
using System.IO;
using PritaraTime;
using Pritara.ApiExtensions;

namespace UniversalModel
{
    /// <summary>
    /// Owns one instance of each settings sub-model for the group's lifetime. Reset and parse calls
    /// refill these objects in place and never replace them, so references held by callers stay
    /// valid.
    /// </summary>
    internal sealed class PeopleCounterAlgorithmLayerDeviceModel
    {
        // Constants
        internal const UInt16 MaxBasicLineCounters = 16;
        internal const Int32 MaxCountersCanIO = 32;
        /// <summary>
        /// Older builds, those without module support, allow up to this many enabled count lines.
        /// CanCreateBasicLineCounter compares against it.
        /// </summary>
        internal const Int32 MaxCounters = 8;

        // Data Members - Fields
        private readonly VirtualBlackfinGroupModel groupModel;
        /// <summary>
        /// Runs every task queue started by the instance methods. The static log-reading overloads
        /// take their manager as a parameter instead.
        /// </summary>
        private readonly CommsManager commsManager;
        /// <summary>
        /// Tokens of comms work that is still running. A token is added after ExecuteCommsTaskQueue
        /// returns and removed by that queue's completion callback. CancelAllComms cancels whatever
        /// is in the list at that moment.
        /// </summary>
        private readonly List<CommsTaskQueueCancellationToken> cancelTokens = new List<CommsTaskQueueCancellationToken>();
        /// <summary>
        /// Backing field for CanIOEnabled. It is written only through the property, so the module
        /// ID in CANIO is updated at the same time.
        /// </summary>
        private Boolean canIOEnabled;

        // Data Members - Properties
        public PathMapModel PathMapModel
        {
            // Assigned only in the constructor, and only when the master's main image revision is
            // above 349. Revision 350 gets a path map and revision 349 does not, so the value
            // stays null.
            get;
            private set;
        }

        /// <summary>
        /// True only when the constructor built a PathMapModel, so callers can test this before
        /// using PathMapModel.
        /// </summary>
        public Boolean IsPathMapSupported
        {
            get
            {
                return PathMapModel != null;
            }
        }

        /// <summary>
        /// True only when the group had at least one video unit at construction time.
        /// </summary>
        public Boolean IsVideoSupported
        {
            get
            {
                return this.VideoModel != null;
            }
        }

        /// <summary>
        /// Stays false until ParseFlashSettings runs with a master whose build passes both version
        /// checks. WriteRelayAndCANIOSettings adds module entries only while this is true.
        /// </summary>
        internal Boolean CanIOCapable { get; private set; }
        /// <summary>
        /// Set by the caller. When it is set, results of the flash writes are posted through it by
        /// CallHandler. The diagnostic-log reader creates its own operation and does not use this
        /// one.
        /// </summary>
        internal AsyncOperation AsyncOp { get; set; }

        /// <summary>
        /// Setting this also writes the module ID in CANIO, so the flag and the ID written to flash
        /// cannot drift apart.
        /// </summary>
        internal Boolean CanIOEnabled
        {
            get
            {
                return canIOEnabled;
            }
            set
            {
                canIOEnabled = value;
                // Any enabled state stores the fixed module ID 123, and disabled stores 0.
                // ParseFlashSettings treats an ID above 0 as enabled, so the two stay in step.
                if (canIOEnabled)
                {
                    CANIO.CANIOID = 123;
                }
                else
                {
                    CANIO.CANIOID = 0;
                }
            }
        }

        /// <summary>
        /// Module I/O settings. RemoveCounterAndAssociatedEntities indexes its Channels list with a
        /// basic external counter's E operand index.
        /// </summary>
        internal PeopleCounterModel.CANIOModel CANIO { get; private set; }
        internal PeopleCounterModel.RelayModel Relay { get; private set; }
        /// <summary>
        /// Counter slots. A slot whose CounterType is DISABLED counts as free in
        /// CanCreateAdvancedRegister, and the parsers return null when no slot can be used.
        /// </summary>
        internal PeopleCounterModel.CountersModel Counters { get; private set; }
        /// <summary>
        /// Count lines. A line's Index links it to basic line counters (LineNumber) and to
        /// sequential scripts (L operands).
        /// </summary>
        internal PeopleCounterModel.CountLinesModel CountLines { get; private set; }
        internal PeopleCounterModel.AdvancedTuningSettingsModel AdvancedTuningSettingsModel { get; private set; }
        /// <summary>
        /// Null when the group has no video unit. CancelAllComms and Shutdown check for null before
        /// using it.
        /// </summary>
        internal VideoModel VideoModel { get; private set; }
        internal InstallationSettingsModel InstallationSettingsModel { get; private set; }
        /// <summary>
        /// Bound to the master and the comms manager at construction. It is not reset by
        /// ResetDeviceModel or by ParseFlashSettings.
        /// </summary>
        internal IPSettingsModel IPSettingModel { get; private set; }
        internal BluetoothModel BluetoothModel { get; private set; }
        /// <summary>
        /// Reflects the last ParseFlashSettings run. WriteBluetoothSettings throws while this is
        /// false.
        /// </summary>
        internal Boolean BluetoothCapable { get { return bluetoothCapable; } }
        /// <summary>
        /// Written only in ParseFlashSettings, and only inside the network version check, so a
        /// failed check keeps the previous value.
        /// </summary>
        private Boolean bluetoothCapable;

        // Methods
        internal PeopleCounterAlgorithmLayerDeviceModel(VirtualBlackfinGroupModel groupModel, CommsManager commsManager)        // ctor
        {
            // ArgumentException is thrown here, not ArgumentNullException, so callers catching the
            // null-specific type will not see these.
            if (groupModel == null)
            {
                throw new ArgumentException("group model can not be null");
            }
            if (commsManager == null)
            {
                throw new ArgumentException("Comms manager can not be null");
            }

            // The fields are stored before any sub-model is built, because IPSettingsModel and the
            // path map read the group's master through this.groupModel.
            this.groupModel = groupModel;
            this.commsManager = commsManager;

            // Each counting sub-model starts empty here and is filled later by ParseFlashSettings.
            this.CANIO = new CANIOModel();
            this.Relay = new RelayModel();
            this.Counters = new CountersModel();
            this.CountLines = new CountLinesModel();
            this.AdvancedTuningSettingsModel = new AdvancedTuningSettingsModel();
            this.InstallationSettingsModel = new InstallationSettingsModel();
            // Unlike the other sub-models, this one takes the master and the comms manager, so it
            // is tied to this group for its whole lifetime.
            this.IPSettingModel = new IPSettingsModel(this.groupModel.Master, this.commsManager);
            this.BluetoothModel = new BluetoothModel();

            // Only create PathMap Model if this.groupModel.Master.MainImage.Revision > 349
            if (this.groupModel.Master.MainImage.Revision > 349)
            {
                // Collects the core object of each node in Nodes order. The master's core is
                // passed to PathMapModel separately, as its first argument.
                List<VirtualBlackfin> nodes = new List<VirtualBlackfin>();
                foreach (CommsObjectState node in this.groupModel.Nodes)
                {
                    nodes.Add(node.CoreVbf);
                }
                this.PathMapModel = new PathMapModel(this.groupModel.Master.CoreVbf, nodes);
            }

            // Only one video node supported - use the first in the list
            if (this.groupModel.VideoUnits.Count >= 1)
            {
                // Only VideoUnits[0] is modelled here. SetTime still sends its time to every video
                // unit in the list.
                this.VideoModel = new VideoModel(this.groupModel.VideoUnits[0], this.groupModel.Master, this.commsManager);
            }
        }

        /// <summary>
        /// Clears the counting sub-models and Bluetooth. It leaves the installation settings, IP
        /// settings, path map, video model and the CanIOCapable and bluetoothCapable flags as they
        /// are, whereas ParseFlashSettings also resets the installation settings.
        /// </summary>
        internal void ResetDeviceModel()
        {
            this.CANIO.Reset();
            this.Relay.Reset();
            this.Counters.Reset();
            this.CountLines.Reset();
            this.AdvancedTuningSettingsModel.Reset();
            this.BluetoothModel.ResetModel();
        }

        /// <summary>
        /// Result of IsCounterNameValid. INVALID covers format problems, and ALREADY_EXISTS covers
        /// a name clash with a counter or a count line.
        /// </summary>
        internal enum VALID_COUNTER_NAME
        {
            VALID,
            INVALID,
            ALREADY_EXISTS
        }

        /// <summary>
        /// Cancels every tracked token and then the video model's own tasks. It does not remove
        /// tokens from the list; the completion callbacks of the cancelled queues do that.
        /// </summary>
        internal void CancelAllComms(string reason)
        {
            // The reason string goes unchanged to each token and to the video model.
            foreach (CommsTaskQueueCancellationToken cancelToken in this.cancelTokens)
            {
                cancelToken.Cancel(reason);
            }

            if (this.VideoModel != null)
            {
                this.VideoModel.CancelAllCommsTasks(reason);
            }
        }

        /// <summary>
        /// getting=true checks a name that is already in the lists, so one match is its own entry
        /// and a duplicate needs a second match. getting=false checks a new name, so any match is a
        /// duplicate. Counters and count lines are counted separately, so a name used once in each
        /// list still passes when getting is true.
        /// </summary>
        internal VALID_COUNTER_NAME IsCounterNameValid(String name, Boolean getting)
        {
            if (name == null)
            {
                // A null name throws, while empty, whitespace-only, underscore, pipe or over 23
                // characters return INVALID. Counter and count-line names share one namespace.
                throw new ArgumentNullException("name", MethodInfo.GetCurrentMethod().Name + " name can not be null");
            }

            if (String.IsNullOrEmpty(name))
            {
                return VALID_COUNTER_NAME.INVALID;
            }

            // Catches names made only of spaces or tabs, such as "   ", which passed the empty
            // check above.
            if (String.IsNullOrWhiteSpace(name))
            {
                return VALID_COUNTER_NAME.INVALID;
            }

            // Names may not contain underscore or pipe.
            if (name.Contains("_") || name.Contains("|"))
            {
                return VALID_COUNTER_NAME.INVALID;
            }

            // Names may be at most 23 characters. 23 is accepted and 24 is INVALID.
            if (name.Length > 23)
            {
                return VALID_COUNTER_NAME.INVALID;
            }

            // Comparison uses String.Equals, which is ordinal and case-sensitive, so "Door" and
            // "door" do not clash. With getting=true, the entry being edited gives count 1 and
            // passes, and a second counter with the same name gives count 2 and ALREADY_EXISTS.
            Int32 count = 0;
            foreach (IndividualCounterModel counter in this.Counters.Counters)
            {
                if (counter.CounterName.Equals(name))
                {
                    if (getting)
                    {
                        count++;
                        if (count > 1)
                        {
                            return VALID_COUNTER_NAME.ALREADY_EXISTS;
                        }
                    }
                    else
                    {
                        return VALID_COUNTER_NAME.ALREADY_EXISTS;
                    }
                }
            }

            // The count restarts at 0, so one match in the counters and one in the count lines
            // each stay at 1 and the name passes when getting is true.
            count = 0;
            foreach (IndividualCountLineModel line in this.CountLines.CountLines)
            {
                if (line.Name.Equals(name))
                {
                    if (getting)
                    {
                        count++;
                        if (count > 1)
                        {
                            return VALID_COUNTER_NAME.ALREADY_EXISTS;
                        }
                    }
                    else
                    {
                        return VALID_COUNTER_NAME.ALREADY_EXISTS;
                    }
                }
            }

            // Reached only when the name passed the format checks and neither list returned early.
            return VALID_COUNTER_NAME.VALID;
        }

        /// <summary>
        /// Result of the two removal methods. State says whether removal went ahead, and Dependants
        /// lists the counters that blocked it.
        /// </summary>
        internal class CounterCountlineRemoveResult
        {
            internal enum CCRSState
            {
                NOT_SET,
                SUCCESS,
                FAIL,
                DEPENDANTS
            }

            /// <summary>
            /// Dependants starts as an empty list rather than null, so callers can read Count on a
            /// fresh result.
            /// </summary>
            internal CounterCountlineRemoveResult()
            {
                this.Dependants = new List<IndividualCounterModel>();
                this.State = CCRSState.NOT_SET;
            }

            internal List<IndividualCounterModel> Dependants { get; set; }
            internal CCRSState State { get; set; }
        }

        /// <summary>
        /// Removes a counter through the counters model and reports SUCCESS, or DEPENDANTS with the
        /// counters that still refer to it. A null counter or one whose script fails
        /// CheckScriptModel throws before anything changes.
        /// </summary>
        internal CounterCountlineRemoveResult RemoveCounterAndAssociatedEntities(IndividualCounterModel counterModel)
        {
            if (counterModel == null)
            {
                throw new ArgumentNullException("counterModel", MethodInfo.GetCurrentMethod().Name + " counterModel can not be null");

            }
            // The script is checked before the E operand is read below, because that read indexes
            // straight into the script's stacks and operands.
            if (!counterModel.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " counterModel invalid");
            }

            // Placeholder. Both branches below replace it with a new result object.
            CounterCountlineRemoveResult result = new CounterCountlineRemoveResult();
            CANIOChannelModel outlet = null;

            // A basic external counter's first stack holds an E operand whose index selects the
            // module channel. The channel is looked up before removal because the script is read
            // from the counter being removed.
            if (counterModel.CounterType == AvailableCounterTypes.BASIC_EXTERNAL)
            {
                // Example: a basic external counter whose first stack holds E with index 3 selects
                // CANIO.Channels[3]. The indexing assumes at least one stack and one E operand,
                // and the bounds checks of the list and array apply.
                Int32 externalNumber = counterModel.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.E)[0].OperandIndex;
                outlet = this.CANIO.Channels[externalNumber];
            }

            // The counter is only reported as SUCCESS when nothing depends on it. On DEPENDANTS
            // the module channel is left untouched.
            List<IndividualCounterModel> dependants = this.Counters.RemoveCounterLeaveAssociatedEntities(counterModel);
            // No dependants means the counter can be treated as gone and its channel freed.
            if (dependants.Count == 0)
            {
                // A new result object with a new empty list, so no list is shared with the earlier
                // placeholder.
                result = new CounterCountlineRemoveResult()
                {
                    State = CounterCountlineRemoveResult.CCRSState.SUCCESS,
                    Dependants = new List<IndividualCounterModel>()
                };
            }
            else
            {
                // The list returned by RemoveCounterLeaveAssociatedEntities is passed on as is, so
                // the caller gets those same counter objects.
                result = new CounterCountlineRemoveResult()
                {
                    State = CounterCountlineRemoveResult.CCRSState.DEPENDANTS,
                    Dependants = dependants
                };
            }

            // Frees the module channel the removed counter used: disabled, pull-up off, normally
            // closed.
            if (result.State == CounterCountlineRemoveResult.CCRSState.SUCCESS && outlet != null)
            {
                //Clear module channel state that the counter was using
                outlet.State = CANIOChannelModel.ChannelState.DISABLE;
                // Pull-up is switched off along with the disable, so a later counter that reuses
                // the channel starts from these defaults.
                outlet.EnablePullUp = false;
                outlet.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;
            }
            // outlet stays null for counter types other than BASIC_EXTERNAL, so for them only the
            // counter list changes.
            return result;
        }

        /// <summary>
        /// Removes a count line when nothing depends on it. On newer builds the basic line counter
        /// tied to the line is disabled at the same time. The return value tells the caller whether
        /// removal happened and which counters blocked it.
        /// </summary>
        internal CounterCountlineRemoveResult RemoveCountLineAndAssociatedCounter(IndividualCountLineModel countlineModel)
        {
            if (countlineModel == null)
            {
                throw new ArgumentNullException("countlineModel", MethodInfo.GetCurrentMethod().Name + " countlineModel can not be null");
            }
            // Every branch below sets State, so NOT_SET is never returned.
            CounterCountlineRemoveResult result = new CounterCountlineRemoveResult();

            // On builds with module support, a count line is tied to a basic line counter whose
            // LineNumber equals the line Index. On older builds the line is removed with no
            // dependency check.
            if (BuildVersionValidator.BuildRevisionGreaterThan(groupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                // Stays null when no BASIC_LINE counter's line number matches this line.
                IndividualCounterModel linkedBasicCounter = null;
                // Find corresponding basic line counter
                foreach (IndividualCounterModel c in this.Counters.Counters)
                {
                    if (c.CounterType == AvailableCounterTypes.BASIC_LINE)
                    {
                        // The counter's script is parsed to get its line number. Example: a line
                        // with Index 2 matches the basic line counter whose LineNumber is 2, and
                        // the loop stops at the first match.
                        if (BasicCounterParser.ExtractBasicCounterInformation(c).LineNumber == countlineModel.Index)
                        {
                            linkedBasicCounter = c;
                            break;
                        }
                    }
                }

                // With no linked counter, the check looks at counters that refer to the line
                // itself.
                if (linkedBasicCounter == null)
                {
                    // No basic line counter associated
                    result.Dependants = this.Counters.GetDependantCounters(countlineModel);
                    // An empty dependants list is the only case where the line is actually
                    // removed.
                    if (result.Dependants.Count == 0)
                    {
                        // The line is removed only after the dependency check, so a blocked
                        // removal leaves the model unchanged.
                        this.CountLines.RemoveCountLine(countlineModel);
                        result.State = CounterCountlineRemoveResult.CCRSState.SUCCESS;
                    }
                    else
                    {
                        // The line and every counter stay as they were, and Dependants names the
                        // blockers.
                        result.State = CounterCountlineRemoveResult.CCRSState.DEPENDANTS;
                    }
                }
                else
                {
                    // Removal is blocked if any counter depends on the linked basic counter.
                    // Otherwise that counter is disabled, and the list is compacted before the
                    // line goes.
                    result.Dependants = this.Counters.GetDependantCounters(linkedBasicCounter, CountersModel.DepedancySearchType.ALL);
                    // Uses the ALL search type on the linked counter, so any counter depending on
                    // it, directly or not, as the counters model defines it, blocks the removal.
                    if (result.Dependants.Count == 0)
                    {
                        // Remove unsupported dependencys
                        linkedBasicCounter.CounterType = AvailableCounterTypes.DISABLED;

                        // Move spare register to give free register to counter
                        this.Counters.CompactCounterList();

                        // Remove countline
                        this.CountLines.RemoveCountLine(countlineModel);
                        // At this point the linked counter is DISABLED, the counter list is
                        // compacted and the line is gone.
                        result.State = CounterCountlineRemoveResult.CCRSState.SUCCESS;
                    }
                    else
                    {
                        // Nothing has been changed yet on this path, so a blocked removal leaves
                        // the linked counter's type intact.
                        result.State = CounterCountlineRemoveResult.CCRSState.DEPENDANTS;
                    }
                }
            }
            else
            {
                // Older builds keep no basic line counters, so the line goes without any check and
                // Dependants stays empty.
                this.CountLines.RemoveCountLine(countlineModel);
                result.State = CounterCountlineRemoveResult.CCRSState.SUCCESS;
            }
            // The caller receives the same result object that the branches filled in.
            return result;
        }

        /// <summary>
        /// All sub-models are reset first, so settings absent from flash keep their defaults.
        /// Nothing is parsed unless the master passes the people-counter network version check.
        /// </summary>
        internal void ParseFlashSettings()
        {
            this.CANIO.Reset();
            this.Relay.Reset();
            this.Counters.Reset();
            this.CountLines.Reset();
            this.AdvancedTuningSettingsModel.Reset();
            // The installation settings are reset here too, although ResetDeviceModel does not
            // reset them.
            this.InstallationSettingsModel.Reset();
            this.BluetoothModel.ResetModel();

            // Every setting below is read from the master's flash entries only. Node flash is
            // never parsed. If the network version check fails, CanIOCapable and bluetoothCapable
            // keep whatever values they had before.
            CommsObjectState master = groupModel.Master;

            // Module capability and the module-enabled state only come from flash on builds newer
            // than the module minimum. CANIO is parsed before the counters.
            if (BuildVersionValidator.VerifyPeopleCounterNetworkUnitVersion(master.BuildVersion, 0))
            {
                if (BuildVersionValidator.BuildRevisionGreaterThan(master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    // Set before parsing, so it stays true even if the parsed module ID turns out
                    // to be 0. Capable and enabled are separate flags.
                    this.CanIOCapable = true;
                    // The module entries are parsed into CANIO first, so the ID test below sees
                    // the value read from flash.
                    this.CANIO.ParseFlashSettings(master.FlashEntries, master.BuildVersion);
                    // Any positive parsed ID turns into 123. For example, a flash ID of 5 becomes
                    // 123 in the model, because the setter writes its fixed value.
                    if (CANIO.CANIOID > 0)
                    {
                        this.CanIOEnabled = true;
                    }
                    else
                    {
                        // An ID of 0 goes through the setter too, which writes 0 back and keeps
                        // the flag and the ID in step.
                        this.CanIOEnabled = false;
                    }
                }
                else
                {
                    // Only the capability flag is cleared. CanIOEnabled is not touched on this
                    // path.
                    this.CanIOCapable = false;
                }

                // Counters are parsed before count lines and relay, and all three use the master's
                // build version to interpret the entries.
                this.Counters.ParseFlashEntries(master.FlashEntries, master.BuildVersion);
                this.CountLines.ParseFlashSettings(master.FlashEntries, master.BuildVersion);
                this.AdvancedTuningSettingsModel.ParseFlashSettings(master.FlashEntries, master.BuildVersion);
                // The relay is parsed last among the counting settings because it refers to the
                // already-parsed count lines and counters. A "Relay" board or a Gazelle unit
                // counts as relay capable.
                this.Relay.ParseFlashSettings(master.FlashEntries, master.BuildVersion, this.CountLines.CountLines, this.Counters.Counters, (master.Board == "Relay" || master.UnitGen == CommsObjectState.UnitGeneration.Gazelle), master.UnitGen);
                // Installation settings are parsed from the master only, although
                // WriteInstallationSettings writes them to every node as well.
                this.InstallationSettingsModel.ParseFlashSettings(master.FlashEntries, master.BuildVersion);

                // Handle bluetooth
                BlackfinFlashEntry existsEntry = FlashEntryHelpers.FindFlashEntry(master.FlashEntries, 0x801);
                // Both entries must be present. If either is missing, the unit is treated as not
                // Bluetooth capable and BluetoothModel keeps its reset state.
                BlackfinFlashEntry standbyEntry = FlashEntryHelpers.FindFlashEntry(master.FlashEntries, 0x803);
                if (existsEntry != null && standbyEntry != null)
                {
                    // Each entry is read as a single byte with getByte, and only those single
                    // bytes are compared below.
                    Byte existsValue = FlashEntryHelpers.getByte(existsEntry);
                    Byte standbyValue = FlashEntryHelpers.getByte(standbyEntry);
                    // Only this exact pair of byte values counts as capable. Any other combination
                    // clears the flag.
                    if (existsValue == 0 && standbyValue == 0x02)
                    {
                        this.bluetoothCapable = true;
                        // Bluetooth settings are parsed only once the unit is known to be capable.
                        this.BluetoothModel.ParseFlashEntries(master.FlashEntries);
                    }
                    else
                    {
                        // The model was reset at the top of this method, so a non-capable unit
                        // ends with default Bluetooth settings.
                        this.bluetoothCapable = false;
                    }
                }
                else
                {
                    // Same outcome as the byte mismatch: not capable, and the model keeps its
                    // reset state.
                    this.bluetoothCapable = false;
                }
            }
        }

        internal void TurnOnGroupStreams()
        {
            // The count results stream's period is set before the stream is turned on. Nodes on a
            // ValCam board never get the targets stream.
            foreach (StreamData stream in this.groupModel.Master.CoreVbf.StreamList)
            {
                // Streams are matched by command code cast to uint. Only the people-counter stream
                // gets the new period, and the other streams keep theirs.
                if (stream.commandcode == (uint)Commands.PEOPLE_COUNTER)
                {
                    // The period value is written straight into the stream entry. It is not
                    // validated here.
                    stream.period = 3;
                }
            }

            // Only the master runs the count and diagnostics streams. Nodes get only the targets
            // stream below.
            this.groupModel.Master.CoreVbf.ToggleStream(Commands.PEOPLE_COUNTER, true);
            this.groupModel.Master.CoreVbf.ToggleStream(Commands.DIAGNOSTICS, true);

            // Walks every unit in AllVirtualBlackfins. The board check is an exact, case-sensitive
            // string match.
            foreach (CommsObjectState node in this.groupModel.AllVirtualBlackfins)
            {
                if (node.Board != "ValCam")
                {
                    node.CoreVbf.ToggleStream(Commands.RETRACKER_TGT, true);
                }
            }
        }

        internal void TurnOffGroupStreams()
        {
            // Clears the flag on every master stream without calling ToggleStream, whereas nodes
            // are toggled off explicitly.
            foreach (StreamData stream in this.groupModel.Master.CoreVbf.StreamList)
            {
                // Only the local stream flag is cleared for the master's streams. No toggle call
                // is made for them here.
                stream.stream = false;
            }

            foreach (CommsObjectState node in this.groupModel.AllVirtualBlackfins)
            {
                // Every unit is toggled off here, including ValCam boards, which were never turned
                // on above.
                node.CoreVbf.ToggleStream(Commands.RETRACKER_TGT, false);
            }
        }

        /// <summary>
        /// Reads one unit's time. If the queue cannot start, the handler gets CANCELED
        /// synchronously and null is returned.
        /// </summary>
        internal CommsTaskQueueCancellationToken GetUnitTime(CommsObjectState cos, Action<CommsTaskResult> handler)
        {
            // A single task in a per-comms-object queue with a non-sequential runner.
            GetUnitTimeCommsTask nextCommsTask = new GetUnitTimeCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> WriteCommsTaskQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            WriteCommsTaskQueue.AddTask(nextCommsTask);

            try
            {
                // The handler gets only the overall result. Any per-unit result data from the
                // queue is dropped, and the returned token is not added to cancelTokens, so
                // CancelAllComms does not reach this read.
                CommsTaskQueueCancellationToken token = commsManager.ExecuteCommsTaskQueue(WriteCommsTaskQueue, new List<CommsObjectState>() { cos }, delegate(CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData)
                {
                    if (handler != null)
                    {
                        handler(result);
                    }
                });
                // The caller owns the token and can cancel this read with it.
                return token;
            }
            catch (InvalidOperationException)
            {
                // The handler may be null. Then a failed start only returns null.
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }
                return null;
            }
        }

        internal CommsTaskQueueCancellationToken ResetDeviceErrorsAndWarnings(IEnumerable<CommsObjectState> commsObjects, Action<CommsTaskResult> handler)
        {
            // One log-reset task, run on each unit in commsObjects through a per-comms-object
            // queue.
            ResetDeviceLogsCommsTask nextCommsTask = new ResetDeviceLogsCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> WriteCommsTaskQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            WriteCommsTaskQueue.AddTask(nextCommsTask);

            try
            {
                // The returned token is not tracked in cancelTokens, so only the caller can cancel
                // this reset.
                CommsTaskQueueCancellationToken token = commsManager.ExecuteCommsTaskQueue(WriteCommsTaskQueue, commsObjects, delegate(CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData)
                {
                    // The local copy of each unit's log is only cleared and its indices zeroed on
                    // PASS. On FAIL or CANCELED the local log is left as it was.
                    if (result == CommsTaskResult.PASS)
                    {
                        // commsObjects is enumerated again inside the callback, so a lazily built
                        // sequence is evaluated a second time here.
                        foreach (CommsObjectState cos in commsObjects)
                        {
                            cos.DiagnosticsLog.Entries.Clear();
                            cos.DiagnosticsLog.NextEntry = 0;
                            cos.DiagnosticsLog.FirstEntry = 0;
                            cos.DiagnosticsLog.OldestEntry = 0;
                        }
                    }
                    // The handler runs after the local logs are cleared, so on PASS it sees empty
                    // entries.
                    if (handler != null)
                    {
                        handler(result);
                    }
                });
                // The caller owns this token. CancelAllComms does not reach it.
                return token;
            }
            catch (InvalidOperationException)
            {
                if (handler != null)
                {
                    handler(CommsTaskResult.CANCELED);
                }
                return null;
            }
        }

        /// <summary>
        /// Each unit gets three short entries: 0x1801 from Item1 (X), 0x1802 from Item2 (Y) and
        /// 0x1800 from Item3 (height).
        /// </summary>
        internal static Dictionary<CommsObjectState, List<BlackfinFlashEntry>> CreateUnitPositionsFlashEntries(Dictionary<CommsObjectState, Tuple<Int16, Int16, Int16>> positions)
        {
            // Keyed by unit. Because the source is also a dictionary, no key can repeat and Add
            // cannot throw.
            var positionFlashes = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            foreach (KeyValuePair<CommsObjectState, Tuple<Int16, Int16, Int16>> valuePair in positions)
            {
                // A new list per unit, so no unit's entries are shared with another's.
                var flashEntries = new List<BlackfinFlashEntry>();

                // Make the flash Entries
                BlackfinFlashEntry xoffsetEntry = FlashEntryCreation.CreateShortFlashEntry(0x1801, valuePair.Value.Item1);
                // Example: Tuple(100, -50, 3000) yields 0x1801=100, 0x1802=-50 and 0x1800=3000 for
                // that unit.
                BlackfinFlashEntry yoffsetEntry = FlashEntryCreation.CreateShortFlashEntry(0x1802, valuePair.Value.Item2);
                BlackfinFlashEntry heightoffsetEntry = FlashEntryCreation.CreateShortFlashEntry(0x1800, valuePair.Value.Item3);

                // Entries are added in the order X, Y, height.
                flashEntries.Add(xoffsetEntry);
                flashEntries.Add(yoffsetEntry);
                flashEntries.Add(heightoffsetEntry);

                // Put the unit with it's flash entries
                positionFlashes.Add(valuePair.Key, flashEntries);
            }
            // Holds one list of three entries for each unit in the input.
            return positionFlashes;
        }

        /// <summary>
        /// Units are written in ascending ID order, and entries by descending code. Timestamps use
        /// ISO "o" format, Type is 8 hex digits, and Data is dash-separated bytes. The stream is
        /// rewound so the caller can read from the start.
        /// </summary>
        internal static void CreateDiagnosticLog(Stream stream, Dictionary<Int32, Dictionary<UInt32, LogEntry>> devices)
        {
            // Builds WarningsAndErrors with one Counter element per unit and one Entry element per
            // log record. Example: Type 0x1F is written as "0x0000001F", and data bytes {0x01,
            // 0xAB} become "01-AB". The timestamp is converted from the unit's time format before
            // formatting.
            XElement diagnosticElement = new XElement("WarningsAndErrors",
                from device in devices.OrderBy(device => device.Key)
                select new XElement("Counter",
                    new XAttribute("UnitID", device.Key),
                    from logEntry in device.Value.OrderByDescending((logEntry) => logEntry.Key)
                    select new XElement("Entry",
                        new XAttribute("Code", logEntry.Key.ToString()),
                        new XAttribute("Type", "0x" + logEntry.Value.Type.ToString("X8")),
                        new XAttribute("Timestamp", PritaraTimeConversion.PritaraTimeToDateTime(logEntry.Value.TimeStamp).ToString("o")),
                        new XAttribute("Data", BitConverter.ToString(logEntry.Value.Data))
                    )
                )
            );

            // Writes at the stream's current position. The stream stays open and is owned by the
            // caller.
            diagnosticElement.Save(stream);
            stream.Position = 0;
        }

        internal CommsTaskQueueCancellationToken GetNetworkErrorsAndWarnings(IEnumerable<CommsObjectState> commsObjects, Action<Boolean, Dictionary<Int32, Dictionary<UInt32, LogEntry>>> handler, Boolean getAll = false)
        {
            // Always passes true for getAll, so the whole retained log is read whatever the caller
            // asked. Results are keyed by CanID, so two units sharing a CanID make Dictionary.Add
            // throw.
            return GetNetworkErrorsAndWarnings(commsManager, cancelTokens, commsObjects, delegate(bool success)
            {
                // Each value is the unit's own DiagnosticsLog.Entries dictionary, not a copy, so
                // later changes to a unit's log show through in the results.
                Dictionary<Int32, Dictionary<UInt32, LogEntry>> results = new Dictionary<Int32, Dictionary<uint, LogEntry>>();
                foreach (CommsObjectState cos in commsObjects)
                {
                    results.Add(cos.CanID, cos.DiagnosticsLog.Entries);
                }
                // Results are built and passed on even when success is false, so the caller gets
                // whatever entries each unit already holds.
                handler(success, results);
            }, true);
        }

        /// <summary>
        /// The only instance overload that forwards the caller's getAll unchanged. It uses the
        /// instance's manager and token list.
        /// </summary>
        internal CommsTaskQueueCancellationToken GetNetworkErrorsAndWarnings(IEnumerable<CommsObjectState> commsObjects, Action<Boolean> handler, Boolean getAll = false)
        {
            // Passing this.cancelTokens lets CancelAllComms stop both the index read and the
            // per-unit block reads.
            return GetNetworkErrorsAndWarnings(commsManager, cancelTokens, commsObjects, handler, getAll);
        }

        /// <summary>
        /// Static form, usable without a device model. cancelTokens may be null, and then no token
        /// tracking happens.
        /// </summary>
        internal static CommsTaskQueueCancellationToken GetNetworkErrorsAndWarnings(CommsManager commsManager, List<CommsTaskQueueCancellationToken> cancelTokens, IEnumerable<CommsObjectState> commsObjects, Action<Boolean, Dictionary<Int32, Dictionary<UInt32, LogEntry>>> handler, Boolean getAll = false)
        {
            // Wraps the boolean-handler overload to build the per-CanID dictionary once the reads
            // finish.
            return GetNetworkErrorsAndWarnings(commsManager, cancelTokens, commsObjects, delegate(bool success)
            {
                // Keyed by CanID, in the iteration order of commsObjects.
                Dictionary<Int32, Dictionary<UInt32, LogEntry>> results = new Dictionary<Int32, Dictionary<uint, LogEntry>>();
                foreach (CommsObjectState cos in commsObjects)
                {
                    results.Add(cos.CanID, cos.DiagnosticsLog.Entries);
                }
                // This runs from the inner handler, so it is on whatever thread that handler was
                // called on.
                handler(success, results);
            }, true);
        }

        /// <summary>
        /// Reads diagnostic log indices for every unit, then fetches each unit's entries in blocks
        /// of 100. The handler is called once, with true only if every fetch passed. It returns
        /// null and calls handler(false) when the first queue cannot start.
        /// </summary>
        internal static CommsTaskQueueCancellationToken GetNetworkErrorsAndWarnings(CommsManager commsManager, List<CommsTaskQueueCancellationToken> cancelTokens, IEnumerable<CommsObjectState> commsObjects, Action<Boolean> handler, Boolean getAll = false)
        {
            // Stage one is one index-read task per unit. It fills FirstEntry, OldestEntry and
            // NextEntry, which stage two reads.
            GetDiagnosticsLogsIndiciesCommsTask getDiagnosticsIndiciesTask = new GetDiagnosticsLogsIndiciesCommsTask();
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> getIndiciesTaskQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            getIndiciesTaskQueue.AddTask(getDiagnosticsIndiciesTask);

            try
            {
                // Declared before the call so the callback below can capture it and remove it from
                // the tracked list.
                CommsTaskQueueCancellationToken cancelToken = null;
                // cancelToken is assigned before the call returns but used inside the callback.
                // The callback removes it from cancelTokens, and the code after the call adds it.
                // If the callback ran synchronously, the remove would come before the add and
                // leave a stale token.
                cancelToken = commsManager.ExecuteCommsTaskQueue(getIndiciesTaskQueue, commsObjects, delegate(CommsTaskResult result, Dictionary<CommsObjectState, List<string>> resultData)
                    {
                        // The static form accepts a null list, so every use of the list is
                        // guarded.
                        if (cancelTokens != null)
                        {
                            cancelTokens.Remove(cancelToken);
                        }

                        // Starts from all requested units. Removal happens only when the index
                        // read did not fully pass.
                        List<CommsObjectState> respondingUnits = new List<CommsObjectState>();
                        respondingUnits.AddRange(commsObjects);
                        if (result != CommsTaskResult.PASS)
                        {
                            // remove successfull comms objects (only remove units that responded sucessfully)
                            foreach (KeyValuePair<CommsObjectState, List<string>> resultsEntry in resultData)
                            {
                                // Every unit that appears as a key in resultData is dropped. With
                                // units A, B and C, and resultData holding B, the block reads go
                                // to A and C.
                                respondingUnits.Remove(resultsEntry.Key);
                            }
                        }

                        // If we got any working comms, start getting logs
                        if (respondingUnits.Count != 0)
                        {
                            // One entry per unit whose block reads were queued. The waiter below
                            // joins on exactly these.
                            List<MultiWaitCommsEntry> multiCommsList = new List<MultiWaitCommsEntry>();
                            AsyncOperation asyncOp = null;
                            // AsyncOperationManager captures the current synchronization context.
                            // On a thread that has a WPF dispatcher, the completion is posted back
                            // to that thread. With no dispatcher, the operation is created on a
                            // pool thread instead.
                            if (Dispatcher.FromThread(Thread.CurrentThread) != null)
                            {
                                // On a dispatcher thread the operation is created directly, so
                                // completions are posted back to that dispatcher.
                                asyncOp = AsyncOperationManager.CreateOperation(new object());
                            }
                            else
                            {
                                // WaitHandle is used because could be running disconnected from UI (CommProcess.  For example when burning FIT image to CAT)
                                ManualResetEvent waitHandle = new ManualResetEvent(false);
                                // The operation is created on a pool thread, and the wait handle
                                // signals when asyncOp has been assigned.
                                ThreadPool.QueueUserWorkItem((done) =>
                                {
                                    asyncOp = AsyncOperationManager.CreateOperation(new object());
                                    waitHandle.Set();
                                });

                                // The pool thread gets 10 seconds to create the operation. After
                                // that the callback throws, and the handler is not called from
                                // here.
                                if (!waitHandle.WaitOne(10000))
                                {
                                    // This exception is thrown inside the comms callback, so it
                                    // does not reach the caller of GetNetworkErrorsAndWarnings.
                                    throw new Exception("Failed to create async operation for task queue...");
                                }
                            }

                            foreach (CommsObjectState cos in respondingUnits)
                            {
                                // Create comms task queues
                                CommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory> getLogEntries = new PerTaskCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();

                                // Without getAll, the read starts at FirstEntry as reported by
                                // stage one.
                                UInt32 startIndex = cos.DiagnosticsLog.FirstEntry;
                                // getAll reads from the oldest retained entry rather than from
                                // FirstEntry. Only the four-argument overload forwards getAll. The
                                // overloads that build a result dictionary always pass true and
                                // ignore their own getAll.
                                if (getAll)
                                {
                                    // With getAll, the read starts at OldestEntry, reaching back
                                    // to the oldest entry the unit still retains.
                                    startIndex = cos.DiagnosticsLog.OldestEntry;
                                }

                                // NextEntry is exclusive, so entries up to NextEntry minus 1 are
                                // read.
                                UInt32 endIndex = cos.DiagnosticsLog.NextEntry;
                                // Computes how many log-entry requests to queue. Entries are
                                // fetched in blocks of 100, and the remainder goes into one final
                                // partial request. Example: start 250 and end 487 give 237
                                // entries, which is 2 full blocks (250-349, 350-449) and a partial
                                // of 37 starting at 450. The subtraction is unsigned, so an end
                                // index below the start wraps to a very large count.
                                UInt32 fullPacketIterations = (endIndex - startIndex) / 100;
                                // The remainder below 100 goes into one last, shorter request.
                                UInt32 partialPacketAmount = (endIndex - startIndex) % 100;

                                // Advances by 100 after each full block, so the blocks cover
                                // consecutive ranges with no gaps.
                                UInt32 currentStartIndex = startIndex;
                                UInt32 currentEndIndex = 0;

                                // Equal start and end give 0 full blocks and 0 remainder, so the
                                // unit is skipped and adds no wait entry, which counts as a pass.
                                if (fullPacketIterations > 0 || partialPacketAmount > 0)
                                {
                                    // Each iteration queues one 100-entry request and moves the
                                    // start on by 100.
                                    while (fullPacketIterations != 0)
                                    {
                                        // A full block spans 100 entries inclusive. From 250 this
                                        // gives 250-349, and the next block starts at 350.
                                        currentEndIndex = currentStartIndex + (100 - 1);
                                        // Both indices are inclusive, as the block arithmetic
                                        // above shows.
                                        ICommsTask nextEntry = new GetDiagnosticsLogsEntriesCommsTask(currentStartIndex, currentEndIndex);
                                        // The tasks go into a per-task sequential queue, so one
                                        // unit's blocks are requested in order.
                                        getLogEntries.AddTask(nextEntry);
                                        // The next block starts right after this block's inclusive
                                        // end.
                                        currentStartIndex = currentEndIndex + 1;
                                        fullPacketIterations--;
                                    }

                                    // Skipped when the count divides exactly by 100. For 200
                                    // entries only two full blocks are sent.
                                    if (partialPacketAmount != 0)
                                    {
                                        // The partial request's end index is inclusive, as a
                                        // full block's is. With 37 left from 450 the request
                                        // covers 450-486, the entry before endIndex.
                                        ICommsTask partEntry = new GetDiagnosticsLogsEntriesCommsTask(currentStartIndex, currentStartIndex + partialPacketAmount - 1);
                                        // The last task covers the remainder, so the unit's queue
                                        // ends at NextEntry minus 1.
                                        getLogEntries.AddTask(partEntry);
                                    }

                                    // Allocate new entry on CommsEntries list
                                    MultiWaitCommsEntry commsEntry = new MultiWaitCommsEntry();

                                    // Only a failed start of this unit's queue is caught here.
                                    // Units queued earlier keep running.
                                    try
                                    {
                                        // Declared before the call so the completion delegate can
                                        // remove exactly this token.
                                        CommsTaskQueueCancellationToken partCancel = null;
                                        // The partial token is tracked in cancelTokens so
                                        // CancelAllComms can stop this read. The callback removes
                                        // it again when the queue completes.
                                        partCancel = commsManager.ExecuteCommsTaskQueue(getLogEntries, new List<CommsObjectState>() { cos }, delegate(CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors)
                                        {
                                            // The token list may be null in the static form, as in
                                            // stage one.
                                            if (cancelTokens != null)
                                            {
                                                cancelTokens.Remove(partCancel);
                                            }
                                            // The result and errors are stored before the handle
                                            // is set, so the waiter reads them only after the
                                            // signal.
                                            commsEntry.CommsResult = commsResult;
                                            commsEntry.Errors = errors;
                                            commsEntry.WaitHandle.Set();
                                        });

                                        // Tracked so that CancelAllComms also stops this unit's
                                        // block reads.
                                        if (cancelTokens != null)
                                        {
                                            cancelTokens.Add(partCancel);
                                        }
                                        // Added only after the queue started, so a failed start
                                        // leaves no entry for the waiter to block on.
                                        multiCommsList.Add(commsEntry);
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        // Reports failure and returns from the stage-one callback
                                        // before the waiter is queued, so no later result is
                                        // posted for this call.
                                        handler(false);
                                        return;
                                    }
                                }
                                else
                                {
                                    // Units with nothing to read are skipped, and they contribute
                                    // neither a wait entry nor a failure.
                                    continue;
                                }
                            }

                            // Waits on a pool thread for every per-unit queue to signal, so the
                            // comms callback thread is not blocked. Each handle is waited on in
                            // turn, since WaitHandle.WaitAll accepts at most 64 handles.
                            ThreadPool.QueueUserWorkItem((target) =>
                            {
                                // Collects the handles in list order. The order does not matter,
                                // because all of them are waited on.
                                List<AutoResetEvent> waitHandles = new List<AutoResetEvent>();
                                foreach (MultiWaitCommsEntry commsEntry in multiCommsList)
                                {
                                    waitHandles.Add(commsEntry.WaitHandle);
                                }

                                // Blocks until every unit's block reads have completed, whether
                                // they passed, failed or were cancelled.
                                foreach (AutoResetEvent waitHandle in waitHandles)
                                {
                                    waitHandle.WaitOne();
                                }

                                foreach (AutoResetEvent handle in waitHandles)
                                {
                                    // Each handle is closed only after all of them were signalled,
                                    // so no callback can set a closed handle.
                                    handle.Close();
                                }

                                // Error strings are collected only to decide the outcome. Their
                                // text is not passed to the handler.
                                List<String> failStates = new List<string>();
                                List<String> canceledStates = new List<string>();

                                // A PASS entry adds nothing to either list. So if no entries
                                // exist, true is reported.
                                foreach (MultiWaitCommsEntry commsEntry in multiCommsList)
                                {
                                    if (commsEntry.CommsResult == CommsTaskResult.FAIL)
                                    {
                                        // The strings from every unit in a failed entry's Errors
                                        // dictionary are gathered together.
                                        foreach (KeyValuePair<CommsObjectState, List<string>> error in commsEntry.Errors)
                                        {
                                            failStates.AddRange(error.Value);
                                        }
                                    }
                                    else if (commsEntry.CommsResult == CommsTaskResult.CANCELED)
                                    {
                                        // Cancelled entries are only consulted when no failure was
                                        // found, as the branch order below shows.
                                        foreach (KeyValuePair<CommsObjectState, List<string>> error in commsEntry.Errors)
                                        {
                                            canceledStates.AddRange(error.Value);
                                        }
                                    }
                                }

                                // A failure takes priority over cancellation, but both report
                                // false. Only a run where every unit passed reports true. The
                                // result is always posted through asyncOp, so the handler runs on
                                // the captured context.
                                if (failStates.Count > 0)
                                {
                                    // PostOperationCompleted ends the async operation, so exactly
                                    // one completion is posted per successful run of stage two.
                                    asyncOp.PostOperationCompleted((object obj) => { handler(false); }, null);
                                }
                                else if (canceledStates.Count > 0)
                                {
                                    // Cancellation reports the same false as failure, so the
                                    // caller cannot tell the two apart.
                                    asyncOp.PostOperationCompleted((object obj) => { handler(false); }, null);
                                }
                                else
                                {
                                    // Reached only when no entry recorded FAIL or CANCELED.
                                    asyncOp.PostOperationCompleted((object obj) => { handler(true); }, null);
                                }
                            });
                        }
                        else
                        {
                            // No unit is left to read, so failure is reported directly on the
                            // comms callback thread, not through an async operation.
                            handler(false);
                            return;
                        }
                    });

                // The stage-one token is tracked only once the call has returned, so it can be
                // cancelled alongside the block reads.
                if (cancelTokens != null)
                {
                    cancelTokens.Add(cancelToken);
                }
                // Only the stage-one token is returned. The per-unit tokens are reachable only
                // through cancelTokens.
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                // A failed start of stage one reports false synchronously, on the caller's thread.
                handler(false);
                return null;
            }
        }

        /// <summary>
        /// Writes X, Y and height to each unit, then re-reads world info from the same units. The
        /// handler is called once, with the outcome of whichever step ended the run.
        /// </summary>
        internal void SetUnitPositions(Dictionary<CommsObjectState, Tuple<Int16, Int16, Int16>> positions, Action<CommsTaskResult, List<String>> handler)
        {
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> positionFlashes = null;
            // Each unit gets its own three-entry list, so one flash write can cover all units.
            positionFlashes = CreateUnitPositionsFlashEntries(positions);

            // World info is re-read only after the position write passes. Its errors are reduced
            // to a single "Failed" or "Canceled" string.
            this.ExecuteSetCommsTaskQueue(positionFlashes, delegate(CommsTaskResult result, List<string> errors)
            {
                // Execute GetWorldInfoCommsTask
                if (result == CommsTaskResult.PASS)
                {
                    // A new queue for the re-read, run on exactly the units whose positions were
                    // written.
                    CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> WriteCommsTaskQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
                    ICommsTask nextCommsTask = new GetWorldInfoCommsTask();
                    WriteCommsTaskQueue.AddTask(nextCommsTask);
                    // The token of this follow-up read is not tracked, so CancelAllComms does not
                    // stop it.
                    commsManager.ExecuteCommsTaskQueue(WriteCommsTaskQueue, positions.Keys, delegate(CommsTaskResult taskResult, Dictionary<CommsObjectState, List<string>> taskData)
                    {
                        // Any error data from the re-read is replaced by an empty list or a single
                        // fixed string.
                        if (taskResult == CommsTaskResult.PASS)
                        {
                            handler(taskResult, new List<String>());
                        }
                        else if (taskResult == CommsTaskResult.FAIL)
                        {
                            // The per-unit error text of the re-read is replaced by this one fixed
                            // string.
                            handler(taskResult, new List<String>() { "Failed" });
                        }
                        else if (taskResult == CommsTaskResult.CANCELED)
                        {
                            handler(taskResult, new List<String>() { "Canceled" });
                        }
                    });
                }
                else
                {
                    // A failed or cancelled write passes its own error strings through, and the
                    // re-read does not run.
                    handler(result, errors);
                }
            });
        }

        /// <summary>
        /// Asks each unit in the group to detect its own capabilities. Nothing is stored on this
        /// model.
        /// </summary>
        public void DetectCapabilities()
        {
            // Update capabilities
            foreach (CommsObjectState cos in groupModel.AllVirtualBlackfins)
            {
                cos.DetectCapabilities();
            }
        }

        /// <summary>
        /// Runs the range and collision checks on the master and counting nodes and merges both
        /// results into one.
        /// </summary>
        internal PeopleCounterPositionChecks.UnitPositioningResults ValidatePositions(VirtualBlackfinGroupModel group)
        {
            // Checking heights, X, and Y
            PeopleCounterPositionChecks.UnitPositioningResults results = PeopleCounterPositionChecks.ValidateHeightsXandY(group.MasterAndCountingNodes);

            // Checking if any unit are on top of each other
            PeopleCounterPositionChecks.UnitPositioningResults collRes = PeopleCounterPositionChecks.CheckUnitPositions(group.MasterAndCountingNodes);

            // A new result object, so neither source result is changed.
            PeopleCounterPositionChecks.UnitPositioningResults validatePosResult = new PeopleCounterPositionChecks.UnitPositioningResults();
            // Collision messages are added first in both lists, matching the order in which the
            // checks are reported.
            validatePosResult.ErrorStrings.AddRange(collRes.ErrorStrings);
            validatePosResult.ErrorStrings.AddRange(results.ErrorStrings);
            validatePosResult.WarningStrings.AddRange(collRes.WarningStrings);
            validatePosResult.WarningStrings.AddRange(results.WarningStrings);

            // ERRORS from either check outranks WARNINGS, and collision messages are listed before
            // the range messages.
            validatePosResult.Result = PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.PASS;
            // Either check reporting ERRORS is enough to make the merged result ERRORS.
            if (PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.ERRORS == collRes.Result || PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.ERRORS == results.Result)
            {
                validatePosResult.Result = PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.ERRORS;
            }
            else if (PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.WARNINGS == collRes.Result || PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.WARNINGS == results.Result)
            {
                // Reached only when neither check reported ERRORS.
                validatePosResult.Result = PeopleCounterPositionChecks.UnitPositioningResults.ResultEnum.WARNINGS;
            }

            // PASS remains only when both checks passed.
            return validatePosResult;
        }

        /// <summary>
        /// Convenience overload that validates this model's own group.
        /// </summary>
        internal PeopleCounterPositionChecks.UnitPositioningResults ValidatePositions()
        {
            return ValidatePositions(this.groupModel);
        }

        /// <summary>
        /// Tells whether a further basic line counter may be created. The limit and what is counted
        /// depend on the master's build version.
        /// </summary>
        internal Boolean CanCreateBasicLineCounter()
        {
            // The same build test as elsewhere selects between the two limits.
            if(BuildVersionValidator.BuildRevisionGreaterThan(groupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                // Newer builds limit basic line counters to 16. Older builds limit enabled count
                // lines to 8.
                return this.Counters.Counters.Count(c => (c.CounterType == AvailableCounterTypes.BASIC_LINE)) < MaxBasicLineCounters;
            }
            else
            {
                // Older builds count enabled lines. With 8 enabled, no more can be made; with 7,
                // one more can.
                return this.CountLines.CountLines.Count(c => (c.Enabled)) < MaxCounters;
            }
        }

        /// <summary>
        /// Tells whether a summation, sequential, alternative, external or tamper register can be
        /// created.
        /// </summary>
        internal Boolean CanCreateAdvancedRegister()
        {
            // Registers need a free counter slot, which only newer builds report as DISABLED.
            if (BuildVersionValidator.BuildRevisionGreaterThan(groupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                // An advanced register needs at least one DISABLED counter slot, and older builds
                // never allow one.
                return this.Counters.Counters.Count(c => (c.CounterType == AvailableCounterTypes.DISABLED)) > 0;
            }
            else
            {
                // Older builds have no register support, so the answer is false whatever the
                // counters hold.
                return false;
            }
        }

        /// <summary>
        /// Claims a free disabled line and, on newer builds, a basic line counter bound to it. The
        /// tuple carries success and a translated message.
        /// </summary>
        internal Tuple<Boolean, String> CreateBasicLineCounter(String name)
        {
            // A free disabled line is required before anything is created. On newer builds the
            // counter is created first, so a failure there leaves the line disabled.
            IndividualCountLineModel countline = this.CountLines.GetFreeDisabledCountLineModel();
            // Without a free line, nothing is created and the counter list is not touched.
            if (countline == null)
            {
                // Returned before the build check, so both old and new builds report a lack of
                // free lines the same way.
                return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_BASIC_COUNTLINE_NO_LINES);
            }
            // Older builds skip counter creation and only enable the line.
            if (BuildVersionValidator.BuildRevisionGreaterThan(groupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                BasicCounterParserInfo counterInfo = new BasicCounterParserInfo();
                counterInfo.CounterName = name;
                // The counter is bound to the claimed line through its index.
                counterInfo.LineNumber = countline.Index;
                try
                {
                    // The counter keeps the name exactly as given. The blank-name fallback below
                    // applies only to the line.
                    IndividualCounterModel newCounter = BasicCounterParser.CreateBasicCounter(this.Counters, counterInfo);
                    if (newCounter == null)
                    {
                        // A null counter means the parser had no slot to use, and the line stays
                        // disabled.
                        return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_BASIC_COUNTLINE_NO_COUNTER);
                    }
                }
                catch (InvalidScriptStackException ex)
                {
                    // The exception text is appended to the translated prefix with a space between
                    // them.
                    return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_ERROR + " " + ex.Message);
                }
            }

            // The line is enabled only after the counter step has succeeded.
            countline.Enabled = true;
            // Set name
            if (String.IsNullOrEmpty(name) || String.IsNullOrWhiteSpace(name))
            {
                // An empty or blank name becomes "Line N" with the 1-based index, so index 0 gives
                // "Line 1".
                countline.Name = "Line " + (countline.Index + 1).ToString();
            }
            else
            {
                // Any other name, including one with leading spaces, is stored unchanged.
                countline.Name = name;
            }

            // Set count mode
            countline.CountMode = CountMode.DEFERRED;

            // Set co-ordinates
            countline.CountlinePoints.Add(new Point(-200, 0));
            // The two points are appended to whatever points the line already holds. A new line
            // spans from -200 to 200 on y=0.
            countline.CountlinePoints.Add(new Point(200, 0));

            // Success carries an empty message.
            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Each dictionary value marks whether that counter is subtracted (true) or added (false)
        /// in the sum.
        /// </summary>
        internal Tuple<Boolean, String> CreateSummationRegister(String description, Dictionary<IndividualCounterModel, Boolean> registers)
        {
            // The description becomes the new register's counter name.
            SumCounterParserInfo counterInfo = new SumCounterParserInfo();
            counterInfo.CounterName = description;
            foreach (KeyValuePair<IndividualCounterModel, Boolean> counter in registers)
            {
                // One group per source counter, in the dictionary's enumeration order.
                counterInfo.CounterList.Add(new SumCounterParserInfo.CounterGroup
                {
                    CounterModel = counter.Key,
                    Subtraction = counter.Value
                });
            }

            try
            {
                // Only InvalidScriptStackException is caught. Other exceptions from the parser
                // reach the caller.
                IndividualCounterModel newCounter = SumCounterParser.CreateSumCounter(this.Counters, counterInfo);
                if (newCounter == null)
                {
                    // A null result is reported as too few free slots.
                    return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_NOT_ENOUGH_FREE);
                }
            }
            catch (InvalidScriptStackException ex)
            {
                // Same message format as the other create methods: a translated prefix, a space,
                // then the exception text.
                return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_ERROR + " " + ex.Message);
            }
            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Builds a sequential register from the given lines in their enumeration order.
        /// </summary>
        internal Tuple<Boolean, String> CreateSequentialRegister(String description, IEnumerable<IndividualCountLineModel> lines)
        {
            SeqCounterParserInfo counterInfo = new SeqCounterParserInfo();
            counterInfo.CounterName = description;
            // A null lines sequence makes AddRange throw ArgumentNullException here, outside the
            // try, so the caller gets the exception rather than a tuple.
            counterInfo.LineList.AddRange(lines);

            try
            {
                // The new counter is placed into the counters model by the parser. Only its
                // null-ness is checked here.
                IndividualCounterModel newCounter = SeqCounterParser.CreateSeqCounter(this.Counters, counterInfo);
                if (newCounter == null)
                {
                    // Null from the parser means no free slot, as for the other register types.
                    return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_NOT_ENOUGH_FREE);
                }
            }
            catch (InvalidScriptStackException ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_ERROR + " " + ex.Message);
            }

            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Builds an alternative register from the given lines, with the same result and error
        /// handling as the sequential form.
        /// </summary>
        internal Tuple<Boolean, String> CreateAlternativeRegister(String description, IEnumerable<IndividualCountLineModel> lines)
        {
            AltCounterParserInfo counterInfo = new AltCounterParserInfo();
            counterInfo.CounterName = description;
            // As in the sequential form, a null lines sequence throws here, outside the try.
            counterInfo.LineList.AddRange(lines);

            try
            {
                // Only script-stack errors are turned into a failed tuple.
                IndividualCounterModel newCounter = AltCounterParser.CreateAltCounter(this.Counters, counterInfo);
                if (newCounter == null)
                {
                    return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_NOT_ENOUGH_FREE);
                }
            }
            catch (InvalidScriptStackException ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_ERROR + " " + ex.Message);
            }

            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Builds a basic external register for the given module channel number. The number is
        /// passed to the parser unchecked.
        /// </summary>
        internal Tuple<Boolean, String> CreateBasicExternalRegister(String description, Int32 externalNumber)
        {
            BasicExternalCounterParserInfo counterInfo = new BasicExternalCounterParserInfo();
            counterInfo.CounterName = description;
            counterInfo.ExternalNumber = externalNumber;

            try
            {
                // The channel number is stored in the parser info as given. Its range is left to
                // the parser.
                IndividualCounterModel newCounter = BasicExternalCounterParser.CreateBasicExternalCounter(this.Counters, counterInfo);
                if (newCounter == null)
                {
                    return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_NOT_ENOUGH_FREE);
                }
            }
            catch (InvalidScriptStackException ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_ERROR + " " + ex.Message);
            }

            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// A tamper register takes only a name, with no lines or channel.
        /// </summary>
        internal Tuple<Boolean, String> CreateTamperRegister(String description)
        {
            TamperRegisterParserInfo counterInfo = new TamperRegisterParserInfo();
            counterInfo.CounterName = description;

            try
            {
                // As with the other creates, a null result is reported as a lack of free slots.
                IndividualCounterModel newCounter = TamperRegisterParser.CreateTamperRegister(this.Counters, counterInfo);
                if (newCounter == null)
                {
                    return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_NOT_ENOUGH_FREE);
                }
            }
            catch (InvalidScriptStackException ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.CREATE_REGISTER_ERROR + " " + ex.Message);
            }

            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Reads back the lines of an alternative register by parsing its script against the
        /// current count lines.
        /// </summary>
        internal IEnumerable<IndividualCountLineModel> GetAlternativeRegisterParts(IndividualCounterModel register)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (register.CounterType != AvailableCounterTypes.ALTERNATIVE)
            {
                throw new InvalidOperationException("Register is not of type alternative");
            }
            // The lines returned come from this.CountLines, so they are the model's own line
            // objects.
            return AltCounterParser.ExtractAltCounterInformation(this.CountLines, register).LineList;
        }

        /// <summary>
        /// Sequential counterpart of GetAlternativeRegisterParts, with the same null and type
        /// checks.
        /// </summary>
        internal IEnumerable<IndividualCountLineModel> GetSequentialRegisterParts(IndividualCounterModel register)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (register.CounterType != AvailableCounterTypes.SEQUENTIAL)
            {
                throw new InvalidOperationException("Register is not of type sequential");
            }
            // Parsed against the current count lines, so the result reflects the lines at call
            // time.
            return SeqCounterParser.ExtractSeqCounterInformation(this.CountLines, register).LineList;
        }

        /// <summary>
        /// Returns each source counter of a summation register with its subtract flag.
        /// </summary>
        internal Dictionary<IndividualCounterModel, Boolean> GetSummationRegisterParts(IndividualCounterModel register)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (register.CounterType != AvailableCounterTypes.SUMMATION)
            {
                throw new InvalidOperationException("Register is not of type summation");
            }
            // The script is resolved against this.Counters, so the keys are the model's own
            // counter objects.
            SumCounterParserInfo sumCounterInfo = SumCounterParser.ExtractSumCounterInformation(this.Counters, register);
            Dictionary<IndividualCounterModel, Boolean> ret = new Dictionary<IndividualCounterModel, Boolean>();
            foreach (SumCounterParserInfo.CounterGroup counter in sumCounterInfo.CounterList)
            {
                // If the same counter occurs twice in the sum, Dictionary.Add throws
                // ArgumentException.
                ret.Add(counter.CounterModel, counter.Subtraction);
            }

            return ret;
        }

        /// <summary>
        /// Returns the module channel number stored in a basic external register's script.
        /// </summary>
        internal Int32 GetBasicExternalRegisterParts(IndividualCounterModel register)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (register.CounterType != AvailableCounterTypes.BASIC_EXTERNAL)
            {
                throw new InvalidOperationException("Register is not of type basic external");
            }
            // Read from the register's own script. Neither CANIO nor the counters list is
            // consulted.
            return BasicExternalCounterParser.ExtractBasicExternalCounterInformation(register).ExternalNumber;
        }

        /// <summary>
        /// Returns the name held in the tamper register's script.
        /// </summary>
        internal String GetTamperRegisterParts(IndividualCounterModel register)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (register.CounterType != AvailableCounterTypes.TAMPER)
            {
                throw new InvalidOperationException("Register is not of type tamper");
            }
            // The name comes from parsing the script, not from the counter's CounterName property.
            return TamperRegisterParser.ExtractTamperRegisterInformation(register).CounterName;
        }

        /// <summary>
        /// Rewrites an existing alternative register in place. Bad arguments throw, and a parser
        /// failure comes back as a failed tuple.
        /// </summary>
        internal Tuple<Boolean, String> ModifyAlternativeRegister(IndividualCounterModel register, String description, IEnumerable<IndividualCountLineModel> lines)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            // Unlike the create methods, an empty description is rejected here with an exception.
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("description is null or empty", "description");
            }
            if (lines == null)
            {
                throw new ArgumentException("lines can not be null", "lines");
            }
            // The type is checked last, so a null or empty argument is reported first.
            if (register.CounterType != AvailableCounterTypes.ALTERNATIVE)
            {
                throw new InvalidOperationException("Register type is not alternative");
            }
            // A new info object carries only the new name and lines. The register itself is passed
            // to the parser separately.
            AltCounterParserInfo counterInfo = new AltCounterParserInfo();
            counterInfo.CounterName = description;
            counterInfo.LineList.AddRange(lines);
            // Every exception from the parser becomes a failed tuple, not only script-stack ones
            // as in the create methods.
            try
            {
                // The change is made on this.Counters in place.
                AltCounterParser.ModifyAltCounter(this.Counters, register, counterInfo);
            }
            catch (Exception ex)
            {
                // Failures use the edit prefix rather than the create one.
                return new Tuple<Boolean, String>(false, Translations.Translations.EDIT_REGISTER_ERROR + " " + ex.Message);
            }
            // Success carries an empty message, as in the create methods.
            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Sequential counterpart of ModifyAlternativeRegister, with the same checks in the same
        /// order.
        /// </summary>
        internal Tuple<Boolean, String> ModifySequentialRegister(IndividualCounterModel register, String description, IEnumerable<IndividualCountLineModel> lines)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("description is null or empty", "description");
            }
            if (lines == null)
            {
                throw new ArgumentException("lines can not be null", "lines");
            }
            if (register.CounterType != AvailableCounterTypes.SEQUENTIAL)
            {
                throw new InvalidOperationException("Register type is not sequential");
            }
            SeqCounterParserInfo counterInfo = new SeqCounterParserInfo();
            counterInfo.CounterName = description;
            // The lines keep the caller's order, which the register's order-based script follows.
            counterInfo.LineList.AddRange(lines);
            try
            {
                // Any exception from the parser is caught below, so this method does not throw
                // once the checks have passed.
                SeqCounterParser.ModifySeqCounter(this.Counters, register, counterInfo);
            }
            catch (Exception ex)
            {
                // The exception text follows the translated edit prefix, separated by a space.
                return new Tuple<Boolean, String>(false, Translations.Translations.EDIT_REGISTER_ERROR + " " + ex.Message);
            }
            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Replaces a summation register's name and sources. Each dictionary value is the subtract
        /// flag for its counter.
        /// </summary>
        internal Tuple<Boolean, String> ModifySummationRegister(IndividualCounterModel register, String description, Dictionary<IndividualCounterModel, Boolean> registers)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("description is null or empty", "description");
            }
            if (registers == null)
            {
                throw new ArgumentException("registers can not be null", "registers");
            }
            if (register.CounterType != AvailableCounterTypes.SUMMATION)
            {
                throw new InvalidOperationException("Register type is not summation");
            }
            SumCounterParserInfo counterInfo = new SumCounterParserInfo();
            counterInfo.CounterName = description;
            foreach (KeyValuePair<IndividualCounterModel, Boolean> counter in registers)
            {
                // Same mapping as in CreateSummationRegister, so true means subtraction.
                counterInfo.CounterList.Add(new SumCounterParserInfo.CounterGroup
                {
                    CounterModel = counter.Key,
                    Subtraction = counter.Value
                });
            }
            try
            {
                // The modified register stays in its existing slot in this.Counters.
                SumCounterParser.ModifySumCounter(this.Counters, register, counterInfo);
            }
            catch (Exception ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.EDIT_REGISTER_ERROR + " " + ex.Message);
            }
            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Replaces a basic external register's name and channel number.
        /// </summary>
        internal Tuple<Boolean, String> ModifyBasicExternalRegister(IndividualCounterModel register, String description, Int32 externalNumber)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("description is null or empty", "description");
            }
            if (register.CounterType != AvailableCounterTypes.BASIC_EXTERNAL)
            {
                throw new InvalidOperationException("Register type is not basic external");
            }
            BasicExternalCounterParserInfo counterInfo = new BasicExternalCounterParserInfo();
            counterInfo.CounterName = description;
            // The new channel is passed on unchecked. The old channel's CANIO state is not changed
            // here.
            counterInfo.ExternalNumber = externalNumber;
            try
            {
                // Only the counter script is changed. The module channel models are left as they
                // are.
                BasicExternalCounterParser.ModifyBasicExternalCounter(this.Counters, register, counterInfo);
            }
            catch (Exception ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.EDIT_REGISTER_ERROR + " " + ex.Message);
            }

            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Replaces a tamper register's name.
        /// </summary>
        internal Tuple<Boolean, String> ModifyTamperRegister(IndividualCounterModel register, String description)
        {
            if (register == null)
            {
                throw new ArgumentException("register can not be null", "register");
            }
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("description is null or empty", "description");
            }
            if (register.CounterType != AvailableCounterTypes.TAMPER)
            {
                throw new InvalidOperationException("Register type is not tamper");
            }

            TamperRegisterParserInfo counterInfo = new TamperRegisterParserInfo();
            counterInfo.CounterName = description;

            try
            {
                // The tamper register keeps its slot and only its script's name changes.
                TamperRegisterParser.ModifyTamperRegister(this.Counters, register, counterInfo);
            }
            catch (Exception ex)
            {
                return new Tuple<Boolean, String>(false, Translations.Translations.EDIT_REGISTER_ERROR + " " + ex.Message);
            }
            return new Tuple<Boolean, String>(true, String.Empty);
        }

        /// <summary>
        /// Writes relay, counter, and on capable builds module settings to the master only, then
        /// passes the overall result to the handler.
        /// </summary>
        internal void WriteRelayAndCANIOSettings(Action<CommsTaskResult> handler)
        {
            // Create flash entries for all counters
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> writeEntries = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            // Relay entries come first, then counters, then module entries, then count lines, all
            // in one list.
            List<BlackfinFlashEntry> allFlashEntries = new List<BlackfinFlashEntry>();
            // Relay entries are built against the current count lines and the master's unit
            // generation.
            allFlashEntries.AddRange(this.Relay.CreateFlashEntries(this.groupModel.Master.BuildVersion, this.CountLines.CountLines, this.groupModel.Master.UnitGen));
            // The counters are always part of this write, whatever the build.
            allFlashEntries.AddRange(this.Counters.CreateFlashEntries(this.groupModel.Master.BuildVersion));
            // Module entries are only written when the module setting was parsed as capable. Count
            // lines go in this write only on builds without module support.
            if (CanIOCapable)
            {
                // Module entries are built for the master's build version.
                allFlashEntries.AddRange(this.CANIO.CreateFlashEntries(this.groupModel.Master.BuildVersion));
            }
            if (!BuildVersionValidator.BuildRevisionGreaterThan(groupModel.Master.BuildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                allFlashEntries.AddRange(this.CountLines.CreateFlashEntries(this.groupModel.Master.BuildVersion));
            }

            // Only master need Tweaks
            writeEntries.Add(this.groupModel.Master, allFlashEntries);

            // Error strings from the write are dropped. The handler sees only the result.
            this.ExecuteSetCommsTaskQueue(writeEntries, delegate(CommsTaskResult result, List<string> errorStrings)
            {
                handler(result);
            });
        }

        /// <summary>
        /// Writes installation settings to the master and to every node, each list built for that
        /// unit's build version.
        /// </summary>
        internal void WriteInstallationSettings(Action<CommsTaskResult> handler)
        {
            //Create flash entries for all installation settings
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> writeEntries = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            // The master's list uses the master's build version, and the nodes use their own
            // below.
            List<BlackfinFlashEntry> allFlashEntries = new List<BlackfinFlashEntry>();

            allFlashEntries.AddRange(this.InstallationSettingsModel.CreateFlashSettings(this.groupModel.Master.BuildVersion));
            // The master is the first key. Each node is added after it.
            writeEntries.Add(this.groupModel.Master, allFlashEntries);

            // Each node gets entries built for its own build version.
            foreach (CommsObjectState cos in this.groupModel.Nodes)
            {
                //Create flash entries
                List<BlackfinFlashEntry> installationFlashEntries = new List<BlackfinFlashEntry>();
                // The same model can produce different entries for each node, depending on its
                // build version.
                installationFlashEntries.AddRange(this.InstallationSettingsModel.CreateFlashSettings(cos.BuildVersion));
                // A unit appearing twice among the keys would make Dictionary.Add throw.
                writeEntries.Add(cos, installationFlashEntries);
            }

            // Only the result reaches the handler. The error strings are dropped.
            this.ExecuteSetCommsTaskQueue(writeEntries, delegate(CommsTaskResult result, List<string> errorStrings)
            {
                handler(result);
            });
        }

        /// <summary>
        /// Writes Bluetooth settings to the master only. It throws unless the last flash parse
        /// found the unit capable.
        /// </summary>
        internal void WriteBluetoothSettings(Action<CommsTaskResult> handler)
        {
            // Checked first, so nothing is queued for a non-capable unit.
            if (!bluetoothCapable)
            {
                throw new InvalidOperationException("This device is not bluetooth capable");
            }
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> writeEntries = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            List<BlackfinFlashEntry> allFlashEntries = new List<BlackfinFlashEntry>();

            // The Bluetooth entries take no build version, unlike the other settings.
            allFlashEntries.AddRange(this.BluetoothModel.CreateFlashEntries());
            writeEntries.Add(this.groupModel.Master, allFlashEntries);

            // The handler gets the result without the error strings.
            this.ExecuteSetCommsTaskQueue(writeEntries, delegate(CommsTaskResult result, List<string> errorStrings)
            {
                handler(result);
            });
        }

        /// <summary>
        /// Writes counters and count lines to the master in one flash write, whatever the build.
        /// </summary>
        internal void WriteCountlineAndCounterSettings(Action<CommsTaskResult> handler)
        {
            // Create flash entries for all counters
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> writeEntries = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            List<BlackfinFlashEntry> allFlashEntries = new List<BlackfinFlashEntry>();
            // Counters come before count lines in the written list.
            allFlashEntries.AddRange(this.Counters.CreateFlashEntries(this.groupModel.Master.BuildVersion));
            // Count lines are included on every build, unlike in WriteRelayAndCANIOSettings.
            allFlashEntries.AddRange(this.CountLines.CreateFlashEntries(this.groupModel.Master.BuildVersion));
            writeEntries.Add(this.groupModel.Master, allFlashEntries);

            // Error strings are dropped. The handler gets only the result.
            this.ExecuteSetCommsTaskQueue(writeEntries, delegate(CommsTaskResult result, List<string> errorStrings)
            {
                handler(result);
            });
        }

        /// <summary>
        /// Sets the given time on the master and every video unit, and tracks the write so
        /// CancelAllComms can stop it.
        /// </summary>
        internal void SetTime(DateTime time, Action<CommsTaskResult> handler)
        {
            CommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory> WriteCommsTaskQueue = new PerCommsObjectCommsTaskQueue<NonSequentialCommsTaskQueueRunner, NonSequentialCommsTaskQueueRunnerFactory>();
            // The DateTime is converted to the unit time format before it is queued.
            ICommsTask nextCommsTask = new SetUnitTimeCommsTask(PritaraTimeConversion.DateTimeToPritaraTime(time));
            WriteCommsTaskQueue.AddTask(nextCommsTask);

            // Time is set on the master and on every video unit, not on counting nodes.
            List<CommsObjectState> targets = new List<CommsObjectState>();
            // The master is first in the target list.
            targets.Add(this.groupModel.Master);
            // Every video unit is included, not only the one held by VideoModel.
            targets.AddRange(this.groupModel.VideoUnits);

            CommsTaskQueueCancellationToken cancelToken = null;
            // No try block surrounds this call, so a queue that cannot start throws to the caller
            // instead of reaching the handler.
            cancelToken = commsManager.ExecuteCommsTaskQueue(WriteCommsTaskQueue, targets, delegate(CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> commsResultData)
            {
                // The token is added after the call returns, so a synchronous completion would
                // remove it before it is added.
                cancelTokens.Remove(cancelToken);
                // The handler gets the comms result directly on the comms callback thread, with no
                // AsyncOp post.
                handler(commsResult);
            });
            // The token is tracked after the queue has started.
            cancelTokens.Add(cancelToken);
        }

        /// <summary>
        /// Writes advanced tuning settings to the master and to each node that has entries to
        /// receive.
        /// </summary>
        internal void WriteAdvancedTuningSettings(Action<CommsTaskResult> handler)
        {
            // Create flash entries for the advanced tuning settings
            Dictionary<CommsObjectState, List<BlackfinFlashEntry>> advancedSettings = new Dictionary<CommsObjectState, List<BlackfinFlashEntry>>();
            List<BlackfinFlashEntry> allFlashEntries = new List<BlackfinFlashEntry>();
            // The last argument is false for the master and true for the nodes, so the two may
            // produce different lists.
            allFlashEntries.AddRange(this.AdvancedTuningSettingsModel.CreateFlashEntries(this.groupModel.Master.BuildVersion, this.groupModel.Master.ProductID, false));
            advancedSettings.Add(this.groupModel.Master, allFlashEntries);

            foreach (CommsObjectState cos in this.groupModel.Nodes)
            {
                List<BlackfinFlashEntry> flashEntries = new List<BlackfinFlashEntry>();
                // Node entries are built from the master's build version and product ID, not from
                // each node's own.
                flashEntries.AddRange(this.AdvancedTuningSettingsModel.CreateFlashEntries(this.groupModel.Master.BuildVersion, this.groupModel.Master.ProductID, true));
                // A node is given no write at all when its list comes back empty.
                if (flashEntries.Count > 0)
                {
                    advancedSettings.Add(cos, flashEntries);
                }
            }

            // The handler gets only the overall result.
            this.ExecuteSetCommsTaskQueue(advancedSettings, delegate(CommsTaskResult result, List<string> errorStrings)
            {
                handler(result);
            });
        }

        /// <summary>
        /// Reports whether any sequential counter uses the given line. On true, the message lists
        /// the counter names.
        /// </summary>
        internal Tuple<Boolean, String> IsCountlineInSequentialCounter(IndividualCountLineModel countline)
        {
            // Counts matching sequential counters. Only whether it is above 0 is used.
            Byte count = 0;
            // Each match appends the name and ", ".
            StringBuilder strBuilder = new StringBuilder();
            foreach (IndividualCounterModel counter in this.Counters.Counters)
            {
                if (counter.CounterType == AvailableCounterTypes.SEQUENTIAL)
                {
                    if (counter.CounterScript.ContainsOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L, OperandIndex = countline.Index }))
                    {
                        // Counter names are appended in the counters list's order.
                        strBuilder.Append(counter.CounterName);
                        strBuilder.Append(", ");
                        count++;
                    }
                }
            }

            // With matches A and B the builder holds "A, B, " at this point.
            if (count > 0)
            {
                String message;
                // Removes the trailing ", ". count is a Byte, so more than 255 matches would wrap.
                strBuilder.Remove(strBuilder.Length - 2, 2);
                // The translated message goes first, then a newline, then the names, such as "A,
                // B".
                message = Translations.Translations.COUNT_MODE_DEFERRED_ERROR + "\n" + strBuilder.ToString();
                // true means the line is in use by at least one sequential counter.
                return new Tuple<bool, String>(true, message);
            }

            // No sequential counter uses the line, so the message is empty.
            return new Tuple<bool, string>(false, string.Empty);
        }

        /// <summary>
        /// Only the video model is cleaned up. Tracked comms are not cancelled here.
        /// </summary>
        internal void Shutdown()
        {
            if (this.VideoModel != null)
            {
                // Called only when a video unit existed at construction.
                this.VideoModel.Cleanup();
            }
        }

        /// <summary>
        /// Every flash-write result goes through here, so the handler's thread depends on whether
        /// AsyncOp is set.
        /// </summary>
        private void CallHandler(Action<CommsTaskResult, List<string>> handler, CommsTaskResult result, List<String> errors)
        {
            // With AsyncOp set the handler is posted to its context. Without it the handler runs
            // on the comms callback thread.
            if (AsyncOp != null)
            {
                // Post, not PostOperationCompleted, so the same AsyncOp can carry several results
                // over time.
                AsyncOp.Post((object obj) => { handler(result, errors); }, null);
            }
            else
            {
                // Without AsyncOp the handler runs on whatever thread called back from the comms
                // helper.
                handler(result, errors);
            }
        }

        /// <summary>
        /// Runs the flash write through the shared helper, tracks its tokens, and turns the three
        /// outcomes into one handler call with a result code.
        /// </summary>
        private List<CommsTaskQueueCancellationToken> ExecuteSetCommsTaskQueue(Dictionary<CommsObjectState, List<BlackfinFlashEntry>> values, Action<CommsTaskResult, List<string>> handler)
        {
            // This local list shadows the cancelTokens field. The helper's tokens are copied into
            // the field below.
            List<CommsTaskQueueCancellationToken> cancelTokens = null;
            try
            {
                // The helper takes three callbacks: success, failure with error strings, and
                // cancellation with error strings.
                cancelTokens = ExecuteCommsTaskQueueHelper.ExecuteSetCommsTaskQueue(this.commsManager, values, delegate()
                    {
                        // The closures read the cancelTokens local, which is assigned only when
                        // the helper returns. A completion that runs before then would see null.
                        foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                        {
                            // Removes this write's tokens from the shared list before the handler
                            // runs.
                            this.cancelTokens.Remove(cancelToken);
                        }
                        // On success the handler gets an empty error list.
                        CallHandler(handler, CommsTaskResult.PASS, new List<String>());
                    }, delegate(List<string> errorStrings)
                    {
                        foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                        {
                            this.cancelTokens.Remove(cancelToken);
                        }
                        // The failure strings from the helper pass through unchanged.
                        CallHandler(handler, CommsTaskResult.FAIL, errorStrings);
                    }, delegate(List<string> errorStrings)
                    {
                        foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
                        {
                            this.cancelTokens.Remove(cancelToken);
                        }
                        // Cancellation carries the helper's strings, the same way failure does.
                        CallHandler(handler, CommsTaskResult.CANCELED, errorStrings);
                    });

                // The tokens are tracked only once the helper has returned them.
                this.cancelTokens.AddRange(cancelTokens);
                // The caller also gets the tokens, which are the same objects held in the shared
                // list.
                return cancelTokens;
            }
            catch (InvalidOperationException ex)
            {
                // A queue that cannot start is reported as CANCELED, carrying the exception text,
                // and null is returned.
                CallHandler(handler, CommsTaskResult.CANCELED, new List<String> { ex.Message });
            }

            // Reached only after the catch, where the local is still null.
            return cancelTokens;
        }
    }
}
