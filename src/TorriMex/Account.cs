using System.Collections.Generic;

namespace TorriMex
{
    /// <summary>
    /// The user of an identity and the identities active on this device.
    /// </summary>
    public class Account
    {
        public string firstName;
        public string lastName;
        public string emailAddress;
        public List<string> gabrielIdentities;

        /// <summary>
        /// A device identity is "&lt;device&gt;.&lt;identity&gt;": gives the part after the first dot,
        /// or the whole string when there is none.
        /// </summary>
        public static string GetIdentityFromDeviceIdentity(string deviceIdentity)
        {
            int dot = deviceIdentity.IndexOf('.');
            return dot < 0 ? deviceIdentity : deviceIdentity.Substring(dot + 1);
        }
    }
}
