/*
 * Enumerates fixed properties of a SharePoint web, its site collection and the current user, such
 * as title, URL, locale settings, associated groups and administrator flags.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace TALNEDOR.WebParts
{
    public enum FixedWebProperties
    {
        AssociatedMemberGroup,

        AssociatedOwnerGroup,

        AssociatedVisitorGroup,

        Author,

        CurrentUser,

        Language,

        LocaleLCID,

        LocaleName,

        MasterUrl,

        Name,

        PortalName,

        PortalUrl,

        RequestAccessEmail,

        Title,

        Url,

        UserIsSiteAdmin,

        UserIsWebAdmin,

        WebTemplate,

        /// <summary>
        /// SiteCollectionOwner is last; inserting a member earlier would shift the numeric values
        /// of every member after it.
        /// </summary>
        SiteCollectionOwner

    }
}
