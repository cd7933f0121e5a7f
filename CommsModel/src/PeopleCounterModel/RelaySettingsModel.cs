/*
 * Holds one relay's settings, plus static range checks for the heartbeat pulse width and period;
 * the properties themselves store any value without checking it.
 */
using System;
using UniversalModel;

namespace PeopleCounterModel
{
    internal class RelaySettingsModel
    {
        /// <summary>
        /// These bounds are mutable static fields, so changing one alters the result of every later
        /// validation call.
        /// </summary>
        public static UInt16 HeartbeatPulseWidthMin = 10;
        public static UInt16 HeartbeatPulseWidthMax = 1000;
        public static UInt16 HeartbeatPeriodMin = 10;
        public static UInt16 HeartbeatPeriodMax = 600;

        public AvailableRelay RelayIndex { get; set; }
        public UInt16 RelayFlashID { get; set; }
        public Boolean Polarity { get; set; }
        public Boolean HeartbeatEnabled { get; set; }
        public UInt16 HeartbeatPulseWidth { get; set; }
        public UInt16 HeartbeatPeriod { get; set; }
        public Boolean Enabled { get; set; }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            // Falls back to an empty string when no relay index is set.
            if (RelayIndex != null)
                return RelayIndex.ToString();
            else
                return String.Empty;
        }
        public static Boolean ValidateHeartbeatPulseWidth(UInt16 valIn)
        {
            // Inclusive on both ends: 10 and 1000 pass, 9 and 1001 fail.
            if (valIn >= HeartbeatPulseWidthMin && valIn <= HeartbeatPulseWidthMax)
                return true;
            else
                return false;
        }
        public static Boolean ValidateHeartbeatPeriod(UInt16 valIn)
        {
            // Same inclusive check against 10 and 600, so 600 passes and 601 fails.
            if (valIn >= HeartbeatPeriodMin && valIn <= HeartbeatPeriodMax)
                return true;
            else
                return false;
        }
    }
}
