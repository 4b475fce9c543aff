using System;
using System.Collections.Generic;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>The values a filter compares a field with.</summary>
    [Serializable]
    public class FilterValues : List<FilterValue>
    {
    }
}
