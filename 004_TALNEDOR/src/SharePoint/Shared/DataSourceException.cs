/*
 * Exception type for data source failures, offering the usual exception constructors, including
 * one that rebuilds it from serialized data.
 */
namespace TALNEDOR.SharePoint.Shared
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DataSourceException : Exception
    {
        public DataSourceException()
        {
        }

        public DataSourceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Used during deserialization to restore the base exception state.
        /// </summary>
        protected DataSourceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public DataSourceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
