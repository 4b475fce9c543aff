using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace TALNEDOR.SharePoint.Shared
{
	/// <summary>
	/// Where content is gathered from: only the current web, the current web and its subwebs, or
	/// the whole site collection.
	/// </summary>
	public enum ContentByTypeScope
	{
		/// <summary>
		/// Only from the current web
		/// </summary>
		CurrentWeb,
		/// <summary>
		/// From the current web and below
		/// </summary>
		CurrentWebAndBelow,
		/// <summary>
		/// From the whole site collection
		/// </summary>
		SiteCollection
	}
}
