/*
 * Holds the flags and strings that describe one upgrade attempt: server and connection status, the
 * firmware version before and after the upgrade, the located config and its path, and whether the
 * upgrade succeeded.
 */
namespace UpgradeWizard
{
    public class DoUpgradeContext
    {
        public bool ServerBusy { get; set; }
        public bool Connected { get; set; }
        public bool FoundFirmwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string PostUpgradeFirmwareVersion { get; set; }
        public bool ConfigFound { get; set; }
        public bool NotSupported { get; set; }
        public bool UpToDate { get; set; }
        public string ConfigPath { get; set; }
        public bool UpgradeSuccess { get; set; }

        public DoUpgradeContext()
        {
            ServerBusy = false;
            Connected = false;
            FoundFirmwareVersion = false;
            FirmwareVersion = null;
            PostUpgradeFirmwareVersion = null;
            ConfigFound = false;
            // NotSupported is the only flag that starts true, so a context that is never filled in
            // reads as unsupported rather than supported.
            NotSupported = true;
            UpToDate = false;
            ConfigPath = null;
            UpgradeSuccess = false;
        }
    }
}
