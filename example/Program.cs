/*
 * Drives one upgrade for the serial number given on the command line, using the static native
 * calls of UpgraderCpp.OOW. Each step is a void call, followed by an Is… query that returns 1 for
 * yes, and the answer is stored in the context. Both loggers are set up before the upgrade and
 * shut down after it, and every context property is printed last.
 */
using System;
using UpgradeWizard;
using static UpgradeWizard.UpgraderCpp.OOW;

/// <summary>
/// One upgrade run through UpgraderCpp.OOW: fills a DoUpgradeContext step by step, stopping at the
/// first step that fails, then prints it. Exits 0 when the upgrade succeeded, 1 when not, 2 on misuse.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // The single argument is the serial number, passed only to InitLogger.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: UpgradeExample <serial>");
            return 2;
        }
        DoUpgradeContext context = new DoUpgradeContext();
        InitLogger(args[0]);
        InitXnLogger();
        Upgrade(context);
        // Upgrade signals failure by returning early rather than throwing, so shutdown and
        // printing still run after a failed step.
        Shutdown();
        ShutdownLogger();
        // Properties belonging to steps that never ran keep their default values, so the printout
        // shows how far the run got.
        foreach (var property in typeof(DoUpgradeContext).GetProperties())
        {
            Console.WriteLine($"{property.Name}: {property.GetValue(context)}");
        }
        return context.UpgradeSuccess ? 0 : 1;
    }

    private static void Upgrade(DoUpgradeContext context)
    {
        context.ServerBusy = IsServerBusy() == 1;
        if (context.ServerBusy)
        {
            return;
        }
        ConnectToDevice();
        context.Connected = IsConnected() == 1;
        if (!context.Connected)
        {
            return;
        }
        CheckFirmwareVersion();
        context.FoundFirmwareVersion = IsFirmwareVersionFound() == 1;
        // The version and config path are read before the check, so they are recorded even when
        // the step failed.
        context.FirmwareVersion = GetCurrRDVersion();
        if (!context.FoundFirmwareVersion)
        {
            return;
        }
        FindSuitableUpdateConfig();
        context.ConfigFound = IsSuitableConfigLocated() == 1;
        context.ConfigPath = GetConfigPath();
        if (!context.ConfigFound)
        {
            return;
        }
        Console.WriteLine($"Target: {GetUpgradeTarget()}");
        context.NotSupported = IsSupported() != 1;
        context.UpToDate = IsUpToDate() == 1;
        // Short-circuiting means CheckNumFiles runs only for a supported target that is not
        // already installed, and PreUploadFiles runs only after CheckNumFiles returned 1.
        if (context.UpToDate || context.NotSupported || CheckNumFiles() != 1 || PreUploadFiles() != 1)
        {
            return;
        }
        uint numFiles = GetNumFiles();
        for (uint fileNum = 0; fileNum < numFiles; fileNum++)
        {
            // A failed upload does not stop the loop; its status is only printed.
            int status = UploadFile(fileNum);
            Console.WriteLine($"File {fileNum}: {status}{(IsLastFileSkipped() == 1 ? " skipped" : "")}");
        }
        PostUploadFiles();
        context.UpgradeSuccess = IsUpgraded() == 1;
        // The version is read again so the printout shows the version after the upgrade next to
        // the one before it.
        CheckFirmwareVersion();
        context.PostUpgradeFirmwareVersion = GetCurrRDVersion();
    }
}
