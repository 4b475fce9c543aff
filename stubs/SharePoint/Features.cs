// Stand-in for SharePoint's features: definitions read from a feature folder's feature.xml,
// activations at farm, web application, site collection and web scope, and the receiver calls
// the host makes on install, activate, deactivate and uninstall.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope { Farm, WebApplication, Site, Web, ScopeInvalid }

    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SPFeaturePropertyCollection : IEnumerable<SPFeatureProperty>
    {
        private readonly List<SPFeatureProperty> _properties = new List<SPFeatureProperty>();
        public int Count { get { return _properties.Count; } }
        public SPFeatureProperty this[string name] { get { return _properties.FirstOrDefault(p => p.Name == name); } }
        public void Add(SPFeatureProperty property) { _properties.Add(property); }
        public IEnumerator<SPFeatureProperty> GetEnumerator() { return _properties.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeatureDefinition Definition { get; internal set; }
        public SPFeature Feature { get; internal set; }
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
        public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
        public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
    }

    public class SPFeature
    {
        internal SPFeature(SPFeatureDefinition definition, object parent)
        {
            Definition = definition;
            Parent = parent;
            Properties = definition.Properties;
        }
        public Guid DefinitionId { get { return Definition.Id; } }
        public SPFeatureDefinition Definition { get; private set; }
        public object Parent { get; private set; }
        public SPFeaturePropertyCollection Properties { get; private set; }
    }

    /// <summary>The features activated on one farm, web application, site collection or web.</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> _features = new List<SPFeature>();
        private readonly object _parent;
        internal SPFeatureCollection(object parent) { _parent = parent; }

        public int Count { get { return _features.Count; } }
        public SPFeature this[Guid featureId] { get { return _features.FirstOrDefault(f => f.DefinitionId == featureId); } }

        /// <summary>Activates the installed feature here and calls its receiver's FeatureActivated.</summary>
        public SPFeature Add(Guid featureId)
        {
            SPFeature feature = this[featureId];
            if (feature != null)
            {
                throw new SPException(string.Format("Feature '{0}' is already activated at scope '{1}'.", featureId, _parent));
            }
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];
            if (definition == null)
            {
                throw new SPException(string.Format("Feature '{0}' is not installed in this farm.", featureId));
            }
            // Unlike SharePoint, activation here only records the feature and calls its receiver:
            // the definition's Scope is not compared with this collection's parent, and no element
            // manifests are provisioned.
            feature = new SPFeature(definition, _parent);
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureActivated(new SPFeatureReceiverProperties { Definition = definition, Feature = feature });
            }
            _features.Add(feature);
            return feature;
        }

        /// <summary>Calls the receiver's FeatureDeactivating, then deactivates the feature here.</summary>
        public void Remove(Guid featureId)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
            {
                throw new SPException(string.Format("Feature '{0}' is not activated at this scope.", featureId));
            }
            SPFeatureReceiver receiver = feature.Definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Definition = feature.Definition, Feature = feature });
            }
            _features.Remove(feature);
        }

        public IEnumerator<SPFeature> GetEnumerator() { return _features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPFeatureDefinition : SPPersistedObject
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/";

        /// <summary>Reads TEMPLATE\FEATURES\{folder}\feature.xml under the hive.</summary>
        internal SPFeatureDefinition(string folderName)
        {
            RootDirectory = Path.Combine(Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath(@"TEMPLATE\FEATURES"), folderName);
            // The argument is taken as the feature's folder name, and feature.xml is appended to
            // it here; SharePoint's Add takes the manifest's path relative to the FEATURES folder.
            XElement feature = XDocument.Load(Path.Combine(RootDirectory, "feature.xml")).Root;
            Id = new Guid((string)feature.Attribute("Id"));
            Name = folderName;
            DisplayName = (string)feature.Attribute("Title") ?? folderName;
            // A missing Scope attribute defaults to Web here, whereas SharePoint's feature schema
            // requires Scope.
            Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)feature.Attribute("Scope") ?? "Web", true);
            ReceiverAssembly = (string)feature.Attribute("ReceiverAssembly");
            ReceiverClass = (string)feature.Attribute("ReceiverClass");
            Properties = new SPFeaturePropertyCollection();
            foreach (XElement property in feature.Descendants(Ns + "Property"))
            {
                Properties.Add(new SPFeatureProperty((string)property.Attribute("Key"), (string)property.Attribute("Value") ?? string.Empty));
            }
        }

        public string DisplayName { get; private set; }
        public string RootDirectory { get; private set; }
        public SPFeatureScope Scope { get; private set; }
        public string ReceiverAssembly { get; private set; }
        public string ReceiverClass { get; private set; }
        public SPFeaturePropertyCollection Properties { get; private set; }

        internal SPFeatureReceiver CreateReceiver()
        {
            if (string.IsNullOrEmpty(ReceiverClass))
            {
                return null;
            }
            // Only the simple name of ReceiverAssembly is used, so version, culture and public key
            // token are ignored; SharePoint loads the receiver by its full strong name.
            Assembly assembly = Assembly.Load(new AssemblyName(ReceiverAssembly).Name);
            return (SPFeatureReceiver)Activator.CreateInstance(assembly.GetType(ReceiverClass, true));
        }
    }

    /// <summary>The farm's installed features; Add and Remove are what installing and uninstalling a feature folder do.</summary>
    public class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        private readonly List<SPFeatureDefinition> _definitions = new List<SPFeatureDefinition>();

        public int Count { get { return _definitions.Count; } }
        public SPFeatureDefinition this[Guid featureId] { get { return _definitions.FirstOrDefault(d => d.Id == featureId); } }
        public SPFeatureDefinition this[string name] { get { return _definitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public SPFeatureDefinition Add(string folderName)
        {
            return Add(folderName, Guid.Empty, false);
        }

        /// <summary>
        /// Installs the feature folder and calls its receiver's FeatureInstalled; a receiver error
        /// fails the install. With force, an installed feature is installed again.
        /// </summary>
        public SPFeatureDefinition Add(string folderName, Guid solutionId, bool force)
        {
            // solutionId is ignored and not stored on the definition, unlike SharePoint, which
            // records the solution the feature came from.
            var definition = new SPFeatureDefinition(folderName);
            if (this[definition.Id] != null && !force)
            {
                throw new SPException(string.Format("A feature with ID {0} has already been installed in this farm.", definition.Id));
            }
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureInstalled(new SPFeatureReceiverProperties { Definition = definition });
            }
            _definitions.RemoveAll(d => d.Id == definition.Id);
            _definitions.Add(definition);
            return definition;
        }

        /// <summary>Calls the receiver's FeatureUninstalling, then removes the definition.</summary>
        public void Remove(Guid featureId)
        {
            SPFeatureDefinition definition = this[featureId];
            if (definition == null)
            {
                throw new SPException(string.Format("Feature '{0}' is not installed in this farm.", featureId));
            }
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureUninstalling(new SPFeatureReceiverProperties { Definition = definition });
            }
            _definitions.Remove(definition);
        }

        public IEnumerator<SPFeatureDefinition> GetEnumerator() { return _definitions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
