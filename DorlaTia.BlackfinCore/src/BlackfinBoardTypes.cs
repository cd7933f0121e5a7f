/*
 * Turns a DSP variant byte and a board byte into a display label. GetBoardString first checks
 * whether the variant equals IPBoardType, which is GAZELLE (5). If it does, the board byte is read
 * as a GazelleBoardBytes value; otherwise it is read as a BoardBytes value. The same board byte
 * can therefore give different labels, and any pair that matches nothing falls through to Unknown.
 */
#region using
#endregion

namespace DorlaTia.BlackfinCore
{
	internal class BlackfinBoardTypes
	{
		/// <summary>
		/// The DSP board type of a unit with an IP board, whose board byte then needs checking
		/// against the IP board itself.
		/// </summary>
		internal const byte IPBoardType = (byte)DSPBoardTypes.GAZELLE;
		/// <summary>
		/// Equals 5, the BoardBytes.IP value, which is also the numeric value of GAZELLE and of
		/// GazelleBoardBytes.IPOnlyMaster.
		/// </summary>
		internal const byte IOBoardByte = (byte)BoardBytes.IP;
		#region Nested type: BoardBytes
		public enum BoardBytes : byte
		{
			CANNode		    = 3,
			IP			    = 5,
			Relay		    = 4,
			StandaloneCANMaster = 2,
			OldCANMaster        = 6,
			CANMaster		    = 7
		}
		#endregion
		#region Nested type: BoardStrings
		internal static class BoardStrings
		{
			internal const string CAN_NODE			    = "CAN Node";
			internal const string IP						= "IP";											
			internal const string RELAY				    = "Relay";
			internal const string CAN_MASTER   		    = "CAN Master";
			internal const string UNKNOWN					= "Unknown";
			internal const string VALCAM					= "ValCam";
			internal const string GAZELLE_IP_UNVERIFIED		= "IP (Unverified)";
			internal const string GAZELLE_COMBINED			= "Video IP Master";
			internal const string GAZELLE_IP_MASTER			= "IP Master";
			internal const string GAZELLE_NODE				= "Node";
			/// <summary>
			/// These two have the same text as RELAY and CAN_MASTER, so Gazelle and other relays
			/// and CAN masters show the same label.
			/// </summary>
			internal const string GAZELLE_RELAY				= "Relay";
			internal const string GAZELLE_CANMASTER			= "CAN Master";

		}
		#endregion
		#region Nested type: DSPBoardTypes
		//DSP Board Types
		public enum DSPBoardTypes : byte
		{
			RELAYCAN = 1,
			CAN = 2,
			DUALCAN_LO = 3,
			IPCAN = 4,
			GAZELLE = 5,
			DUALCAN_HI = 7,
			VALCAM_HI = 253,
			VALCAM_LO = 254
		}
		#endregion
		#region Nested type: GazelleBoardBytes
		/// <summary>
		/// These byte values mean different things than in BoardBytes: 6 is CAN Master here but
		/// OldCANMaster there, and 1 has no BoardBytes entry.
		/// </summary>
		public enum GazelleBoardBytes : byte
		{
			VideoIP			= 0x01,
			Node			= 0x03,
			Relay			= 0x04,
			IPOnlyMaster    = 0x05,
			CANMaster		= 0x06
		}
		#endregion
		#region Methods

		/// <summary>
		/// Board byte meanings depend on the DSP variant. Variant 5 uses the second family of
		/// labels, and unlisted combinations return Unknown.
		/// </summary>
		internal static string GetBoardString(byte dspVariant, byte boardByte)
		{
			// For example, variant 5 with board byte 5 returns IP Master, while variant 4 with
			// board byte 5 returns IP.
			if (dspVariant == IPBoardType)
			{
				if (boardByte == (byte)GazelleBoardBytes.VideoIP)
				{
					return BoardStrings.GAZELLE_COMBINED;
				}
				if (boardByte == (byte)GazelleBoardBytes.IPOnlyMaster)
				{
					return BoardStrings.GAZELLE_IP_MASTER;
				}
				if (boardByte == (byte)GazelleBoardBytes.Node)
				{
					return BoardStrings.GAZELLE_NODE;
				}
				if (boardByte == (byte)GazelleBoardBytes.Relay)
				{
					return BoardStrings.GAZELLE_RELAY;
				}
				if (boardByte == (byte)GazelleBoardBytes.CANMaster)
				{
					return BoardStrings.GAZELLE_CANMASTER;
				}
			}
			else
			{
				if (boardByte == (byte)BoardBytes.CANNode)
				{
					return BoardStrings.CAN_NODE;
				}
				if (boardByte == (byte)BoardBytes.IP)
				{
					return BoardStrings.IP;
				}
				if (boardByte == (byte)BoardBytes.Relay)
				{
					return BoardStrings.RELAY;
				}
				// Board bytes 7, 6 and 2 all show as CAN Master.
				if (boardByte == (byte)BoardBytes.CANMaster || boardByte == (byte)BoardBytes.OldCANMaster || boardByte == (byte)BoardBytes.StandaloneCANMaster)
				{
					return BoardStrings.CAN_MASTER;
				}
			}
			// Both branches reach this when nothing matched, such as variant 5 with board byte 2,
			// which counts as a CAN Master only outside the Gazelle family.
			return BoardStrings.UNKNOWN;
		}


		#endregion
	}
}
