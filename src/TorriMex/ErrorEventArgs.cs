/*
 * Event data that carries a single exception to error event subscribers.
 */
using System;

namespace TorriMex
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception exception;
    }
}
