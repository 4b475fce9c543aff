using System;

namespace TALNEDOR.SharePointObjects
{
    /// <summary>
    /// Represents an exception in the TALNEDOR.SharePointObjects namespace.
    /// </summary>
    public class SharePointObjectsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the SharePointObjectsException class
        /// </summary>
        /// <param name="message">Message containing information about the exception</param>
        public SharePointObjectsException(string message)
            : base(message)
        {
        }
    }
}
