using System;
namespace UniversalModel
{
    internal static class BuildVersionValidator
    {
        // This version represents the minimum level of software.
        public static ushort MinBuildVersion = 0xED; // Pass and record status, Watchdog and rebooting 
        public static ushort MinCANIOBuildVersion = 0x04; // Initial CAN I/O support

        // These are the 'major' version numbers
        // Don't ever update/change these numbers ... not unless you know what you are doing
        public static ushort MajorPeopleCounterBuildVersion = 0x2A; // People Counter version number
        public static ushort MajorValCamBuildVersion = 0x2F; // Validation Camera version number
        public static ushort MajorCANIOBuildVersion = 0x31; // CAN I / O version number
        public static ushort MajorQueueMonitorBuildVersion = 0x2D; // Queue Monitor version number
        public static ushort MajorSnakyQueueBuildVersion = 0x2C; // Snaky Queue version number
        public static ushort MajorSDIGatewayBuildVersion = 0x2E; // SDI Gateway version number

        public static ushort TimeZoneSupportMinBuildVersion = 0x017A;
        public const ushort CroppingMinBuildVersion = 0x01A5;
        public static ushort CANIOSupportMinBuildVersion = 0x01C5;
        public static ushort CANIOGatingSupportMinBuildVersion = 0x021B;
        public static ushort GazelleInputFETMinBuildVersion = 0x022E;
        public static ushort MinTamperDetectBuildVersion = 0x0223;
        public static ushort MinMk2DownloadMethodBuildVersion = 0x022E; // Build version where Gazelle and Emerald modules change their flash download methodology to the one Model 2 uses
        public static ushort MinMk2DownloadMethodGazelleIPBuildVersion = 0x0040; // Build version where Gazelle IP modules change their flash download methodology to the one Model 2 uses

        public static bool BuildRevisionGreaterThan(string buildVersion, ushort revision)
        {
            string[] versionParts = buildVersion.Split('.');
            // Only the low 14 bits of the fourth field count as the build, e.g. "x.x.x.16430"
            // gives 16430 & 0x3FFF = 46. The name says greater than, but an equal value also
            // returns true.
            int build = (Int32.Parse(versionParts[3]) & 0x3FFF);

            if (build < revision)
            {
                return false;
            }
            return true;
        }

        // Make sure that the version of the Blackfin is valid and recent enough for the software.
        public static bool VerifyPeopleCounterNetworkUnitVersion(string build, ushort revision)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);
            // The second field is parsed only so that a non-numeric value throws; its value is not
            // used.
            Int32.Parse(versionParts[1]);
            int micro = Int32.Parse(versionParts[2]);
            int thisRevision = Int32.Parse(versionParts[3]);

            thisRevision = thisRevision & 0x3FFF;

            // CAN I/O modules pass before the revision check, so a low revision never fails them
            // here.
            if (IsCANIOModule(build))
            {
                // Pass the test if this is a CAN IO module - we have no minimum revision for that
                // module at this time.
                return true;
            }

            if (thisRevision < revision)
            {
                return false;
            }

            if (major == MajorPeopleCounterBuildVersion)
            {
                // People Counter
                if (((micro < 0) || (micro > 2)) &&
                    ((micro < 6) || (micro > 7)))
                {
                    return false;
                }
                return true;
            }

            if (major == MajorValCamBuildVersion)
            {
                // ValCam
                if (micro < 0)
                {
                    return false;
                }
                return true;
            }

            // Any other major number fails, even when the revision is high enough.
            return false;
        }

        public static bool VerifyQueueMonitorNetworkUnitVersion(string build, ushort revision)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);
            Int32.Parse(versionParts[1]);
            Int32.Parse(versionParts[2]);
            int thisRevision = Int32.Parse(versionParts[3]);

            // Masks off the top two bits in the same way as the other checks, so only bits 0 to 13
            // are compared with the minimum.
            thisRevision = thisRevision & 0x3FFF;

            if (thisRevision < revision)
            {
                return false;
            }

            if (major == MajorQueueMonitorBuildVersion)
            {
                // Queue Monitor
                return true;
            }

            return false;
        }

        public static bool VerifySnakyQueueNetworkUnitVersion(string build, ushort revision)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);
            Int32.Parse(versionParts[1]);
            Int32.Parse(versionParts[2]);
            int thisRevision = Int32.Parse(versionParts[3]);

            thisRevision = thisRevision & 0x3FFF;

            if (thisRevision < revision)
            {
                return false;
            }

            if (major == MajorSnakyQueueBuildVersion)
            {
                // Snaky Queue
                return true;
            }

            return false;
        }

        public static bool VerifySDIGatewayNetworkUnitVersion(string build, ushort revision)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);
            Int32.Parse(versionParts[1]);
            Int32.Parse(versionParts[2]);
            int thisRevision = Int32.Parse(versionParts[3]);

            thisRevision = thisRevision & 0x3FFF;

            if (thisRevision < revision)
            {
                return false;
            }

            if (major == MajorSDIGatewayBuildVersion)
            {
                // SDI Gateway
                return true;
            }

            return false;
        }

        // Make sure that the version of the Blackfin is valid and recent enough for the platform.
        public static bool VerifyPeopleCounterNetworkPlatformVersion(string build)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);
            Int32.Parse(versionParts[1]);
            Int32.Parse(versionParts[2]);
            int thisRevision = Int32.Parse(versionParts[3]);

            thisRevision = thisRevision & 0x3FFF;

            // Major 2 passes whatever its revision is.
            if (major == 0x02)
            {
                // Aptina units are fine
                return true;
            }

            if (IsCANIOModule(build))
            {
                if (thisRevision < MinCANIOBuildVersion)
                {
                    return false;
                }
            }
            else
            {
                if (thisRevision < MinBuildVersion)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsCANIOModule(string build)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);
            
            return (major == MajorCANIOBuildVersion);
        }

        public static bool IsValidationCamera(string build)
        {
            string[] versionParts = build.Split('.');
            int major = Int32.Parse(versionParts[0]);

            return (major == MajorValCamBuildVersion);
        }
    }
}
