/*
 * Maps each user-facing string of the detector model to its entry in an embedded resource file.
 * One shared ResourceManager is built when the class is first used, and every property asks it for
 * a key spelled exactly like the property's own name. The lookup runs on each get, so the text
 * follows the thread's current UI culture at that moment, falling back to the neutral resources
 * when that culture has no entry.
 */
using System.Resources;

namespace DetectorModel.Translations
{
    /// <summary>
    /// The model's user-facing strings, read from the embedded Translations.resx; the backup also
    /// uses the setting names as XML element names (spaces to '-').
    /// </summary>
    internal static class Translations
    {
        /// <summary>
        /// The base name must equal the resource name compiled into the assembly, which is the
        /// namespace path plus the resx file name. If the two drift apart, the first GetString call
        /// throws MissingManifestResourceException instead of returning text. The manager is built
        /// once, in the static initialiser, and all properties share it.
        /// </summary>
        private static readonly ResourceManager resourceManager = new ResourceManager("DetectorModel.Translations.Translations", typeof(Translations).Assembly);

        /// <summary>
        /// Each getter passes a literal key that matches its property name. The compiler does not
        /// check that literal against the resx, so a misspelt key only shows at run time, where
        /// GetString returns null for a name that no resource set holds.
        /// </summary>
        internal static string ADVANCED_ANTI_GHOST
        {
            // Nothing is cached here, so two reads under different UI cultures can differ, and a
            // caller that stores the string keeps the culture of the read it made.
            get { return resourceManager.GetString("ADVANCED_ANTI_GHOST"); }
        }

        internal static string ADVANCED_COUPLE_COUNTING
        {
            get { return resourceManager.GetString("ADVANCED_COUPLE_COUNTING"); }
        }

        internal static string ADVANCED_DISCRIMINATION_SENSITIVITY
        {
            get { return resourceManager.GetString("ADVANCED_DISCRIMINATION_SENSITIVITY"); }
        }

        internal static string ADVANCED_SUPERMARKET
        {
            get { return resourceManager.GetString("ADVANCED_SUPERMARKET"); }
        }

        /// <summary>
        /// The CANIO_ keys, like all the rest, are independent entries. Adding a string needs both
        /// a resx entry and a property whose literal key matches it.
        /// </summary>
        internal static string CANIO_CONFIG
        {
            get { return resourceManager.GetString("CANIO_CONFIG"); }
        }

        internal static string CANIO_ID
        {
            get { return resourceManager.GetString("CANIO_ID"); }
        }

        internal static string CANIO_PWGATE
        {
            get { return resourceManager.GetString("CANIO_PWGATE"); }
        }

        internal static string CANIO_RELAY
        {
            get { return resourceManager.GetString("CANIO_RELAY"); }
        }

        /// <summary>
        /// The getters are sorted by key in ordinal order; in C# their order has no effect, and
        /// each lookup stands alone.
        /// </summary>
        internal static string COMMS_ID
        {
            get { return resourceManager.GetString("COMMS_ID"); }
        }

        internal static string COUNTER_RULE
        {
            get { return resourceManager.GetString("COUNTER_RULE"); }
        }

        internal static string COUNTER_STATUS
        {
            get { return resourceManager.GetString("COUNTER_STATUS"); }
        }

        internal static string COUNT_LINE
        {
            get { return resourceManager.GetString("COUNT_LINE"); }
        }

        /// <summary>
        /// COUNT_LINE_1 to COUNT_LINE_8 are eight separate keys with no indexer, so code that picks
        /// one by number has to map the number to the property itself. A ninth would need a new
        /// resx entry and a new property.
        /// </summary>
        internal static string COUNT_LINE_1
        {
            get { return resourceManager.GetString("COUNT_LINE_1"); }
        }

        internal static string COUNT_LINE_2
        {
            get { return resourceManager.GetString("COUNT_LINE_2"); }
        }

        internal static string COUNT_LINE_3
        {
            get { return resourceManager.GetString("COUNT_LINE_3"); }
        }

        internal static string COUNT_LINE_4
        {
            get { return resourceManager.GetString("COUNT_LINE_4"); }
        }

        internal static string COUNT_LINE_5
        {
            get { return resourceManager.GetString("COUNT_LINE_5"); }
        }

        internal static string COUNT_LINE_6
        {
            get { return resourceManager.GetString("COUNT_LINE_6"); }
        }

        internal static string COUNT_LINE_7
        {
            get { return resourceManager.GetString("COUNT_LINE_7"); }
        }

        internal static string COUNT_LINE_8
        {
            get { return resourceManager.GetString("COUNT_LINE_8"); }
        }

        /// <summary>
        /// COUNT_MODE and its suffixed keys are separate entries; the suffix is only part of the
        /// key string, and nothing here links them.
        /// </summary>
        internal static string COUNT_MODE
        {
            get { return resourceManager.GetString("COUNT_MODE"); }
        }

        internal static string COUNT_MODE_ANTI_DITHER
        {
            get { return resourceManager.GetString("COUNT_MODE_ANTI_DITHER"); }
        }

        internal static string COUNT_MODE_DEFERRED
        {
            get { return resourceManager.GetString("COUNT_MODE_DEFERRED"); }
        }

        internal static string COUNT_MODE_DEFERRED_ERROR
        {
            get { return resourceManager.GetString("COUNT_MODE_DEFERRED_ERROR"); }
        }

        internal static string COUNT_MODE_IMMEDIATE
        {
            get { return resourceManager.GetString("COUNT_MODE_IMMEDIATE"); }
        }

        internal static string COUNT_MODE_U_TURNS
        {
            get { return resourceManager.GetString("COUNT_MODE_U_TURNS"); }
        }

        internal static string COUNT_MODE_U_TURNS_ONLY
        {
            get { return resourceManager.GetString("COUNT_MODE_U_TURNS_ONLY"); }
        }

        /// <summary>
        /// Text is returned exactly as stored; any placeholders in it are left for the caller to
        /// fill, since no formatting happens here.
        /// </summary>
        internal static string CREATE_BASIC_COUNTLINE_NO_COUNTER
        {
            get { return resourceManager.GetString("CREATE_BASIC_COUNTLINE_NO_COUNTER"); }
        }

        internal static string CREATE_BASIC_COUNTLINE_NO_LINES
        {
            get { return resourceManager.GetString("CREATE_BASIC_COUNTLINE_NO_LINES"); }
        }

        internal static string CREATE_REGISTER_ERROR
        {
            get { return resourceManager.GetString("CREATE_REGISTER_ERROR"); }
        }

        internal static string CREATE_REGISTER_NOT_ENOUGH_FREE
        {
            get { return resourceManager.GetString("CREATE_REGISTER_NOT_ENOUGH_FREE"); }
        }

        internal static string DEVICE_ID
        {
            get { return resourceManager.GetString("DEVICE_ID"); }
        }

        internal static string EDIT_REGISTER_ERROR
        {
            get { return resourceManager.GetString("EDIT_REGISTER_ERROR"); }
        }

        internal static string LINE_STRING
        {
            get { return resourceManager.GetString("LINE_STRING"); }
        }

        internal static string LOCALE
        {
            get { return resourceManager.GetString("LOCALE"); }
        }

        internal static string LOG_INTERVAL
        {
            get { return resourceManager.GetString("LOG_INTERVAL"); }
        }

        internal static string MOUNTING_HEIGHT
        {
            get { return resourceManager.GetString("MOUNTING_HEIGHT"); }
        }

        internal static string NODE_LIST
        {
            get { return resourceManager.GetString("NODE_LIST"); }
        }

        internal static string PRODUCT_ID
        {
            get { return resourceManager.GetString("PRODUCT_ID"); }
        }

        /// <summary>
        /// The RELAY1_ and RELAY2_ keys come in matching sets of four, each looked up on its own. A
        /// culture that lacks one of them still gets it from the neutral resources when those hold
        /// it.
        /// </summary>
        internal static string RELAY1_COUNTLINE_PW
        {
            get { return resourceManager.GetString("RELAY1_COUNTLINE_PW"); }
        }

        internal static string RELAY1_HEARTBEAT_PERIOD
        {
            get { return resourceManager.GetString("RELAY1_HEARTBEAT_PERIOD"); }
        }

        internal static string RELAY1_HEARTBEAT_PW
        {
            get { return resourceManager.GetString("RELAY1_HEARTBEAT_PW"); }
        }

        internal static string RELAY1_POLARITY
        {
            get { return resourceManager.GetString("RELAY1_POLARITY"); }
        }

        internal static string RELAY2_COUNTLINE_PW
        {
            get { return resourceManager.GetString("RELAY2_COUNTLINE_PW"); }
        }

        internal static string RELAY2_HEARTBEAT_PERIOD
        {
            get { return resourceManager.GetString("RELAY2_HEARTBEAT_PERIOD"); }
        }

        internal static string RELAY2_HEARTBEAT_PW
        {
            get { return resourceManager.GetString("RELAY2_HEARTBEAT_PW"); }
        }

        internal static string RELAY2_POLARITY
        {
            get { return resourceManager.GetString("RELAY2_POLARITY"); }
        }

        internal static string RELAY_1
        {
            get { return resourceManager.GetString("RELAY_1"); }
        }

        internal static string RELAY_2
        {
            get { return resourceManager.GetString("RELAY_2"); }
        }

        internal static string SITE_ID
        {
            get { return resourceManager.GetString("SITE_ID"); }
        }

        internal static string SITE_NAME
        {
            get { return resourceManager.GetString("SITE_NAME"); }
        }

        internal static string TIME_ZONE
        {
            get { return resourceManager.GetString("TIME_ZONE"); }
        }

        internal static string UNIT_DESCRIPTOR
        {
            get { return resourceManager.GetString("UNIT_DESCRIPTOR"); }
        }

        internal static string USER_STRING
        {
            get { return resourceManager.GetString("USER_STRING"); }
        }

        /// <summary>
        /// Each VALIDATE_VIDEO_SCHEDULE_ERROR_ key is a separate lookup. A caller that tells these
        /// cases apart chooses the property, as the class holds no mapping from case to text.
        /// </summary>
        internal static string VALIDATE_VIDEO_SCHEDULE_ERROR_MISSING
        {
            get { return resourceManager.GetString("VALIDATE_VIDEO_SCHEDULE_ERROR_MISSING"); }
        }

        internal static string VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP
        {
            get { return resourceManager.GetString("VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP"); }
        }

        internal static string VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP_COUNTS
        {
            get { return resourceManager.GetString("VALIDATE_VIDEO_SCHEDULE_ERROR_OVERLAP_COUNTS"); }
        }

        internal static string VALIDATE_VIDEO_SCHEDULE_ERROR_PAST
        {
            get { return resourceManager.GetString("VALIDATE_VIDEO_SCHEDULE_ERROR_PAST"); }
        }

        /// <summary>
        /// VALIDATION_WARNING_SEPARATION and VALIDATION_WARNING_SEPARATIONS differ only by their
        /// final letter, so using the wrong one compiles without complaint. Each key must match its
        /// resx entry exactly, as ResourceManager compares names case-sensitively by default.
        /// </summary>
        internal static string VALIDATION_WARNING_GAP
        {
            get { return resourceManager.GetString("VALIDATION_WARNING_GAP"); }
        }

        internal static string VALIDATION_WARNING_IDENT
        {
            get { return resourceManager.GetString("VALIDATION_WARNING_IDENT"); }
        }

        internal static string VALIDATION_WARNING_MAXOVERLAP
        {
            get { return resourceManager.GetString("VALIDATION_WARNING_MAXOVERLAP"); }
        }

        internal static string VALIDATION_WARNING_SEPARATION
        {
            get { return resourceManager.GetString("VALIDATION_WARNING_SEPARATION"); }
        }

        internal static string VALIDATION_WARNING_SEPARATIONS
        {
            get { return resourceManager.GetString("VALIDATION_WARNING_SEPARATIONS"); }
        }

        /// <summary>
        /// X and Y are looked up like every other key, with the single letter as the resource name.
        /// </summary>
        internal static string X
        {
            get { return resourceManager.GetString("X"); }
        }

        internal static string Y
        {
            get { return resourceManager.GetString("Y"); }
        }
    }
}
