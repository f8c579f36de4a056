/*
 * Checks each OOW step against a directory tree laid out in a fresh current directory. The tree
 * holds the device version in device/version, config files in configs, and payload files that
 * uploads copy into device. Lay must run first in every test, and the queries depend on
 * ConnectAndLocate or the matching steps having run in order.
 */
using System.IO;
using Xunit;
using static UpgradeWizard.UpgraderCpp.OOW;

namespace UpgradeWizard.Tests
{
    /// <summary>
    /// Runs the jobs of UpgraderCpp.OOW against the stand-in in stubs/; native state and the current
    /// directory are process-wide, so the tests share one class and never run in parallel.
    /// </summary>
    public class UpgraderCppTests
    {
        /// <summary>
        /// Config text lists the target version, the version it upgrades from, and the files in
        /// upload order, so file 0 is a.bin and file 1 is b.bin.
        /// </summary>
        private const string TwoFiles = "target 6.0.0\nfrom 5.6.0\nfile a.bin\nfile b.bin\n";

        /// <summary>
        /// Makes a fresh temporary directory current, holding device/version when a version is given,
        /// the configs and their files a.bin and b.bin in configs/; then forgets the native state.
        /// </summary>
        private static void Lay(string version, params string[] configs)
        {
            // A new directory for each call keeps files from an earlier layout out of the next
            // one.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Directory.CreateDirectory("configs");
            File.WriteAllText("configs/a.bin", "first");
            File.WriteAllText("configs/b.bin", "second");
            for (int i = 0; i < configs.Length; i++)
            {
                // Configs are named by their position in the arguments.
                File.WriteAllText($"configs/{i}.cfg", configs[i]);
            }
            // A null version leaves no device directory at all, which the tests treat as a missing
            // device.
            if (version != null)
            {
                Directory.CreateDirectory("device");
                File.WriteAllText("device/version", version + "\n");
            }
            Shutdown();
        }

        /// <summary>
        /// The three steps run in the order that the later queries rely on.
        /// </summary>
        private static void ConnectAndLocate()
        {
            ConnectToDevice();
            CheckFirmwareVersion();
            FindSuitableUpdateConfig();
        }

        [Fact]
        public void UpgradesDeviceThroughEveryStep()
        {
            // A device at 5.6.0 matches the config's from line, so the upgrade is supported and
            // not up to date.
            Lay("5.6.0", TwoFiles);
            InitLogger("SN1");
            InitXnLogger();
            Assert.Equal(0, IsServerBusy());
            ConnectToDevice();
            Assert.Equal(1, IsConnected());
            CheckFirmwareVersion();
            Assert.Equal(1, IsFirmwareVersionFound());
            Assert.Equal("5.6.0", GetCurrRDVersion());
            FindSuitableUpdateConfig();
            Assert.Equal(1, IsSuitableConfigLocated());
            Assert.Equal(1, IsSupported());
            Assert.Equal(0, IsUpToDate());
            Assert.Equal("6.0.0", GetUpgradeTarget());
            Assert.Equal(1, CheckNumFiles());
            Assert.Equal(2u, GetNumFiles());
            Assert.Equal(1, PreUploadFiles());
            Assert.Equal(1, UploadFile(0));
            Assert.Equal(1, UploadFile(1));
            Assert.Equal(1, PostUploadFiles());
            Assert.Equal(1, IsUpgraded());
            CheckFirmwareVersion();
            Assert.Equal("6.0.0", GetCurrRDVersion());
            Assert.Equal("first", File.ReadAllText("device/a.bin"));
            Assert.Equal("second", File.ReadAllText("device/b.bin"));
            ShutdownLogger();
            // The log is named after the serial given to InitLogger and is read only after
            // ShutdownLogger.
            Assert.NotEmpty(File.ReadAllLines("upgrade-SN1.log"));
        }

        [Fact]
        public void BusyOrMissingDeviceIsNotConnected()
        {
            Lay("5.6.0");
            // An existing device/busy file makes the server busy, and connecting then fails.
            File.WriteAllText("device/busy", "");
            Assert.Equal(1, IsServerBusy());
            ConnectToDevice();
            Assert.Equal(0, IsConnected());
            Lay(null);
            ConnectToDevice();
            Assert.Equal(0, IsConnected());
        }

        [Fact]
        public void ConfigOutcomes()
        {
            Lay("5.6.0");
            ConnectAndLocate();
            // With no config present, nothing is located and the target is null.
            Assert.Equal(0, IsSuitableConfigLocated());
            Assert.Null(GetUpgradeTarget());
            // The newest target is located by version order, where 6.10.0 is newer than 6.9.0.
            Lay("5.5.0", "target 6.9.0\nfrom 5.6.0\n", "target 6.10.0\nfrom 5.6.0\n");
            ConnectAndLocate();
            Assert.Equal("6.10.0", GetUpgradeTarget());
            // A target was found, but the device at 5.5.0 matches neither config's from line.
            Assert.Equal(0, IsSupported());
            Lay("6.0.0", TwoFiles);
            ConnectAndLocate();
            // The device already runs the target version.
            Assert.Equal(1, IsUpToDate());
        }

        [Fact]
        public void UploadErrorPaths()
        {
            Lay("5.6.0", TwoFiles);
            // The device already holds a.bin with the same content, so uploading file 0 reports
            // success but is skipped.
            File.WriteAllText("device/a.bin", "first");
            ConnectAndLocate();
            Assert.Equal(1, PreUploadFiles());
            // Index 2 is past the two listed files and returns 0.
            Assert.Equal(0, UploadFile(2));
            Assert.Equal(1, UploadFile(0));
            Assert.Equal(1, IsLastFileSkipped());
            // With b.bin never uploaded, finishing fails and device/version keeps the old version.
            Assert.Equal(0, PostUploadFiles());
            Assert.Equal("5.6.0\n", File.ReadAllText("device/version"));
        }
    }
}
