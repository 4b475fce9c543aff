/*
 * Shared static helpers used by the indexing code: display texts for reference types, scopes and
 * index-by properties, URL shaping, scope matching, and extraction of the key stored with each
 * reference. The reference collectors call MatchingScope to decide whether an indexed SiteObject
 * applies to the place being walked, then GetReferenceId to pick the stored key according to that
 * object's IndexByProperty. No state is kept; every method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
	public static class Globals
	{
		public const int NAMESEARCHLENGTH = 50;
		public const string MENUFEATUREID = "A2D3E4E5-34AB-4c2d-8BCE-44271AF94542";
		public const string NOTAPPLICABLE = "N/A";

		/// <summary>
		/// Maps each listed reference type to its display sentence; Unknown or any unlisted value
		/// gives an empty string, not the enum name.
		/// </summary>
		public static string GetReferenceTypeDescription(ObjectReferenceType objectReferenceType)
		{

			switch (objectReferenceType)
			{
				case ObjectReferenceType.ContentTypeList:
					return "Content type associated to a list";

				case ObjectReferenceType.ContentTypeListItem:
					return "Content type of a list item";

				case ObjectReferenceType.SiteColumnList:
					return "Site column associated to a list";

				case ObjectReferenceType.SiteColumnListItem:
					return "Site column used by a list item";

				case ObjectReferenceType.SiteColumnContentType:
					return "Site column associated to a content type";

				case ObjectReferenceType.ContentTypeParent:
					return "Content type is parent of a content type";

				case ObjectReferenceType.SharePointGroupWeb:
					return "Role assignment to a site";

				case ObjectReferenceType.SharePointGroupList:
					return "Role assignment to a list";

				case ObjectReferenceType.SharePointGroupFolder:
					return "Role assignment to a folder";

				case ObjectReferenceType.SharePointGroupItem:
					return "Role assignment to a list item";

				case ObjectReferenceType.FeatureDefinitionFarm:
					return "Feature activation for this farm";

				case ObjectReferenceType.FeatureDefinitionWebApplication:
					return "Feature activation for a web application";

				case ObjectReferenceType.FeatureDefinitionSite:
					return "Feature activation for a site collection";

				case ObjectReferenceType.FeatureDefinitionWeb:
					return "Feature activation for a site";
				
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Unlike the reference-type texts, an unlisted scope falls back to its enum name.
		/// </summary>
		public static string GetScopeDescription(ObjectReferenceScope scope)
		{
			switch (scope)
			{
				case ObjectReferenceScope.Farm:
					return "Farm";

				case ObjectReferenceScope.SiteCollection:
					return "Site Collection";

				case ObjectReferenceScope.WebApplication:
					return "Web Application";

				case ObjectReferenceScope.Web:
					return "Site";

				default:
					return scope.ToString();
			}
		}

		/// <summary>
		/// Builds a new list of five fixed content type id strings on each call, so a caller may
		/// change the returned list without affecting later calls.
		/// </summary>
		internal static List<string> GetDemoContentTypes()
		{
			List<string> items = new List<string>();
			items.Add("0x0101");
			items.Add("0x0102");
			items.Add("0x0104");
			items.Add("0x0108");
			items.Add("0x010a");
			
			return items;
		}

		internal static string IndexByPropertyDescription(IndexByProperty indexByProperty)
		{
			switch (indexByProperty)
			{
				case IndexByProperty.Id:
					return "Id";

				case IndexByProperty.InternalName:
					return "Internal name";

				case IndexByProperty.DisplayName:
					return "Display name";
				
				default:
					return indexByProperty.ToString();
			}
		}

		/// <summary>
		/// Null, empty or a lone "/" (spaces around it ignored) become an empty string; any other
		/// value comes back exactly as given, untrimmed.
		/// </summary>
		internal static string GetRelativeUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return string.Empty;

			if (url.Trim() == "/")
				return string.Empty;

			return url;
		}


		internal static string GetItemUrl(string viewUrl, SPListItem item, string itemUrl)
		{
			string result = viewUrl;

			// Lowercasing is only for the search; the cut below is taken from the original string,
			// so its casing is kept. pos > 0 means a match at index 0 falls through to the next
			// case.
			int pos = result.ToLower().IndexOf("/forms/");
			if (pos > 0)
			{
				// pos + 6 keeps "/Forms" without its trailing slash, which is why the appended
				// page starts with "/".
				result = result.Substring(0, pos + 6);
				result += string.Format("/DispForm.aspx?ID={0}", item.ID);
			}
			else if (result.ToLower().EndsWith(".aspx"))
			{
				// Keeps everything up to and including the last "/", so the page name is appended
				// without a slash.
				result = result.Substring(0, result.LastIndexOf("/") + 1);
				result += string.Format("DispForm.aspx?ID={0}", item.ID);
			}
			else
			{
				result = itemUrl;
			}

			return result;

		}


		/// <summary>
		/// Farm scope always matches; the other scopes compare the object's stored id with the
		/// current web application, site or web. A scope not listed leaves the result false.
		/// </summary>
		internal static bool MatchingScope(SiteObject siteObject, SPWebApplication webApplication, SPSite site, SPWeb web)
		{
			bool result = false;
			switch (siteObject.IndexScope)
			{
				case ObjectReferenceScope.Farm:
					result = true;
					break;

				case ObjectReferenceScope.WebApplication:
					result = (siteObject.WebApplicationId == webApplication.Id);
					break;

				case ObjectReferenceScope.SiteCollection:
					result = (siteObject.SiteId == site.ID);
					break;

				case ObjectReferenceScope.Web:
					result = (siteObject.WebId == web.ID);
					break;
			}

			return result;
		}



		/// <summary>
		/// Only Farm and WebApplication scopes can match here; site collection and web scoped
		/// objects always give false.
		/// </summary>
		internal static bool MatchingScope(SiteObject siteObject, SPWebApplication webApplication)
		{
			bool result = false;
			switch (siteObject.IndexScope)
			{
				case ObjectReferenceScope.Farm:
					result = true;
					break;

				case ObjectReferenceScope.WebApplication:
					result = (siteObject.WebApplicationId == webApplication.Id);
					break;
			}

			return result;
		}

		/// <summary>
		/// Id uses the "B" format, so the key is a braced GUID; an unlisted IndexByProperty gives
		/// an empty key.
		/// </summary>
		internal static string GetReferenceId(SiteObject siteObject, SPField field)
		{
			string refId = string.Empty;
			switch (siteObject.IndexByProperty)
			{
				case IndexByProperty.DisplayName:
					refId = field.Title;
					break;
				case IndexByProperty.InternalName:
					refId = field.InternalName;
					break;
				case IndexByProperty.Id:
					refId = field.Id.ToString("B");
					break;
			}

			return refId;
		}

		internal static string GetReferenceId(SiteObject siteObject, SPFeature feature)
		{
			string refId = string.Empty;
			switch (siteObject.IndexByProperty)
			{
				case IndexByProperty.DisplayName:
					refId = feature.Definition.DisplayName;
					break;
				case IndexByProperty.InternalName:
					refId = feature.Definition.Name;
					break;
				case IndexByProperty.Id:
					refId = feature.DefinitionId.ToString("B");
					break;
			}

			return refId;
		}

		/// <summary>
		/// Groups have no separate internal name, so both name options give Name; Id gives the
		/// plain integer, e.g. "7".
		/// </summary>
		internal static string GetReferenceId(SiteObject siteObject, SPGroup group)
		{
			string refId = string.Empty;
			switch (siteObject.IndexByProperty)
			{
				case IndexByProperty.DisplayName:
					refId = group.Name;
					break;
				case IndexByProperty.InternalName:
					refId = group.Name;
					break;
				case IndexByProperty.Id:
					refId = group.ID.ToString();
					break;
			}

			return refId;
		}

		/// <summary>
		/// Both name options give Name; Id uses the content type id's own string form.
		/// </summary>
		internal static string GetReferenceId(SiteObject siteObject, SPContentType contentType)
		{
			string refId = string.Empty;
			switch (siteObject.IndexByProperty)
			{
				case IndexByProperty.DisplayName:
					refId = contentType.Name;
					break;
				case IndexByProperty.InternalName:
					refId = contentType.Name;
					break;
				case IndexByProperty.Id:
					refId = contentType.Id.ToString();
					break;
			}

			return refId;
		}



		/// <summary>
		/// A file name wins over the title; with neither, item 12 becomes "Item ID=12".
		/// </summary>
		internal static string GetItemTitle(SPListItem item)
		{
			string title = string.Format("Item ID={0}", item.ID);

			if (item.File != null)
				title = item.File.Name;
			else if (!string.IsNullOrEmpty(item.Title))
				title = item.Title;

			return title;


		}

		/// <summary>
		/// Each page name is searched anywhere in the lowercased full URI, query string included,
		/// in the order shown; any URI matching none, including unrelated pages, is treated as a
		/// site column page.
		/// </summary>
		internal static SiteObjectType GetSiteObjectTypeFromUrl(Uri uri)
		{
			string url = uri.ToString().ToLower();

			if (url.Contains("sofeaturedefinition.aspx"))
			{
				return SiteObjectType.FeatureDefinition;
			}
			else if (url.Contains("socontenttype.aspx"))
			{
				return SiteObjectType.ContentType;
			}
			else if (url.Contains("sosharepointgroup.aspx"))
			{
				return SiteObjectType.SharePointGroup;
			}
			else
			{
				return SiteObjectType.SiteColumn;
			}
		}
	}
}
