// Stand-in for SharePoint's lists: lists and document libraries with their items, folders,
// files, views and forms; items answer SPQuery's CAML (see Caml.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { InvalidType = -1, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109, UserInformation = 112, IssueTracking = 1100 }
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }
    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum SPViewScope { Default, Recursive, RecursiveAll, FilesOnly }
    public enum PAGETYPE { PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8, PAGE_DEFAULTVIEW = 0 }

    /// <summary>Stamps that always increase, so items saved in the same instant still sort by Modified.</summary>
    internal static class SPClock
    {
        private static DateTime _last;
        internal static DateTime Now()
        {
            lock (typeof(SPClock))
            {
                DateTime now = DateTime.Now;
                _last = now > _last ? now : _last.AddMilliseconds(1);
                return _last;
            }
        }
    }

    public class SPList : SPSecurableObject
    {
        private readonly SPWeb _web;
        private int _lastItemId;

        internal SPList(SPWeb web, string urlName, string title, SPListTemplateType template)
        {
            _web = web;
            ID = Guid.NewGuid();
            Title = title;
            BaseTemplate = template;
            BaseType = template == SPListTemplateType.DocumentLibrary || template == SPListTemplateType.PictureLibrary ? SPBaseType.DocumentLibrary
                : template == SPListTemplateType.DiscussionBoard ? SPBaseType.DiscussionBoard
                : template == SPListTemplateType.IssueTracking ? SPBaseType.Issue
                : template == SPListTemplateType.Survey ? SPBaseType.Survey : SPBaseType.GenericList;
            string url = BaseType == SPBaseType.DocumentLibrary ? SPUrl.Combine(web.ServerRelativeUrl, urlName) : SPUrl.Combine(web.ServerRelativeUrl, "Lists/" + urlName);
            RootFolder = new SPFolder(this, null, url);
            Fields = new SPFieldCollection(web, this);
            ContentTypes = new SPContentTypeCollection(web, this);
            Views = new List<SPView> { new SPView(this, BaseType == SPBaseType.DocumentLibrary ? "Forms/AllItems.aspx" : "AllItems.aspx") };
            Forms = new SPFormCollection(this);
            AllowEveryoneViewItems = BaseType == SPBaseType.DocumentLibrary;
            ReadSecurity = 1;
            WriteSecurity = 1;
            Fields.AddBuiltIn();
            SPContentTypeCollection siteContentTypes = web.AvailableContentTypes;
            ContentTypes.Add(siteContentTypes[BaseType == SPBaseType.DocumentLibrary ? "Document" : "Item"]);
            ContentTypes.Add(siteContentTypes["Folder"]);
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
        public SPBaseType BaseType { get; private set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPWeb ParentWeb { get { return _web; } }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        /// <summary>The items of all folders, not the folders themselves.</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, AllItems.Where(i => i.FileSystemObjectType != SPFileSystemObjectType.Folder).ToList()); }
        }

        public int ItemCount { get { return AllItems.Count; } }
        public List<SPView> Views { get; private set; }
        public SPView DefaultView { get { return Views[0]; } }
        public string DefaultViewUrl { get { return DefaultView.ServerRelativeUrl; } }
        public SPFormCollection Forms { get; private set; }
        public bool AllowEveryoneViewItems { get; set; }
        public SPBasePermissions AnonymousPermMask64 { get; set; }
        public int ReadSecurity { get; set; }
        public int WriteSecurity { get; set; }
        public bool RequestAccessEnabled { get; set; }

        /// <summary>Every folder of the list, as items.</summary>
        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(this, AllItems.Where(i => i.FileSystemObjectType == SPFileSystemObjectType.Folder).ToList()); }
        }

        /// <summary>What the list holds: items and folders.</summary>
        internal readonly List<SPListItem> AllItems = new List<SPListItem>();

        internal override SPSecurableObject SecurityParent { get { return _web; } }
        internal override SPSite SecuritySite { get { return _web.Site; } }
        internal int NextItemId() { return ++_lastItemId; }
        internal void TakeItemId(int id) { _lastItemId = Math.Max(_lastItemId, id); }

        public SPListItem GetItemById(int id) { return Items.GetItemById(id); }

        /// <summary>The items the query's CAML Where selects, in its OrderBy, at most RowLimit; folders and subfolder items as its scope says.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            string attributes = query.ViewAttributes ?? string.Empty;
            bool recursive = attributes.Contains("Recursive");
            bool withFolders = attributes.Contains("RecursiveAll") || !recursive;
            SPFolder folder = query.Folder ?? RootFolder;
            IEnumerable<SPListItem> candidates = AllItems.Where(i =>
                (recursive ? SPUrl.IsUnder(i.FileDirRef, folder.ServerRelativeUrl) : i.FileDirRef == folder.ServerRelativeUrl)
                && (withFolders || i.FileSystemObjectType != SPFileSystemObjectType.Folder));
            return new SPListItemCollection(this, Caml.Apply(candidates, query.Query, (int)query.RowLimit, (item, name) => item[name]).ToList());
        }

        /// <summary>
        /// Has no effect in this stub: changes to the list's properties show at once, while
        /// SharePoint keeps them only once Update is called.
        /// </summary>
        public void Update() { }
        public void Delete() { _web.Lists.Delete(ID); }
        public override string ToString() { return Title; }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string urlName, string title, SPListTemplateType template) : base(web, urlName, title, template) { }
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly List<SPList> _lists = new List<SPList>();
        private readonly SPWeb _web;
        internal SPListCollection(SPWeb web) { _web = web; }

        public int Count { get { return _lists.Count; } }
        public SPList this[int index] { get { return _lists[index]; } }
        public SPList this[Guid id]
        {
            get
            {
                SPList list = _lists.FirstOrDefault(l => l.ID == id);
                if (list == null)
                {
                    throw new SPException(string.Format("List '{0}' does not exist at site with URL '{1}'.", id, _web.Url));
                }
                return list;
            }
        }
        public SPList this[string title]
        {
            get
            {
                SPList list = TryGetList(title);
                if (list == null)
                {
                    throw new ArgumentException(string.Format("List '{0}' does not exist at site with URL '{1}'.", title, _web.Url));
                }
                return list;
            }
        }
        public SPList TryGetList(string title)
        {
            return _lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Creates a list or document library whose URL name is the title given.</summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            return Add(title, title, description, templateType);
        }

        internal Guid Add(string urlName, string title, string description, SPListTemplateType templateType)
        {
            if (_lists.Any(l => string.Equals(l.RootFolder.Name, urlName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SPException(string.Format("A list, survey, discussion board, or document library with the specified title already exists in this Web site: {0}.", title));
            }
            SPList list = templateType == SPListTemplateType.DocumentLibrary || templateType == SPListTemplateType.PictureLibrary
                ? new SPDocumentLibrary(_web, urlName, title, templateType)
                : new SPList(_web, urlName, title, templateType);
            list.Description = description;
            _lists.Add(list);
            return list.ID;
        }

        public void Delete(Guid id) { _lists.RemoveAll(l => l.ID == id); }
        public IEnumerator<SPList> GetEnumerator() { return _lists.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItem : SPSecurableObject
    {
        private readonly SPList _list;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private bool _saved;

        internal SPListItem(SPList list, int id, string folderUrl)
        {
            _list = list;
            ID = id;
            UniqueId = Guid.NewGuid();
            FileDirRef = folderUrl;
            _values["ID"] = id;
        }

        public int ID { get; private set; }
        public Guid UniqueId { get; private set; }
        public SPList ParentList { get { return _list; } }
        public SPFieldCollection Fields { get { return _list.Fields; } }
        public SPFileSystemObjectType FileSystemObjectType { get; internal set; }
        public SPFile File { get; internal set; }
        public SPFolder Folder { get; internal set; }
        internal string FileDirRef { get; private set; }

        public string Name
        {
            get { return File != null ? File.Name : Folder != null ? Folder.Name : Title; }
        }
        public string Title { get { return Convert.ToString(this["Title"]); } }
        public string DisplayName { get { return Name; } }

        /// <summary>The item's URL relative to its web: the file or folder path, or the list's "{id}_.000" item address.</summary>
        public string Url
        {
            get
            {
                string webUrl = _list.ParentWeb.ServerRelativeUrl.TrimEnd('/');
                string path = File != null ? File.ServerRelativeUrl : Folder != null ? Folder.ServerRelativeUrl : SPUrl.Combine(FileDirRef, ID + "_.000");
                return path.Substring(webUrl.Length).TrimStart('/');
            }
        }

        public SPContentType ContentType
        {
            get
            {
                object id = _values.ContainsKey("ContentTypeId") ? _values["ContentTypeId"] : null;
                SPContentType contentType = id == null ? null : _list.ContentTypes.FirstOrDefault(c => c.Id == new SPContentTypeId(id.ToString()));
                if (contentType == null && id != null)
                {
                    contentType = _list.ContentTypes.FirstOrDefault(c => c.Parent.Id == new SPContentTypeId(id.ToString()));
                }
                return contentType ?? _list.ContentTypes.FirstOrDefault();
            }
        }

        /// <summary>A value by the field's internal name or display name; file, folder and content type columns are computed.</summary>
        public object this[string fieldName]
        {
            // A name that is no field of the list gives the value stored under that name, or null,
            // where SharePoint throws ArgumentException; the setter likewise stores under an
            // unknown name instead of throwing.
            get
            {
                SPField field = _list.Fields.GetField(fieldName);
                Guid id;
                if (field == null && Guid.TryParse(fieldName, out id) && _list.Fields.Contains(id))
                {
                    field = _list.Fields[id];
                }
                string key = field != null ? field.InternalName : fieldName;
                object value;
                switch (key)
                {
                    case "ContentType": return ContentType == null ? null : ContentType.Name;
                    case "ContentTypeId": return ContentType == null ? null : ContentType.Id.ToString();
                    case "FileLeafRef": return File != null || Folder != null ? Name : null;
                    case "FileRef": return File != null ? File.ServerRelativeUrl : Folder != null ? Folder.ServerRelativeUrl : SPUrl.Combine(FileDirRef, ID + "_.000");
                    case "FileDirRef": return FileDirRef;
                    case "FSObjType": return (int)FileSystemObjectType;
                }
                return _values.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                SPField field = _list.Fields.GetField(fieldName);
                _values[field != null ? field.InternalName : fieldName] = value;
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[_list.Fields[fieldId].InternalName]; }
            set { this[_list.Fields[fieldId].InternalName] = value; }
        }

        public object this[int index]
        {
            get { return this[_list.Fields[index].InternalName]; }
            set { this[_list.Fields[index].InternalName] = value; }
        }

        /// <summary>The value as the field shows it as text.</summary>
        public string GetFormattedValue(string fieldName)
        {
            SPField field = _list.Fields.GetField(fieldName);
            object value = this[fieldName];
            return field != null ? field.GetFieldValueAsText(value) : Convert.ToString(value);
        }

        /// <summary>Saves the item: the first save adds it to the list; Created, Modified, Author and Editor are stamped.</summary>
        public void Update()
        {
            // Values set on a saved item are already live in the list before this call, unlike
            // SharePoint, where they are lost without Update.
            DateTime now = SPClock.Now();
            SPUser user = SPHost.CurrentUserLogin == null ? null : _list.ParentWeb.CurrentUser;
            if (!_saved)
            {
                _values["Created"] = now;
                if (user != null) _values["Author"] = user.ID + ";#" + user.Name;
                _list.AllItems.Add(this);
                _saved = true;
            }
            _values["Modified"] = now;
            if (user != null) _values["Editor"] = user.ID + ";#" + user.Name;
        }

        /// <summary>
        /// Removes only the item: a file or folder stays in its folder's Files or SubFolders,
        /// unlike SharePoint, where deleting the item deletes the file or folder with it.
        /// </summary>
        public void Delete() { _list.AllItems.Remove(this); }

        internal override SPSecurableObject SecurityParent { get { return _list; } }
        internal override SPSite SecuritySite { get { return _list.ParentWeb.Site; } }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList _list;
        internal readonly List<SPListItem> All;
        internal SPListItemCollection(SPList list, List<SPListItem> items) { _list = list; All = items; }

        public int Count { get { return All.Count; } }
        public SPListItem this[int index] { get { return All[index]; } }
        public SPList List { get { return _list; } }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = All.FirstOrDefault(i => i.ID == id);
            if (item == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return item;
        }

        /// <summary>A new item in the list's root folder; it is added to the list when it is updated.</summary>
        public SPListItem Add() { return new SPListItem(_list, _list.NextItemId(), _list.RootFolder.ServerRelativeUrl); }

        internal SPListItem AddWithId(int id)
        {
            _list.TakeItemId(id);
            return new SPListItem(_list, id, _list.RootFolder.ServerRelativeUrl);
        }

        internal SPListItem Add(string folderUrl, SPFileSystemObjectType type)
        {
            return new SPListItem(_list, _list.NextItemId(), folderUrl) { FileSystemObjectType = type };
        }

        public IEnumerator<SPListItem> GetEnumerator() { return All.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFolder
    {
        private readonly SPList _list;
        private readonly SPFolder _parent;

        internal SPFolder(SPList list, SPFolder parent, string serverRelativeUrl)
        {
            _list = list;
            _parent = parent;
            ServerRelativeUrl = serverRelativeUrl;
            SubFolders = new SPFolderCollection(this);
            Files = new SPFileCollection(this);
            UniqueId = Guid.NewGuid();
        }

        public string Name { get { return ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1); } }
        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return ServerRelativeUrl.Substring(_list.ParentWeb.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); } }
        public Guid UniqueId { get; private set; }
        /// <summary>
        /// Always true in this stub; SharePoint gives false for a folder object whose URL names no
        /// folder.
        /// </summary>
        public bool Exists { get { return true; } }
        public SPFolder ParentFolder { get { return _parent; } }
        public Guid ParentListId { get { return _list.ID; } }
        internal SPList List { get { return _list; } }
        public SPFolderCollection SubFolders { get; private set; }
        public SPFileCollection Files { get; private set; }
        public SPListItem Item { get; internal set; }
        public void Update() { }
    }

    public class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly List<SPFolder> _folders = new List<SPFolder>();
        private readonly SPFolder _parent;
        internal SPFolderCollection(SPFolder parent) { _parent = parent; }

        public int Count { get { return _folders.Count; } }
        public SPFolder this[int index] { get { return _folders[index]; } }
        public SPFolder this[string name] { get { return _folders.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>Creates a folder, with its folder item in the list.</summary>
        public SPFolder Add(string name)
        {
            var folder = new SPFolder(_parent.List, _parent, SPUrl.Combine(_parent.ServerRelativeUrl, name));
            SPListItem item = _parent.List.Items.Add(_parent.ServerRelativeUrl, SPFileSystemObjectType.Folder);
            item.Folder = folder;
            item["Title"] = name;
            item["ContentTypeId"] = _parent.List.ContentTypes["Folder"].Id.ToString();
            item.Update();
            folder.Item = item;
            _folders.Add(folder);
            return folder;
        }

        public IEnumerator<SPFolder> GetEnumerator() { return _folders.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFile
    {
        private byte[] _content;
        internal SPFile(SPFolder folder, string name, byte[] content)
        {
            ParentFolder = folder;
            Name = name;
            _content = content;
        }
        public string Name { get; private set; }
        public SPFolder ParentFolder { get; private set; }
        public string ServerRelativeUrl { get { return SPUrl.Combine(ParentFolder.ServerRelativeUrl, Name); } }
        public string Url { get { return Item.Url; } }
        public long Length { get { return _content.Length; } }
        public SPListItem Item { get; internal set; }
        public byte[] OpenBinary() { return _content; }
        /// <summary>
        /// Only replaces the bytes: the file's item gets no new Modified or Editor stamp here,
        /// unlike SharePoint's SaveBinary.
        /// </summary>
        public void SaveBinary(byte[] content) { _content = content; }
    }

    public class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly List<SPFile> _files = new List<SPFile>();
        private readonly SPFolder _folder;
        internal SPFileCollection(SPFolder folder) { _folder = folder; }

        public int Count { get { return _files.Count; } }
        public SPFile this[int index] { get { return _files[index]; } }
        public SPFile this[string name] { get { return _files.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>Adds a file with its document item; a file of that name already there is an error.</summary>
        public SPFile Add(string urlOfFile, byte[] file)
        {
            // '/' counts as a forbidden character, so only a bare file name is taken, where
            // SharePoint's Add also takes a URL with a folder path.
            if (urlOfFile.IndexOfAny("~\"#%&*:<>?/\\{|}".ToCharArray()) >= 0)
            {
                throw new SPException("The file or folder name contains characters that are not permitted.");
            }
            if (_files.Any(f => string.Equals(f.Name, urlOfFile, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SPException(string.Format("A file with the name {0} already exists.", SPUrl.Combine(_folder.ServerRelativeUrl, urlOfFile)));
            }
            var newFile = new SPFile(_folder, urlOfFile, file);
            SPListItem item = _folder.List.Items.Add(_folder.ServerRelativeUrl, SPFileSystemObjectType.File);
            item.File = newFile;
            item["ContentTypeId"] = _folder.List.ContentTypes.First().Id.ToString();
            item.Update();
            newFile.Item = item;
            _files.Add(newFile);
            return newFile;
        }

        public IEnumerator<SPFile> GetEnumerator() { return _files.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPView
    {
        private readonly SPList _list;
        private readonly string _pageName;
        internal SPView(SPList list, string pageName)
        {
            _list = list;
            _pageName = pageName;
            ViewFields = new SPViewFieldCollection();
            Query = string.Empty;
            Title = "All Items";
        }
        public string Title { get; set; }
        public SPViewFieldCollection ViewFields { get; private set; }
        public string Query { get; set; }
        public SPViewScope Scope { get; set; }
        public uint RowLimit { get; set; }
        public string ServerRelativeUrl { get { return SPUrl.Combine(_list.RootFolder.ServerRelativeUrl, _pageName); } }
        public string Url { get { return ServerRelativeUrl.Substring(_list.ParentWeb.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); } }
        /// <summary>
        /// Has no effect: view changes show at once in this stub, while SharePoint keeps them only
        /// after Update.
        /// </summary>
        public void Update() { }
    }

    public class SPViewFieldCollection : IEnumerable<string>
    {
        private readonly List<string> _names = new List<string>();
        public int Count { get { return _names.Count; } }
        public bool Exists(string strName) { return _names.Contains(strName); }
        public void Add(string strField) { _names.Add(strField); }
        public void DeleteAll() { _names.Clear(); }
        public IEnumerator<string> GetEnumerator() { return _names.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPForm
    {
        internal SPForm(string serverRelativeUrl) { ServerRelativeUrl = serverRelativeUrl; }
        public string ServerRelativeUrl { get; private set; }
        public string Url { get { return ServerRelativeUrl; } }
    }

    public class SPFormCollection
    {
        private readonly SPList _list;
        internal SPFormCollection(SPList list) { _list = list; }
        public SPForm this[PAGETYPE type]
        {
            get
            {
                string prefix = _list.BaseType == SPBaseType.DocumentLibrary ? "Forms/" : string.Empty;
                string page = type == PAGETYPE.PAGE_DISPLAYFORM ? "DispForm.aspx" : type == PAGETYPE.PAGE_EDITFORM ? "EditForm.aspx" : type == PAGETYPE.PAGE_NEWFORM ? "NewForm.aspx" : "AllItems.aspx";
                return new SPForm(SPUrl.Combine(_list.RootFolder.ServerRelativeUrl, prefix + page));
            }
        }
    }

    public class SPListTemplate
    {
        internal SPListTemplate(SPListTemplateType type) { Type = type; }
        public SPListTemplateType Type { get; private set; }
        public string Name { get { return Type.ToString(); } }
        /// <summary>
        /// Gives only a List element with Type and Title, far less than the schema of a SharePoint
        /// list template.
        /// </summary>
        public string SchemaXml { get { return string.Format("<List Type=\"{0}\" Title=\"{1}\" />", (int)Type, Name); } }
    }

    public class SPListTemplateCollection : List<SPListTemplate>
    {
    }

    public class SPQuery
    {
        public SPQuery() { Query = string.Empty; }
        public string Query { get; set; }
        public string ViewAttributes { get; set; }
        public string ViewFields { get; set; }
        public uint RowLimit { get; set; }
        public SPFolder Folder { get; set; }
    }
}
