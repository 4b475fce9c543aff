/*
 * Collects references from securable objects (a web, a list, and the folders and items under a
 * list) to indexed SharePoint groups. For each object with its own role assignments, each group
 * member is looked up in the SiteObjectList by its numeric id; when that entry is marked for
 * indexing and its scope matches, a reference is added that links to the permissions page for that
 * object with the group selected. Folders are reached by recursion from the list's root folder,
 * and items by Add walking list.Items.
 */
using System;
using Microsoft.SharePoint;
using System.Web;
using System.Security.Policy;
using Microsoft.SharePoint.Administration;

namespace TALNEDOR.SharePointObjects
{
	class SharePointGroupReferences : ObjectReferenceList
	{
		public SharePointGroupReferences(LicensingMode licensingMode)
			: base(licensingMode)
		{
		}

		/// <summary>
		/// Reports Unknown because each reference added below carries its own web, list, folder or
		/// item type.
		/// </summary>
		public override ObjectReferenceType ObjectReferenceType
		{
			get { return ObjectReferenceType.Unknown; }
		}

		internal void AddSecurableObject(ISecurableObject securableObject, 
			SiteObjectList objects, 
			SPWeb web, SPSite site,
			SPWebApplication webApplication,
			bool objectIsFolder)
		{
			// Objects that inherit permissions add nothing here, but the subfolder walk further
			// down still runs for them.
			if (securableObject.HasUniqueRoleAssignments)
			{
				foreach (SPRoleAssignment roleAssignment in securableObject.RoleAssignments)
				{
					// Only group members are considered; role assignments to single users are
					// ignored.
					if (roleAssignment.Member is SPGroup)
					{

						SPGroup group = (SPGroup)roleAssignment.Member;

						// The lookup key is the group id as a decimal string, e.g. group 7 gives
						// "7", compared case-insensitively with SiteObject ids.
						SiteObject item = objects.GetItemById(group.ID.ToString());
						if (item != null)
						{
							if (item.Index)
							{
								if (Globals.MatchingScope(item, webApplication, site, web))
								{

									string refId = Globals.GetReferenceId(item, group);
									string id = string.Empty;
									string name = string.Empty;
									string listTitle = string.Empty;
									string listUrl = string.Empty;
									string url = string.Empty;
									ObjectReferenceType referenceType = ObjectReferenceType.Unknown;

									if (securableObject is SPWeb)
									{
										referenceType = ObjectReferenceType.SharePointGroupWeb;
										SPWeb securableWeb = (SPWeb)securableObject;
										id = securableWeb.ID.ToString("B");
										name = securableWeb.Title;
										// A web reference stores the web URL as its list URL and
										// leaves the list title empty.
										listUrl = web.Url;
										url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2CWEB&sel={2}", web.Url, HttpUtility.UrlEncode(web.Url), group.ID.ToString());
									}
									else if (securableObject is SPList)
									{
										referenceType = ObjectReferenceType.SharePointGroupList;
										SPList securableList = (SPList)securableObject;
										id = securableList.ID.ToString("B");
										name = securableList.Title;
										listTitle = securableList.Title;
										listUrl = site.MakeFullUrl(securableList.DefaultViewUrl);

										// The obj parameter ends in DOCLIB for document libraries
										// and LIST for other lists.
										if (securableList is SPDocumentLibrary)
											url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2CDOCLIB&sel={2}", web.Url, HttpUtility.UrlEncode(securableList.ID.ToString("B")), group.ID.ToString());
										else
											url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2CLIST&sel={2}", web.Url, HttpUtility.UrlEncode(securableList.ID.ToString("B")), group.ID.ToString());
									}
									else if (securableObject is SPListItem)
									{
										// A folder reference uses the folder name as both id and
										// name.
										if (objectIsFolder)
										{
											referenceType = ObjectReferenceType.SharePointGroupFolder;
											SPListItem folderItem = (SPListItem)securableObject;
											SPFolder folder = folderItem.Folder;
											id = folder.Name;
											name = folder.Name;
											listTitle = folderItem.ParentList.Title;
											listUrl = site.MakeFullUrl(folderItem.ParentList.DefaultViewUrl);

											// The link carries the braced list id, the folder's
											// item id and DOCLIBFOLDER or FOLDER.
											if (folderItem.ParentList is SPDocumentLibrary)
												url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2C{2}%2CDOCLIBFOLDER&sel={3}", web.Url, HttpUtility.UrlEncode(folder.ParentListId.ToString("B")), folder.Item.ID, group.ID);
											else
												url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2C{2}%2CFOLDER&sel={3}", web.Url, HttpUtility.UrlEncode(folder.ParentListId.ToString("B")), folder.Item.ID, group.ID);

										}
										else
										{
											referenceType = ObjectReferenceType.SharePointGroupItem;
											SPListItem listItem = (SPListItem)securableObject;
											id = listItem.ID.ToString();
											listTitle = listItem.ParentList.Title;
											listUrl = site.MakeFullUrl(listItem.ParentList.DefaultViewUrl);

											// Library items are named by their file; other items
											// use the title, or "Item 12" for an untitled item 12.
											if (listItem.ParentList is SPDocumentLibrary)
											{
												name = listItem.File.Name;
												url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2C{2}%2CDOCUMENT&sel={3}", web.Url, HttpUtility.UrlEncode(listItem.ParentList.ID.ToString("B")), listItem.ID, group.ID);
											}
											else
											{
												if (!string.IsNullOrEmpty(listItem.Title))
													name = listItem.Title;
												else
													name = string.Format("Item {0}", listItem.ID);
												url = String.Format("{0}/_layouts/editprms.aspx?obj={1}%2C{2}%2CLISTITEM&sel={3}", web.Url, HttpUtility.UrlEncode(listItem.ParentList.ID.ToString("B")), listItem.ID, group.ID);
											}

										}
									}

									ObjectReference reference = new ObjectReference(id, name, refId, referenceType);
									reference.Url = url;
									reference.SiteTitle = web.Title;
									reference.SiteUrl = web.Url;
									reference.ListTitle = listTitle;
									reference.ListUrl = listUrl;
									Add(reference);

								}
							}
						}
					}
				}
			}

			// A list starts the folder walk at its root folder; subfolders without a list item are
			// skipped.
			if (securableObject is SPList)
			{
				foreach (SPFolder folder in ((SPList)securableObject).RootFolder.SubFolders)
				{
					if (folder.Item != null)
						AddSecurableObject(folder.Item, objects, web, site, webApplication, true);
				}

			}
			else if (securableObject is SPListItem)
			{
				// Only folder items recurse into their subfolders; plain items end the walk.
				if (objectIsFolder == true)
				{
					SPListItem folderItem = (SPListItem)securableObject;
					SPFolder parentFolder = folderItem.Folder;
					foreach (SPFolder folder in parentFolder.SubFolders)
					{
						if (folder.Item != null)
							AddSecurableObject(folder.Item, objects, web, site, webApplication, true);
					}
				}
			}
		}


		/// <summary>
		/// Collects all the list item objects that have role assignments
		/// that contain one of the indexed SharePoint Groups
		/// </summary>
		/// <param name="list">The list being indexed</param>
		/// <param name="objects">The SharePoint Group objects that are being indexed</param>
		internal void Add(SPList list, SiteObjectList objects, SPWeb web, SPSite site, SPWebApplication webApplication)
		{
			// The list is checked first, then every item; folders are checked by the recursive walk.
			AddSecurableObject(list, objects, web, site, webApplication, false);

			// Every item in list.Items is checked separately, with objectIsFolder false, so an
			// item never starts a folder walk.
			foreach (SPListItem item in list.Items)
			{
				AddSecurableObject(item, objects, web, site, webApplication, false);
			}

		}




	}
}
