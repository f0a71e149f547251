/*
 * Checks that GetApiDetails joins token, port and deployment from the user ini by default, and
 * reads the machine ini once the registry's InstallType is MATRIXSRV.
 */
using Xunit;

namespace TorriMex.Tests
{
    public class DomManipulationDotnetInteropTests : PlatformSetup
    {
        [Fact]
        public void GetApiDetailsGivesTokenPortAndDeployment()
        {
            WriteUserIni("WebToken=tok\nWebPorts=8443\n");
            Assert.Equal("tok,8443,vx1", new DomManipulationDotnetInterop().GetApiDetails());

            SetRegistry("InstallType", "MATRIXSRV");
            WriteMachineIni("WebToken=mtok\nWebPorts=9443\n");
            Assert.Equal("mtok,9443,matrix", new DomManipulationDotnetInterop().GetApiDetails());
        }
    }
}
