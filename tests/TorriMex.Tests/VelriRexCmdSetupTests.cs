/*
 * Tests for how VelriRexCmd reads settings from ini files and maps registry values to setup kinds.
 * The helpers inherited from PlatformSetup write the user and machine ini files and set registry
 * values. The tests check which ini line supplies a value and when the machine ini replaces the
 * user ini. They also check how the InstallType and Configuration strings map to enum values,
 * including unknown and unset ones.
 */
using Xunit;

namespace TorriMex.Tests
{
    public class VelriRexCmdSetupTests : PlatformSetup
    {
        [Fact]
        public void IniValuesComeFromTheFirstMatchingLineUnderTheUserProfile()
        {
            // One string checks several rules: "WebToken=a=b" must not count as a match,
            // "WebTokenX" must not match by prefix, and the later "WebPorts=9999" must lose to
            // 8443.
            WriteUserIni("WebToken=a=b\nWebTokenX=wrong\nWebToken=tok123\nWebPorts=8443\nWebRoot=C:\\gui\nWebPorts=9999\n");

            Assert.Equal("tok123", VelriRexCmd.GetAuthToken());
            Assert.Equal("8443", VelriRexCmd.GetWebPort());
            Assert.Equal("C:\\gui", VelriRexCmd.GetWebRoot());
        }

        [Fact]
        public void AMissingIniFileOrKeyGivesEmpty()
        {
            // Nothing has been written yet in this test, so this covers a missing file before the
            // next line covers a missing key.
            Assert.Equal("", VelriRexCmd.GetAuthToken());
            WriteUserIni("WebPorts=8443\n");
            Assert.Equal("", VelriRexCmd.GetAuthToken());
        }

        [Theory]
        [InlineData("Configuration", "PAAS")]
        [InlineData("InstallType", "MATRIXSRV")]
        public void HeadlessSetupsReadTheIniUnderProgramFiles(string name, string value)
        {
            WriteUserIni("WebToken=user\n");
            WriteMachineIni("WebToken=machine\n");

            // Reading before SetRegistry shows the user ini wins until the registry marks the
            // setup as headless.
            Assert.Equal("user", VelriRexCmd.GetAuthToken());
            SetRegistry(name, value);
            Assert.True(VelriRexCmd.IsHeadlessConfiguration());
            Assert.Equal("machine", VelriRexCmd.GetAuthToken());
        }

        [Theory]
        [InlineData(null, DeploymentType.Unknown)]
        [InlineData("WARROOM", DeploymentType.WarRoom)]
        [InlineData("VXONE", DeploymentType.VelriRexOne)]
        [InlineData("MATRIXSRV", DeploymentType.MatrixServer)]
        [InlineData("OTHER", DeploymentType.VelriRexOne)]
        public void GetDeploymentTypeMapsInstallType(string installType, DeploymentType expected)
        {
            // Null stands for leaving InstallType unset, which gives Unknown, while an
            // unrecognised value falls back to VelriRexOne.
            if (installType != null)
                SetRegistry("InstallType", installType);
            Assert.Equal(expected, VelriRexCmd.GetDeploymentType());
        }

        [Theory]
        [InlineData(null, VelriRexCmd.SetupConfigurationType.UNKOWN)]
        [InlineData("PAAS", VelriRexCmd.SetupConfigurationType.PAAS)]
        [InlineData("DEFAULT", VelriRexCmd.SetupConfigurationType.DEFAULT)]
        [InlineData("OTHER", VelriRexCmd.SetupConfigurationType.UNKOWN)]
        public void GetSetupConfigurationMapsConfiguration(string configuration, VelriRexCmd.SetupConfigurationType expected)
        {
            // Unlike InstallType, an unrecognised Configuration maps to UNKOWN, the same result as
            // an unset one.
            if (configuration != null)
                SetRegistry("Configuration", configuration);
            Assert.Equal(expected, VelriRexCmd.GetSetupConfiguration());
        }
    }
}
