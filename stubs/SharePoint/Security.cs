// Stand-in for SharePoint's security model: users, groups, permission levels (role definitions),
// role assignments with inheritance, and elevation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ApproveItems = 0x10,
        OpenItems = 0x20,
        ViewVersions = 0x40,
        ManageLists = 0x800,
        ViewPages = 0x20000,
        ManageWeb = 0x40000000,
        Open = 0x10000,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    public abstract class SPMember
    {
        public int ID { get; internal set; }
    }

    public abstract class SPPrincipal : SPMember
    {
        public string Name { get; set; }
        public string LoginName { get; set; }
        public override string ToString() { return Name; }
    }

    public class SPUser : SPPrincipal
    {
        public bool IsSiteAdmin { get; set; }
        public SPGroupCollection Groups { get; internal set; }
    }

    public class SPGroup : SPPrincipal
    {
        public SPGroup() { Users = new SPUserCollection(); RequestToJoinLeaveEmailSetting = string.Empty; }
        public SPUserCollection Users { get; private set; }
        public string Description { get; set; }
        public bool AllowMembersEditMembership { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public string RequestToJoinLeaveEmailSetting { get; set; }
        public void AddUser(SPUser user) { Users.Add(user); }
        /// <summary>
        /// Empty in this stub, so property changes count as soon as they are set; in SharePoint,
        /// changes to a group are saved to the content database only when Update is called.
        /// </summary>
        public void Update() { }
    }

    public class SPPrincipalCollection<T> : IEnumerable<T> where T : SPPrincipal
    {
        protected readonly List<T> Items = new List<T>();
        public int Count { get { return Items.Count; } }
        public T this[int index] { get { return Items[index]; } }
        public T this[string name]
        {
            get
            {
                T found = Items.FirstOrDefault(p => string.Equals(p.LoginName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    throw new SPException(string.Format("'{0}' cannot be found.", name));
                }
                return found;
            }
        }
        public T GetByID(int id)
        {
            T found = Items.FirstOrDefault(p => p.ID == id);
            if (found == null)
            {
                throw new SPException(string.Format("No principal with ID {0} exists.", id));
            }
            return found;
        }
        internal void Add(T principal) { if (!Items.Contains(principal)) Items.Add(principal); }
        public void Remove(int index) { Items.RemoveAt(index); }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPUserCollection : SPPrincipalCollection<SPUser> { }

    public class SPGroupCollection : SPPrincipalCollection<SPGroup>
    {
        internal SPSite Site { get; set; }

        /// <summary>Creates a site group with the next principal ID of the site collection.</summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            // This stub ignores owner and defaultUser and lets a second group take a name already
            // in use. SharePoint sets the owner, adds the default user as a member, and throws an
            // SPException for a name already in use.
            Add(new SPGroup { ID = Site.State.NextPrincipalId(), Name = name, LoginName = name, Description = description });
        }
    }

    public class SPRoleDefinition
    {
        public int Id { get; internal set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SPRoleType Type { get; set; }
        public SPBasePermissions BasePermissions { get; set; }
        /// <summary>
        /// Empty in this stub, so new base permissions count as soon as they are set; in
        /// SharePoint, a permission level is saved only when Update is called.
        /// </summary>
        public void Update() { }
    }

    public class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        internal readonly List<SPRoleDefinition> Items = new List<SPRoleDefinition>();
        public int Count { get { return Items.Count; } }
        public SPRoleDefinition this[int index] { get { return Items[index]; } }
        public SPRoleDefinition this[string name] { get { return Items.First(d => d.Name == name); } }
        public void Add(SPRoleDefinition definition)
        {
            definition.Id = Items.Count == 0 ? 1073741825 : Items.Max(d => d.Id) + 1;
            Items.Add(definition);
        }
        public IEnumerator<SPRoleDefinition> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinitionBindingCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> _items = new List<SPRoleDefinition>();
        public int Count { get { return _items.Count; } }
        public SPRoleDefinition this[int index] { get { return _items[index]; } }
        public void Add(SPRoleDefinition definition) { _items.Add(definition); }
        public bool Contains(SPRoleDefinition definition) { return _items.Contains(definition); }
        public IEnumerator<SPRoleDefinition> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }
        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
    }

    public class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly List<SPRoleAssignment> _items = new List<SPRoleAssignment>();
        private readonly SPSecurableObject _owner;
        internal SPRoleAssignmentCollection(SPSecurableObject owner) { _owner = owner; }

        public int Count { get { return _items.Count; } }
        public SPRoleAssignment this[int index] { get { return _items[index]; } }

        /// <summary>Adds an assignment to an object with unique permissions and stamps the site's security change date.</summary>
        public void Add(SPRoleAssignment assignment)
        {
            if (!_owner.HasUniqueRoleAssignments)
            {
                throw new SPException("This operation is not allowed on an object that inherits permissions.");
            }
            _items.Add(assignment);
            _owner.SecurityChanged();
        }

        public void Remove(SPPrincipal principal)
        {
            _items.RemoveAll(a => a.Member.ID == principal.ID);
            _owner.SecurityChanged();
        }

        internal void CopyFrom(SPRoleAssignmentCollection source)
        {
            foreach (SPRoleAssignment assignment in source._items)
            {
                var copy = new SPRoleAssignment(assignment.Member);
                foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings)
                {
                    copy.RoleDefinitionBindings.Add(definition);
                }
                _items.Add(copy);
            }
        }

        public IEnumerator<SPRoleAssignment> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface ISecurableObject
    {
        bool HasUniqueRoleAssignments { get; }
        SPRoleAssignmentCollection RoleAssignments { get; }
    }

    /// <summary>An object that inherits its parent's role assignments until its inheritance is broken.</summary>
    public abstract class SPSecurableObject : ISecurableObject
    {
        private SPRoleAssignmentCollection _roleAssignments;

        internal abstract SPSecurableObject SecurityParent { get; }
        internal abstract SPSite SecuritySite { get; }

        public bool HasUniqueRoleAssignments { get { return _roleAssignments != null || SecurityParent == null; } }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get
            {
                if (HasUniqueRoleAssignments)
                {
                    return _roleAssignments ?? (_roleAssignments = new SPRoleAssignmentCollection(this));
                }
                // An object that inherits gets its parent's collection here, and that collection
                // checks the parent, so Add through it succeeds and changes the parent. SharePoint
                // instead throws when assignments are added to an object that inherits
                // permissions.
                return SecurityParent.RoleAssignments;
            }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (_roleAssignments != null)
            {
                return;
            }
            var own = new SPRoleAssignmentCollection(this);
            if (copyRoleAssignments && SecurityParent != null)
            {
                own.CopyFrom(SecurityParent.RoleAssignments);
            }
            _roleAssignments = own;
            SecurityChanged();
        }

        internal void SecurityChanged()
        {
            SecuritySite.State.LastSecurityModifiedDate = DateTime.Now;
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code; this host has a single identity, so there is nothing to elevate to.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
