/*
 * Builds an XML snapshot of a web's security settings and stores it as a file in a "Blueprints"
 * document library. The snapshot covers role assignments, permission levels, lists and features,
 * and for a root web also the site collection's administrators, groups and settings; it walks down
 * into subwebs unless a web matches one of the semicolon-separated EndPoints. Run opens elevated
 * objects and picks the storage web from the library URL given to the constructor. It then makes
 * sure the library and its four text columns exist, writes the XML into a memory stream through
 * HandleWeb and its helpers, and passes the stream to SaveBlueprint. SaveBlueprint compares an MD5
 * checksum of the new bytes with the newest earlier full report for the same site and web, and
 * stores a small "No Changes" file when they match. Run returns the library's default view URL, or
 * an empty string when the web is null or nothing was saved.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml;

namespace TALNEDOR.SharePointObjects.SecurityBluePrint
{
    /// <summary>
    /// Set EndPoints before calling Run, because WebIsEndPoint reads it again for every web
    /// visited.
    /// </summary>
    public class SecurityBluePrint
    {

        /// <summary>
        /// Compared case-insensitively with each list's root folder name, not its title; a newly
        /// created library gets this as its URL name and a separate display title.
        /// </summary>
        private const string BLUEPRINTLIBRARYNAME = "Blueprints";
        private const string REPORTSITEFIELD = "ReportSite";
        private const string REPORTWEBFIELD = "ReportWeb";
        private const string REPORTTYPEFIELD = "ReportType";
        /// <summary>
        /// Holds the MD5 of a full report; "No Changes" items get an empty value here and are
        /// filtered out of the lookup by their ReportType anyway.
        /// </summary>
        private const string CHECKSUMFIELD = "Checksum";

        /// <summary>
        /// ReportType values: SaveBlueprint's lookup matches only FULLREPORT, so a "No Changes"
        /// placeholder never becomes the baseline for the next comparison.
        /// </summary>
        private const string FULLREPORT = "Full Report";
        private const string NOCHANGES = "No Changes";

        /// <summary>
        /// Three cases follow from this value: empty stores in the reported web, an absolute URL
        /// selects another site collection, and any other text is opened as a web inside the
        /// reported site collection.
        /// </summary>
        private string _librarySiteUrl;
        public SecurityBluePrint(string librarySiteUrl)
        {
            _librarySiteUrl = librarySiteUrl;
        }

        private Boolean UseCentralStorage
        {
            get
            {
                return (!String.IsNullOrEmpty(_librarySiteUrl) && _librarySiteUrl.IndexOf("://") > 0);
            }
        }

        /// <summary>
        /// Semicolon-separated URL suffixes; with the empty default no web is an end point, and the
        /// whole subweb tree is walked.
        /// </summary>
        public string EndPoints { get; set; } = string.Empty;

        /// <summary>
        /// A null web returns an empty string. Otherwise the result is whatever SaveBlueprint
        /// returns: the library's default view URL, or an empty string if it skipped saving.
        /// </summary>
        public string Run(SPWeb web)
        {
            if (web == null)
            {
                return string.Empty;
            }
            string resultUrl = web.Url;

            // Inside the delegate, only the objects opened here carry elevated rights; HandleWeb
            // is still given the caller's web, so the reading is done with the caller's own
            // rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
           {

               // The site is opened anew here, so its objects carry the elevated rights; the
               // caller's own site is left open.
               SPSite reportSite = new SPSite(web.Site.ID);
               // Set only for central storage, and kept open until the outer finally, because
               // storageWeb and the library taken from it come from this site.
               SPSite libSite = null;
               // Also serves as the fallback storage location when the configured library URL does
               // not resolve to an existing web.
               using (SPWeb rootWeb = reportSite.RootWeb)
               {
                   SPWeb storageWeb = null;
                   // Tracks whether storageWeb was opened by this method, as opposed to borrowed
                   // from rootWeb.
                   Boolean webNeedsToBeDisposed = false;
                   if (!String.IsNullOrEmpty(_librarySiteUrl))
                   {
                       if (UseCentralStorage)
                       {
                           // When the URL does not resolve to an existing web, storage falls back
                           // to the reported root web. That web is disposed by its own using
                           // block, so the dispose flag must be cleared here. The library's site
                           // stays open until the report is stored, and is disposed then.
                           libSite = new SPSite(_librarySiteUrl);
                           storageWeb = libSite.OpenWeb();
                           webNeedsToBeDisposed = true;
                           if (!storageWeb.Exists)
                           {
                               storageWeb.Dispose();
                               storageWeb = rootWeb;
                               webNeedsToBeDisposed = false;
                           }
                       }
                       else
                       {
                           // A relative URL is resolved within the reported site collection; as
                           // with central storage, a web that doesn't exist falls back to the root
                           // web.
                           storageWeb = reportSite.OpenWeb(_librarySiteUrl);
                           webNeedsToBeDisposed = true;
                           if (!storageWeb.Exists)
                           {
                               storageWeb.Dispose();
                               storageWeb = rootWeb;
                               webNeedsToBeDisposed = false;
                           }
                       }
                   }
                   else
                   {
                       // Without a library URL, the snapshot is stored in the reported web itself,
                       // opened from the elevated site and disposed here.
                       storageWeb = reportSite.OpenWeb(web.ID);
                       webNeedsToBeDisposed = true;
                   }


                   SPList bluePrintLibrary = null;
                   // Set before the library, its columns or its view may be created or changed,
                   // since EnsureBlueprintLibrary and SaveBlueprint write to this web.
                   storageWeb.AllowUnsafeUpdates = true;
                   try
                   {
                       // The library argument goes in as null; the method returns the library it
                       // found or created in storageWeb.
                       bluePrintLibrary = EnsureBlueprintLibrary(storageWeb, bluePrintLibrary, reportSite, web);
                       using (MemoryStream stream = new MemoryStream())
                       {
                           // Each run uses the same indented UTF-8 layout with one attribute per
                           // line; this matters because the MD5 of these exact bytes decides
                           // whether a run counts as a change.
                           XmlWriterSettings settings = new XmlWriterSettings();
                           settings.Indent = true;
                           settings.NewLineOnAttributes = true;
                           settings.Encoding = System.Text.Encoding.UTF8;
                           XmlWriter writer = XmlWriter.Create(stream, settings);
                           writer.WriteStartDocument();
                           try
                           {
                               // The document nests Security, then Web; HandleWeb fills that Web
                               // element and adds nested Web elements for subwebs.
                               writer.WriteStartElement("Security");
                               writer.WriteStartElement("Web");

                               HandleWeb(web, writer);

                               writer.WriteEndElement();
                               writer.WriteEndElement();
                           }
                           finally
                           {
                               // Runs even when HandleWeb throws: WriteEndDocument closes any
                               // elements still open, so a partial but well-formed report is saved
                               // before the exception continues.
                               writer.WriteEndDocument();
                               // Flush has to come before SaveBlueprint, or report.ToArray would
                               // miss output still buffered in the writer.
                               writer.Flush();
                               resultUrl = SaveBlueprint(reportSite, web, stream, bluePrintLibrary);
                               reportSite.Dispose();
                               writer.Close();
                           }
                       }
                   }
                   finally
                   {
                       if (webNeedsToBeDisposed && storageWeb != null)
                       {
                           storageWeb.Dispose();
                       }
                       // Disposed after storageWeb, which was opened from this site.
                       if (libSite != null)
                       {
                           libSite.Dispose();
                       }
                   }
               }
           });
            return resultUrl;
        }

        /// <summary>
        /// Writes the attributes of a Web element the caller has already opened, then its children
        /// in a fixed order: AssociatedGroups, RoleAssignments, RoleDefinitions, Lists,
        /// WebFeatures, the site-collection elements (root web only), then Webs. It calls itself
        /// for each subweb, so the recursion depth equals the depth of the web tree below the
        /// reported web.
        /// </summary>
        private void HandleWeb(SPWeb web, XmlWriter writer)
        {
            // Every attribute of Web must be written before the first child element starts;
            // XmlWriter cannot add attributes once content has begun.
            writer.WriteAttributeString("ServerRelativeUrl", web.ServerRelativeUrl);
            writer.WriteAttributeString("Title", web.Title);
            // Each mask is written twice, as the enum's flag names and as the raw 64-bit number,
            // so bits without a name still show up.
            writer.WriteAttributeString("AnonymousPermMask64", web.AnonymousPermMask64.ToString());
            writer.WriteAttributeString("AnonymousPermMask64_Mask", ((UInt64)web.AnonymousPermMask64).ToString());
            writer.WriteAttributeString("AnonymousState", web.AnonymousState.ToString());
            writer.WriteAttributeString("HasUniqueRoleAssignments", web.HasUniqueRoleAssignments.ToString());
            writer.WriteAttributeString("HasUniqueRoleDefinitions", web.HasUniqueRoleDefinitions.ToString());
            writer.WriteAttributeString("RequestAccessEmail", web.RequestAccessEmail);
            writer.WriteAttributeString("RequestAccessEnabled", web.RequestAccessEnabled.ToString());

            writer.WriteStartElement("AssociatedGroups");
            // A missing associated group is written as an empty attribute, so every
            // AssociatedGroups element carries Visitor, Member and Owner.
            if (web.AssociatedVisitorGroup != null)
            {
                writer.WriteAttributeString("Visitor", web.AssociatedVisitorGroup.Name);
            }
            else
            {
                writer.WriteAttributeString("Visitor", string.Empty);
            }

            if (web.AssociatedMemberGroup != null)
            {
                writer.WriteAttributeString("Member", web.AssociatedMemberGroup.Name);
            }
            else
            {
                writer.WriteAttributeString("Member", string.Empty);
            }

            if (web.AssociatedOwnerGroup != null)
            {
                writer.WriteAttributeString("Owner", web.AssociatedOwnerGroup.Name);
            }
            else
            {
                writer.WriteAttributeString("Owner", string.Empty);
            }

            // Written while AssociatedGroups is the open element, so this attribute lands on
            // AssociatedGroups rather than on Web, and only for end points.
            if (WebIsEndPoint(web))
            {
                writer.WriteAttributeString("BluePrintEndPoint", true.ToString());
            }

            // Child elements start here, so any attribute written after this loop would go to a
            // child or throw.
            foreach (SPGroup associatedGroup in web.AssociatedGroups)
            {
                writer.WriteStartElement("Associatedgroup");
                writer.WriteAttributeString("Name", associatedGroup.Name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("RoleAssignments");
            // Stays empty for a web that inherits permissions, because the helper checks
            // HasUniqueRoleAssignments.
            HandleRoleAssignments(web, writer);
            writer.WriteEndElement();

            writer.WriteStartElement("RoleDefinitions");
            HandleRoleDefinitions(web, writer);
            writer.WriteEndElement();

            writer.WriteStartElement("Lists");
            HandleLists(web, writer);
            writer.WriteEndElement();

            writer.WriteStartElement("WebFeatures");
            HandleWebFeatures(web, writer);
            writer.WriteEndElement();

            // The site and its root web belong to the web's caller, so they are not disposed here.
            SPSite site = web.Site;
            SPWeb rootWeb = site.RootWeb;
            // Compares IDs, so the site-collection data appears once, under the root web's
            // element; when Run is given a subweb, it is not written at all.
            if (rootWeb.ID == web.ID)
            {
                HandleSiteAdministrators(rootWeb, writer);
                HandleSiteGroups(rootWeb, writer);

                HandleSiteCollectionSettings(site, writer);

                writer.WriteStartElement("SiteFeatures");
                HandleSiteFeatures(site, writer);
                writer.WriteEndElement();
            }
            writer.WriteStartElement("Webs");
            // An end point's own settings are recorded, but its subwebs are not visited, which
            // leaves an empty Webs element.
            if (!WebIsEndPoint(web))
            {
                // Indexing Webs opens a new SPWeb each time. The finally block disposes it once
                // its subtree is written and also closes its Web element, so nesting stays
                // balanced if the recursion throws.
                for (int i = 0; i < web.Webs.Count; i++)
                {
                    SPWeb subWeb = web.Webs[i];
                    writer.WriteStartElement("Web");

                    try
                    {
                        HandleWeb(subWeb, writer);
                    }
                    finally
                    {
                        writer.WriteEndElement();
                        subWeb.Dispose();
                    }
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Matches by suffix, ignoring case, after adding a leading slash. For example, the entry
        /// "hr" matches "/sites/x/hr" and "/sites/x/teams/hr", but not "/sites/x/chr", because the
        /// slash is part of the suffix. Empty entries from doubled semicolons are skipped.
        /// </summary>
        private Boolean WebIsEndPoint(SPWeb web)
        {
            string[] endpointArray = this.EndPoints.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string endPoint in endpointArray)
            {
                string endPointValue = endPoint;
                if (!endPointValue.StartsWith("/"))
                {
                    endPointValue = "/" + endPointValue;
                }
                if (web.ServerRelativeUrl.ToLower().EndsWith(endPointValue.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lists every activated web feature. The "B" format writes the ID in braces, and
        /// DisplayName is added only when Definition is non-null.
        /// </summary>
        private void HandleWebFeatures(SPWeb web, XmlWriter writer)
        {
            foreach (SPFeature webFeature in web.Features)
            {
                writer.WriteStartElement("WebFeature");
                writer.WriteAttributeString("ID", webFeature.DefinitionId.ToString("B"));
                if (webFeature.Definition != null)
                {
                    writer.WriteAttributeString("DisplayName", webFeature.Definition.DisplayName);
                }
                writer.WriteEndElement();

            }
        }

        /// <summary>
        /// Same shape as the web features, but for the site collection's features; called only for
        /// the root web.
        /// </summary>
        private void HandleSiteFeatures(SPSite site, XmlWriter writer)
        {
            foreach (SPFeature siteFeature in site.Features)
            {
                writer.WriteStartElement("SiteFeature");
                writer.WriteAttributeString("ID", siteFeature.DefinitionId.ToString("B"));
                if (siteFeature.Definition != null)
                {
                    writer.WriteAttributeString("DisplayName", siteFeature.Definition.DisplayName);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Every list is written, whether or not its permissions are unique. Name is the root
        /// folder's URL name, which can differ from Title, and Assignment children appear only for
        /// lists with unique role assignments.
        /// </summary>
        private void HandleLists(SPWeb web, XmlWriter writer)
        {
            foreach (SPList list in web.Lists)
            {
                writer.WriteStartElement("List");
                writer.WriteAttributeString("Name", list.RootFolder.Name);
                writer.WriteAttributeString("Title", list.Title);
                writer.WriteAttributeString("AllowEveryoneViewItems", list.AllowEveryoneViewItems.ToString());
                writer.WriteAttributeString("AnonymousPermMask64", list.AnonymousPermMask64.ToString());
                writer.WriteAttributeString("AnonymousPermMask64_Mask", ((UInt64)list.AnonymousPermMask64).ToString());
                writer.WriteAttributeString("HasUniqueRoleAssignments", list.HasUniqueRoleAssignments.ToString());
                writer.WriteAttributeString("ReadSecurity", list.ReadSecurity.ToString());
                writer.WriteAttributeString("RequestAccessEnabled", list.RequestAccessEnabled.ToString());
                writer.WriteAttributeString("WriteSecurity", list.WriteSecurity.ToString());

                HandleRoleAssignments(list, writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The date uses a day-first pattern with a 24-hour clock and no time zone, exactly as the
        /// site returns it.
        /// </summary>
        private void HandleSiteCollectionSettings(SPSite site, XmlWriter writer)
        {
            writer.WriteStartElement("SiteCollectionSettings");
            writer.WriteAttributeString("ApplicationRightsMask", site.ApplicationRightsMask.ToString());
            writer.WriteAttributeString("ApplicationRightsMask_Mask", ((UInt64)site.ApplicationRightsMask).ToString());
            writer.WriteAttributeString("IISAllowsAnonymous", site.IISAllowsAnonymous.ToString());
            writer.WriteAttributeString("Impersonating", site.Impersonating.ToString());
            writer.WriteAttributeString("SystemAccount", site.SystemAccount.LoginName);
            writer.WriteAttributeString("LastSecurityModifiedDate", site.LastSecurityModifiedDate.ToString("dd-MM-yyyy HH:mm:ss"));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Records each site group's membership settings, not its members.
        /// </summary>
        private void HandleSiteGroups(SPWeb rootWeb, XmlWriter writer)
        {
            writer.WriteStartElement("SiteGroups");
            foreach (SPGroup group in rootWeb.SiteGroups)
            {
                writer.WriteStartElement("SiteGroup");

                writer.WriteAttributeString("ID", group.ID.ToString());
                writer.WriteAttributeString("Name", group.Name);
                writer.WriteAttributeString("AllowMembersEditMembership", group.AllowMembersEditMembership.ToString());
                writer.WriteAttributeString("AllowRequestToJoinLeave", group.AllowRequestToJoinLeave.ToString());
                writer.WriteAttributeString("AutoAcceptRequestToJoinLeave", group.AutoAcceptRequestToJoinLeave.ToString());
                writer.WriteAttributeString("OnlyAllowMembersViewMembership", group.OnlyAllowMembersViewMembership.ToString());
                writer.WriteAttributeString("RequestToJoinLeaveEmailSetting", group.RequestToJoinLeaveEmailSetting);

                writer.WriteEndElement();

            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Records the ID, display name and login of each site collection administrator.
        /// </summary>
        private void HandleSiteAdministrators(SPWeb rootWeb, XmlWriter writer)
        {
            writer.WriteStartElement("SiteAdministrators");
            foreach (SPUser user in rootWeb.SiteAdministrators)
            {
                writer.WriteStartElement("SiteAdministrator");

                writer.WriteAttributeString("ID", user.ID.ToString());
                writer.WriteAttributeString("Name", user.Name);
                writer.WriteAttributeString("LoginName", user.LoginName);

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes nothing when the web inherits its permission levels, so only webs with their own
        /// levels list them.
        /// </summary>
        private void HandleRoleDefinitions(SPWeb web, XmlWriter writer)
        {
            if (web.HasUniqueRoleDefinitions)
            {
                foreach (SPRoleDefinition permissionLevel in web.RoleDefinitions)
                {
                    writer.WriteStartElement("PermissionLevel");

                    writer.WriteAttributeString("ID", permissionLevel.Id.ToString());
                    writer.WriteAttributeString("Name", permissionLevel.Name);
                    writer.WriteAttributeString("Type", permissionLevel.Type.ToString());
                    writer.WriteAttributeString("Permissions", permissionLevel.BasePermissions.ToString());
                    writer.WriteAttributeString("Mask", ((UInt64)permissionLevel.BasePermissions).ToString());

                    writer.WriteEndElement();
                }

            }
        }

        /// <summary>
        /// Takes ISecurableObject so that webs and lists share this code. An object without unique
        /// role assignments gets no Assignment elements; its effective permissions are those of the
        /// nearest ancestor that lists them.
        /// </summary>
        private void HandleRoleAssignments(ISecurableObject securedObject, XmlWriter writer)
        {
            if (securedObject.HasUniqueRoleAssignments)
            {
                foreach (SPRoleAssignment assignment in securedObject.RoleAssignments)
                {
                    writer.WriteStartElement("Assignment");

                    writer.WriteAttributeString("MemberID", assignment.Member.ID.ToString());
                    writer.WriteAttributeString("MemberName", assignment.Member.Name);
                    // Users also get LoginName, groups get "Group", and any other principal writes
                    // its .NET type name.
                    if (assignment.Member is SPUser)
                    {
                        writer.WriteAttributeString("MemberType", "User");
                        writer.WriteAttributeString("LoginName", ((SPUser)assignment.Member).LoginName);
                    }
                    else if (assignment.Member is SPGroup)
                    {
                        writer.WriteAttributeString("MemberType", "Group");
                    }
                    else
                    {
                        writer.WriteAttributeString("MemberType", assignment.Member.GetType().Name);
                    }
                    // Bindings nest inside each Assignment, so the two WriteEndElement calls after
                    // the loop close RoleDefinitionBindings and then Assignment.
                    writer.WriteStartElement("RoleDefinitionBindings");
                    foreach (SPRoleDefinition binding in assignment.RoleDefinitionBindings)
                    {
                        writer.WriteStartElement("Binding");
                        writer.WriteAttributeString("ID", binding.Id.ToString());
                        writer.WriteAttributeString("Name", binding.Name);

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Returns an empty string without writing when the library, site or web is null, or the
        /// stream is empty. Otherwise it adds exactly one file and returns the library's default
        /// view URL.
        /// </summary>
        private String SaveBlueprint(SPSite reportSite, SPWeb reportWeb, MemoryStream report, SPList bluePrintLibrary)
        {
            string resultUrl = String.Empty;
            if (bluePrintLibrary == null || reportSite == null || reportWeb == null || report.Length == 0)
            {
                return resultUrl;
            }

            string oldChecksum = String.Empty;
            SPQuery query = new SPQuery();
            // Finds full reports with the same ReportSite (the site collection URL) and ReportWeb
            // (the server-relative web URL); the format slots are out of order: {4}/{5} is the
            // site, {0}/{1} the type and {2}/{3} the web. SecurityElement.Escape keeps characters
            // such as & in URLs from breaking the query XML.
            query.Query = String.Format("<Where><And><Eq><FieldRef Name='{4}' /><Value Type='Text'>{5}</Value></Eq><And><Eq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Eq><Eq><FieldRef Name='{2}' /><Value Type='Text'>{3}</Value></Eq></And></And></Where>", REPORTTYPEFIELD, FULLREPORT, REPORTWEBFIELD, System.Security.SecurityElement.Escape(reportWeb.ServerRelativeUrl), REPORTSITEFIELD, System.Security.SecurityElement.Escape(reportSite.Url));
            query.Query += "<OrderBy><FieldRef Name=\"Modified\" Ascending=\"FALSE\" /></OrderBy>";
            // The recursive scope reaches files in per-site-collection subfolders; with the
            // descending Modified order and a row limit of one, only the newest matching report is
            // compared.
            query.ViewAttributes = "Scope=\"Recursive\"";
            query.RowLimit = 1;
            SPListItemCollection oldReports = bluePrintLibrary.GetItems(query);
            // With no earlier report, or one without a checksum, oldChecksum stays empty and a
            // full report is written.
            if (oldReports.Count == 1 && oldReports[0][CHECKSUMFIELD] != null)
            {
                oldChecksum = oldReports[0][CHECKSUMFIELD].ToString();
            }
            // The last segment of the server-relative URL: "/sites/hr" gives "hr".
            string siteCollectionFolder = reportSite.ServerRelativeUrl.Substring(reportSite.ServerRelativeUrl.LastIndexOf("/") + 1);
            // Date and time come from the server's local clock, written as two separate digit
            // groups.
            string fileName = String.Format("SecurityBlueprint_{0}_{1}_{2}_{3}.xml", siteCollectionFolder, reportWeb.Title, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"));
            Trace.WriteLine(string.Format("Write security blueprint to file {0}", fileName));

            // Colons, spaces and the other characters a file name may not hold are removed after
            // tracing. For example, a web titled "Team Site" gives
            // "SecurityBlueprint_hr_TeamSite_20240101_120000.xml", one titled "R&D / \Sales" gives
            // "..._RDSales_...". Two runs in the same second produce the same name.
            fileName = fileName.Replace(":", string.Empty);
            fileName = fileName.Replace(" ", string.Empty);
            fileName = System.Text.RegularExpressions.Regex.Replace(fileName, "[~\"#%&*<>?/\\\\{|}]", string.Empty);

            SPFolder webFolder = null;
            // Central storage groups reports per site collection in a root subfolder named after
            // the site's server-relative URL with slashes replaced: "/sites/hr" becomes
            // "_sites_hr".
            if (UseCentralStorage)
            {
                webFolder = null;
                string webFolderName = reportSite.ServerRelativeUrl.Replace("/", "_");

                // Only direct subfolders of the library root are searched, comparing names
                // exactly; when none matches, the folder is created.
                foreach (SPFolder folder in bluePrintLibrary.RootFolder.SubFolders)
                {
                    if (folder.Name.Equals(webFolderName))
                    {
                        webFolder = folder;
                        break;
                    }
                }

                if (webFolder == null)
                {
                    webFolder = bluePrintLibrary.RootFolder.SubFolders.Add(webFolderName);
                }
            }

            // Without central storage, files go straight into the library root.
            if (webFolder == null)
            {
                webFolder = bluePrintLibrary.RootFolder;
            }

            // The checksum covers the exact bytes, so any difference in values, order or layout
            // counts as a change; that includes LastSecurityModifiedDate for a root web.
            // BitConverter gives hyphen-separated hex pairs, the same form earlier runs stored.
            byte[] reportContent = report.ToArray();
            MD5 md5 = MD5.Create();
            byte[] bytehash = md5.ComputeHash(reportContent);
            string newChecksum = BitConverter.ToString(bytehash);

            // Three outcomes: no baseline gives a full report; an equal checksum gives a "No
            // Changes" placeholder with an empty checksum; a different checksum gives a full
            // report that becomes the new baseline.
            if (String.IsNullOrEmpty(oldChecksum))
            {
                SPFile newfile = webFolder.Files.Add(fileName, reportContent);
                newfile.Item[REPORTSITEFIELD] = reportSite.Url;
                newfile.Item[REPORTWEBFIELD] = reportWeb.ServerRelativeUrl;
                newfile.Item[REPORTTYPEFIELD] = FULLREPORT;
                newfile.Item[CHECKSUMFIELD] = newChecksum;
                newfile.Item.Update();
            }
            else if (newChecksum.Equals(oldChecksum))
            {
                // The placeholder is an empty Security element, so the file is still XML with the
                // same root as a full report.
                byte[] emptyContent = GetNoChangesContent();
                SPFile newfile = webFolder.Files.Add(fileName, emptyContent);
                newfile.Item[REPORTSITEFIELD] = reportSite.Url;
                newfile.Item[REPORTWEBFIELD] = reportWeb.ServerRelativeUrl;
                newfile.Item[REPORTTYPEFIELD] = NOCHANGES;
                newfile.Item[CHECKSUMFIELD] = string.Empty;
                newfile.Item.Update();
            }
            else
            {
                SPFile newfile = webFolder.Files.Add(fileName, reportContent);
                newfile.Item[REPORTSITEFIELD] = reportSite.Url;
                newfile.Item[REPORTWEBFIELD] = reportWeb.ServerRelativeUrl;
                newfile.Item[REPORTTYPEFIELD] = FULLREPORT;
                newfile.Item[CHECKSUMFIELD] = newChecksum;
                newfile.Item.Update();
            }
            resultUrl = bluePrintLibrary.DefaultViewUrl;
            return resultUrl;
        }

        /// <summary>
        /// Builds the XML declaration plus an empty Security element. The bytes are read after
        /// Flush, so nothing buffered is lost.
        /// </summary>
        private byte[] GetNoChangesContent()
        {
            byte[] content;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                settings.Encoding = System.Text.Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(stream, settings);
                writer.WriteStartDocument();
                try
                {
                    writer.WriteStartElement("Security");
                    writer.WriteEndElement();
                }
                finally
                {
                    writer.WriteEndDocument();
                    writer.Flush();
                    content = stream.ToArray();
                    writer.Close();
                }

            }
            return content;
        }

        /// <summary>
        /// Finds the library in storageWeb by root folder name and creates it if absent. It then
        /// adds any of the four text columns that are missing, and resets the default view when
        /// that view lacks ReportWeb or ReportType. Each step runs on every call but only writes
        /// when something is missing.
        /// </summary>
        private SPList EnsureBlueprintLibrary(SPWeb storageWeb, SPList bluePrintLibrary, SPSite reportSite, SPWeb reportWeb)
        {
            foreach (SPList list in storageWeb.Lists)
            {
                // Ignores case and looks at the URL name, so a changed title doesn't stop the
                // library from being found.
                if (string.Compare(list.RootFolder.Name, BLUEPRINTLIBRARYNAME, true) == 0)
                {
                    bluePrintLibrary = list;
                    break;
                }
            }
            if (bluePrintLibrary == null)
            {
                // Created with "Blueprints" as its URL name and then given a different title, so
                // the URL name and the display name differ.
                System.Guid libGuid = storageWeb.Lists.Add(BLUEPRINTLIBRARYNAME, string.Empty, SPListTemplateType.DocumentLibrary);
                bluePrintLibrary = storageWeb.Lists[libGuid];
                bluePrintLibrary.Title = "Security blue prints";
                bluePrintLibrary.Update();
            }

            if (!bluePrintLibrary.Fields.ContainsField(REPORTSITEFIELD))
            {
                // Fields.Add returns the internal name actually assigned, which is then used to
                // fetch the field and set its display title; the third argument makes the column
                // required.
                string newColumnName = bluePrintLibrary.Fields.Add(REPORTSITEFIELD, SPFieldType.Text, true);
                SPField newColumn = bluePrintLibrary.Fields[newColumnName];
                newColumn.Title = "Site collection Url";
                newColumn.Update();
            }

            if (!bluePrintLibrary.Fields.ContainsField(REPORTWEBFIELD))
            {
                string newColumnName = bluePrintLibrary.Fields.Add(REPORTWEBFIELD, SPFieldType.Text, true);
                SPField newColumn = bluePrintLibrary.Fields[newColumnName];
                newColumn.Title = "Site Url";
                newColumn.Update();
            }

            if (!bluePrintLibrary.Fields.ContainsField(REPORTTYPEFIELD))
            {
                string newColumnName = bluePrintLibrary.Fields.Add(REPORTTYPEFIELD, SPFieldType.Text, true);
                SPField newColumn = bluePrintLibrary.Fields[newColumnName];
                newColumn.Title = "Report type";
                newColumn.Update();
            }

            if (!bluePrintLibrary.Fields.ContainsField(CHECKSUMFIELD))
            {
                string newColumnName = bluePrintLibrary.Fields.Add(CHECKSUMFIELD, SPFieldType.Text, true);
                SPField newColumn = bluePrintLibrary.Fields[newColumnName];
                newColumn.Title = CHECKSUMFIELD;
                newColumn.Update();
            }

            SPView view = bluePrintLibrary.DefaultView;
            // Checks just two of the columns: when both are present the view is left untouched, so
            // manual changes to it survive. Otherwise its fields are replaced by the six listed.
            if (!view.ViewFields.Exists(REPORTWEBFIELD) || !view.ViewFields.Exists(REPORTTYPEFIELD))
            {
                // set the view fields
                view.ViewFields.DeleteAll();
                view.ViewFields.Add("DocIcon");
                view.ViewFields.Add("LinkFilename");
                view.ViewFields.Add(REPORTSITEFIELD);
                view.ViewFields.Add(REPORTWEBFIELD);
                view.ViewFields.Add(REPORTTYPEFIELD);
                view.ViewFields.Add("Modified");

                // Newest first and recursive, so reports kept in per-site-collection subfolders
                // show up in the default view as well.
                view.Query = "<OrderBy><FieldRef Name=\"Modified\" Ascending=\"FALSE\" /></OrderBy>";
                view.Scope = SPViewScope.Recursive;
                view.Update();
            }
            return bluePrintLibrary;
        }

    }
}
