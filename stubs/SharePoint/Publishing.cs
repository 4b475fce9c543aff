// Stand-in for SharePoint Server's publishing cross-list query (Microsoft.SharePoint.Publishing):
// the same query as SPSiteDataQuery, run from the web at WebUrl.
using System.Data;

namespace Microsoft.SharePoint.Publishing
{
    public class CrossListQueryInfo
    {
        public uint RowLimit { get; set; }
        public string WebUrl { get; set; }
        public string Query { get; set; }
        public string Lists { get; set; }
        public string Webs { get; set; }
        public string ViewFields { get; set; }
    }

    public class CrossListQueryCache
    {
        private readonly CrossListQueryInfo _info;
        public CrossListQueryCache(CrossListQueryInfo info) { _info = info; }

        public DataTable GetSiteData(SPSite site)
        {
            var query = new SPSiteDataQuery { Lists = _info.Lists, ViewFields = _info.ViewFields, Query = _info.Query, RowLimit = _info.RowLimit, Webs = _info.Webs };
            return site.OpenWeb(_info.WebUrl).GetSiteData(query);
        }
    }
}
