/*
 * Base class for tests that touch the platform's files. The constructor points USERPROFILE and
 * ProgramW6432 at new temporary folders and deletes the platform key under HKLM. The helpers then
 * write the user ini, the machine ini or a registry value for the code under test to find. Dispose
 * deletes the key again and puts both variables back.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The environment, the registry and VelriRexCmd's cached token are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorriMex.Tests
{
    /// <summary>
    /// Gives each test a USERPROFILE and ProgramW6432 of its own and no platform registry key,
    /// and puts all back afterwards.
    /// </summary>
    public class PlatformSetup : IDisposable
    {
        public const string PlatformKey = "SOFTWARE\\VelriRex\\VelriRex Platform";
        protected readonly string UserProfile;
        protected readonly string ProgramFiles;
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// this test changed them.
        /// </summary>
        private readonly string oldUserProfile = Environment.GetEnvironmentVariable("USERPROFILE");
        private readonly string oldProgramFiles = Environment.GetEnvironmentVariable("ProgramW6432");

        public PlatformSetup()
        {
            // A new GUID folder per test keeps ini files of one test out of the next.
            string root = Path.Combine(Path.GetTempPath(), "torrimex-tests", Guid.NewGuid().ToString("N"));
            UserProfile = Path.Combine(root, "profile");
            ProgramFiles = Path.Combine(root, "programs");
            Directory.CreateDirectory(UserProfile);
            Directory.CreateDirectory(ProgramFiles);
            Environment.SetEnvironmentVariable("USERPROFILE", UserProfile);
            Environment.SetEnvironmentVariable("ProgramW6432", ProgramFiles);
            // The false argument makes a missing key no error, which is the usual case on a clean
            // machine.
            Registry.LocalMachine.DeleteSubKeyTree(PlatformKey, false);
        }

        protected static void SetRegistry(string name, string value)
        {
            // CreateSubKey opens the key, creating it first when it is missing; the using block
            // closes it.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PlatformKey))
                key.SetValue(name, value);
        }

        protected void WriteUserIni(string text)
        {
            Directory.CreateDirectory(Path.Combine(UserProfile, ".velrirex"));
            File.WriteAllText(Path.Combine(UserProfile, ".velrirex", "HKCU_registry.ini"), text);
        }

        /// <summary>
        /// The ini of headless setups, at the path VelriRexCmd builds.
        /// </summary>
        protected void WriteMachineIni(string text)
        {
            // Backslashes are concatenated here as VelriRexCmd does, so the file lands at the
            // exact path that code looks up.
            string machineIni = ProgramFiles + "\\VelriRex\\VelriRex Platform\\.velrirex\\HKCU_registry.ini";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(machineIni)));
            File.WriteAllText(machineIni, text);
        }

        public virtual void Dispose()
        {
            // Deleting the key again keeps a value set by SetRegistry, such as InstallType
            // MATRIXSRV, from reaching the next test.
            Registry.LocalMachine.DeleteSubKeyTree(PlatformKey, false);
            Environment.SetEnvironmentVariable("USERPROFILE", oldUserProfile);
            Environment.SetEnvironmentVariable("ProgramW6432", oldProgramFiles);
        }
    }
}
