/*
 * Holds the constants the Autogen tool shares: error codes, the default settings that
 * SettingsController's Defaults handler writes back into its controls, and the product and target
 * identifiers.
 */
namespace Talrenix.Autogen
{
    public enum AGErrorCodes : int
    {
        /// <summary>
        /// None is not zero, so a default-initialised AGErrorCodes value is 0 and matches no named
        /// member.
        /// </summary>
        None = 0x3E,
        Checksum = 0x43,
        Illegal = 0x49,
        Load = 0x4C,
        Ignore = 0x47,
        Error = 0x45
    }

    /// <summary>
    /// The settings' defaults, which the settings dialog's Defaults button puts back.
    /// </summary>
    public static class AutogenDefaults
    {
        public const int SendTimeout = 2000;
        public const int ReceiveTimeout = 1000;
        public const int StartCommandTimeout = 15;
        public const int PauseTimeout = 0;
        public const int ErrorRetry = 0;
        public const bool AutoPower = true;
        public const bool ExpertCommand = false;
        public const bool ErrorSummary = false;
    }
    public enum ProductId :  byte
    {
        Unknown = 0,
        CFM4103 = 1,
        CFM4203 = 2,
        CFM2103v1 = 3,
        CFM2103 = 4,
        CFM2203 = 5,
        CFM21S3 = 6,
        CFM22S3 = 7
    }
    public enum Target : int
    {
        Unknown = 0,
        CFM = 1,
        LPA = 2
    }
}
