/*
 * A layouts page that, on load, works out a target URL from the query string and redirects to it.
 * A GoTo parameter wins and is used after URL decoding. Without it, the SiteId, WebId, ListId,
 * ItemId and Folder parameters lead to the site, web, list, an item's folder or an item's display
 * form, going as deep as the given ids allow. The query string is read lazily through GetParam,
 * and no redirect happens when no URL results.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Collections.Specialized;

namespace TALNEDOR.SharePoint.Shared
{
	public class TALNEDORRedirect: UnsecuredLayoutsPageBase
	{
		#region Fields
		private NameValueCollection _queryString = null;
		#endregion

		#region Event triggers
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			ReDirect();
		}
		#endregion

		#region Methods
		private string GetParam(string key)
		{
			if(_queryString == null)
			{
				_queryString = Request.QueryString;
			}
			return _queryString[key];
		}

		private void ReDirect()
		{
			string targetUrl = null;
			string goTo = GetParam("GoTo");
			if(!string.IsNullOrEmpty(goTo))
			{
			    targetUrl = System.Web.HttpUtility.UrlDecode(goTo).Trim();
			    // A trailing "?id=" with no number is cut off, case-insensitively, so
			    // ".../DispForm.aspx?ID=" becomes ".../DispForm.aspx".
			    if (targetUrl.ToLower().EndsWith("?id="))
			        targetUrl = targetUrl.Substring(0, targetUrl.Length - 4);
			}
			else
			{
				string siteId = GetParam("SiteId");
				if (string.IsNullOrEmpty(siteId))
				{
					// Without GoTo a SiteId is required; a malformed SiteId, WebId or ListId makes
					// the Guid constructor throw.
					throw new Exception("Parameter SiteId cannot be found.");
				}
				string webId = GetParam("WebId");
				string listId = GetParam("ListId");
                string source = GetParam("Source");
                
				using (SPSite site = new SPSite(new Guid(siteId)))
				{
					if (string.IsNullOrEmpty(webId))
					{
						targetUrl = site.Url;
					}
					else
					{
						using (SPWeb web = site.OpenWeb(new Guid(webId)))
						{
							if (string.IsNullOrEmpty(listId))
							{
								targetUrl = web.Url;
							}
							else
							{
								SPList list = web.Lists[new Guid(listId)];
								string folderParam = GetParam("Folder");
								string itemIdParam = GetParam("ItemId");
								int itemId = 0;

                                // A missing or non-numeric ItemId leaves itemId at 0, which falls
                                // back to the list's default view.
                                int.TryParse(itemIdParam, out itemId);
								if (itemId > 0)
								{
									SPListItem item = list.Items.GetItemById(itemId);
									if (item != null)
									{
										// Folder=1 leads to the folder holding the item: the web
										// URL plus the directory part of the item's web-relative
										// URL.
										if (folderParam == "1")
										{
											targetUrl = string.Format("{0}/{1}", web.Url, SPUtility.GetUrlDirectory(item.Url));
										}
										else
										{
											targetUrl = list.Forms[PAGETYPE.PAGE_DISPLAYFORM].ServerRelativeUrl
											+ "?ID=" + itemId + "&Source=" + System.Web.HttpUtility.UrlEncode(source);
										}
									}
									else
									{
										targetUrl = list.DefaultViewUrl;
									}
								}
								else
								{
									targetUrl = list.DefaultViewUrl;
								}
							}
						}
					}
				}
			}

			// An empty target, such as a GoTo that trims to nothing, skips the redirect, so the
			// page renders normally.
			if (!string.IsNullOrEmpty(targetUrl))
				SPUtility.Redirect(targetUrl, SPRedirectFlags.CheckUrl, Context);
		}
		#endregion
	}
}
