/*
 * Talks to a local platform service over HTTPS by sending query-string commands of the form
 * m=COMMAND&... and parsing the JSON replies into dictionaries. Every command goes through
 * makeRequest, which calls makeWebRequest and retries once after re-reading the token and port
 * when the connection fails. On first use, makeWebRequest loads the cached auth token and port
 * from an ini file whose location depends on registry-based setup and deployment checks. It then
 * passes each reply to checkForError, which turns known error texts into exceptions. GetLicense
 * skips this path and queries a fixed remote address directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Linq;
using System.Net;
using Microsoft.Win32;

namespace TorriMex
{
    public class VelriRexCmd
    {
        /// <summary>
        /// Shared by every request. An empty value means not loaded yet, and makeWebRequest then
        /// reads it from the ini file.
        /// </summary>
        private static string authToken    = "";
        private static string webPort      = "";

        /// <summary>
        /// Cast directly from the numeric "next" field of a USERLOOKUP reply, so these numbers must
        /// match what the service sends. A number not listed here still casts, to an undeclared
        /// value.
        /// </summary>
        public enum NextStepType 
        { 
            ERROR                   = -1,
            PASSWORD                = 0,
            OTP                     = 1,
            SIGNUP                  = 2,
            UNKNOWN_NEXT_STEP       = -2
        };

        public enum SetupConfigurationType
        {
            UNKOWN		            = 0,	// Error case, we don't know what this is type of setup
            DEFAULT                 = 1,	// The "normal" vx1 or warroom setup with a tray icon, and gui 
            PAAS                    = 2		// A headless Platform As A Service configuration without a tray or gui
        }




        /// <summary>
        /// Re-reads the token from the ini file on each call and refreshes the cache. An absent key
        /// or an unreadable file yields an empty string.
        /// </summary>
        public static string GetAuthToken()
        {
            authToken = GetValueFromIni("WebToken");
            return authToken;
        }
        /// <summary>
        /// Only changes the cache; the ini file is not written. A later connection failure replaces
        /// this value with the ini one.
        /// </summary>
        public static void SetAuthToken(string token)
        {
            authToken = token;
        }
        /// <summary>
        /// The WebPorts value is used unchanged as the port part of the request URL.
        /// </summary>
        public static string GetWebPort()
        {
            webPort = GetValueFromIni("WebPorts");
            return webPort;
        }
        public static void SetWebPort(string port)
        {
            webPort = port;
        }
        /// <summary>
        /// Read fresh from the ini file on every call and not cached, unlike the token and port.
        /// </summary>
        public static string GetWebRoot()
        {
            return GetValueFromIni("WebRoot");
        }
        /// <summary>
        /// Returns the value of the first line that splits on '=' into exactly two parts whose
        /// first part equals tokenName, compared exactly and without trimming. For example
        /// "WebToken=abc" gives "abc" for WebToken, while "WebToken=a=b" splits into three parts
        /// and is skipped. Read errors, including a missing file, are written to the console and
        /// give an empty string.
        /// </summary>
        protected static string GetValueFromIni(string tokenName)
        {
            string value = "";

            string sPath;
            // The headless check runs before the try below, so registry exceptions raised by
            // GetDeploymentType reach the caller instead of being logged.
            if (IsHeadlessConfiguration()) 
                sPath = System.Environment.GetEnvironmentVariable("ProgramW6432") + "\\VelriRex\\VelriRex Platform\\.velrirex\\HKCU_registry.ini";
            else
                sPath = Path.Combine( System.Environment.GetEnvironmentVariable("USERPROFILE"), ".velrirex", "HKCU_registry.ini");
        
            try
            {
                using (StreamReader sr = new StreamReader(sPath))
                {
                    // An empty file makes the first ReadLine return null, whose Split throws, and
                    // the catch then yields an empty string.
                    do
                    {
                        String[] token = sr.ReadLine().Split('=');
                        if (token.Length == 2)
                        {
                            if (token[0] == tokenName)
                            {
                                value = token[1];
                                break;
                            }
                        }
                    } while (sr.Peek() != -1);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(String.Format("Error parsing ini file at path {0}.  {1}", sPath, e.ToString() ));
            }

            return value;
        }

        // When running in the default modes the default configuration value will be set in the registry 
        // (currently under the HKEY_LOCAL_MACHINE SOFTWARE\\VelriRex\\VelriRex Platfrom key)
        // This value will be used to determine how to communicate with the platform.

        // However in the case of the Platform As A Service (PAAS) version of the platform that does not install a
        // client side gui, the configuration will not be set and thus "GetSetupConfiguration will return UNKOWN".
        // In this case it is appropriate to just assume that we are in PAAS configuration.
        public static SetupConfigurationType GetSetupConfiguration()
        {
            SetupConfigurationType setup = SetupConfigurationType.UNKOWN;

            try
            {
                // Opens the 64-bit registry view so the same key is read from both 32-bit and
                // 64-bit processes. A missing key, any exception, or a Configuration text other
                // than exactly "PAAS" or "DEFAULT" leaves UNKOWN.
                RegistryKey keyLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using (keyLM = keyLM.OpenSubKey("SOFTWARE\\VelriRex\\VelriRex Platform"))
                if(keyLM != null)
                {
                    string config = (string)keyLM.GetValue("Configuration", "");
                    if( config == "PAAS" )
                    {
                        setup = SetupConfigurationType.PAAS;
                    }
                    else if ( config == "DEFAULT" )
                    {
                        setup = SetupConfigurationType.DEFAULT;
                    }
                    else
                    {
                        setup = SetupConfigurationType.UNKOWN;
                    }
                }
            }
            catch (Exception)
            {
            }

            return setup;
        }

        /// <summary>
        /// Reads the registry twice on every call, and GetValueFromIni calls it on each ini lookup.
        /// </summary>
        public static bool IsHeadlessConfiguration()
        {
            SetupConfigurationType setup = GetSetupConfiguration();
            // Returns true only for a PAAS setup or a MatrixServer deployment. An UNKOWN setup
            // with any other deployment counts as not headless.
            DeploymentType deploy = GetDeploymentType();

            // The case where the "Configuration" value is not set is indicative of a PAAS type configuration
            // because we are no longer going to modify registry key values we mod the initial MSI to only set the "Configuration" string
            // for the headless configurations. If it is not set we can assume we are in the PAAS deployment senario and hence headless

            // The case for the MatrixServer is for inializing the platform with out using a GUI
            if ( setup == VelriRexCmd.SetupConfigurationType.PAAS || deploy == DeploymentType.MatrixServer )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sends EXIT. The reply is only passed through the shared error check.
        /// </summary>
        public static void StopPlatform()
        {
            String requestStr = String.Format("m=EXIT");
             makeRequest(requestStr);
        }

        public static List<string> GetIdentities()
        {
            List<string> gabriels = new List<string>();

            String requestStr = String.Format("m=GETACCOUNTS");
            String responseStr = makeRequest(requestStr);
            
            // A reply without an "m" key makes this indexer throw KeyNotFoundException.
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            if (responseDictionary["m"].ToString() == "INITIATEACTIVATENAME")
            {
                throw new InitiateActivateNameException();
            }

            // A missing "accounts" key gives an empty list. If reading the array fails, for
            // example on a non-string entry, the reply's "error" text is thrown as a plain
            // Exception when present; otherwise the original exception is rethrown.
            try
            {
                if (responseDictionary.ContainsKey("accounts"))
                {
                    JsonElement.ArrayEnumerator iterator =  responseDictionary["accounts"].EnumerateArray();
                    while (iterator.MoveNext())
                    {
                        gabriels.Add(iterator.Current.GetString());
                    }
                }
            }
            catch (Exception e)
            {
                if (responseDictionary.ContainsKey("error"))
                {
                    string error = responseDictionary["error"].ToString();
                    throw new Exception(error);
                }
                else
                {
                    throw e;
                }
            }

            return gabriels;
        }

        public static Account GetAccount(string identity)
        {
            Account details = new Account();

            String requestStr = String.Format("m=GETDEVICES&account={0}", identity);

            String responseStr = makeRequest(requestStr);

            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);

            if (responseDictionary["m"].ToString() == "INITIATEACTIVATENAME")
            {
                throw new InitiateActivateNameException();
            }

            // Needs the firstName, lastName and email keys in the GETDEVICES reply for this
            // identity; a missing one throws KeyNotFoundException.
            details.firstName =    responseDictionary["firstName"].ToString();
            details.lastName =     responseDictionary["lastName"].ToString();   
            details.emailAddress = responseDictionary["email"].ToString();   

            // Ok now get the registered gabriels for the level of service (max number of tenents) 
            // based on the user's license

            requestStr = "m=GETACCOUNTS";
            // A second, separate GETACCOUNTS request fills the identity list. Here a missing
            // "accounts" key throws, rather than giving an empty list as in GetIdentities.
            responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> gabrielsDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>( responseStr );
            details.gabrielIdentities = new List<string>();
            foreach (JsonElement gabriel in gabrielsDictionary["accounts"].EnumerateArray())
            {
                details.gabrielIdentities.Add( gabriel.ToString() );
            }

            return details;
        }

        public static SystemStatus GetSystemStatus()
        {
            SystemStatus sysStatus = new SystemStatus();
            String requestStr = String.Format("m=GETSYSTEMSTATUS");
            
            String responseStr = makeRequest(requestStr);
            // Values deserialize as boxed JsonElement, so ToString gives the element's text. Each
            // missing key gets a fixed placeholder instead of throwing.
            Dictionary<string, Object> statusDictionary = JsonSerializer.Deserialize<Dictionary<string, Object>>(responseStr);
            try
            {
                if (statusDictionary.ContainsKey("status"))
                {
                   sysStatus.status = statusDictionary["status"].ToString();
                }
                else 
                {
                    sysStatus.status = "status info missing";
                }

                if (statusDictionary.ContainsKey("registrar"))
                {
                    sysStatus.registrar = statusDictionary["registrar"].ToString();
                }
                else
                {
                    sysStatus.registrar = "unknown";
                }

                if ( statusDictionary.ContainsKey("version"))
                {
                    sysStatus.version = statusDictionary["version"].ToString();
                }
                else
                {
                    sysStatus.version = "version info missing";
                }

                if ( statusDictionary.ContainsKey("updatesReady"))
                {
                    // Any text other than "0" counts as ready: 0 gives false, while 1 or 2 gives
                    // true.
                    sysStatus.updatesReady = (statusDictionary["updatesReady"].ToString() != "0");
                }
                else
                {
                    sysStatus.updatesReady = false;
                }
            }
            catch (Exception e)
            {
                if (statusDictionary.ContainsKey("error"))
                {
                    string error = statusDictionary["error"].ToString();
                    throw new Exception(error);
                }
                else
                {
                    throw e;
                }
            }

            return sysStatus;
        }

        public static int GetNumActiveConnections()
        {
            int numConnections = 0;

            // The reply is either a JSON object carrying "m" and "error" or a JSON array with one
            // object per connection, so it is parsed first as an object and then as an array.
            String requestStr = String.Format("m=GETDEVICESTATUS&account=*");
            String responseStr = makeRequest(requestStr);

            // Parsing an array as a dictionary throws JsonException, which is ignored so the array
            // branch runs; InitiateActivateNameException is not caught and reaches the caller. An
            // object reply with any other error text also falls through, fails the array parse and
            // is handled by the second catch.
            try
            {
                // If there are no devices or no connections, the "m" element in the Dictionary will be WEBREPLYMSG
                // and there will also be an element "error" with a WEBREPLYMSG string
                Dictionary<string, JsonElement> vpnDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
                if (vpnDictionary["m"].ToString() == "INITIATEACTIVATENAME")
                {
                    throw new InitiateActivateNameException();
                }
                else if (vpnDictionary["m"].ToString() == "WEBREPLYMSG")
                {
                    String errorMsg = vpnDictionary["error"].ToString();
                    if (errorMsg == "No active VPNS")
                        return 0;
                }
            }
            catch (JsonException) { /* Do nothing, move on to next section */ }


            try
            {
                // The count is the number of array elements. Each element must also be an object
                // with a "relay" key, otherwise the loop throws and the catch below decides the
                // result.
                List<Object> vpns = JsonSerializer.Deserialize<List<Object>>(responseStr);
                numConnections = vpns.Count();

                for (int vpnIndex = 0; vpnIndex < numConnections; vpnIndex++)
                {
                    Dictionary<string, Object> vpnDictionary = JsonSerializer.Deserialize<Dictionary<string, Object>>(vpns[vpnIndex].ToString());
                    String peerInfo = vpnDictionary["relay"].ToString();
                }
            }
            catch (Exception e)
            {
                // Re-parses the reply as an object: "No active VPNS" gives 0, any other error text
                // is thrown as Exception, and an object with no error rethrows the original
                // failure. For an array reply this parse throws JsonException, which the inner
                // catch rethrows, so a malformed connection entry surfaces as JsonException.
                try
                {
                    Dictionary<string, Object> vpnDictionary = JsonSerializer.Deserialize<Dictionary<string, Object>>(responseStr);
                    if (vpnDictionary.ContainsKey("error"))
                    {
                        string error = vpnDictionary["error"].ToString();
                        if ( error == "No active VPNS" )
                            return 0;
                        throw new Exception(error);
                    }
                }
                catch (Exception e2)
                {
                    throw e2;
                }
                throw e;
            }


            return numConnections;
        }

        public static List<ConnectionDetails>GetVpnDetails()
        {
            List<ConnectionDetails> connections = new List<ConnectionDetails>();

            // Each array element must carry all twelve keys read below. JSON names such as
            // "uptime" and "roundtrip" map to upTime and roundTrip, and a missing key sends
            // control to the catch.
            String requestStr = String.Format("m=GETDEVICESTATUS&account=*");
            String responseStr = makeRequest(requestStr);

            try
            {
                // Handles the same two reply shapes as GetNumActiveConnections, but parses as an
                // array first with no object pre-check.
                List<Object> vpns = JsonSerializer.Deserialize<List<Object>>(responseStr);
                int numConnections = vpns.Count();
                for (int vpnIndex = 0; vpnIndex < numConnections; vpnIndex++)
                {
                    Dictionary<string, Object> vpnDictionary = JsonSerializer.Deserialize<Dictionary<string, Object>>(vpns[vpnIndex].ToString());
                    ConnectionDetails connDet = new ConnectionDetails()
                    {
                        name = vpnDictionary["name"].ToString(),
                        connectedAs = vpnDictionary["connectedAs"].ToString(),
                        connection = vpnDictionary["connection"].ToString(),
                        upTime = vpnDictionary["uptime"].ToString(),
                        roundTrip = vpnDictionary["roundtrip"].ToString(),
                        tcpReceived = vpnDictionary["tcpReceived"].ToString(),
                        tcpSent = vpnDictionary["tcpSent"].ToString(),
                        udpReceived = vpnDictionary["udpReceived"].ToString(),
                        udpSent = vpnDictionary["udpSent"].ToString(),
                        relay = vpnDictionary["relay"].ToString(),
                        udpDirect = vpnDictionary["udpDirect"].ToString(),
                        udpAddress = vpnDictionary["udpAddress"].ToString()
                    };

                    connections.Add(connDet);
                }
            }
            catch (Exception e)
            {
                // "No active VPNS" returns the still-empty list and any other error text is
                // thrown. For an array reply, this re-parse throws JsonException, so a bad entry
                // surfaces as that rather than KeyNotFoundException and no partial list is
                // returned.
                try
                {
                    Dictionary<string, Object> vpnDictionary = JsonSerializer.Deserialize<Dictionary<string, Object>>(responseStr);
                    if (vpnDictionary.ContainsKey("error"))
                    {
                        string error = vpnDictionary["error"].ToString();
                        if ( error == "No active VPNS" )
                            return connections;

                        throw new Exception(error);
                    }
                }
                catch (Exception e2)
                {
                    throw e2;
                }
                throw e;
            }

            return connections;
        }

        public static void DeleteAllLocalDevices()
        {
            String requestStr = "m=DELETE_ALL_LOCAL_DEVICES";
            String responseStr = makeRequest(requestStr);
            // Only the "m" field is checked here; most error texts are already thrown inside
            // makeRequest.
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            if (responseDictionary["m"].ToString() == "INITIATEACTIVATENAME")
            {
                throw new InitiateActivateNameException();
            }
        }

        public static void DeleteDevice(string deviceName, string identity)
        {
            string requestStr = String.Format("m=DEVICEACTION&action=DELETE&name={0}&account={1}", deviceName, identity);
            String responseStr = makeRequest(requestStr);
            // As with DeleteAllLocalDevices, success is signaled only by returning without an
            // exception.
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            if (responseDictionary["m"].ToString() == "INITIATEACTIVATENAME")
            {
                throw new InitiateActivateNameException();
            }
        }

        public static bool ActivateDevice(String userName, string identity, string password)
        {
            String requestStr = "";
            String responseStr = "";
            // The user name and password are URL encoded, so a '&' or '=' in them stays in its own
            // parameter.
            requestStr = String.Format("m=ACTIVATENAME&userName={0}&identity={1}&pass={2}", Uri.EscapeDataString(userName), identity, Uri.EscapeDataString(password));
            responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            // The reply must contain an "error" key, which is empty on success. Most non-empty
            // error texts are already turned into exceptions inside makeRequest, so callers must
            // expect those as well as a false result.
            string error = responseDictionary["error"].ToString();
            if (error.Length > 0)
                return false;

            return true;
        }

        public static NextStepType LookupUser(string emailAddress)
        {
            NextStepType nextValue = NextStepType.ERROR;
            String requestStr = "";
            String responseStr = "";
            requestStr = String.Format("m=USERLOOKUP&username={0}", Uri.EscapeDataString(emailAddress));
            responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            // GetInt16 throws if "next" is not a number that fits in Int16, and a missing key
            // leaves ERROR. For example next = 1 casts to OTP.
            if (responseDictionary.ContainsKey("next"))
                nextValue = (NextStepType)responseDictionary["next"].GetInt16();

            return nextValue;
        }

        public static Dictionary<string, string> RequestIdentities(string emailAddress, string password, string deviceType)
        {
            Dictionary<string, string> identities = new Dictionary<string, string>();
            String requestStr = "";
            String responseStr = "";
            requestStr = String.Format("m=REQUESTIDENTITIES&username={0}&password={1}&deviceType={2}", Uri.EscapeDataString(emailAddress), Uri.EscapeDataString(password), deviceType);
            responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            
            // Each activationResults entry needs "identity" and "response" keys, and a repeated
            // identity makes Dictionary.Add throw ArgumentException. A missing activationResults
            // key gives an empty dictionary.
            if (responseDictionary.ContainsKey("activationResults"))
            {
                JsonElement results = responseDictionary["activationResults"];
                List<object> list = JsonSerializer.Deserialize<List<object>>(results.ToString());
                foreach (object item in list)
                {
                    Dictionary<string, JsonElement> activation = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(item.ToString());
                    string identity = activation["identity"].ToString();
                    string response = activation["response"].ToString();
                    identities.Add(identity, response);
                }
            }
            return identities;
        }

        /// <summary>
        /// Sends a one-time code instead of a password and also reports the isNew and newPassword
        /// flags from the reply.
        /// </summary>
        public static Dictionary<string, string> RequestIdentities(string emailAddress, string otp, string deviceType, ref bool isNew, ref bool newPassword)
        {
            Dictionary<string, string> identities = new Dictionary<string, string>();
            String requestStr = "";
            String responseStr = "";
            requestStr = String.Format("m=REQUESTIDENTITIES&username={0}&otp={1}&deviceType={2}", Uri.EscapeDataString(emailAddress), otp, deviceType);
            responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);

            if (responseDictionary.ContainsKey("activationResults"))
            {
                JsonElement results = responseDictionary["activationResults"];
                List<object> list = JsonSerializer.Deserialize<List<object>>(results.ToString());
                foreach (object item in list)
                {
                    Dictionary<string, JsonElement> activation = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(item.ToString());
                    string identity = activation["identity"].ToString();
                    string response = activation["response"].ToString();
                    identities.Add(identity, response);
                }
            }

            // Each flag is written only when its key is present, so otherwise the caller's value
            // is kept. GetBoolean throws if the value is not a JSON boolean.
            if (responseDictionary.ContainsKey("isNew"))
                isNew = responseDictionary["isNew"].GetBoolean();
            if (responseDictionary.ContainsKey("newPassword"))
                newPassword = responseDictionary["newPassword"].GetBoolean();

            return identities;
        }


        /// <summary>
        /// Sends a SIGNUP request and returns its activation results in the same
        /// identity-to-response form as RequestIdentities.
        /// </summary>
        public static Dictionary<string, string> Signup(string emailAddress, string domain, string password, string deviceType, string firstName, string lastName, int licenseVer)
        {
            Dictionary<string, string> identities = new Dictionary<string, string>();
            String requestStr = "";
            String responseStr = "";
            requestStr = String.Format("m=SIGNUP&username={0}&newPassword={1}&deviceType={2}&fname={3}&lname={4}&license={5}&domain={6}", Uri.EscapeDataString(emailAddress), Uri.EscapeDataString(password), deviceType, firstName, lastName,licenseVer, domain);
            responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);

           // Handles activationResults the same way as RequestIdentities, including the exception
           // on a repeated identity.
           if (responseDictionary.ContainsKey("activationResults"))
            {
                JsonElement results = responseDictionary["activationResults"];
                List<object> list = JsonSerializer.Deserialize<List<object>>(results.ToString());
                foreach (object item in list)
                {
                    Dictionary<string, JsonElement> activation = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(item.ToString());
                    string identity = activation["identity"].ToString();
                    string response = activation["response"].ToString();
                    identities.Add(identity, response);
                }
            }
            return identities;
        }

        /// <summary>
        /// Bypasses makeRequest and sends a direct GET to a fixed remote address, with no token, no
        /// retry and no shared error check. Web failures become ConnectionException, while JSON or
        /// GetInt16 failures reach the caller unchanged.
        /// </summary>
        public static LicenseInfo GetLicense()
        {
            LicenseInfo licInfo = new LicenseInfo();

            try
            {
                WebRequest request = WebRequest.Create("https://velrirex.net/api/v1/license");
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                String responseStr;
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }

                Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
                if (responseDictionary.ContainsKey("version"))
                    licInfo.version = responseDictionary["version"].GetInt16();
                if (responseDictionary.ContainsKey("license"))
                    licInfo.license = responseDictionary["license"].ToString();
            }
            catch (WebException)
            {
                throw new ConnectionException();
            }

            return licInfo;
        }

        public static string GetLogLevel()
        {
            string level = "UNKNOWN";
            // LOGLEVEL with no level parameter reads the current level from "newLevel"; UNKNOWN is
            // returned when that key is absent.
            String requestStr = "m=LOGLEVEL";
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            if (responseDictionary.ContainsKey("newLevel"))
                level = responseDictionary["newLevel"].ToString();

            return level;
        }

        public static bool SetLogLevel(string logLevel)
        {
            String requestStr = String.Format("m=LOGLEVEL&level={0}", logLevel);
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            // Success requires the service to echo back exactly the requested level text, compared
            // case-sensitively.
            if (responseDictionary.ContainsKey("newLevel"))
                if (responseDictionary["newLevel"].ToString() == logLevel)
                    return true;

            return false;
        }

        public static void LogMessage(string message, string tag, string level = "")
        {
            string requestStr = "";
            // An empty level leaves the level parameter out of the request entirely.
            if (level == "")
            {
                requestStr = String.Format("m=LOGMESSAGE&msg={0}&tag={1}", Uri.EscapeDataString(message), tag);
            }
            else 
            {
                requestStr = String.Format("m=LOGMESSAGE&msg={0}&tag={1}&level={2}", Uri.EscapeDataString(message), tag,level);
            }
            
            // Request failures of any kind, including a connection failure after makeRequest's
            // retry, are swallowed here.
            try
            {
                 makeRequest(requestStr);
            } catch ( Exception) 
            {
               // Not going to worry if this has trouble.
            }
        }

        public static string GetUpdateChannel()
        {
            // NONE is returned when the reply has no "channel" key.
            string channel = "NONE";
            String requestStr = "m=GETUPDATECHANNELSTRING";
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            if (responseDictionary.ContainsKey("channel"))
                channel = responseDictionary["channel"].ToString();

            return channel;
        }

        public static bool SetUpdateChannel(string channel)
        {
            String requestStr = String.Format("m=SETUPDATECHANNELSTRING&channel={0}", channel);
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            // Success means the reply echoes the exact channel text.
            if (responseDictionary.ContainsKey("channel"))
                if (responseDictionary["channel"].ToString() == channel)
                    return true;

            return false;
        }


        public static List<GroupLogging> GetGroupLogging()
        {
            List<GroupLogging> groupLogging = new List<GroupLogging>();

            // Group entries come from the "groupLogging" array of the same GETSYSTEMSTATUS reply
            // that GetSystemStatus reads; a missing key gives an empty list.
            String requestStr = "m=GETSYSTEMSTATUS";
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            if (responseDictionary.ContainsKey("groupLogging"))
            {
                JsonElement groups = responseDictionary["groupLogging"];
                List<object> list = JsonSerializer.Deserialize<List<object>>(groups.ToString());
                foreach (object item in list)
                {
                    Dictionary<string, JsonElement> gl = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(item.ToString());
                    string name = gl["name"].ToString();
                    // id and state are parsed from the element text with Int16.Parse, so both the
                    // number 3 and the string "3" give 3. Non-numeric text throws FormatException
                    // and values beyond Int16 range throw OverflowException. The state number is
                    // cast straight to GroupLoggingState.
                    int id = Int16.Parse(gl["id"].ToString());
                    GroupLoggingState state = (GroupLoggingState)Int16.Parse(gl["state"].ToString());
                    GroupLogging gll = new GroupLogging(name, id, state);
                    groupLogging.Add(gll);
                }
            }
            return groupLogging;
        }

        public static void SetGroupLogging(GroupLogging groupLog)
        {
            // Sends the state as its enum number together with the group id. The reply is
            // deserialized but not read, and a reply that is not a JSON object makes that call
            // throw JsonException.
            String requestStr = String.Format("m=ENABLEMESSAGELOG&state={0}&groupId={1}", (int)groupLog.state, groupLog.id);
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
        }


        public static UpdateStatus CheckForUpdates(AppType app)
        {
            UpdateStatus status = UpdateStatus.NoUpdate;
            // Any app type other than WARROOM is sent as vx1.
            String appName = app == AppType.WARROOM ? "warroom" : "vx1";
            String requestStr = String.Format("m=CHECKFORUPDATES&appname={0}", appName);
            String responseStr = makeRequest(requestStr);
            Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseStr);
            // A missing status key gives NoUpdate. An unlisted status text throws
            // UnexpectedUpdateStatusException, and a non-string status makes GetString throw.
            if (responseDictionary.ContainsKey("status"))
            {
                string updateStatus = responseDictionary["status"].GetString();
                if (updateStatus == "none")
                    status = UpdateStatus.NoUpdate;
                else if (updateStatus == "ready")
                    status = UpdateStatus.ReadyToUpdate;
                else if (updateStatus == "pending")
                    status = UpdateStatus.PendingDownload;
                else if (updateStatus == "tryagain")
                    status = UpdateStatus.TryAgain;
                else if (updateStatus == "error")
                    status = UpdateStatus.Error;
                else if (updateStatus == "checking")
                    status = UpdateStatus.Checking;
                else 
                    throw new UnexpectedUpdateStatusException(String.Format("Unexpected update status {0}", updateStatus));
            }

            return status;
        }


        public static void InstallUpdates()
        {
            // Sends INSTALLUPDATES. The reply is not read, so only the error check inside
            // makeRequest can report a failure.
            String requestStr = String.Format("m=INSTALLUPDATES");
            String responseStr = makeRequest(requestStr);
        }

        /// <summary>
        /// Retries once: a ConnectionException re-reads the token and port from the ini file and
        /// repeats the request, and a second failure reaches the caller. Other exceptions, such as
        /// NoAccessException or AuthenticationException from checkForError, are not retried.
        /// </summary>
        private static string makeRequest(string requestStr)
        {
            try
            {
                return makeWebRequest(requestStr);
            }
            catch (ConnectionException)
            {
                GetAuthToken(); // may have to recalculate Auth Token
                GetWebPort();   // may have to recalculate the port

                return makeWebRequest(requestStr);
            }
        }


        private static string makeWebRequest(string requestStr)
        {
            string responseText = "";
            // The token and port are loaded from the ini file only while empty. An empty ini value
            // leaves them empty, so the lookup repeats on the next call.
            if (authToken.Length == 0)
                GetAuthToken();
            if (webPort.Length == 0)
                GetWebPort();

            try
            {
                // The token and the request text are joined into the query string after /velrirex
                // on localhost at the cached port, so requestStr must already be a valid query
                // fragment.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(String.Format("https://localhost:{0}/velrirex?token={1}&{2}", webPort, authToken, requestStr));
                request.Referer = "https://localhost";
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            responseText = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException)
            {
                // GetResponse throws WebException both for failed connections and for error HTTP
                // statuses. Both become ConnectionException, which makeRequest uses to trigger its
                // retry.
                throw new ConnectionException();
            }
            // The error check runs only on a reply that was read successfully, and may throw
            // instead of letting it be returned.
            checkForError(responseText);
            return responseText;
        }

        /// <summary>
        /// Only a JSON object reply is inspected. Its "error" text is checked first, so a reply
        /// with both a mapped error and m=INITIATEACTIVATENAME throws the error exception. Empty
        /// errors and "No active VPNS" pass. A reply that is a JSON array or not JSON fails the
        /// parse and is logged to the console, and makeWebRequest still returns it.
        /// </summary>
        private static void checkForError(string responseText)
        {
            try
            {
                Dictionary<string, JsonElement> responseDictionary = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(responseText);
                if (responseDictionary.ContainsKey("error"))
                {
                    string error = responseDictionary["error"].ToString();
                    if (error == "No Access")
                        throw new NoAccessException();
                    /*Invalid Credentials response string can be: 
                     *in ActivateNameResultsCMD::makeReply. Contains:   
                     *                                          "ERROR - Username or password error." and
                     *also in gov_platform ACTIVATERESULT         "Bad email address, password or activation code"
                     */
                    else if (error == "ERROR - Username or password error.")
                        throw new AuthenticationException(error);
                    else if (error == "Bad email address, password or activation code")
                        throw new AuthenticationException(error);
                    // "No active VPNS" is left to the connection callers, which count it as none.
                    else if (!String.IsNullOrEmpty( error ) && error != "No active VPNS")
                        throw new Exception(error);
                }
                if (responseDictionary.ContainsKey("m"))
                {
                    if (responseDictionary["m"].ToString() == "INITIATEACTIVATENAME")
                    {
                        throw new InitiateActivateNameException();
                    }
                }
            }
            catch (System.Text.Json.JsonException)
            {
                Console.WriteLine("got a json exception");
            }
        }

        /// <summary>
        /// When the key exists, an unknown or missing InstallType counts as VelriRexOne. Unknown is
        /// returned only when the registry key is absent.
        /// </summary>
        public static DeploymentType GetDeploymentType()
        {
            DeploymentType type = DeploymentType.Unknown;

            // Unlike GetSetupConfiguration, registry exceptions here are not caught and propagate
            // to the caller. A non-string InstallType value makes the cast below throw
            // InvalidCastException.
            RegistryKey keyLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using (keyLM = keyLM.OpenSubKey("SOFTWARE\\VelriRex\\VelriRex Platform"))
            if (keyLM != null)
            {
                string installType = (string)keyLM.GetValue("InstallType", "Not Found");
                if (installType == "WARROOM")
                    type = DeploymentType.WarRoom;
                else if (installType == "VXONE")
                    type = DeploymentType.VelriRexOne;
                else if (installType == "MATRIXSRV")
                    type = DeploymentType.MatrixServer;
                else
                    type = DeploymentType.VelriRexOne;
            }

            return type;
        }
    }
}
