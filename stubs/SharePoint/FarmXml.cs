// Part of the SharePoint host stand-in: fills site collections, webs and lists from the farm XML
// file that example/ (and the tests) describe a farm with, and installs or activates features.
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal static class SPFarmXml
    {
        internal static void LoadSite(SPSite site, XElement element)
        {
            SPWeb root = site.RootWeb;
            foreach (XElement definition in element.Elements("RoleDefinition"))
            {
                root.RoleDefinitions.Add(new SPRoleDefinition
                {
                    Name = (string)definition.Attribute("name"),
                    Type = (SPRoleType)Enum.Parse(typeof(SPRoleType), (string)definition.Attribute("type") ?? "None"),
                    BasePermissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), (string)definition.Attribute("permissions") ?? "EmptyMask")
                });
            }
            foreach (XElement user in element.Elements("User"))
            {
                SPUser spUser = root.EnsureUser((string)user.Attribute("login"));
                spUser.Name = (string)user.Attribute("name") ?? spUser.Name;
                spUser.IsSiteAdmin = (bool?)user.Attribute("admin") ?? false;
            }
            foreach (XElement group in element.Elements("Group"))
            {
                root.SiteGroups.Add((string)group.Attribute("name"), null, null, (string)group.Attribute("description"));
                SPGroup spGroup = root.SiteGroups[(string)group.Attribute("name")];
                spGroup.AllowMembersEditMembership = (bool?)group.Attribute("allowMembersEditMembership") ?? false;
                foreach (XElement member in group.Elements("Member"))
                {
                    SPUser user = root.EnsureUser((string)member.Attribute("login"));
                    spGroup.AddUser(user);
                    user.Groups.Add(spGroup);
                }
            }
            LoadWeb(root, element);
        }

        private static void LoadWeb(SPWeb web, XElement element)
        {
            web.RequestAccessEmail = (string)element.Attribute("requestAccessEmail") ?? string.Empty;
            web.WebTemplate = (string)element.Attribute("webTemplate") ?? web.WebTemplate;
            if ((bool?)element.Attribute("uniqueRoleDefinitions") == true)
            {
                web.BreakRoleDefinitionInheritance();
            }
            LoadSecurity(web, element);
            foreach (XElement association in element.Elements("AssociatedGroup"))
            {
                SPGroup group = web.SiteGroups[(string)association.Attribute("name")];
                web.AssociatedGroups.Add(group);
                switch ((string)association.Attribute("role"))
                {
                    case "Owner": web.AssociatedOwnerGroup = group; break;
                    case "Member": web.AssociatedMemberGroup = group; break;
                    case "Visitor": web.AssociatedVisitorGroup = group; break;
                }
            }
            foreach (XElement property in element.Elements("Property"))
            {
                web.Properties[(string)property.Attribute("key")] = (string)property.Attribute("value");
                web.AllProperties[(string)property.Attribute("key")] = (string)property.Attribute("value");
            }
            foreach (XElement field in element.Elements("Field"))
            {
                web.Fields.Add(CreateField(field));
            }
            foreach (XElement contentType in element.Elements("ContentType"))
            {
                SPContentType spContentType = web.ContentTypes.Add((string)contentType.Attribute("id"), (string)contentType.Attribute("name"), web.AvailableContentTypes[(string)contentType.Attribute("parent") ?? "Item"]);
                spContentType.Group = (string)contentType.Attribute("group") ?? spContentType.Group;
                foreach (string field in ((string)contentType.Attribute("fields") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    spContentType.FieldLinks.Add(new SPFieldLink(web.AvailableFields.GetFieldByInternalName(field)));
                }
            }
            foreach (XElement list in element.Elements("List"))
            {
                LoadList(web, list);
            }
            // A lookup site column names its list by title (list="..."), which this web holds once its lists are loaded.
            foreach (XElement field in element.Elements("Field").Where(f => f.Attribute("list") != null))
            {
                var lookup = (SPFieldLookup)web.Fields.GetFieldByInternalName((string)field.Attribute("name"));
                lookup.LookupList = web.Lists[(string)field.Attribute("list")].ID.ToString("B");
                lookup.LookupWebId = web.ID;
            }
            foreach (XElement subWeb in element.Elements("Web"))
            {
                LoadWeb(web.Webs.Add((string)subWeb.Attribute("url"), (string)subWeb.Attribute("title")), subWeb);
            }
        }

        private static SPField CreateField(XElement field)
        {
            string name = (string)field.Attribute("name");
            SPField spField = SPField.Create((SPFieldType)Enum.Parse(typeof(SPFieldType), (string)field.Attribute("type") ?? "Text"), name, (string)field.Attribute("title") ?? name);
            spField.Group = (string)field.Attribute("group") ?? spField.Group;
            spField.Hidden = (bool?)field.Attribute("hidden") ?? false;
            if (spField is SPFieldNumber)
            {
                ((SPFieldNumber)spField).DisplayFormat = (SPNumberFormatTypes)Enum.Parse(typeof(SPNumberFormatTypes), (string)field.Attribute("decimals") ?? "Automatic");
            }
            if (spField is SPFieldDateTime)
            {
                ((SPFieldDateTime)spField).DisplayFormat = (SPDateTimeFieldFormatType)Enum.Parse(typeof(SPDateTimeFieldFormatType), (string)field.Attribute("format") ?? "DateOnly");
            }
            return spField;
        }

        private static void LoadList(SPWeb web, XElement element)
        {
            SPListTemplateType template = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), (string)element.Attribute("template") ?? "GenericList");
            string title = (string)element.Attribute("title");
            SPList list = web.Lists[web.Lists.Add((string)element.Attribute("url") ?? title, title, (string)element.Attribute("description") ?? string.Empty, template)];
            list.Hidden = (bool?)element.Attribute("hidden") ?? false;
            LoadSecurity(list, element);
            foreach (string contentType in ((string)element.Attribute("contentTypes") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.ContentTypes.Add(web.AvailableContentTypes[contentType]);
            }
            foreach (XElement field in element.Elements("Field"))
            {
                string siteColumn = (string)field.Attribute("ref");
                list.Fields.Add(siteColumn == null ? CreateField(field) : web.AvailableFields.GetFieldByInternalName(siteColumn).CopyFor(list));
            }
            if (template == SPListTemplateType.UserInformation)
            {
                foreach (SPUser user in web.SiteUsers)
                {
                    SPListItem item = list.Items.AddWithId(user.ID);
                    item["Title"] = user.Name;
                    item["Name"] = user.LoginName;
                    item.Update();
                }
            }
            LoadFolder(list.RootFolder, element);
        }

        private static void LoadFolder(SPFolder folder, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Folder":
                        SPFolder subFolder = folder.SubFolders.Add((string)child.Attribute("name"));
                        LoadSecurity(subFolder.Item, child);
                        LoadFolder(subFolder, child);
                        break;
                    case "File":
                        string content = child.HasElements ? string.Concat(child.Nodes()) : child.Value;
                        SPFile file = folder.Files.Add((string)child.Attribute("name"), System.Text.Encoding.UTF8.GetBytes(content));
                        SetValues(file.Item, child);
                        break;
                    case "Item":
                        // A user's item of the User Information List (the item with the user's ID) is given its values.
                        SPUser user = folder.List.BaseTemplate == SPListTemplateType.UserInformation
                            ? folder.List.ParentWeb.SiteUsers.FirstOrDefault(u => u.LoginName == (string)child.Attribute("Name"))
                            : null;
                        SPListItem item = user == null ? null : folder.List.GetItemById(user.ID);
                        SetValues(item ?? folder.List.Items.Add(folder.ServerRelativeUrl, SPFileSystemObjectType.File), child);
                        break;
                }
            }
        }

        private static void SetValues(SPListItem item, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => a.Name.LocalName != "name" && a.Name.LocalName != "uniquePermissions"))
            {
                if (attribute.Name.LocalName == "ContentType")
                {
                    item["ContentTypeId"] = item.ParentList.ContentTypes[attribute.Value].Id.ToString();
                }
                else
                {
                    item[attribute.Name.LocalName] = Typed(item.ParentList.Fields.GetField(attribute.Name.LocalName), attribute.Value);
                }
            }
            item.Update();
            LoadSecurity(item, element);
        }

        /// <summary>A value of the field's type: numbers, dates and yes/no typed, other values as the text given.</summary>
        private static object Typed(SPField field, string text)
        {
            switch (field == null ? SPFieldType.Text : field.Type)
            {
                case SPFieldType.Number:
                case SPFieldType.Currency: return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                case SPFieldType.DateTime: return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                case SPFieldType.Boolean: return text == "1" || text == "true";
                default: return text;
            }
        }

        /// <summary>uniquePermissions="true" breaks inheritance; RoleAssignment elements give members (users or groups) their roles.</summary>
        private static void LoadSecurity(SPSecurableObject securable, XElement element)
        {
            if ((bool?)element.Attribute("uniquePermissions") == true)
            {
                securable.BreakRoleInheritance(false);
            }
            SPWeb web = securable as SPWeb ?? (securable is SPList ? ((SPList)securable).ParentWeb : ((SPListItem)securable).ParentList.ParentWeb);
            foreach (XElement assignment in element.Elements("RoleAssignment"))
            {
                string member = (string)assignment.Attribute("member");
                SPPrincipal principal = web.SiteGroups.Cast<SPPrincipal>().FirstOrDefault(g => g.Name == member) ?? web.EnsureUser(member);
                var roleAssignment = new SPRoleAssignment(principal);
                foreach (string role in ((string)assignment.Attribute("roles")).Split(';'))
                {
                    roleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions[role]);
                }
                securable.RoleAssignments.Add(roleAssignment);
            }
        }

        /// <summary>Installs a feature folder and activates it at the feature's scope at each URL that activate names (';'-separated).</summary>
        internal static void LoadFeature(SPFarm farm, XElement element)
        {
            SPFeatureDefinition definition = farm.FeatureDefinitions.Add((string)element.Attribute("folder"));
            foreach (string url in ((string)element.Attribute("activate") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SPHost.FeaturesAt(definition.Scope, url).Add(definition.Id);
            }
        }
    }
}
