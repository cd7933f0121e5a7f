using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DetectorModel.Models.Capabilities;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace CommsModel
{
  /// <summary>
  /// Holds the cached state of one sensor behind a VirtualBlackfin, fed by its ping, target, count
  /// and diagnostics events.
  /// </summary>
  internal class CommsObjectState
  {
    /// <summary>
    /// Set by the static constructor to the dispatcher of the thread that first touches this type,
    /// and shared by every instance.
    /// </summary>
    private static Dispatcher SystemDispatcher;
    private readonly Dispatcher dispatcher;
    private readonly VirtualBlackfin coreVbf;
    private readonly List<BlackfinFlashEntry> flashEntries;
    private readonly ReadOnlyCollection<BlackfinFlashEntry> readOnlyFlashEntries;

    private LogData diagnosticsLogData;
    private LogData countLogData;

    private string board = String.Empty;

    static CommsObjectState()
    {
      // Dispatcher.FromThread returns null when that thread has no dispatcher yet, so the first
      // use must happen on the UI thread for handlers to marshal there.
      SystemDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
    }

    #region Capabilities Info

    private WorldData worldInfo;
    public ObservableCollection<SimpleTarget> Targets { get; private set; }
    public DetectorModel.Models.Capabilities.CapabilityList Capabilities { get; private set; }

    private TopologyData topology;

    private VirtualBlackfin.FirmwareVersion mainImage;
    private VirtualBlackfin.FirmwareVersion safeImage;
    private byte dspVariant;
    private ulong errorLevel;
    private byte boardByte;
    private uint protocolVersion;
    private bool wasOriginallyDefault;
    private VirtualBlackfin.WarmupState inWarmup;

    public CommsObjectState ValCam { get; set; }
    public VirtualBlackfin.WarmupState InWarmup { get { return inWarmup; } }
    public uint UnitTime { get; set; }
    public ulong UnitUpTime { get; set; }
    public VirtualBlackfin.GazelleIPComponentVersion GazelleUBootVersion { get; set; }
    public VirtualBlackfin.GazelleIPComponentVersion GazelleIPFirmwareVersion { get; set; }
    public VirtualBlackfin.GazelleIPComponentVersion GazelleWebFilesVersion { get; set; }


    internal Action WarmupStatusUpdated { get; set; }
    #endregion Capabilities Info

    #region Exposed properties

    /// <summary>
    /// Gets our VirtualBlackfin
    /// </summary>
    internal DorlaTia.BlackfinCore.VirtualBlackfin CoreVbf { get { return coreVbf; } }

    /// <summary>
    /// Accessor to the count log object
    /// </summary>
    internal LogData CountLog { get { return countLogData; } }

    /// <summary>
    /// Accessor to the diagnostics log object
    /// </summary>
    internal LogData DiagnosticsLog { get { return diagnosticsLogData; } }

/// <summary>
    /// Accessor to the read-only flash entries collection
    /// </summary>
    internal ReadOnlyCollection<BlackfinFlashEntry> FlashEntries { get { return readOnlyFlashEntries; } }

    /// <summary>
    /// Accessor to the core locations from the coldfire image
    /// </summary>
    internal ColdfireData ColdfireSettings { get; set; }

    /// <summary>
    /// Gets and sets the world settings
    /// </summary>
    internal WorldData WorldInfo { get { return worldInfo; } set { worldInfo = value; } }

    /// <summary>
    /// Gets or sets the topology data
    /// </summary>
    internal TopologyData Topology { get { return topology; } set { topology = value; } }

    #region convenience functions

    /// <summary>
    /// Gets if this CommsObjectState is our local unit
    /// </summary>
    internal bool IsLocalUnit { get; set; }

    /// <summary>
    /// Gets the unit's main image
    /// </summary>
    internal DorlaTia.BlackfinCore.VirtualBlackfin.FirmwareVersion MainImage { get { return mainImage; } set { mainImage = value; } }

    /// <summary>
    /// Gets the unit's safe image
    /// </summary>
    internal DorlaTia.BlackfinCore.VirtualBlackfin.FirmwareVersion SafeImage { get { return safeImage; } set { safeImage = value; } }

    /// <summary>
    /// Gets the unit's build version
    /// </summary>
    internal string BuildVersion
    {
      // Returns an empty string rather than null until the main image has been read.
      get
      {
        if (mainImage != null)
        {
          return mainImage.ToString();
        }
        return String.Empty;
      }
    }

    /// <summary>
    /// Gets the unit's device type
    /// </summary>
    internal virtual uint DeviceType { get { return CoreVbf.DeviceType; } }

    /// <summary>
    /// Gets the board of this device
    /// </summary>
    internal string Board { get { return board; } set { board = value; } }

    /// <summary>
    /// Gets the unit's DSP variant.
    /// </summary>
    internal byte DSPVariant { get { return dspVariant; } set { dspVariant = value; } }

    /// <summary>
    /// Gets the unit's generation, derived from the DSP variant.
    /// </summary>
    internal UnitGeneration UnitGen
    {
      get
      {
        // Only a DSP variant of 5 counts as Gazelle; every other value, including the default 0,
        // is treated as Gen4.
        if (dspVariant == (byte)BlackfinBoardTypes.DSPBoardTypes.GAZELLE)
        {
          return UnitGeneration.Gazelle;
        }
        return UnitGeneration.Gen4;
      }
    }

    /// <summary>
    /// Gets the unit's error level
    /// </summary>
    internal UInt64 ErrorLevel { get { return errorLevel; } set { errorLevel = value; } }

    /// <summary>
    /// Gets the unit's board byte
    /// </summary>
    internal byte BoardByte { get { return boardByte; } set { boardByte = value; } }

    /// <summary>
    /// Gets the unit's protocol version
    /// </summary>
    internal uint ProtocolVersion { get { return protocolVersion; } set { protocolVersion = value; } }

    /// <summary>
    /// Gets if the unit had the default CAN ID or not when this object was created.
    /// </summary>
    internal bool WasOriginallyDefault { get { return wasOriginallyDefault; } set { wasOriginallyDefault = value; } }

    /// <summary>
    /// Gets the unit's CAN ID
    /// </summary>
    internal virtual byte CanID { get { return CoreVbf.CanID; } }

    /// <summary>
    /// Gets the X location of the ROI in flash.
    /// </summary>
    internal short X { get { return FlashEntryHelpers.getShort(FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_ReTracker.RETRACKER_X)); } }

    /// <summary>
    /// Gets the Y location of the ROI in flash.
    /// </summary>
    internal short Y { get { return FlashEntryHelpers.getShort(FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_ReTracker.RETRACKER_Y)); } }

    /// <summary>
    /// Gets the Height parameter of the ROI in flash.
    /// </summary>
    internal short Height { get { return FlashEntryHelpers.getShort(FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_ReTracker.RETRACKER_HEIGHT)); } }

    /// <summary>
    /// Gets the lens type of the unit when this object was created.
    /// </summary>
    internal LensType Lens
    {
      get
      {
        return (LensType)FlashEntryHelpers.getByte(FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_ReTracker.RETRACKER_LENS));
      }
    }

    /// <summary>
    /// Gets the product ID of the unit when this object was created.
    /// </summary>
    internal String ProductID
    {
      get
      {
        return FlashEntryHelpers.getString(FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_General.GENERAL_PRODUCT_ID));
      }
    }

    /// <summary>
    /// Reads entry key 6; if that entry is missing, the result depends on how FlashEntryHelpers
    /// handles a null entry.
    /// </summary>
    internal UInt32 SerialNumber
    {
      get
      {
        return FlashEntryHelpers.getULong(FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_General.GENERAL_SERIALNUM));
      }
    }

    internal String FriendlySerialNumber
    {
      get
      {
        // Bit 31 is cleared before splitting the rest into letter, two digits and four digits.
        uint serialNumWithoutGazelleByte = SerialNumber & (~((uint)1 << 31));
        // For example, 3051234 gives prefix 3, midPart 5 and lastPart 1234, which formats as
        // "C051234"; prefix 1 maps to 'A' because 64 is added.
        uint prefix = serialNumWithoutGazelleByte / 1000000;
        uint nextPart = serialNumWithoutGazelleByte - prefix * 1000000;
        uint midPart = nextPart / 10000;
        uint lastPart = nextPart - midPart*10000;
        return ((char)(prefix + 64)).ToString() + String.Format("{0:00}", midPart) + String.Format("{0:0000}", lastPart);
      }
    }

    internal Nullable<byte> DetectFlag 
    { 
      get 
      {
        // Returns null when key 6150 is absent, so callers can tell a missing entry apart from a
        // stored zero.
        BlackfinFlashEntry detectFlagEntry = FlashEntryHelpers.FindFlashEntry(FlashEntries, (ushort)Flash_ReTracker.RETRACKER_DETECTFLAG);
        if (detectFlagEntry != null)
        {
          return FlashEntryHelpers.getByte(detectFlagEntry);
        }
        return null;
      }
    }

    #endregion convenience functions


    /// <summary>
    /// Gets the time that the most recent response was recieved.
    /// </summary>
    internal DateTime LastPingResponseTime { get; set; }
    /// <summary>
    /// Holds the byte carried by the latest ping response.
    /// </summary>
    internal byte ResetCount { get; private set; }

    #endregion Exposed properties

    //constructor
    internal CommsObjectState(VirtualBlackfin vbf)
    {
      this.coreVbf = vbf;

      this.flashEntries = new List<BlackfinFlashEntry>();
      // The read-only view wraps the same list, so Add, Clear and Upsert show through it with no
      // copy.
      this.readOnlyFlashEntries = new ReadOnlyCollection<BlackfinFlashEntry>(this.flashEntries);
      this.worldInfo = new WorldData();

      this.wasOriginallyDefault = false;

      this.diagnosticsLogData = new LogData();
      this.countLogData = new LogData();

      this.Targets = new ObservableCollection<SimpleTarget>();
      // With no VirtualBlackfin the dispatcher stays null; only the diagnostics handler checks for
      // that, while the target and count handlers would throw.
      if (CoreVbf != null)
      {
        this.dispatcher = SystemDispatcher;
      }
      this.IsLocalUnit = false;
    }

    /// <summary>
    /// Gets our capabilities
    /// </summary>
    internal void DetectCapabilities()
    {
      DetectorModel.Models.Capabilities.CapabilityList capList = DetectorModel.Models.Capabilities.Capability.DetectCapabilities(this);
      this.Capabilities = capList;
    }

    internal void HookupHandlers()
    {
      // Each handler is attached once per call; calling this twice doubles every event delivery.
      this.coreVbf.GotPingResponseEvent += new BlackfinEventHandler<byte>(PingResponseHandler);
      this.CoreVbf.TargetsCommands.TargetPacketReceivedEvent += new BlackfinEventHandler<SimpleTargetCommsStruct>(TargetHandler);
      this.CoreVbf.PeopleCounterCommands.CurrentCountDataEvent += this.CurrentCountsHandler;
      this.CoreVbf.DiagnosticCommands.DiagnosticTableStreamHandler += DiagnosticsStreamHandler;
    }

    /// <summary>
    /// Remove all event subscriptions that our functions have subscribed to our CoreVbf's features.
    /// </summary>
    internal void Cleanup()
    {
      this.CoreVbf.DiagnosticCommands.DiagnosticTableStreamHandler -= DiagnosticsStreamHandler;
      this.CoreVbf.PeopleCounterCommands.CurrentCountDataEvent -= this.CurrentCountsHandler;
      // Removing a new delegate instance works because delegate equality compares target and
      // method.
      this.CoreVbf.TargetsCommands.TargetPacketReceivedEvent -= new BlackfinEventHandler<SimpleTargetCommsStruct>(TargetHandler);
      this.coreVbf.GotPingResponseEvent -= new BlackfinEventHandler<byte>(PingResponseHandler);
      // Logs are cleaned up and then replaced, so the CountLog and DiagnosticsLog properties never
      // return a cleaned-up object afterwards.
      this.Targets.Clear();

      this.diagnosticsLogData.Cleanup();
      this.diagnosticsLogData = new LogData();

      this.countLogData.Cleanup();
      this.countLogData = new LogData();
    }

    internal void ResetCountLog()
    {
      countLogData.Cleanup();
      countLogData = new LogData();
    }

    internal void ResetDiagnosticsLog()
    {
      diagnosticsLogData.Cleanup();
      diagnosticsLogData = new LogData();
    }

    internal void AddFlashEntries(IEnumerable<BlackfinFlashEntry> entries)
    {
      flashEntries.AddRange(entries);
    }
    internal void ClearFlashEntries()
    {
      flashEntries.Clear();
    }

    internal void UpsertFlashEntry(BlackfinFlashEntry entry)
    {
      // Matched by KeyID: an existing entry is overwritten in place so references to it stay
      // valid, and a new key gets a copy so the caller's object is never kept.
      BlackfinFlashEntry knownEntry = FlashEntryHelpers.FindFlashEntry(FlashEntries, entry.KeyID);
      if (knownEntry == null)
      {
        flashEntries.Add(FlashEntryHelpers.CopyFlashEntry(entry));
      }
      else
      {
        FlashEntryHelpers.CopyFlashEntryData(knownEntry, entry);
      }
    }

    private void PingResponseHandler(Object obj, BlackfinEventArgs<byte> args)
    {
      LastPingResponseTime = DateTime.UtcNow;
      ResetCount = args.m_Data;
    }

    private void TargetHandler(Object obj, BlackfinEventArgs<SimpleTargetCommsStruct> args)
    {
      // Targets is an ObservableCollection that may be bound to the UI, so it is only changed on
      // the dispatcher thread.
      this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        ObservableCollection<SimpleTarget> newTargets = args.m_Data.m_SimpleTargetList;

        // Mark and sweep: every target is first marked stale, packet matches are marked fresh, and
        // stale ones are removed at the end.
        foreach (SimpleTarget target in this.Targets)
        {
          target.Data.TargetUpdated = false;
        }

        for (int t = 0; t < newTargets.Count; t++)
        {
          bool found = false;
          foreach (SimpleTarget target in this.Targets)
          {
            if (target.Data.TargetId == newTargets[t].Data.TargetId)
            {
              // Keeps the existing SimpleTarget object and swaps only its Data, so bindings to
              // that object stay alive.
              target.Data = newTargets[t].Data;
              target.Data.TargetUpdated = true;
              found = true;
              break;
            }
          }
          if (!found)
          {
            SimpleTarget temp = new SimpleTarget();
            temp.Data = newTargets[t].Data;
            temp.Data.TargetUpdated = true;
            this.Targets.Add(temp);
          }
        }

        // Runs backwards so RemoveAt does not shift indices that have not been visited yet.
        for (int i = this.Targets.Count - 1; i >= 0; i--)
        {
          if (!this.Targets[i].Data.TargetUpdated)
          {
            // Cleanup runs before removal so a dropped target releases whatever it holds.
            this.Targets[i].Cleanup();
            this.Targets.RemoveAt(i);
          }
        }
      }));
    }

    public delegate void CurrentCountsData(CurrentCountsDataEventArgs e);

    public event CurrentCountsData CurrentCountsDataEvent;
    public class CurrentCountsDataEventArgs : EventArgs
    {
      public List<UInt32> Counts;
    }

    internal enum UnitGeneration
    {
      Gen4 = 0,
      Gazelle = 1,
      // Names some callers use for the Gen4 units (IP board, video, restore checks).
      Cheetah = Gen4,
      Eagle = Gen4,
      Lark = Gen4,
    }


    private void CurrentCountsHandler(object sender, BlackfinEventArgs<CountDataCommsStruct> data)
    {
      // The event is raised on the dispatcher thread, not on the comms thread that received the
      // packet.
      this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        if (CurrentCountsDataEvent != null)
        {
          CurrentCountsDataEventArgs e = new CurrentCountsDataEventArgs();
          e.Counts = data.m_Data.Counts;
          CurrentCountsDataEvent(e);
        }
      }));
    }

    private void DiagnosticsStreamHandler(Object obj, BlackfinEventArgs<DiagnosticTable> args)
    {
      if (this.dispatcher != null)
      {
        // Falls back to parsing on the calling thread when there is no dispatcher.
        this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<BlackfinEventArgs<DiagnosticTable>>(ParseDiagnosticsStream), args);
      }
      else
      {
        ParseDiagnosticsStream(args);
      }
    }

    private void ParseDiagnosticsStream(BlackfinEventArgs<DiagnosticTable> args)
    {
      // update UnitUpTime
      UpdateUptimeStatus(args);
      UpdateWarmupStatus(args);
    }

    void UpdateUptimeStatus(BlackfinEventArgs<DiagnosticTable> args)
    {
      // Diagnostic entry 2 holds the uptime as a little-endian UInt64; a short buffer throws and
      // leaves the previous value in place.
      DiagnosticTableEntry entry = args.m_Data.GetEntry(2);

      if (entry != null)
      {
        if (entry.m_ready && (entry.m_data != null))
        {
          using (MemoryStream ms = new MemoryStream(entry.m_data))
          {
            using (BinaryReader reader = new BinaryReader(ms))
            {
              try
              {
                UnitUpTime = reader.ReadUInt64();
              }
              catch
              {
                // do nothing, leaves the UnitUpTime in existing state
              }
            }
          }
        }
      }
    }

    void UpdateWarmupStatus(BlackfinEventArgs<DiagnosticTable> args)
    {
      // The previous state is kept so WarmupStatusUpdated fires only when the state actually
      // changes.
      VirtualBlackfin.WarmupState oldInWarmup = inWarmup;
      // Entry 0x120 holds a 16-bit field whose bit 0x10 means the unit is still warming up.
      DiagnosticTableEntry entry = args.m_Data.GetEntry(0x120);

      if (entry != null)
      {
        if (entry.m_ready && (entry.m_data != null))
        {
          using (MemoryStream ms = new MemoryStream(entry.m_data))
          {
            using (BinaryReader reader = new BinaryReader(ms))
            {
              try
              {
                UInt16 frameSyncCorrections = (UInt16)reader.ReadInt16();
                if ((frameSyncCorrections & 0x10) == 0x10)
                {
                  inWarmup = VirtualBlackfin.WarmupState.WARMING_UP;
                }
                else
                {
                  inWarmup = VirtualBlackfin.WarmupState.WARMED_UP;
                }
              }
              catch (Exception)
              {
                // if we can't set it, fall back to old rules
                inWarmup = VirtualBlackfin.WarmupState.NOT_PRESENT;
              }
            }
          }
        }
        else
        {
          // we have an entry, but it's invalid
          inWarmup = VirtualBlackfin.WarmupState.NOT_PRESENT;
        }
      }
      else
      {
        // if we don't return that kind of entry, we don't know, fall back to
        // falling back.
        inWarmup = VirtualBlackfin.WarmupState.NOT_PRESENT;
      }
      // Any missing, unready or short entry gives NOT_PRESENT, so a change from WARMED_UP to it also
      // raises the callback.
      if (oldInWarmup != inWarmup)
      {
        if (WarmupStatusUpdated != null)
        {
          WarmupStatusUpdated();
        }
      }
    }
  }
}
