using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using UniversalModel;
namespace PeopleCounterModel
{
	/// <summary>
	/// Tuning options and the global count mode, read from and written to flash entries; the count
	/// mode entry is used only on builds not newer than the CAN IO minimum build.
	/// </summary>
	internal class AdvancedTuningSettingsModel
	{
		public bool IsCoupleCountingEnabled { get; set; } = false;

		public bool IsDeferredInitialisationEnabled { get; set; } = false;

		public bool IsExtendedGroupingModeEnabled { get; set; } = false;

		public const ushort DiscriminationSensitivityDisabled = 0;

		public const ushort DiscriminationSensitivityMin = 1;

		public const ushort DiscriminationSensitivityMax = 99;

		private const short GlobalCountModeImmediateAntiDither = 256;

		private const short GlobalCountModeImmediate = 257;

		private const short GlobalCountModeDeferredCountUTurns = 512;

		private const short GlobalCountModeDeferred = 513;

		private ushort discriminationSensitivity;

		private CountMode globalCountMode;

		public ushort DiscriminationSensitivity
		{
			get
			{
				return discriminationSensitivity;
			}
			set
			{
				// Valid range is 1..99; the Disabled value 0 cannot be set through this property.
				if (value < 1 || value > 99)
				{
					throw new ArgumentOutOfRangeException();
				}
				discriminationSensitivity = value;
			}
		}

		public CountMode GlobalCountMode
		{
			get
			{
				return globalCountMode;
			}
			set
			{
				if (value != CountMode.NOT_SET && value != CountMode.IMMEDIATE_ANTI_DITHER && value != CountMode.IMMEDIATE && value != CountMode.DEFERRED && value != CountMode.DEFERRED_COUNT_U_TURNS)
				{
					throw new ArgumentException();
				}
				globalCountMode = value;
			}
		}

		internal AdvancedTuningSettingsModel()
		{
		}

		public static bool IsExtendedGroupingModeSupported(string buildVersion, string productId)
		{
			// IRC4 products need a build revision above 333, all others above 430.
			ushort minBuildValue = (ushort)(productId.StartsWith("IRC4", StringComparison.OrdinalIgnoreCase) ? 333 : 430);
			return BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, minBuildValue);
		}

		public void Reset()
		{
			IsCoupleCountingEnabled = false;
			IsDeferredInitialisationEnabled = false;
			IsExtendedGroupingModeEnabled = false;
			// Goes through the setter, so the reset sensitivity is 1, the lowest allowed value.
			DiscriminationSensitivity = 1;
			GlobalCountMode = CountMode.IMMEDIATE;
		}

		internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, string buildVersion)
		{
			// On builds newer than the CAN IO minimum the count mode is not read from entry 7177
			// and is left NOT_SET.
			bool flag = BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion);
			bool flag2 = false;
			// Resetting first means any entry missing from the list keeps its default value.
			Reset();
			BlackfinFlashEntry blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 13);
			if (blackfinFlashEntry != null && blackfinFlashEntry.DataAsString().StartsWith("IRC4", StringComparison.OrdinalIgnoreCase))
			{
				flag2 = true; 
			}
			blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 6151);
			if (blackfinFlashEntry != null)
			{
				IsCoupleCountingEnabled = (FlashEntryHelpers.getByte(blackfinFlashEntry) == 1);
			}
			blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 5122);
			if (blackfinFlashEntry != null)
			{
				IsDeferredInitialisationEnabled = (FlashEntryHelpers.getByte(blackfinFlashEntry) == 1);
			}
			blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 6153);
			if (blackfinFlashEntry != null)
			{
				// Assigned to the field so that stored values such as 0 or above 99 are not
				// rejected by the setter; values above 99 are clamped to 99 just below, and 0 is
				// kept as it is.
				discriminationSensitivity = (ushort)blackfinFlashEntry.DataAsShort();
				if (DiscriminationSensitivity > 99)
				{
					DiscriminationSensitivity = 99; 
				}
			}
			// flag2 says whether the product ID (entry 13) is an IRC4 one, which lowers the build
			// the mode needs.
			if (IsExtendedGroupingModeSupported(buildVersion, flag2 ? "IRC4" : string.Empty))
			{
				if (flag2)
				{
					// IRC4 devices always report extended grouping as enabled, whatever entry 11
					// holds.
					IsExtendedGroupingModeEnabled = true;
				}
				else
				{
					blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 11);
					if (blackfinFlashEntry != null)
					{
						IsExtendedGroupingModeEnabled = (blackfinFlashEntry.DataAsShort() == 2);
					}
				}
			}
			if (!flag)
			{
				blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 7177);
				if (blackfinFlashEntry != null)
				{
					// Stored codes: 256 anti-dither, 257 immediate, 512 deferred counting U-turns,
					// 513 deferred. Any other value keeps IMMEDIATE from Reset.
					short num = blackfinFlashEntry.DataAsShort();
					if (num == 256)
					{
						GlobalCountMode = CountMode.IMMEDIATE_ANTI_DITHER;
					}
					if (num == 257)
					{
						GlobalCountMode = CountMode.IMMEDIATE;
					}
					if (num == 512)
					{
						GlobalCountMode = CountMode.DEFERRED_COUNT_U_TURNS;
					}
					if (num == 513)
					{
						GlobalCountMode = CountMode.DEFERRED;
						return;
					}
				}
			}
			else
			{
				globalCountMode = CountMode.NOT_SET;
			}
		}

		internal IList<BlackfinFlashEntry> CreateFlashEntries(string buildVersion, string productId, bool nodeSettings = false)
		{
			if (buildVersion == null)
			{
				throw new ArgumentNullException("buildVersion");
			}
			if (productId == null)
			{
				throw new ArgumentNullException("productId");
			}
			List<BlackfinFlashEntry> list = new List<BlackfinFlashEntry>();
			// Validation cameras get no tuning entries at all.
			if (BuildVersionValidator.IsValidationCamera(buildVersion))
			{
				return list;
			}
			bool flag = BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion);
			bool flag2 = productId.StartsWith("IRC4");
			// Deferred initialisation is always written; couple counting and sensitivity are
			// skipped for node settings.
			list.Add(FlashEntryCreation.CreateByteFlashEntry(5122, (byte)(IsDeferredInitialisationEnabled ? 1 : 0)));
			if (!nodeSettings)
			{
				list.Add(FlashEntryCreation.CreateByteFlashEntry(6151, (byte)(IsCoupleCountingEnabled ? 1 : 0)));
				list.Add(FlashEntryCreation.CreateUShortFlashEntry(6153, DiscriminationSensitivity));
			}
			short num = 0;
			if (IsExtendedGroupingModeSupported(buildVersion, productId))
			{
				// Entry 11 is written every time: 1 for IRC4, 2 when extended grouping is on,
				// otherwise 0, and 0 when the build does not support it.
				num = (short)(flag2 ? 1 : ((short)(IsExtendedGroupingModeEnabled ? 2 : 0)));
			}
			list.Add(FlashEntryCreation.CreateShortFlashEntry(11, num));
			if (!flag && !nodeSettings)
			{
				// Defaults to 257 (immediate), so NOT_SET is stored as immediate.
				short value = 257;
				if (GlobalCountMode == CountMode.IMMEDIATE_ANTI_DITHER)
				{
					value = 256;
				}
				if (GlobalCountMode == CountMode.DEFERRED)
				{
					value = 513;
				}
				if (GlobalCountMode == CountMode.DEFERRED_COUNT_U_TURNS)
				{
					value = 512;
				}
				list.Add(FlashEntryCreation.CreateShortFlashEntry(7177, value));
			}
			return list;
		}
	}
}
