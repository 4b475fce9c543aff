using System;
using System.Xml.Serialization;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Contains a collection of filters for a generic list.
    /// </summary>
    [Serializable]
    public class FilterCollection<T> : HashList<string, T> where T : Filter
    {
        /// <summary>
        /// Filters are keyed by a string; the attribute keeps the collection serializable with the
        /// web part.
        /// </summary>
        public FilterCollection()
        {
        }
    }

    [Serializable]
    public class Filters : FilterCollection<Filter>
    {

    }
}
