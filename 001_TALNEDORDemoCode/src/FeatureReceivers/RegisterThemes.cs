/*
 * Adds or removes theme entries in the per-language SPTHEMES.XML files under the SharePoint setup
 * folder when the feature is installed or uninstalled. Both install hooks first store the receiver
 * properties in a field, because ValidateProperties and GetSettingFromProperties read them from
 * there. ValidateProperties then reads the FileName feature property and loads the themes XML from
 * the feature folder, and ModifySPTheme edits the system file for each theme. Failures are traced
 * and rethrown, so the install or uninstall itself fails.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using TALNEDOR.DemoCode.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace TALNEDOR.DemoCode.FeatureReceivers
{
	/// <summary>
	/// RegisterThemes  : SPFeatureReceiver
	/// 
	/// This class registers a theme in SPThemes.xml when the Feature is installed.
	/// The theme is removed from SPThemes.xml again when the Feature is uninstalled.
	/// 
	/// The Feature must include the properties:
	/// - FileName: value must be the path, relative to the Feature folder, of the XML file that contains the themes that need to be registered.
	/// 
	/// </summary>
	public class RegisterThemes : SPFeatureReceiver
	{
        /// <summary>
        /// Shared by the helper methods. It is set at the start of each install hook and is null
        /// before that, which GetSettingFromProperties reports as an error.
        /// </summary>
        protected SPFeatureReceiverProperties _properties;

        /// <summary>
        /// Activation and deactivation do no work; the theme files are changed only at install and
        /// uninstall.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            Trace.WriteLine("TALNEDOR.DemoCode.FeatureReceivers.RegisterTheme.FeatureInstalled");
            _properties = properties;
            try
            {
                Themes themes = ValidateProperties();
                // A null result means the file had no namespaced Themes root, so nothing is
                // changed.
                if (themes != null)
                {
                    ModifySPTheme(themes, ModificationType.Add);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: {0}", ex.Message));
                // Rethrowing keeps the original stack trace and lets the install step fail.
                throw;
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            Trace.WriteLine("TALNEDOR.DemoCode.FeatureReceivers.RegisterTheme.FeatureUninstalling");
            _properties = properties;
            try
            {
                Themes themes = ValidateProperties();
                if (themes != null)
                {
                    // Reads the same XML file as installation to learn which TemplateIDs to
                    // remove.
                    ModifySPTheme(themes, ModificationType.Remove);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Validates the properties. Verify that all required properties are filled.
        /// </summary>
        private Themes ValidateProperties()
        {
            //  Use Properties
            string fileName = GetSettingFromProperties("FileName", true);
            string folder = _properties.Definition.RootDirectory;
            // FileName is relative to the feature folder, and a backslash is added when the folder
            // lacks one, e.g. folder "Features\Demo" and file "Themes.xml" give
            // "Features\Demo\Themes.xml".
            if (!folder.EndsWith("\\"))
            {
                folder += "\\";
            }
            fileName = folder + fileName;
            Trace.WriteLine(string.Format("File name xml file: {0}.", fileName));
            if (!File.Exists(fileName))
            {
                throw new SPException(string.Format("File not found: {0}.", fileName));
            }

            Trace.WriteLine(string.Format("Load XML: {0}.", fileName));
            var themesFile = XDocument.Load(fileName);
            var ns = XNamespace.Get(Theme.XmlNameSpaceThemes);
            // On a document this yields the root only if it is Themes in the theme namespace.
            // Otherwise FirstOrDefault is null and GetFromXml returns false.
            var xmlThemes = themesFile.Elements(ns + "Themes");

            var themes = new Themes();
            if (themes.GetFromXml(xmlThemes.FirstOrDefault()))
            {
                Trace.WriteLine(string.Format("Themes found: {0}.", themes.ThemeList.Count));
                return themes;
            }
            return null;
        }

        private void ModifySPTheme(Themes themes, ModificationType type)
        {
            XDocument document = null;
            XNamespace ns = "http://tempuri.org/SPThemes.xsd";
            foreach (var theme in themes.ThemeList)
            {

                // Get the TEMPLATE/LAYOUTS/{LCID}/SPTHEMES.XML
                string themesXml = Path.Combine(SPUtility.GetGenericSetupPath(string.Format(@"TEMPLATE\LAYOUTS\{0}", theme.LCID)), "SPTHEMES.XML");
                Trace.WriteLine(string.Format("Themes xml file: {0}.", themesXml));
                // Each theme uses the file for its own LCID, e.g. 1033 gives
                // TEMPLATE\LAYOUTS\1033\SPTHEMES.XML under the setup path. When that file is
                // absent, the theme is skipped without error.
                if (File.Exists(themesXml))
                {
                    Trace.WriteLine("Read Themes XML");
                    string themesXmlContent = string.Empty;
                    // The file is read afresh for every theme, so an entry saved for an earlier
                    // theme in the loop is seen by later themes with the same LCID.
                    using (StreamReader stream = new StreamReader(themesXml))
                    {
                        themesXmlContent = stream.ReadToEnd();
                        stream.Close();
                    }
                    // Trimming drops leading whitespace, which would otherwise make an XML
                    // declaration invalid for the parser.
                    using (StringReader sr = new StringReader(themesXmlContent.Trim()))
                    {
                        document = XDocument.Load(sr);
                        // Matching is by TemplateID alone across all Templates entries. Each entry
                        // must have a TemplateID child, because .Value is read directly.
                        var existingThemes = document.Element(ns + "SPThemes").Elements(ns + "Templates");
                        var existingTheme = existingThemes.Where(b => b.Element(ns + "TemplateID").Value == theme.TemplateID);
                        bool themeExist = (existingTheme != null && existingTheme.Count() > 0);

                        if (type == ModificationType.Add)
                        {
                            // Checking if the theme exists
                            Trace.WriteLine(string.Format("Check if theme by ID exists: {0} (LCID={1}).", theme.TemplateID, theme.LCID));
                            // Adding an ID that already exists does nothing, so a repeated install
                            // does not duplicate entries.
                            if (!themeExist)
                            {
                                // Validate throws on bad data, which ends the loop and the
                                // install. Themes already saved earlier in the loop stay in their
                                // files.
                                if (theme.Validate())
                                {
                                    Trace.WriteLine(string.Format("Theme {0} does not exist. Add", theme.TemplateID));
                                    // The new entry copies the display fields but not LCID, which
                                    // only selects the file.
                                    var newTheme = new XElement(ns + "Templates",
                                        new XElement(ns + "TemplateID", theme.TemplateID),
                                        new XElement(ns + "DisplayName", theme.DisplayName),
                                        new XElement(ns + "Description", theme.Description),
                                        new XElement(ns + "Thumbnail", theme.Thumbnail),
                                        new XElement(ns + "Preview", theme.Preview));
                                    document.Element(ns + "SPThemes").Add(newTheme);
                                    Trace.WriteLine("Save Themes XML");
                                    document.Save(themesXml);
                                }
                            }
                        }
                        else
                        {
                            // Remove
                            if (themeExist)
                            {
                                Trace.WriteLine(string.Format("Remove theme {0}.", theme.TemplateID));
                                // Removes every entry with this TemplateID from the loaded
                                // document, duplicates included, before the document is written
                                // back over the same file.
                                existingTheme.Remove();
                                document.Save(themesXml);
                            }
                        }
                        sr.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Gets the property 'propertyName' from the FeatureProperties
        /// Throws an error when the property is required and empty.
        /// </summary>
        protected string GetSettingFromProperties(string propertyName, bool required)
        {
            if (_properties == null)
            {
                throw new SPException("Properties not found.");
            }
            SPFeatureProperty setting = null;
            foreach (SPFeatureProperty p in _properties.Definition.Properties)
            {
                // Names are compared case-insensitively, and when several properties match, the
                // last one wins.
                if (string.Compare(p.Name, propertyName, true) == 0)
                {
                    setting = p;
                }
            }
            if (setting == null)
            {
                throw new SPException(string.Format("Property {0} not found in the Feature Definition", propertyName));
            }
            // A value of only whitespace counts as empty, but the value that is returned is not
            // trimmed.
            if (required && string.IsNullOrEmpty(setting.Value.Trim()))
            {
                throw new SPException(string.Format("Property {0} must have a value in the Feature Definition", propertyName));
            }
            return setting.Value;
        }
	}

    /// <summary>
    /// Selects whether ModifySPTheme inserts a new entry or deletes the matching ones.
    /// </summary>
    enum ModificationType
    {
        Add,
        Remove
    }
    
}
