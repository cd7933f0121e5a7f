using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

using DorlaTia.BlackfinCore;
using PritaraTime;

namespace UniversalModel
{
  /// <summary>
  /// Contains information relating to
  /// the installation of the People
  /// Counter device
  /// </summary>
  internal sealed class InstallationSettingsModel
  {
    /// <summary>
    /// Minimum log interval value in seconds
    /// </summary>
    private const UInt32 MinLogInterval = 60;

    /// <summary>
    /// Maximum log interval value in seconds
    /// </summary>
    private const UInt32 MaxLogInterval = 3600;

    /// <summary>
    /// Flash table setting IDs that are
    /// required within the installation
    /// settings
    /// </summary>
    private static readonly List<UInt16> RequiredFlashSettingIDsPost378;
    /// <summary>
    /// Used when SupportsTimezones is false. It omits 15 (user string) and 14 (time zone), which
    /// this branch neither reads nor writes.
    /// </summary>
    private static readonly List<UInt16> RequiredFlashSettingIDsPre378;

    /// <summary>
    /// Static constructor
    /// </summary>
    static InstallationSettingsModel()
    {
      // Used when SupportsTimezones is true. Each ID is a key that ParseFlashSettings reads, so
      // adding one here also needs a matching read and write.
      RequiredFlashSettingIDsPost378 = new List<UInt16>();
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_NAME);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_DEVICE_ID);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_SITE_NAME);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_SITE_ID);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_USER_STRING);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_General.GENERAL_TIMEZONE);
      RequiredFlashSettingIDsPost378.Add((ushort)Flash_Countlines.FKE_LOGPERIOD);

      RequiredFlashSettingIDsPre378 = new List<UInt16>();
      RequiredFlashSettingIDsPre378.Add((ushort)Flash_General.GENERAL_NAME);
      RequiredFlashSettingIDsPre378.Add((ushort)Flash_General.GENERAL_DEVICE_ID);
      RequiredFlashSettingIDsPre378.Add((ushort)Flash_General.GENERAL_SITE_NAME);
      RequiredFlashSettingIDsPre378.Add((ushort)Flash_General.GENERAL_SITE_ID);
      RequiredFlashSettingIDsPre378.Add((ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION);
      RequiredFlashSettingIDsPre378.Add((ushort)Flash_Countlines.FKE_LOGPERIOD);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    internal InstallationSettingsModel()
    {
      // Reset runs first so every string starts empty and TimeZone starts non-null before any
      // parse.
      Reset();
    }

    /// <summary>
    /// Device information
    /// </summary>
    internal String DeviceName { get; set; }
    internal String DeviceID { get; set; }
    internal String UserString { get; set; }
    internal String SiteName { get; set; }
    internal String SiteID { get; set; }
    internal String Locale { get; set; }
    internal Int32 LogInterval { get; set; }
    internal PritaraTimeZone TimeZone { get; set; }

    /// <summary>
    /// Checks the string value for correct
    /// values for the device name
    /// </summary>
    /// <param name="deviceName">The string value for the device name</param>
    internal static Tuple<Boolean, String> ValidateDeviceName(String deviceName)
    {
      // 59 keeps the same limit as the old tool
      return ValidateGeneralString(deviceName, 59);
    }

    /// <summary>
    /// Checks the string value for correct
    /// values for the device ID
    /// Newer interface revisions support 159 bytes max, older revisions limited to 59 bytes
    /// </summary>
    /// <param name="deviceID">The string value for the device ID</param>
    internal static Tuple<Boolean, String> ValidateDeviceID(String deviceID, String buildVersion)
    {
      // The test is strictly greater, so a build equal to CANIOSupportMinBuildVersion still gets
      // the 59 byte limit.
      if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
      {
        return ValidateGeneralString(deviceID, 159);
      }
      else
      {
        return ValidateGeneralString(deviceID, 59);
      }
    }
    /// <summary>
    /// Checks the string value for correct
    /// values for the user string
    /// Only CAN IO devices supported the user string.
    /// However we validate it from entry form manual entry anyway
    /// </summary>
    /// <param name="userString">The string value for the user string</param>
    internal static Tuple<Boolean, String> ValidateUserString(String userString)
    {
      // 59 keeps the same limit as the old tool
      return ValidateGeneralString(userString, 59);
    }

    /// <summary>
    /// Checks the string value for correct
    /// values for the site name
    /// </summary>
    /// <param name="siteName">The string value for the site name</param>
    internal static Tuple<Boolean, String> ValidateSiteName(String siteName)
    {
      // 59 keeps the same limit as the old tool
      return ValidateGeneralString(siteName, 59);
    }

    /// <summary>
    /// Checks the string value for correct
    /// values for the site ID
    /// </summary>
    /// <param name="siteID">The string value for the site ID</param>
    internal static Tuple<Boolean, String> ValidateSiteID(String siteID)
    {
      // 59 keeps the same limit as the old tool
      return ValidateGeneralString(siteID, 59);
    }

    /// <summary>
    /// Checks the string value for correct
    /// values for the locale
    /// </summary>
    /// <param name="locale">The string value for the locale</param>
    internal static Tuple<Boolean, String> ValidateLocale(String locale)
    {
      // 59 keeps the same limit as the old tool
      return ValidateGeneralString(locale, 59);
    }

    /// <summary>
    /// Checks the string value for correct
    /// values for the log interval
    /// </summary>
    /// <param name="logInterval">The string value of the log interval</param>
    internal static Tuple<Boolean, String> ValidateLogInterval(String logInterval)
    {
      if (logInterval == null)
      {
        return new Tuple<Boolean, String>(false, "Value can not be null");
      }

      Int32 convertedValue = 0;
      // NumberStyles.Number allows surrounding spaces, a sign, group separators and a zero
      // fraction. For example, " 1,800 " parses to 1800 and passes, while "60.5" fails to parse.
      if (!Int32.TryParse(logInterval, NumberStyles.Number, CultureInfo.InvariantCulture, out convertedValue))
      {
        return new Tuple<Boolean, String>(false, "Value is not a number, or too large");
      }

      // Int32 and UInt32 are compared as Int64, so a negative value does not wrap. For example,
      // "-5" stays -5 and is rejected as below 60.
      if ((convertedValue < MinLogInterval) || (convertedValue > MaxLogInterval))
      {
        return new Tuple<Boolean, String>(false, "Value must be between " + 
                                          MinLogInterval.ToString(CultureInfo.InvariantCulture) + 
                                          " and " + 
                                          MaxLogInterval.ToString(CultureInfo.InvariantCulture));
      }

      return new Tuple<Boolean, String>(true, String.Empty);
    }

    /// <summary>
    /// Checks if the app has the build version to support timezones
    /// </summary>
    internal static Boolean SupportsTimezones(String buildVersion)
    {
      // Baseline revision we first introduced timezone support for
      if (BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.TimeZoneSupportMinBuildVersion))
      {
        // The test is strictly greater, so a build equal to TimeZoneSupportMinBuildVersion reports
        // no time zone support.
        return true;
      }
      return false;
    }

    /// <summary>
    /// Resets the installation settings
    /// back to default values
    /// </summary>
    internal void Reset()
    {
      DeviceName = String.Empty;

      DeviceID = String.Empty;

      UserString = String.Empty;

      SiteName = String.Empty;

      SiteID = String.Empty;

      Locale = String.Empty;

      // Zero is below MinLogInterval, and empty strings fail ValidateGeneralString, so the
      // defaults never pass validation unchanged.
      LogInterval = 0;

      // The default is the first known time zone, and First throws if TimeZones is empty.
      TimeZone = new PritaraTimeZone(PritaraTimeZoneInfo.TimeZones.First());        
    }

    /// <summary>
    /// Parse out the values given the
    /// list of flash entries
    /// </summary>
    /// <param name="flashEntries">The flash entries to use</param>
    internal void ParseFlashSettings(IEnumerable<BlackfinFlashEntry> flashEntries, String buildVersion)
    {
      // This test picks the whole key set. CreateFlashSettings uses the same test, so reads and
      // writes match for a given build.
      if (SupportsTimezones(buildVersion))
      {
        // Confirm all the required flash settings are present
        if (flashEntries
          .SelectMany(entry => RequiredFlashSettingIDsPost378, (entry, required) => new { entry, required })
          .Where(c => c.entry.KeyID == c.required)
          .Select(c => c.entry)
          .Count() != RequiredFlashSettingIDsPost378.Count)
        {
          // Thrown when the count of entry/ID key matches differs from the list size, which is 8
          // here when each required key appears once. Entries with other keys are not counted. No
          // property has been assigned yet, so a throw leaves the previous values in place.
          throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " error matching required flash settings");
        }

        // Each value is found by key, so the order of flashEntries does not matter.
        DeviceName = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_NAME));
        DeviceID = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_DEVICE_ID));
        SiteName = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_SITE_NAME));
        SiteID = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_SITE_ID));
        UserString = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_USER_STRING));
        Locale = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION));
        LogInterval = PeopleCounterModel.FlashEntryHelpers.getLong(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_Countlines.FKE_LOGPERIOD));
        TimeZone = PritaraTimeZone.FromFlashTable(PeopleCounterModel.FlashEntryHelpers.getUShort(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_TIMEZONE)));
      }
      else
      {
        // Confirm all the required flash settings are present
        if (flashEntries
          .SelectMany(entry => RequiredFlashSettingIDsPre378, (entry, required) => new { entry, required })
          .Where(c => c.entry.KeyID == c.required)
          .Select(c => c.entry)
          .Count() != RequiredFlashSettingIDsPre378.Count)
        {
          // The list size is 6 here. As above, nothing is assigned before this throw.
          throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name + " error matching required flash settings");
        }

        DeviceName = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_NAME));
        DeviceID = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_DEVICE_ID));
        SiteName = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_SITE_NAME));
        SiteID = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_SITE_ID));
        // Builds without time zone support carry no user string or time zone, so both become null
        // and callers must check before use.
        UserString = null;
        Locale = PeopleCounterModel.FlashEntryHelpers.getString(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION));
        LogInterval = PeopleCounterModel.FlashEntryHelpers.getLong(PeopleCounterModel.FlashEntryHelpers.FindFlashEntry(flashEntries, (ushort)Flash_Countlines.FKE_LOGPERIOD));
        TimeZone = null;
      }
    }

    /// <summary>
    /// Creates a list of flash settings from
    /// the current installation settings
    /// model
    /// </summary>
    /// <returns>A list of flash settings with all
    /// the installation settings in them</returns>
    internal IEnumerable<BlackfinFlashEntry> CreateFlashSettings(String buildVersion)
    {
      List<BlackfinFlashEntry> flashSettings = new List<BlackfinFlashEntry>();

      if (SupportsTimezones(buildVersion))
      {
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_NAME, DeviceName));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_DEVICE_ID, DeviceID));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_SITE_NAME, SiteName));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_SITE_ID, SiteID));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_USER_STRING, UserString));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION, Locale));
        // TimeZone must be non-null here. A parse for a build without time zone support leaves it
        // null.
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateUShortFlashEntry((ushort)Flash_General.GENERAL_TIMEZONE, TimeZone.ToFlashTable()));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateLongFlashEntry((ushort)Flash_Countlines.FKE_LOGPERIOD, LogInterval));
      }
      else
      {
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_NAME, DeviceName));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_DEVICE_ID, DeviceID));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_SITE_NAME, SiteName));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_SITE_ID, SiteID));
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((ushort)Flash_General.GENERAL_LOCALE_DESCRIPTION, Locale));
        // Keys 15 and 14 are left out, matching RequiredFlashSettingIDsPre378.
        flashSettings.Add(PeopleCounterModel.FlashEntryCreation.CreateLongFlashEntry((ushort)Flash_Countlines.FKE_LOGPERIOD, LogInterval));
      }

      return flashSettings;
    }

    /// <summary>
    /// Checks the string value for correct
    /// values
    /// </summary>
    /// <param name="value">The string value</param>
    /// <param name="maxLength">The maximum length in bytes</param>
    private static Tuple<Boolean, String> ValidateGeneralString(String value, Int32 maxLength)
    {
      // Null and empty are rejected before the length check, so every accepted value is at least
      // one byte.
      if (value == null)
      {
        return new Tuple<Boolean, String>(false, "Value can not be null");
      }

      if (value == String.Empty)
      {
        return new Tuple<Boolean, String>(false, "Value can not be empty");
      }

      // The limit counts UTF-8 bytes, not characters. Thirty "é" characters make 60 bytes and fail
      // a 59 byte limit, while exactly 59 bytes passes.
      if (Encoding.UTF8.GetByteCount(value) > maxLength)
      {
        return new Tuple<Boolean, String>(false, "Value can not be greater than " + 
                                          maxLength.ToString(CultureInfo.InvariantCulture) + 
                                          " bytes");
      }

      return new Tuple<Boolean, String>(true, String.Empty);
    }
  }
}
