/*
 * Exposes the native upgrade library UpgraderCpp.dll to managed code. The outer class only
 * declares private P/Invoke entry points, and the nested OOW class re-exports each one as a public
 * static method of the same name, which is the only way other code can reach them. The C# side
 * keeps no state between calls, so any connection, config or file state lives in the native
 * library. Most wrappers pass the native int through unchanged, three discard it, and
 * GetUpgradeTarget alone reshapes its result.
 */
using System.Runtime.InteropServices;

namespace UpgradeWizard
{
    public class UpgraderCpp
    {
        /// <summary>
        /// Every import uses the DllImport defaults, so string parameters and returns are marshaled
        /// as ANSI and the platform's default calling convention applies.
        /// </summary>
        [DllImport("UpgraderCpp.dll")]
        extern private static void InitLogger(string serial);

        [DllImport("UpgraderCpp.dll")]
        extern private static void InitXnLogger();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsServerBusy();

        [DllImport("UpgraderCpp.dll")]
        extern private static void ShutdownLogger();

        [DllImport("UpgraderCpp.dll")]
        extern private static void Shutdown();

        [DllImport("UpgraderCpp.dll")]
        extern private static int ConnectToDevice();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsConnected();

        [DllImport("UpgraderCpp.dll")]
        extern private static int FindSuitableUpdateConfig();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsSuitableConfigLocated();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsSupported();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsUpToDate();

        /// <summary>
        /// The runtime copies the returned native string into a new managed string, and a null
        /// pointer comes back as null.
        /// </summary>
        [DllImport("UpgraderCpp.dll")]
        extern private static string GetConfigPath();

        [DllImport("UpgraderCpp.dll")]
        extern private static int CheckFirmwareVersion();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsFirmwareVersionFound();

        [DllImport("UpgraderCpp.dll")]
        extern private static int CheckNumFiles();

        [DllImport("UpgraderCpp.dll")]
        extern private static uint GetNumFiles();

        [DllImport("UpgraderCpp.dll")]
        extern private static int PreUploadFiles();

        [DllImport("UpgraderCpp.dll")]
        extern private static int UploadFile(uint fileNum);

        [DllImport("UpgraderCpp.dll")]
        extern private static int PostUploadFiles();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsUpgraded();

        [DllImport("UpgraderCpp.dll")]
        extern private static string GetCurrRDVersion();

        [DllImport("UpgraderCpp.dll")]
        extern private static string GetUpgradeTarget();

        [DllImport("UpgraderCpp.dll")]
        extern private static int IsLastFileSkipped();

        /// <summary>
        /// Because it is nested, this class may call the enclosing type's private extern methods.
        /// Its members share those names, so each body must qualify the call with UpgraderCpp, or
        /// the call would resolve to the wrapper itself and recurse.
        /// </summary>
        public class OOW
        {
            static public void InitLogger(string serial)
            {
                UpgraderCpp.InitLogger(serial);
            }

            static public void InitXnLogger()
            {
                UpgraderCpp.InitXnLogger();
            }

            /// <summary>
            /// Returns the raw native int rather than a bool, which leaves callers to decide which
            /// values mean busy.
            /// </summary>
            static public int IsServerBusy()
            {
                int status = UpgraderCpp.IsServerBusy();
                return status;
            }

            static public void ShutdownLogger()
            {
                UpgraderCpp.ShutdownLogger();
            }

            static public void Shutdown()
            {
                UpgraderCpp.Shutdown();
            }

            /// <summary>
            /// The native int result is discarded, so this call tells the caller nothing about
            /// whether the connection attempt worked.
            /// </summary>
            static public void ConnectToDevice()
            {
                UpgraderCpp.ConnectToDevice();                
            }

            static public int IsConnected()
            {
                int status = UpgraderCpp.IsConnected();
                return status;
            }

            /// <summary>
            /// As with ConnectToDevice, the native result is dropped, and callers learn nothing
            /// from this call itself.
            /// </summary>
            static public void FindSuitableUpdateConfig()
            {
                UpgraderCpp.FindSuitableUpdateConfig();
            }

            static public int IsSuitableConfigLocated()
            {
                int status = UpgraderCpp.IsSuitableConfigLocated();
                return status;
            }

            static public int IsSupported()
            {
                int status = UpgraderCpp.IsSupported();
                return status;
            }

            static public int IsUpToDate()
            {
                int status = UpgraderCpp.IsUpToDate();
                return status;
            }

            static public string GetConfigPath()
            {
                string path = UpgraderCpp.GetConfigPath();
                return path;
            }

            /// <summary>
            /// Also drops the native result.
            /// </summary>
            static public void CheckFirmwareVersion()
            {
                UpgraderCpp.CheckFirmwareVersion();
            }

            static public int IsFirmwareVersionFound()
            {
                int status = UpgraderCpp.IsFirmwareVersionFound();
                return status;
            }

            static public int CheckNumFiles()
            {
                int status = UpgraderCpp.CheckNumFiles();
                return status;
            }

            /// <summary>
            /// Returns a uint, the same type UploadFile takes, so a count can drive file numbers
            /// without casts.
            /// </summary>
            static public uint GetNumFiles()
            {
                return UpgraderCpp.GetNumFiles();
            }

            static public int PreUploadFiles()
            {
                int status = UpgraderCpp.PreUploadFiles();
                return status;
            }

            /// <summary>
            /// The file number is passed to the native side unchecked, with no range test against
            /// GetNumFiles here.
            /// </summary>
            static public int UploadFile(uint fileNum)
            {
                int status = UpgraderCpp.UploadFile(fileNum);
                return status;
            }

            static public int PostUploadFiles()
            {
                int status = UpgraderCpp.PostUploadFiles();
                return status;
            }

            static public int IsUpgraded()
            {
                int status = UpgraderCpp.IsUpgraded();
                return status;
            }

            /// <summary>
            /// Unlike GetUpgradeTarget, this passes an empty string through unchanged.
            /// </summary>
            static public string GetCurrRDVersion()
            {
                return UpgraderCpp.GetCurrRDVersion();
            }

            static public string GetUpgradeTarget()
            {
                string target = UpgraderCpp.GetUpgradeTarget();
                // Normalizes the result so callers test a single case: an empty native string and
                // a null pointer both yield null, while any non-empty text is returned as is.
                if (target == "")
                {
                    target = null;
                }
                return target;
            }

            static public int IsLastFileSkipped()
            {
                int status = UpgraderCpp.IsLastFileSkipped();
                return status;
            }
        }
    }
}
