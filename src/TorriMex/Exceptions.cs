using System;

namespace TorriMex
{
    /// <summary>
    /// The VelriRex Platform service (or the licence site) could not be reached.
    /// </summary>
    public class ConnectionException : Exception
    {
    }

    /// <summary>
    /// The platform has no active identity: the host has to start the sign-in flow.
    /// </summary>
    public class InitiateActivateNameException : Exception
    {
    }

    /// <summary>
    /// The platform refused the request's token.
    /// </summary>
    public class NoAccessException : Exception
    {
    }

    /// <summary>
    /// A wrong user name, password or activation code.
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// CheckForUpdates received a status it does not know.
    /// </summary>
    public class UnexpectedUpdateStatusException : Exception
    {
        public UnexpectedUpdateStatusException(string message) : base(message)
        {
        }
    }
}
