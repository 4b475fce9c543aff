using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;

namespace TALNEDOR.SharePointObjects
{
	/// <summary>
	/// Records lists, and optionally their items, that use an indexed site column.
	/// </summary>
	internal class SiteColumnListReferences : ObjectReferenceList
	{

		public SiteColumnListReferences(LicensingMode licensingMode)
			: base(licensingMode)
		{
		}

		public override ObjectReferenceType ObjectReferenceType
		{
			get { return ObjectReferenceType.SiteColumnList; }
		}

		/// <summary>
		/// Collects all the list objects that have an association with a SiteColumn
		/// </summary>
		/// <param name="list">The list being indexed</param>
		internal void Add(SPList list, SiteObjectList objects, SPWeb web, SPSite site, SPWebApplication webApplication)
		{
			foreach (SPField field in list.Fields)
			{
				if (SiteColumnList.IsSiteColumn(web, field))
				{
					// Find the referneced site column in the site column
					// indexed list to determine if it is to be indexed
					// and under what scope
					var siteObject = objects.GetItemById(field.Id.ToString("B"));
					if (siteObject != null)
					{
						if (siteObject.Index)
						{
							if (Globals.MatchingScope
								(siteObject, webApplication, site, web))
							{

								string refId = Globals.GetReferenceId(siteObject, field);

								ObjectReference reference = new ObjectReference(
									list.ID.ToString("B"),
									list.Title,
									refId,
									ObjectReferenceType.SiteColumnList);
								reference.Url = string.Format(
											"{0}/_layouts/FldEdit.aspx?List={1}&Field={2}",
											web.Url,
											HttpUtility.UrlEncode(list.ID.ToString()),
											field.InternalName);
								reference.SiteTitle = web.Title;
								reference.SiteUrl = web.Url;
								reference.ListTitle = list.Title;
								reference.ListUrl = site.MakeFullUrl(list.DefaultViewUrl);
								this.Add(reference);

								// Item references are only gathered when the column's settings ask
								// for them, because this reads every item in the list.
								if (siteObject.IndexItems)
								{
									AddItemReferences(field, siteObject, list, site, web, refId);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects all the list item objects in a list object that have an 
		/// association with a SiteColumn
		/// </summary>
		/// <param name="field">The field on the list being indexed</param>
		/// <param name="siteObject">The SiteColumn being indexed for the list</param>
		/// <param name="list">The site list</param>
		private void AddItemReferences(
			SPField field, 
			SiteObject siteObject, 
			SPList list, 
			SPSite site, 
			SPWeb web,
			string refId)
		{
			foreach (SPListItem item in list.Items)
			{
				// An item counts as using the column only when its value for that field is not
				// null.
				if (item[field.Id] != null)
				{
					ObjectReference reference = new ObjectReference(
						item.UniqueId.ToString("B"),
						Globals.GetItemTitle(item),
						refId,
						ObjectReferenceType.SiteColumnListItem);
					reference.Url = Globals.GetItemUrl(site.MakeFullUrl(list.DefaultViewUrl), item, site.MakeFullUrl(item.Url));
					reference.SiteTitle = web.Title;
					reference.SiteUrl = web.Url;
					reference.ListTitle = list.Title;
					reference.ListUrl = site.MakeFullUrl(list.DefaultViewUrl);
					Add(reference);
				}
			}
		}





	}
}
