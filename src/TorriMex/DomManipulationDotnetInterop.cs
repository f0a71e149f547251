/*
 * Exposes service details as plain strings to script in a web page through COM automation, with
 * VelriRexCmd supplying the values.
 */
using System;
using System.Runtime.InteropServices;

namespace TorriMex
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class DomManipulationDotnetInterop
    {
        /// <summary>
        /// Appends " U" when updates are ready, so a version of 2.1 gives "2.1 U". Any error gives
        /// an empty string.
        /// </summary>
        public string GetPlatformVersion()
        {
            try
            {
                SystemStatus systemStatus = VelriRexCmd.GetSystemStatus();

                string retStr = systemStatus.version;
                if (systemStatus.updatesReady)
                {
                    retStr += " U";
                }

                return retStr;
            }
            catch (Exception)
            {

            }

            return "";
        }

        /// <summary>
        /// Unlike GetPlatformVersion this does not catch errors, so a failure reaches the script
        /// caller.
        /// </summary>
        public string GetApiDetails()
        {
            //Return auth token, port and deployment type separated w/ commas
            string token = VelriRexCmd.GetAuthToken();
            string port = VelriRexCmd.GetWebPort();
            string deployType = "vx1";
            if (VelriRexCmd.GetDeploymentType() == DeploymentType.MatrixServer)
            { deployType = "matrix"; }
            return String.Join(",", new String[] { token, port, deployType });
        }
    }

}
