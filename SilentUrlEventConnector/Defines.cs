/*
 * Holds shared static settings: whitelabel names assigned at runtime, a registry path built from
 * the company short name, the value names read under that path, and the number-format pattern
 * strings. APP_REGISTRY_PATH is rebuilt on every read, so WhitelabelCompanyNameShort must be
 * assigned before the path is used.
 */
namespace SilentUrlEventConnector
{
    internal class Defines
    {
#nullable enable
        /// <summary>
        /// Both names start as empty strings instead of null, so they can be read before
        /// assignment.
        /// </summary>
        public static string WhitelabelCompanyNameShort = string.Empty;
        public static string WhitelabelProductName = string.Empty;
#nullable disable

        /// <summary>
        /// The path is rebuilt on each access and ends with a backslash; with company short name
        /// "X" it reads "Software\X\SilentUrlEventConnector\".
        /// </summary>
        public static string APP_REGISTRY_PATH { get { return @$"Software\{WhitelabelCompanyNameShort}\SilentUrlEventConnector\"; } }
        public static readonly string REGISTRY_KEY_MAX_INTERN_LENGTH = "maxinternlength";
        public static readonly string REGISTRY_KEY_INCOMING = "incoming";
        public static readonly string REGISTRY_KEY_OUTGOING = "outgoing";
        public static readonly string REGISTRY_KEY_ESTABLISHED = "established";
        public static readonly string REGISTRY_KEY_CLEARED = "cleared";
        public static readonly string REGISTRY_KEY_MISSED = "missed";
        public static readonly string REGISTRY_KEY_CURRENT_NAME = "userName";
        public static readonly string REGISTRY_KEY_CURRENT_NUMBER = "userNumber";
        public static readonly string REGISTRY_KEY_MINIMUM_DURATION = "minimumDuration";
        public static readonly string REGISTRY_KEY_ONLY_EXTERN_INCOMING = "onlyExternIncoming";
        public static readonly string REGISTRY_KEY_ONLY_EXTERN_OUTGOING = "onlyExternOutgoing";
        public static readonly string REGISTRY_KEY_ONLY_EXTERN_ESTABLISHED = "onlyExternEstablished";
        public static readonly string REGISTRY_KEY_ONLY_EXTERN_CLEARED = "onlyExternCleared";
        public static readonly string REGISTRY_KEY_ONLY_EXTERN_MISSED = "onlyExternMissed";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT = "numberFormat";
        /// <summary>
        /// The default holds the same pattern as REGISTRY_KEY_NUMBER_FORMAT_PLUS, so comparing a
        /// stored value against these fields cannot tell the two apart.
        /// </summary>
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_DEFAULT = "+CAN";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_PLUS = "+CAN";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_E123 = "+C A N";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_PLUS_ZERO = "+C0AN";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_ZERO = "00CAN";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_ZERO_ZERO = "00C0AN";
        public static readonly string REGISTRY_KEY_NUMBER_FORMAT_PLUS_ZERO_BRACKET = "+C (0)A N";
        public static readonly string REG_KEY_LANGUAGE = "language";
    }
}
