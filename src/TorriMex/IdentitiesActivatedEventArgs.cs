using System;
using System.Collections.Generic;

namespace TorriMex
{
    /// <summary>
    /// Carries each activated identity with the platform's response to the host.
    /// </summary>
    public class IdentitiesActivatedEventArgs : EventArgs
    {
        public Dictionary<string, string> IdentitiesAndResponses;
    }
}
