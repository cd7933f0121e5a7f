/*
 * Keeps a people counter's advanced tuning options and converts them to and from Blackfin flash
 * entries: couple counting, deferred initialisation, extended grouping, discrimination sensitivity
 * and the global count mode. ParseFlashSettings first resets every option to its default and then
 * overwrites each one whose entry is present. CreateFlashEntries writes the options back. The
 * build version decides which entries take part: builds above the CAN IO support minimum leave the
 * count mode out, and extended grouping needs a minimum build revision that is lower for IRC4
 * products.
 */
using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using UniversalModel;
namespace PeopleCounterModel
{
	internal class AdvancedTuningSettingsModel
	{
		public bool IsCoupleCountingEnabled { get; set; } = false;

		public bool IsDeferredInitialisationEnabled { get; set; } = false;

		public bool IsExtendedGroupingModeEnabled { get; set; } = false;

		/// <summary>
		/// Only the setter enforces the 1–99 range, so it rejects 0. ParseFlashSettings writes the
		/// backing field directly, so a stored 0 can still be held.
		/// </summary>
		public const ushort DiscriminationSensitivityDisabled = 0;

		public const ushort DiscriminationSensitivityMin = 1;

		public const ushort DiscriminationSensitivityMax = 99;

		/// <summary>
		/// Raw FKE_OPMODE values. ParseFlashSettings and CreateFlashEntries both translate between
		/// these and CountMode, so a change here must be made in both.
		/// </summary>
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
				// Range check against DiscriminationSensitivityMin and
				// DiscriminationSensitivityMax; for example, 100 throws and 99 is kept.
				if (value < DiscriminationSensitivityMin || value > DiscriminationSensitivityMax)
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
				// Only these five CountMode values are accepted; any other value, including a cast
				// integer, throws ArgumentException.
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
			// The product ID prefix is tested without regard to case. IRC4 products need a
			// revision above 333; all other products need one above 430.
			ushort minBuildValue = (ushort)(productId.StartsWith("IRC4", StringComparison.OrdinalIgnoreCase) ? 333 : 430);
			return BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, minBuildValue);
		}

		public void Reset()
		{
			IsCoupleCountingEnabled = false;
			IsDeferredInitialisationEnabled = false;
			IsExtendedGroupingModeEnabled = false;
			// These go through the property setters, so the minimum sensitivity (1) and IMMEDIATE
			// both pass validation.
			DiscriminationSensitivity = DiscriminationSensitivityMin;
			GlobalCountMode = CountMode.IMMEDIATE;
		}

		internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, string buildVersion)
		{
			// Above this build, the count mode is not kept in FKE_OPMODE by this model and is left
			// as NOT_SET.
			bool isNewerThanCanIoBuild = BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion);
			bool isIrc4Product = false;
			// Resetting first means any option whose entry is missing keeps its default rather
			// than an earlier value.
			Reset();
			BlackfinFlashEntry blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_General.GENERAL_PRODUCT_ID);
			if (blackfinFlashEntry != null && blackfinFlashEntry.DataAsString().StartsWith("IRC4", StringComparison.OrdinalIgnoreCase))
			{
				isIrc4Product = true; 
			}
			blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_ReTracker.RETRACKER_COUPLEDETECT);
			if (blackfinFlashEntry != null)
			{
				IsCoupleCountingEnabled = (FlashEntryHelpers.getByte(blackfinFlashEntry) == 1);
			}
			blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, 5122);
			if (blackfinFlashEntry != null)
			{
				IsDeferredInitialisationEnabled = (FlashEntryHelpers.getByte(blackfinFlashEntry) == 1);
			}
			blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_ReTracker.RETRACKER_DISCPRESET);
			if (blackfinFlashEntry != null)
			{
				// Values above 99 are clamped to 99.
				discriminationSensitivity = (ushort)blackfinFlashEntry.DataAsShort();
				if (DiscriminationSensitivity > DiscriminationSensitivityMax)
				{
					DiscriminationSensitivity = DiscriminationSensitivityMax; 
				}
			}
			// isIrc4Product says whether the product ID (entry 13) is an IRC4 one, which lowers the build
			// the mode needs.
			if (IsExtendedGroupingModeSupported(buildVersion, isIrc4Product ? "IRC4" : string.Empty))
			{
				// On IRC4 products the mode is reported as enabled without reading entry 11. Other
				// products count as enabled only when entry 11 holds 2.
				if (isIrc4Product)
				{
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
			if (!isNewerThanCanIoBuild)
			{
				blackfinFlashEntry = FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_Countlines.FKE_OPMODE);
				if (blackfinFlashEntry != null)
				{
					short storedCountMode = blackfinFlashEntry.DataAsShort();
					// Each raw value maps to one mode. An unknown value leaves the IMMEDIATE
					// default set by Reset.
					if (storedCountMode == GlobalCountModeImmediateAntiDither)
					{
						GlobalCountMode = CountMode.IMMEDIATE_ANTI_DITHER;
					}
					if (storedCountMode == GlobalCountModeImmediate)
					{
						GlobalCountMode = CountMode.IMMEDIATE;
					}
					if (storedCountMode == GlobalCountModeDeferredCountUTurns)
					{
						GlobalCountMode = CountMode.DEFERRED_COUNT_U_TURNS;
					}
					if (storedCountMode == GlobalCountModeDeferred)
					{
						GlobalCountMode = CountMode.DEFERRED;
						return;
					}
				}
			}
			else
			{
				// Written to the field directly; the setter would also allow NOT_SET.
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
			List<BlackfinFlashEntry> entries = new List<BlackfinFlashEntry>();
			// Validation-camera builds get an empty list, so none of their settings are written.
			if (BuildVersionValidator.IsValidationCamera(buildVersion))
			{
				return entries;
			}
			bool isNewerThanCanIoBuild = BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion);
			// This prefix test is case-sensitive, unlike the one in
			// IsExtendedGroupingModeSupported.
			bool isIrc4Product = productId.StartsWith("IRC4");
			entries.Add(FlashEntryCreation.CreateByteFlashEntry(5122, (byte)(IsDeferredInitialisationEnabled ? 1 : 0)));
			// Node settings omit couple detection, sensitivity and the count mode.
			if (!nodeSettings)
			{
				entries.Add(FlashEntryCreation.CreateByteFlashEntry((ushort)Flash_ReTracker.RETRACKER_COUPLEDETECT, (byte)(IsCoupleCountingEnabled ? 1 : 0)));
				entries.Add(FlashEntryCreation.CreateUShortFlashEntry((ushort)Flash_ReTracker.RETRACKER_DISCPRESET, DiscriminationSensitivity));
			}
			short extendedGroupingValue = 0;
			if (IsExtendedGroupingModeSupported(buildVersion, productId))
			{
				// Entry 11 is written on every build. It holds 0 when extended grouping is
				// unsupported, 1 for IRC4 products, and otherwise 2 when enabled or 0 when not.
				extendedGroupingValue = (short)(isIrc4Product ? 1 : ((IsExtendedGroupingModeEnabled ? 2 : 0)));
			}
			entries.Add(FlashEntryCreation.CreateShortFlashEntry(11, extendedGroupingValue));
			if (!isNewerThanCanIoBuild && !nodeSettings)
			{
				// Defaults to the IMMEDIATE value (257), so NOT_SET is written as 257.
				short value = GlobalCountModeImmediate;
				if (GlobalCountMode == CountMode.IMMEDIATE_ANTI_DITHER)
				{
					value = GlobalCountModeImmediateAntiDither;
				}
				if (GlobalCountMode == CountMode.DEFERRED)
				{
					value = GlobalCountModeDeferred;
				}
				if (GlobalCountMode == CountMode.DEFERRED_COUNT_U_TURNS)
				{
					value = GlobalCountModeDeferredCountUTurns;
				}
				entries.Add(FlashEntryCreation.CreateShortFlashEntry((ushort)Flash_Countlines.FKE_OPMODE, value));
			}
			return entries;
		}
	}
}
