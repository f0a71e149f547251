using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace TorriMex.Tests
{
    /// <summary>
    /// Runs the platform service stand-in (stubs/PlatformService) for a test, with the test's own
    /// USERPROFILE, where it writes the ini that VelriRexCmd reads.
    /// </summary>
    public class PlatformStandIn : PlatformSetup
    {
        private Process service;
        private readonly List<string> output = new List<string>();

        /// <param name="editState">changes the stand-in's state.json before it starts</param>
        /// <param name="rereadIni">drops VelriRexCmd's cached token and port of an earlier test</param>
        protected void StartPlatform(Action<JsonNode> editState = null, bool rereadIni = true)
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string root = testDir;
            // Walks up from the test's output folder to the folder holding VelriRex.sln. If no
            // parent has it, root becomes null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "VelriRex.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = new DirectoryInfo(testDir).Parent.Name;
            string serviceDir = Path.Combine(root, "stubs", "PlatformService");

            JsonNode state = JsonNode.Parse(File.ReadAllText(Path.Combine(serviceDir, "state.json")));
            editState?.Invoke(state);
            string statePath = Path.Combine(UserProfile, "state.json");
            // The edited copy goes into the test's own profile, so the shared state.json is never
            // changed.
            File.WriteAllText(statePath, state.ToJsonString());

            var start = new ProcessStartInfo("dotnet", string.Format("\"{0}\" \"{1}\"", Path.Combine(serviceDir, "bin", configuration, "net10.0", "PlatformService.dll"), statePath))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["USERPROFILE"] = UserProfile;
            lock (output)
                output.Clear();
            service = Process.Start(start);
            // Output events arrive on another thread, hence the lock. Subscribing before
            // BeginOutputReadLine means no line is missed.
            service.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            service.BeginOutputReadLine();
            WaitForLine("VelriRex Platform stand-in listening");
            if (rereadIni)
            {
                VelriRexCmd.GetAuthToken();
                VelriRexCmd.GetWebPort();
            }
        }

        protected void KillPlatform()
        {
            if (service != null && !service.HasExited)
                service.Kill();
            service?.WaitForExit();
        }

        protected bool PlatformExited(int milliseconds)
        {
            return service.WaitForExit(milliseconds);
        }

        /// <summary>
        /// The first line the stand-in wrote to its console that starts with the text.
        /// </summary>
        protected string WaitForLine(string start)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (output)
                {
                    string line = output.FirstOrDefault(l => l.StartsWith(start));
                    if (line != null)
                        return line;
                }
                if (service.HasExited)
                    break;
                Thread.Sleep(100);
            }
            throw new TimeoutException("The platform stand-in did not write: " + start);
        }

        protected string OneTimeCode(string email)
        {
            // The code is the last space-separated word of the line. Because WaitForLine returns
            // the first match, an older code for the same address would win over a newer one.
            return WaitForLine("One-time code for " + email + ": ").Split(' ').Last();
        }

        public override void Dispose()
        {
            KillPlatform();
            base.Dispose();
        }
    }
}
