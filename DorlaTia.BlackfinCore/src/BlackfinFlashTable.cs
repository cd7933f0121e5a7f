/*
 * Holds a device's flash configuration entries, each a numeric key with a size and a raw byte
 * payload, together with a static catalogue that gives every known key a data type and a dotted
 * Section.Name label. A table is either created empty and filled through AddEntry or UpdateEntry,
 * or parsed from a packed byte buffer by the internal constructor, which walks the key and size
 * headers and passes each payload to AddEntry. Entries live in an ObservableCollection exposed
 * directly through FlashEntries, so bound views are notified of every add and clear, but not of
 * edits made to an entry already in the list. Lookups in both the entry collection and the
 * catalogue are linear scans that return the first match in list order. The catalogue groups keys
 * in blocks that start at multiples of 1024 (General at 0, Array at 1024, Uart at 2048 and so on),
 * and the Counter block is split further at offsets 16, 256, 512 and 528 from its base of 7168.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Diagnostics;
using System.IO;


namespace DorlaTia.BlackfinCore
{
    // Management class for a group of flash table entries
    class BlackfinFlashTable
    {
        //look up blackfin flash table *should* be pretty static, since it is really the processor
        //that calls the directive
        public static List<BlackfinIds> blackfinIds = new List<BlackfinIds>()
        {
            new BlackfinIds() { identify = 0, dataType = Flash_Data_Types.STRING, name = "General.Name" },
            new BlackfinIds() { identify = 1, dataType = Flash_Data_Types.SHORT, name = "General.CommsID" },
            new BlackfinIds() { identify = 2, dataType = Flash_Data_Types.STRING, name = "General.DeviceID" },
            new BlackfinIds() { identify = 3, dataType = Flash_Data_Types.STRING, name = "General.SiteName" },
            new BlackfinIds() { identify = 4, dataType = Flash_Data_Types.STRING, name = "General.SiteID" },
            new BlackfinIds() { identify = 5, dataType = Flash_Data_Types.STRING, name = "General.LocaleDescription" },
            new BlackfinIds() { identify = 15, dataType = Flash_Data_Types.STRING, name = "General.UserString" },
            new BlackfinIds() { identify = 14, dataType = Flash_Data_Types.SHORT, name = "General.TimeZone" },
            new BlackfinIds() { identify = 6, dataType = Flash_Data_Types.LONG, name = "General.SerialNumber" },
            new BlackfinIds() { identify = 7, dataType = Flash_Data_Types.SHORT, name = "General.HardwareDisable" },
            new BlackfinIds() { identify = 8, dataType = Flash_Data_Types.SHORT, name = "General.CommsTestMode" },
            new BlackfinIds() { identify = 9, dataType = Flash_Data_Types.FLOAT, name = "General.MaxVoltage" },
            new BlackfinIds() { identify = 10, dataType = Flash_Data_Types.BYTE, name = "General.AllowedBackboard" },
            new BlackfinIds() { identify = 11, dataType = Flash_Data_Types.SHORT, name = "General.ApplicationVariant" },
            new BlackfinIds() { identify = 12, dataType = Flash_Data_Types.SHORT, name = "General.HeartbeatSignal" },
            new BlackfinIds() { identify = 13, dataType = Flash_Data_Types.STRING, name = "General.ProductID" },
            new BlackfinIds() { identify = 14, dataType = Flash_Data_Types.SHORT, name = "General.TimeZone" },
            new BlackfinIds() { identify = 15, dataType = Flash_Data_Types.STRING, name = "General.UserString" },
            new BlackfinIds() { identify = 16, dataType = Flash_Data_Types.BYTE, name = "General.AlgorithmLevel" },
            new BlackfinIds() { identify = 17, dataType = Flash_Data_Types.STRING, name = "General.BootSelect" },
            new BlackfinIds() { identify = 18, dataType = Flash_Data_Types.SHORT, name = "General.AccelerometerCalibration" },


            new BlackfinIds() { identify = 1024, dataType = Flash_Data_Types.BYTE, name = "Array.OpMode" },
            new BlackfinIds() { identify = 1025, dataType = Flash_Data_Types.BYTE, name = "Array.AOMEnable" },
            new BlackfinIds() { identify = 1026, dataType = Flash_Data_Types.BYTE, name = "Array.LiveDOCCtrl" },
            new BlackfinIds() { identify = 1027, dataType = Flash_Data_Types.BYTE, name = "Array.DOCShift" },
            new BlackfinIds() { identify = 1028, dataType = Flash_Data_Types.BYTE, name = "Array.FakeMode" },
            new BlackfinIds() { identify = 1029, dataType = Flash_Data_Types.BYTE, name = "Array.DisableProc" },
            new BlackfinIds() { identify = 1030, dataType = Flash_Data_Types.BYTE, name = "Array.StaticPBias" },


            new BlackfinIds() { identify = 2048, dataType = Flash_Data_Types.BYTE, name = "Uart.Uart0Speed" },
            new BlackfinIds() { identify = 2049, dataType = Flash_Data_Types.BYTE, name = "Uart.Uart1Speed" },
            new BlackfinIds() { identify = 2050, dataType = Flash_Data_Types.BYTE, name = "Uart.FormatFlag" },
            new BlackfinIds() { identify = 2051, dataType = Flash_Data_Types.BYTE, name = "Uart.Uart1ExtensionModule" },


            new BlackfinIds() { identify = 3072, dataType = Flash_Data_Types.SHORT, name = "CAN0.Speed" },
            new BlackfinIds() { identify = 3073, dataType = Flash_Data_Types.SHORT, name = "CAN0.TestMode" },
            new BlackfinIds() { identify = 3074, dataType = Flash_Data_Types.SHORT, name = "CAN0.BiasFactor" },
            new BlackfinIds() { identify = 3075, dataType = Flash_Data_Types.SHORT, name = "CAN0.Params" },


            new BlackfinIds() { identify = 4096, dataType = Flash_Data_Types.SHORT, name = "CAN1.Speed" },
            new BlackfinIds() { identify = 4097, dataType = Flash_Data_Types.SHORT, name = "CAN1.TestMode" },
            new BlackfinIds() { identify = 4098, dataType = Flash_Data_Types.SHORT, name = "CAN1.BiasFactor" },


            new BlackfinIds() { identify = 5120, dataType = Flash_Data_Types.BYTE, name = "Tracker.PeakOnly" },
            new BlackfinIds() { identify = 5121, dataType = Flash_Data_Types.BYTE, name = "Tracker.PosOnly" },
            new BlackfinIds() { identify = 5122, dataType = Flash_Data_Types.BYTE, name = "Tracker.MotionVal" },


            new BlackfinIds() { identify = 6144, dataType = Flash_Data_Types.SHORT, name = "ReTracker.Height" },
            new BlackfinIds() { identify = 6145, dataType = Flash_Data_Types.SHORT, name = "ReTracker.X" },
            new BlackfinIds() { identify = 6146, dataType = Flash_Data_Types.SHORT, name = "ReTracker.Y" },
            new BlackfinIds() { identify = 6147, dataType = Flash_Data_Types.BYTE, name = "ReTracker.Lens" },
            new BlackfinIds() { identify = 6148, dataType = Flash_Data_Types.FLOAT, name = "ReTracker.Spread" },
            new BlackfinIds() { identify = 6149, dataType = Flash_Data_Types.BYTE, name = "ReTracker.NodeList" },
            new BlackfinIds() { identify = 6150, dataType = Flash_Data_Types.BYTE, name = "ReTracker.DetectFlag" },
            new BlackfinIds() { identify = 6151, dataType = Flash_Data_Types.BYTE, name = "ReTracker.CoupleDetect" },
            new BlackfinIds() { identify = 6152, dataType = Flash_Data_Types.FLOAT, name = "ReTracker.CoupleSize" },
            new BlackfinIds() { identify = 6153, dataType = Flash_Data_Types.SHORT, name = "ReTracker.DiscPresent" },


            new BlackfinIds() { identify = 7168, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef0" },
            new BlackfinIds() { identify = 7169, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef1" },
            new BlackfinIds() { identify = 7170, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef2" },
            new BlackfinIds() { identify = 7171, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef3" },
            new BlackfinIds() { identify = 7172, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef4" },
            new BlackfinIds() { identify = 7173, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef5" },
            new BlackfinIds() { identify = 7174, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef6" },
            new BlackfinIds() { identify = 7175, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef7" },
            new BlackfinIds() { identify = 7176, dataType = Flash_Data_Types.LONG, name = "Counter.LogPeriod" },
            new BlackfinIds() { identify = 7177, dataType = Flash_Data_Types.SHORT, name = "Counter.OpMode" },


            new BlackfinIds() { identify = 7184, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef00" },
            new BlackfinIds() { identify = 7185, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef01" },
            new BlackfinIds() { identify = 7186, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef02" },
            new BlackfinIds() { identify = 7187, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef03" },
            new BlackfinIds() { identify = 7188, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef04" },
            new BlackfinIds() { identify = 7189, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef05" },
            new BlackfinIds() { identify = 7190, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef06" },
            new BlackfinIds() { identify = 7191, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef07" },
            new BlackfinIds() { identify = 7192, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef08" },
            new BlackfinIds() { identify = 7193, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef09" },
            new BlackfinIds() { identify = 7194, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef10" },
            new BlackfinIds() { identify = 7195, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef11" },
            new BlackfinIds() { identify = 7196, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef12" },
            new BlackfinIds() { identify = 7197, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef13" },
            new BlackfinIds() { identify = 7198, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef14" },
            new BlackfinIds() { identify = 7199, dataType = Flash_Data_Types.SHORT, name = "Counter.Linedef15" },


            new BlackfinIds() { identify = 7424, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr00" },
            new BlackfinIds() { identify = 7425, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr01" },
            new BlackfinIds() { identify = 7426, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr02" },
            new BlackfinIds() { identify = 7427, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr03" },
            new BlackfinIds() { identify = 7428, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr04" },
            new BlackfinIds() { identify = 7429, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr05" },
            new BlackfinIds() { identify = 7430, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr06" },
            new BlackfinIds() { identify = 7431, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr07" },
            new BlackfinIds() { identify = 7432, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr08" },
            new BlackfinIds() { identify = 7433, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr09" },
            new BlackfinIds() { identify = 7434, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr10" },
            new BlackfinIds() { identify = 7435, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr11" },
            new BlackfinIds() { identify = 7436, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr12" },
            new BlackfinIds() { identify = 7437, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr13" },
            new BlackfinIds() { identify = 7438, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr14" },
            new BlackfinIds() { identify = 7439, dataType = Flash_Data_Types.STRING, name = "Counter.Linestr15" },


            new BlackfinIds() { identify = 7680, dataType = Flash_Data_Types.BYTE, name = "Counter.Status" },


            new BlackfinIds() { identify = 7696, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule00" },
            new BlackfinIds() { identify = 7697, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule01" },
            new BlackfinIds() { identify = 7698, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule02" },
            new BlackfinIds() { identify = 7699, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule03" },
            new BlackfinIds() { identify = 7700, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule04" },
            new BlackfinIds() { identify = 7701, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule05" },
            new BlackfinIds() { identify = 7702, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule06" },
            new BlackfinIds() { identify = 7703, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule07" },
            new BlackfinIds() { identify = 7704, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule08" },
            new BlackfinIds() { identify = 7705, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule09" },
            new BlackfinIds() { identify = 7706, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule10" },
            new BlackfinIds() { identify = 7707, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule11" },
            new BlackfinIds() { identify = 7708, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule12" },
            new BlackfinIds() { identify = 7709, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule13" },
            new BlackfinIds() { identify = 7710, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule14" },
            new BlackfinIds() { identify = 7711, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule15" },
            new BlackfinIds() { identify = 7712, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule16" },
            new BlackfinIds() { identify = 7713, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule17" },
            new BlackfinIds() { identify = 7714, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule18" },
            new BlackfinIds() { identify = 7715, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule19" },
            new BlackfinIds() { identify = 7716, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule20" },
            new BlackfinIds() { identify = 7717, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule21" },
            new BlackfinIds() { identify = 7718, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule22" },
            new BlackfinIds() { identify = 7719, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule23" },
            new BlackfinIds() { identify = 7720, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule24" },
            new BlackfinIds() { identify = 7721, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule25" },
            new BlackfinIds() { identify = 7722, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule26" },
            new BlackfinIds() { identify = 7723, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule27" },
            new BlackfinIds() { identify = 7724, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule28" },
            new BlackfinIds() { identify = 7725, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule29" },
            new BlackfinIds() { identify = 7726, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule30" },
            new BlackfinIds() { identify = 7727, dataType = Flash_Data_Types.STRING, name = "Counter.CounterRule31" },


            new BlackfinIds() { identify = 8192, dataType = Flash_Data_Types.SHORT, name = "Snaky.TillList" },
            new BlackfinIds() { identify = 8193, dataType = Flash_Data_Types.SHORT, name = "Snaky.ExclusionList" },
            new BlackfinIds() { identify = 8194, dataType = Flash_Data_Types.SHORT, name = "Snaky.QueuePoints" },
            new BlackfinIds() { identify = 8195, dataType = Flash_Data_Types.SHORT, name = "Snaky.Params" },


            new BlackfinIds() { identify = 9216, dataType = Flash_Data_Types.BYTE, name = "Q1.PriorType" },
            new BlackfinIds() { identify = 9217, dataType = Flash_Data_Types.SHORT, name = "Q1.IDs" },
            new BlackfinIds() { identify = 9218, dataType = Flash_Data_Types.FLOAT, name = "Q1.YOffset" },
            new BlackfinIds() { identify = 9219, dataType = Flash_Data_Types.FLOAT, name = "Q1.LeftCheckoutOffset" },
            new BlackfinIds() { identify = 9220, dataType = Flash_Data_Types.FLOAT, name = "Q1.RightCheckoutOffset" },
            new BlackfinIds() { identify = 9221, dataType = Flash_Data_Types.FLOAT, name = "Q1.XSplit" },
            new BlackfinIds() { identify = 9222, dataType = Flash_Data_Types.FLOAT, name = "Q1.LeftIgnore" },
            new BlackfinIds() { identify = 9223, dataType = Flash_Data_Types.FLOAT, name = "Q1.RightIgnore" },
            new BlackfinIds() { identify = 9224, dataType = Flash_Data_Types.SHORT, name = "Q1.Till1QPos" },
            new BlackfinIds() { identify = 9225, dataType = Flash_Data_Types.SHORT, name = "Q1.Till2QPos" },


            new BlackfinIds() { identify = 10240, dataType = Flash_Data_Types.SHORT, name = "Q2.QueueAreaWidth" },
            new BlackfinIds() { identify = 10241, dataType = Flash_Data_Types.SHORT, name = "Q2.QueueAreaWidth2" },
            new BlackfinIds() { identify = 10242, dataType = Flash_Data_Types.SHORT, name = "Q2.CheckoutWidth_Left" },
            new BlackfinIds() { identify = 10243, dataType = Flash_Data_Types.SHORT, name = "Q2.CheckoutWith_Right" },
            new BlackfinIds() { identify = 10244, dataType = Flash_Data_Types.SHORT, name = "Q2.DistanceToAisle" },
            new BlackfinIds() { identify = 10245, dataType = Flash_Data_Types.SHORT, name = "Q2.RightCheckoutOffsetY" },
            new BlackfinIds() { identify = 10246, dataType = Flash_Data_Types.SHORT, name = "Q2.PaypointData" },
            new BlackfinIds() { identify = 10247, dataType = Flash_Data_Types.BYTE, name = "Q2.UnitType" },
            new BlackfinIds() { identify = 10248, dataType = Flash_Data_Types.BYTE, name = "Q2.PriorAssumptions" },
            new BlackfinIds() { identify = 10249, dataType = Flash_Data_Types.FLOAT, name = "Q2.HeuristicCoeffs" },
            new BlackfinIds() { identify = 10250, dataType = Flash_Data_Types.SHORT, name = "Q2.ZombieDist" },
            new BlackfinIds() { identify = 10251, dataType = Flash_Data_Types.SHORT, name = "Q2.ZombieLife" },
            new BlackfinIds() { identify = 10252, dataType = Flash_Data_Types.BYTE, name = "Q2.ArrivalJoinTime" },
            new BlackfinIds() { identify = 10253, dataType = Flash_Data_Types.SHORT, name = "Q2.HeuristicAssTime" },
            new BlackfinIds() { identify = 10254, dataType = Flash_Data_Types.SHORT, name = "Q2.HeuristicBackTol" },
            new BlackfinIds() { identify = 10255, dataType = Flash_Data_Types.FLOAT, name = "Q2.HeuristicQDelta" },
            new BlackfinIds() { identify = 10256, dataType = Flash_Data_Types.BYTE, name = "Q2.AdjustInlineQueueline" },
            new BlackfinIds() { identify = 10257, dataType = Flash_Data_Types.SHORT, name = "Q2.AddPeriodicHeuristics" },
            new BlackfinIds() { identify = 10258, dataType = Flash_Data_Types.LONG, name = "Q2.StreamOutput" },
            new BlackfinIds() { identify = 10260, dataType = Flash_Data_Types.FLOAT, name = "Q2.QueueVelocityMin" },
            new BlackfinIds() { identify = 10259, dataType = Flash_Data_Types.FLOAT, name = "Q2.QueueVelocityMax" },
            new BlackfinIds() { identify = 10261, dataType = Flash_Data_Types.BYTE, name = "Q2.UseSCOEpos" },
            new BlackfinIds() { identify = 10262, dataType = Flash_Data_Types.SHORT, name = "Q2.ArriveOnDeathTime" },
            new BlackfinIds() { identify = 10263, dataType = Flash_Data_Types.SHORT, name = "Q2.MinLifeToZombify" },
            new BlackfinIds() { identify = 10264, dataType = Flash_Data_Types.SHORT, name = "Q2.ArrMinTimeBetweenSpawn" },
            new BlackfinIds() { identify = 10265, dataType = Flash_Data_Types.LONG, name = "Q2.ArrMinDistBetweenSpawnSQ" },
            new BlackfinIds() { identify = 10266, dataType = Flash_Data_Types.LONG, name = "Q2.MaxDistFromQueueSQ" },
            new BlackfinIds() { identify = 10267, dataType = Flash_Data_Types.LONG, name = "Q2.EdgeDistSQ" },
            new BlackfinIds() { identify = 10268, dataType = Flash_Data_Types.SHORT, name = "Q2.HeuristicHistoryDistance" },
            new BlackfinIds() { identify = 10269, dataType = Flash_Data_Types.SHORT, name = "Q2.HeuristicHistoryTime" },
            new BlackfinIds() { identify = 10270, dataType = Flash_Data_Types.BYTE, name = "Q2.AdvMode" },
            new BlackfinIds() { identify = 10271, dataType = Flash_Data_Types.SHORT, name = "Q2.AdvPaypoints" },
            new BlackfinIds() { identify = 10272, dataType = Flash_Data_Types.SHORT, name = "Q2.AdvQueueLines" },
            new BlackfinIds() { identify = 10273, dataType = Flash_Data_Types.SHORT, name = "Q2.AdvZones" },
            new BlackfinIds() { identify = 10274, dataType = Flash_Data_Types.SHORT, name = "Q2.HeuristicHistFirstLink" },
            new BlackfinIds() { identify = 10275, dataType = Flash_Data_Types.SHORT, name = "Q2.PathGenSimilarityThresh" },
            new BlackfinIds() { identify = 10276, dataType = Flash_Data_Types.BYTE, name = "Q2.CommsLevel" },
            new BlackfinIds() { identify = 10277, dataType = Flash_Data_Types.BYTE, name = "Q2.HeuristicQHeadAttach" },
            new BlackfinIds() { identify = 10278, dataType = Flash_Data_Types.FLOAT, name = "Q2.HMMInit" },
            new BlackfinIds() { identify = 10279, dataType = Flash_Data_Types.FLOAT, name = "Q2.HMMObs" },
            new BlackfinIds() { identify = 10280, dataType = Flash_Data_Types.FLOAT, name = "Q2.HMMTrans" },
            new BlackfinIds() { identify = 10281, dataType = Flash_Data_Types.BYTE, name = "Q2.PathMapFilter" },
            new BlackfinIds() { identify = 10282, dataType = Flash_Data_Types.SHORT, name = "Q2.LoiteringMaxMatchDistance" },
            new BlackfinIds() { identify = 10283, dataType = Flash_Data_Types.SHORT, name = "Q2.LoiteringZombiesTooCloseDistance" },
            new BlackfinIds() { identify = 10284, dataType = Flash_Data_Types.SHORT, name = "Q2.LoiteringZombiesTooCloseTime" },
            new BlackfinIds() { identify = 10285, dataType = Flash_Data_Types.SHORT, name = "Q2.LoiteringShoppingUnitDistance" },
            new BlackfinIds() { identify = 10286, dataType = Flash_Data_Types.BYTE, name = "Q2.AssocWithClosedQueue" },


            new BlackfinIds() { identify = 11264, dataType = Flash_Data_Types.BYTE, name = "Relay1.Polarity" },
            new BlackfinIds() { identify = 11265, dataType = Flash_Data_Types.SHORT, name = "Relay1.CountlinePulseWidths" },
            new BlackfinIds() { identify = 11266, dataType = Flash_Data_Types.SHORT, name = "Relay1.HeartbeatPeriod" },
            new BlackfinIds() { identify = 11267, dataType = Flash_Data_Types.SHORT, name = "Relay1.HeartbeatPulseWidth" },


            new BlackfinIds() { identify = 11268, dataType = Flash_Data_Types.BYTE, name = "Relay2.Polarity" },
            new BlackfinIds() { identify = 11269, dataType = Flash_Data_Types.SHORT, name = "Relay2.CountlinePulseWidths" },
            new BlackfinIds() { identify = 11270, dataType = Flash_Data_Types.SHORT, name = "Relay2.HeartbeatPeriod" },
            new BlackfinIds() { identify = 11271, dataType = Flash_Data_Types.SHORT, name = "Relay2.HeartbeatPulseWidth" },


            new BlackfinIds() { identify = 11280, dataType = Flash_Data_Types.SHORT, name = "Relay.Relay0" },
            new BlackfinIds() { identify = 11281, dataType = Flash_Data_Types.SHORT, name = "Relay.Relay1" },
            new BlackfinIds() { identify = 11282, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay0" },
            new BlackfinIds() { identify = 11283, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay1" },
            new BlackfinIds() { identify = 11284, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay2" },
            new BlackfinIds() { identify = 11285, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay3" },
            new BlackfinIds() { identify = 11286, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay4" },
            new BlackfinIds() { identify = 11287, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay5" },
            new BlackfinIds() { identify = 11288, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay6" },
            new BlackfinIds() { identify = 11289, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay7" },
            new BlackfinIds() { identify = 11290, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay8" },
            new BlackfinIds() { identify = 11291, dataType = Flash_Data_Types.SHORT, name = "Relay.CANIO.Relay9" },
            new BlackfinIds() { identify = 11292, dataType = Flash_Data_Types.SHORT, name = "Relay.FET0" },
            new BlackfinIds() { identify = 11293, dataType = Flash_Data_Types.SHORT, name = "Relay.FET1" },


            new BlackfinIds() { identify = 12291, dataType = Flash_Data_Types.SHORT, name = "Video.CaptureMask" },
            new BlackfinIds() { identify = 12292, dataType = Flash_Data_Types.SHORT, name = "Video.Blanking" },
            new BlackfinIds() { identify = 12289, dataType = Flash_Data_Types.SHORT, name = "Video.Width" },
            new BlackfinIds() { identify = 12290, dataType = Flash_Data_Types.SHORT, name = "Video.AOI" },
            new BlackfinIds() { identify = 12288, dataType = Flash_Data_Types.BYTE, name = "Video.Quality" },
            new BlackfinIds() { identify = 12296, dataType = Flash_Data_Types.BYTE, name = "Video.MasterID" },
            new BlackfinIds() { identify = 12297, dataType = Flash_Data_Types.BYTE, name = "Video.TestMode" },
            new BlackfinIds() { identify = 12298, dataType = Flash_Data_Types.SHORT, name = "Video.CalibrationParameters" },
            new BlackfinIds() { identify = 12299, dataType = Flash_Data_Types.SHORT, name = "Video.FPS" },
            new BlackfinIds() { identify = 12300, dataType = Flash_Data_Types.SHORT, name = "Video.DVRFPS" },
            new BlackfinIds() { identify = 12301, dataType = Flash_Data_Types.SHORT, name = "Video.CaptureMode" },


            new BlackfinIds() { identify = 13312, dataType = Flash_Data_Types.SHORT, name = "Coldfire.Flags" },
            new BlackfinIds() { identify = 13313, dataType = Flash_Data_Types.SHORT, name = "Coldfire.Watchdog" },


            new BlackfinIds() { identify = 14336, dataType = Flash_Data_Types.BYTE, name = "CANIO.ID" },
            new BlackfinIds() { identify = 14337, dataType = Flash_Data_Types.BYTE, name = "CANIO.Config" },
            new BlackfinIds() { identify = 14338, dataType = Flash_Data_Types.SHORT, name = "CANIO.PWGATE" },
            new BlackfinIds() { identify = 14339, dataType = Flash_Data_Types.SHORT, name = "CANIO.Debug" },


            new BlackfinIds() { identify = 15360, dataType = Flash_Data_Types.BYTE, name = "IP.MACAddress" },
            new BlackfinIds() { identify = 15361, dataType = Flash_Data_Types.STRING, name = "IP.IPAddress" },
            new BlackfinIds() { identify = 15362, dataType = Flash_Data_Types.STRING, name = "IP.SubnetMask" },
            new BlackfinIds() { identify = 15363, dataType = Flash_Data_Types.STRING, name = "IP.Gateway" },
            new BlackfinIds() { identify = 15364, dataType = Flash_Data_Types.STRING, name = "IP.DNS1" },
            new BlackfinIds() { identify = 15365, dataType = Flash_Data_Types.STRING, name = "IP.DNS2" },
            new BlackfinIds() { identify = 15366, dataType = Flash_Data_Types.STRING, name = "IP.DNS3" },
            new BlackfinIds() { identify = 15367, dataType = Flash_Data_Types.BYTE, name = "IP.DHCPEnabled" },
            new BlackfinIds() { identify = 15368, dataType = Flash_Data_Types.STRING, name = "IP.Hostname" },
            new BlackfinIds() { identify = 15369, dataType = Flash_Data_Types.SHORT, name = "IP.MTU" },
            new BlackfinIds() { identify = 15370, dataType = Flash_Data_Types.BYTE, name = "IP.BaudRate" },
            new BlackfinIds() { identify = 15371, dataType = Flash_Data_Types.STRING, name = "IP.NTP" },


            new BlackfinIds() { identify = 16384, dataType = Flash_Data_Types.STRING, name = "ClientConnection.Address" },
            new BlackfinIds() { identify = 16385, dataType = Flash_Data_Types.SHORT, name = "ClientConnection.Port" },
            new BlackfinIds() { identify = 16386, dataType = Flash_Data_Types.SHORT, name = "ClientConnection.Interval" },
            new BlackfinIds() { identify = 16387, dataType = Flash_Data_Types.LONG, name = "ClientConnection.Schedule" },
            new BlackfinIds() { identify = 16388, dataType = Flash_Data_Types.BYTE, name = "ClientConnection.Timeout" },
            new BlackfinIds() { identify = 16389, dataType = Flash_Data_Types.BYTE, name = "ClientConnection.Enable" },


            new BlackfinIds() { identify = 17408, dataType = Flash_Data_Types.LONG, name = "BF518_General.Debug" },
            new BlackfinIds() { identify = 17409, dataType = Flash_Data_Types.LONG, name = "BF518_General.Services" },
            new BlackfinIds() { identify = 17536, dataType = Flash_Data_Types.STRING, name = "BF518_General.AdminPassword" },
            new BlackfinIds() { identify = 17537, dataType = Flash_Data_Types.STRING, name = "BF518_General.UserPassword" },
            new BlackfinIds() { identify = 17538, dataType = Flash_Data_Types.SHORT, name = "BF518_General.HttpsMode" },
            

            new BlackfinIds() { identify = 18432, dataType = Flash_Data_Types.SHORT, name = "Bluetooth.ScriptMode" },
            new BlackfinIds() { identify = 18433, dataType = Flash_Data_Types.LONG, name = "Bluetooth.SPPTimeout" },
            new BlackfinIds() { identify = 18434, dataType = Flash_Data_Types.SHORT, name = "Bluetooth.BeaconConfig" },
            new BlackfinIds() { identify = 18435, dataType = Flash_Data_Types.BYTE, name = "Bluetooth.DebugLevel" },
            new BlackfinIds() { identify = 18436, dataType = Flash_Data_Types.BYTE, name = "Bluetooth.BeaconCalibration" },
        };


        /// <summary>
        /// Backing store for FlashEntries. It is set at declaration, and field initialisers run
        /// before any constructor body, so the parsing constructor can append to it straight away.
        /// Entries keep insertion order: first the records in the order they appeared in a parsed
        /// buffer, then any later additions.
        /// </summary>
        private ObservableCollection<BlackfinFlashEntry> m_flashEntries = new ObservableCollection<BlackfinFlashEntry> { };
        /// <summary>
        /// Returns the live collection, not a copy. Anything a caller adds, removes or clears
        /// through this property changes the table itself and raises CollectionChanged for its
        /// subscribers.
        /// </summary>
        public ObservableCollection<BlackfinFlashEntry> FlashEntries { get { return m_flashEntries; } }

        /// <summary>
        /// Creates an empty table. Entries are then added one at a time with AddEntry or
        /// UpdateEntry.
        /// </summary>
        public BlackfinFlashTable()
        {
        }

        /// <summary>
        /// Parses a packed buffer of records. Each record is a 2-byte key, a 2-byte payload length,
        /// then that many payload bytes, and BinaryReader reads both header fields as
        /// little-endian. A null buffer throws before the try block is reached, because data.Length
        /// is read first. Any exception inside the loop ends parsing quietly, and the entries read
        /// before it stay in the table.
        /// </summary>
        internal BlackfinFlashTable(byte[] data )
        {
            // Counts down the bytes not yet consumed. It is reduced by arithmetic on each record's
            // declared size, not by asking the stream. Example: a 9-byte buffer holding key 1,
            // size 3 and 3 payload bytes starts at 9 and drops to 9 - 4 - 3 = 2 after that record,
            // so the loop ends.
            int bytesleft = data.Length;
            // The MemoryStream wraps the caller's array, and the reader walks it once from front
            // to back.
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            // Any exception thrown while reading or adding entries is caught and discarded. The
            // constructor still returns normally, with whatever records were added before the
            // failure.
            try
            {
                // Needs at least five unread bytes: the 4-byte header plus one payload byte.
                // Between one and four trailing bytes are left unread. A final record with a zero
                // length is only 4 bytes long, so it is not read either, although zero-length
                // records earlier in the buffer are.
                while (bytesleft >= 5)     // one full set of info at least
                {
                    // The key is read as a signed 16-bit value and cast back to ushort, which
                    // keeps the bit pattern in the default unchecked context. For example, the
                    // bytes 00 80 read as -32768 and come back as 32768.
                    ushort key = (ushort)reader.ReadInt16();
                    // The payload length gets the same cast, so lengths from 0 to 65535 are
                    // possible. The value is stored on the entry as KeySize.
                    ushort key_size = (ushort)reader.ReadInt16();
                    // Each record gets a fresh array, so one record's payload is never shared with
                    // another. A length of 0 gives an empty array and an entry with no data bytes.
                    byte[] keydata = new byte[key_size];
                    // If the declared length runs past the end of the buffer, Read fills only the
                    // bytes that exist and the rest of keydata stays zero. The countdown below
                    // then goes negative, so this is the last record added.
                    reader.Read(keydata, 0, key_size);
                    
                    // Uses AddEntry, not UpdateEntry, so a key that appears twice in the buffer
                    // yields two entries. FindFlashEntry and UpdateEntry will later see only the
                    // first of them. AddEntry copies keydata again before storing it.
                    AddEntry(key, key_size, keydata);
                    // Subtracts the 4 header bytes and the declared payload length, not the number
                    // of bytes Read actually returned.
                    bytesleft = bytesleft - 4 - key_size;
                }
            }
            catch (Exception) { }

        }


        /// <summary>
        /// Looks up a key in the static catalogue and returns its definition, pairing the numeric
        /// id with a data type and a dotted name. It returns null when the key is not listed. The
        /// scan runs over the whole list in order and stops at the first match; the list is not
        /// sorted by id, so a miss always costs a full pass.
        /// </summary>
        internal static BlackfinIds? GetKeyDefinition(ushort key)
        {
            // Iterates the shared static list directly. Because the list is public and mutable,
            // any change made to it at run time is seen by later lookups.
            foreach (BlackfinIds ids in blackfinIds)
            {
                // Compares only the numeric id; the data type and name play no part in the match.
                if (ids.identify == key)
                    return ids;
            }
            // Null means the key has no catalogue definition. Entries with such keys can still be
            // held in a table, because neither AddEntry overload nor UpdateEntry consults the
            // catalogue.
            return null;
        }

        public void ClearTable()
        {
            // The Count check skips Clear on an empty collection. ObservableCollection.Clear
            // raises Reset, Count and indexer notifications even when there is nothing to remove,
            // so with this check subscribers hear of a clear only when entries were actually
            // dropped.
            if (FlashEntries.Count > 0)
                FlashEntries.Clear();
        }

        /// <summary>
        /// Returns the first entry whose KeyID equals the key, or null if none does. The scan is
        /// linear in insertion order. AddEntry allows duplicate keys, so any later entries with the
        /// same key are never returned here.
        /// </summary>
        public BlackfinFlashEntry FindFlashEntry(ushort key)
        {
            // Reads the backing field directly; the FlashEntries property exposes the same
            // collection.
            foreach (BlackfinFlashEntry fe in m_flashEntries)
            {
                // Matches on KeyID alone; KeySize and Data are ignored.
                if (fe.KeyID == key)
                    return fe;
            }
            // A null result is what makes UpdateEntry append a new entry instead of changing an
            // existing one.
            return null;
        }

        /// <summary>
        /// Appends an entry that carries only a key; KeySize and Data keep whatever
        /// BlackfinFlashEntry's constructor gives them. No duplicate check is made, so calling this
        /// twice with the same key adds two entries.
        /// </summary>
        public BlackfinFlashEntry AddEntry(ushort key)
        {

            BlackfinFlashEntry fe = new BlackfinFlashEntry();
            fe.KeyID = key;
            // Adding to the ObservableCollection raises CollectionChanged at once. Bound views
            // therefore see the entry before the caller fills in the returned object.
            m_flashEntries.Add(fe);
            // The returned reference is the stored entry itself, so later changes the caller makes
            // through it change the table's contents.
            return fe;
        }

        /// <summary>
        /// Appends an entry with a key, a size and a copy of the payload. keySize is stored as
        /// given and is not compared with data.Length. Like the one-argument overload, it does not
        /// look for an existing entry with the same key; UpdateEntry is the path that reuses one.
        /// </summary>
        public BlackfinFlashEntry AddEntry(ushort key, ushort keySize, byte[] data)
        {
            BlackfinFlashEntry fe = new BlackfinFlashEntry();
            fe.KeyID = key;
            fe.KeySize = keySize;
            // The payload is copied before the entry joins the collection, so it is complete when
            // CollectionChanged fires. Later writes to the caller's array do not reach the entry.
            // A null data array throws here, and the entry is then never added.
            AssignData(fe, data);

            m_flashEntries.Add(fe);
            return fe;
        }

        /// <summary>
        /// Gives the entry its own copy of the payload. When entry is null nothing is assigned.
        /// Data itself must not be null, since its Length is read inside the guard.
        /// </summary>
        private void AssignData(BlackfinFlashEntry entry, byte[] data)
        {
            if (entry != null)
            {
                // A new array sized to the incoming payload replaces any earlier Data. A shorter
                // update therefore leaves no stale bytes from a longer previous payload, and no
                // other holder of the old array sees the change.
                entry.Data = new byte[data.Length];
                // Copies every element starting at index 0; an empty payload leaves an empty Data
                // array.
                data.CopyTo(entry.Data, 0);
            }

        }

        /// <summary>
        /// Inserts or refreshes the entry for a key. If no entry has that key, a new one is
        /// appended. Otherwise the first entry with that key is rewritten in place, but only when
        /// AreEntriesTheSame returns false. An in-place rewrite raises no CollectionChanged,
        /// because the collection's membership does not change; only the add path notifies
        /// subscribers.
        /// </summary>
        public void UpdateEntry(ushort key, ushort keySize, byte[] data)
        {
            BlackfinFlashEntry fe = null;
            // FindFlashEntry returns the first match, so if earlier AddEntry calls created
            // duplicates, only the first copy is ever updated.
            fe = FindFlashEntry(key);
            // For a missing key, control falls through to AddEntry, which appends a new entry
            // holding a copy of data.
            if (fe == null)
                AddEntry(key, keySize, data);
            else
            {
                // AreEntriesTheSame receives the incoming key, size and payload. When it returns
                // true nothing is written; when it returns false, the key, size and data are all
                // overwritten.
                if (!fe.AreEntriesTheSame(key, keySize, data))
                {
                    fe.KeyID = key;
                    // KeySize is overwritten as given, again without comparing it with
                    // data.Length.
                    fe.KeySize = keySize;
                    // AssignData replaces Data with a fresh array copied from the new payload, so
                    // the entry never shares the caller's array.
                    AssignData(fe, data);
                }

            }
        }

    }
}
