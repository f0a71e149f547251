using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Threading;
using Xunit;

namespace TorriMex.Tests
{
    public class VelriRexCmdPlatformTests : PlatformStandIn
    {
        [Fact]
        public void SignUpLeavesTheNewAccount()
        {
            StartPlatform();
            LicenseInfo license = VelriRexCmd.GetLicense();
            Assert.Equal(3, license.version);
            Assert.Contains("VelriRex licence", license.license);

            Dictionary<string, string> activated = VelriRexCmd.Signup("dave@example.com", "warroom.snet", "dave-pass", "windows", "Dave", "Davis", license.version);

            string deviceIdentity = Assert.Single(activated).Key;
            Assert.Equal("dave@warroom.snet", Account.GetIdentityFromDeviceIdentity(deviceIdentity));
            Assert.Equal(new List<string> { deviceIdentity }, VelriRexCmd.GetIdentities());
            Account account = VelriRexCmd.GetAccount(deviceIdentity);
            Assert.Equal(new[] { "Dave", "Davis", "dave@example.com" }, new[] { account.firstName, account.lastName, account.emailAddress });
            Assert.Equal(new List<string> { deviceIdentity }, account.gabrielIdentities);
        }

        [Fact]
        public void LookUpAndSignInWithTheOneTimeCode()
        {
            StartPlatform();
            // An unknown address leads to SIGNUP. A known one leads to OTP, and each lookup prints
            // a fresh code that OneTimeCode reads from the console.
            Assert.Equal(VelriRexCmd.NextStepType.SIGNUP, VelriRexCmd.LookupUser("nobody@example.com"));
            Assert.Equal(VelriRexCmd.NextStepType.OTP, VelriRexCmd.LookupUser("alice@example.com"));
            Assert.Equal(VelriRexCmd.NextStepType.OTP, VelriRexCmd.LookupUser("bob@example.com"));

            bool isNew = true, newPassword = true;
            // Both flags start true so the asserts show that RequestIdentities sets them from the
            // reply.
            var alice = VelriRexCmd.RequestIdentities("alice@example.com", OneTimeCode("alice@example.com"), "windows", ref isNew, ref newPassword);
            Assert.False(isNew);
            Assert.False(newPassword);
            Assert.Equal("alice@velrirex.snet", Account.GetIdentityFromDeviceIdentity(Assert.Single(alice).Key));

            // Bob is known but has not signed up yet: the screens lead him on to sign-up.
            var bob = VelriRexCmd.RequestIdentities("bob@example.com", OneTimeCode("bob@example.com"), "windows", ref isNew, ref newPassword);
            Assert.True(isNew);
            Assert.True(newPassword);
            // Bob is not signed up, so nothing is activated and the active identities still hold
            // only alice's.
            Assert.Empty(bob);
            Assert.Equal(alice.Keys.ToList(), VelriRexCmd.GetIdentities());
        }

        [Fact]
        public void SignInWithAPassword()
        {
            StartPlatform(state => state["users"][0]["password"] = "alice&pass+1=#");
            var activated = VelriRexCmd.RequestIdentities("alice@example.com", "alice&pass+1=#", "windows");
            Assert.Equal(activated.Keys.ToList(), VelriRexCmd.GetIdentities());
        }

        [Fact]
        public void ActivateADeviceThenSignOutOneAndAll()
        {
            StartPlatform();
            Assert.True(VelriRexCmd.ActivateDevice("alice@example.com", "alice@velrirex.snet", "alice-pass"));
            VelriRexCmd.Signup("dave@example.com", "velrirex.snet", "dave-pass", "windows", "Dave", "Davis", 3);
            List<string> identities = VelriRexCmd.GetIdentities();
            Assert.Equal(2, identities.Count);

            // As StatusScreen and AccountScreen sign out: the device is the part before the first dot.
            VelriRexCmd.DeleteDevice(identities[0].Split('.')[0], identities[0]);
            Assert.Equal(new List<string> { identities[1] }, VelriRexCmd.GetIdentities());

            VelriRexCmd.DeleteAllLocalDevices();
            Assert.Throws<InitiateActivateNameException>(() => VelriRexCmd.GetIdentities());
        }

        [Fact]
        public void SystemStatusAndSecureConnections()
        {
            StartPlatform();
            SystemStatus status = VelriRexCmd.GetSystemStatus();
            Assert.Equal(new[] { "GREEN", "registrar.velrirex.snet", "1.13.0 build 42 x64" }, new[] { status.status, status.registrar, status.version });
            Assert.True(status.updatesReady);

            VelriRexCmd.RequestIdentities("alice@example.com", "alice-pass", "windows");
            Assert.Equal(1, VelriRexCmd.GetNumActiveConnections());
            ConnectionDetails connection = Assert.Single(VelriRexCmd.GetVpnDetails());
            Assert.Equal("alice@velrirex.snet", connection.connectedAs);
            Assert.Equal("carol@velrirex.snet", connection.name);
            Assert.Equal("127.0.0.1:24061", connection.udpAddress);
        }

        [Fact]
        public void LoggingAndUpdateChannelSettings()
        {
            StartPlatform();
            Assert.Equal("INFO", VelriRexCmd.GetLogLevel());
            Assert.True(VelriRexCmd.SetLogLevel("DEBUG"));
            Assert.Equal("DEBUG", VelriRexCmd.GetLogLevel());

            VelriRexCmd.LogMessage("hello", "tests");
            VelriRexCmd.LogMessage("failed", "tests", "ERR");
            // The call without a level sends an empty level, which gives the two spaces between
            // tag and message.
            WaitForLine("LOG [tests]  hello");
            WaitForLine("LOG [tests] ERR failed");

            Assert.Equal("stable", VelriRexCmd.GetUpdateChannel());
            Assert.True(VelriRexCmd.SetUpdateChannel("beta"));
            Assert.Equal("beta", VelriRexCmd.GetUpdateChannel());

            // GroupLoggingScreen saves the groups whose state was edited.
            GroupLogging network = VelriRexCmd.GetGroupLogging().Single(g => g.name == "Network");
            Assert.Equal(GroupLoggingState.Off, network.state);
            network.state = GroupLoggingState.On;
            // Setting state marks the group for saving, which GroupLoggingScreen checks before it
            // calls SetGroupLogging.
            Assert.True(network.bNeedsSaving);
            VelriRexCmd.SetGroupLogging(network);
            // This holds only if every other group in state.json is already On.
            Assert.All(VelriRexCmd.GetGroupLogging(), g => Assert.Equal(GroupLoggingState.On, g.state));
        }

        [Fact]
        public void InstallUpdatesThenStopThePlatform()
        {
            StartPlatform();
            var interop = new DomManipulationDotnetInterop();
            Assert.Equal(UpdateStatus.ReadyToUpdate, VelriRexCmd.CheckForUpdates(AppType.WARROOM));
            // The version carries a trailing " U" while updates are ready, and loses it after the
            // install.
            Assert.Equal("1.13.0 build 42 x64 U", interop.GetPlatformVersion());

            VelriRexCmd.InstallUpdates();
            Assert.Equal(UpdateStatus.NoUpdate, VelriRexCmd.CheckForUpdates(AppType.VELRIREX));
            Assert.Equal("1.13.0 build 42 x64", interop.GetPlatformVersion());

            VelriRexCmd.StopPlatform();
            Assert.True(PlatformExited(10000));
            Assert.Throws<ConnectionException>(() => VelriRexCmd.GetSystemStatus());
            // With nothing listening, GetPlatformVersion gives an empty string where
            // GetSystemStatus throws.
            Assert.Equal("", interop.GetPlatformVersion());
        }

        private class Responder : IAutoUpdateManagerInterface
        {
            /// <summary>
            /// Records each call in order, so the test can check both what was shown and how often.
            /// </summary>
            public List<object> Shown = new List<object>();
            public void ShowUpdateStatus(UpdateStatus updateStatus) { Shown.Add(updateStatus); }
            public void ShowError(Exception exception) { Shown.Add(exception); }
        }

        [Fact]
        public void AutoUpdateManagerTellsRespondersOfAChangedStatus()
        {
            StartPlatform();
            var responder = new Responder();
            AutoUpdateManager.CurrentUpdateStatus = UpdateStatus.NoUpdate;
            AutoUpdateManager.autoUpdateResponders.Add(responder);
            try
            {
                // The constructor checks once by itself. On the current thread's dispatcher
                // CheckAccess is true, so the responder is called before this returns.
                new AutoUpdateManager(Dispatcher.CurrentDispatcher, AppType.VELRIREX);
                AutoUpdateManager.CheckForUpdates();   // unchanged: nothing more is shown
                Assert.Equal(new object[] { UpdateStatus.ReadyToUpdate }, responder.Shown);
                Assert.Equal(UpdateStatus.ReadyToUpdate, AutoUpdateManager.CurrentUpdateStatus);

                KillPlatform();
                AutoUpdateManager.CheckForUpdates();
                // The failed check reaches the responder through ShowError, whatever the last
                // status was.
                Assert.IsType<ConnectionException>(responder.Shown.Last());
            }
            finally
            {
                // The responder list is static, so it is emptied even when an assert fails.
                AutoUpdateManager.autoUpdateResponders.Remove(responder);
            }
        }

        [Fact]
        public void ErrorRepliesBecomeTypedExceptions()
        {
            StartPlatform();
            Assert.Throws<InitiateActivateNameException>(() => VelriRexCmd.GetIdentities());
            Assert.Throws<InitiateActivateNameException>(() => VelriRexCmd.GetNumActiveConnections());

            VelriRexCmd.LookupUser("alice@example.com");
            bool isNew = false, newPassword = false;
            var e = Assert.Throws<AuthenticationException>(() => VelriRexCmd.RequestIdentities("alice@example.com", "WRONG1", "windows", ref isNew, ref newPassword));
            Assert.Equal("Bad email address, password or activation code", e.Message);
            Assert.Throws<AuthenticationException>(() => VelriRexCmd.ActivateDevice("alice@example.com", "alice@velrirex.snet", "wrong"));

            VelriRexCmd.SetAuthToken("not-the-token");
            Assert.Throws<NoAccessException>(() => VelriRexCmd.GetSystemStatus());
        }

        [Fact]
        public void ARestartedPlatformIsFoundAgainByTheRetry()
        {
            StartPlatform();
            string oldPort = VelriRexCmd.GetWebPort();
            VelriRexCmd.GetSystemStatus();

            KillPlatform();
            StartPlatform(null, false);
            Assert.NotEqual(oldPort, VelriRexCmd.GetWebPort());
            VelriRexCmd.SetWebPort(oldPort);   // the cache still points at the old service

            Assert.Equal("GREEN", VelriRexCmd.GetSystemStatus().status);
        }

        [Fact]
        public void NoConnectionsCountAsNone()
        {
            StartPlatform(state => state["connections"] = new JsonArray());
            VelriRexCmd.RequestIdentities("alice@example.com", "alice-pass", "windows");
            Assert.Equal(0, VelriRexCmd.GetNumActiveConnections());
            Assert.Empty(VelriRexCmd.GetVpnDetails());
        }

        [Fact]
        public void AnUnknownUpdateStatusIsRefused()
        {
            // rebooting is not one of the statuses CheckForUpdates maps.
            StartPlatform(state => state["updateStatus"] = "rebooting");
            Assert.Throws<UnexpectedUpdateStatusException>(() => VelriRexCmd.CheckForUpdates(AppType.VELRIREX));
        }
    }
}
