using System;

namespace PAT.Common
{
    /// <summary>Thrown when the user stops a running job.</summary>
    public class CancelRunningException : Exception
    {
        public CancelRunningException()
        {
        }

        public CancelRunningException(string message) : base(message)
        {
        }
    }
}
