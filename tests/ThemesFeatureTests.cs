/*
 * Tests the farm-scoped themes feature, whose install adds a template entry to the hive's
 * SPTHEMES.XML and whose removal takes it out again. Each test starts a new hive and a new local
 * farm, so the template list begins as "none" and "classic". The theory writes a broken feature
 * folder into the hive and checks that the install throws with the receiver's message and
 * registers nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>001: the themes feature as the host installs and uninstalls it.</summary>
    public class ThemesFeatureTests
    {
        /// <summary>
        /// Namespace of the SPTHEMES.XML elements; names without it would find no Templates
        /// elements.
        /// </summary>
        private static readonly XNamespace Ns = "http://tempuri.org/SPThemes.xsd";

        /// <summary>
        /// Returns the TemplateID values in document order, so the asserts also check where an
        /// entry was added.
        /// </summary>
        private static string[] TemplateIds(string hive)
        {
            return XDocument.Load(Path.Combine(hive, "TEMPLATE", "LAYOUTS", "1033", "SPTHEMES.XML"))
                .Root.Elements(Ns + "Templates").Select(t => t.Element(Ns + "TemplateID").Value).ToArray();
        }

        [Fact]
        public void InstallRegistersTheThemeOnceAndUninstallRemovesIt()
        {
            string hive = TestFarm.NewHive();
            SPFarm.Local = new SPFarm();

            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions.Add("TALNEDOR.DemoCode.Themes");
            Assert.Equal(new[] { "none", "classic", "talnedor" }, TemplateIds(hive));

            // Installing the same feature a second time leaves "talnedor" listed only once.
            SPFarm.Local.FeatureDefinitions.Add("TALNEDOR.DemoCode.Themes", Guid.Empty, true);
            Assert.Equal(new[] { "none", "classic", "talnedor" }, TemplateIds(hive));

            SPFarm.Local.FeatureDefinitions.Remove(definition.Id);
            Assert.Equal(new[] { "none", "classic" }, TemplateIds(hive));
        }

        /// <summary>
        /// Placeholders take the template ID, the display name and the LCID, in that order.
        /// </summary>
        private const string Theme = "<Theme><TemplateID>{0}</TemplateID><DisplayName>{1}</DisplayName><Description/><Thumbnail>t.gif</Thumbnail><Preview>p.gif</Preview><LCID>{2}</LCID></Theme>";

        /// <summary>
        /// Themes are ';'-separated "id|name|lcid" triples; in "first|First|1033;second||1033" the
        /// first theme is valid and the second has an empty DisplayName.
        /// </summary>
        [Theory]
        [InlineData("", "", "Property FileName not found in the Feature Definition")]
        [InlineData("<Property Key='FileName' Value='  ' />", "", "Property FileName must have a value in the Feature Definition")]
        [InlineData("<Property Key='FileName' Value='Missing.xml' />", "", "File not found: ")]
        [InlineData("<Property Key='FileName' Value='Themes.xml' />", "first|First|abc", "Value for attribute LCID in theme first is invalid: 'abc'.")]
        [InlineData("<Property Key='FileName' Value='Themes.xml' />", "first|First|1033;second||1033", "DisplayName cannot be empty.")]
        public void ABrokenFeatureFailsTheInstallWithTheCodesMessage(string properties, string themes, string message)
        {
            string hive = TestFarm.NewHive();
            SPFarm.Local = new SPFarm();
            string folder = Path.Combine(hive, "TEMPLATE", "FEATURES", "Broken");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "feature.xml"),
                "<Feature xmlns='http://schemas.microsoft.com/sharepoint/' Id='" + Guid.NewGuid() + "' Scope='Farm' ReceiverAssembly='TALNEDOR.DemoCode' ReceiverClass='TALNEDOR.DemoCode.FeatureReceivers.RegisterThemes'><Properties>" + properties + "</Properties></Feature>");
            // An empty themes string gives an empty Themes root with no entries.
            File.WriteAllText(Path.Combine(folder, "Themes.xml"), "<Themes xmlns='http://schemas.example/themes/2010/03'>"
                + string.Concat(themes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t => string.Format(Theme, t.Split('|')))) + "</Themes>");

            // ThrowsAny accepts any exception type, since only the message is checked.
            Exception error = Assert.ThrowsAny<Exception>(() => SPFarm.Local.FeatureDefinitions.Add("Broken"));

            Assert.StartsWith(message, error.Message);
            // A failed install leaves no feature definition registered.
            Assert.Empty(SPFarm.Local.FeatureDefinitions);
            // A theme written before the failing one stays; the failing one is not written.
            Assert.Equal(themes.StartsWith("first|First|1033") ? new[] { "none", "classic", "first" } : new[] { "none", "classic" }, TemplateIds(hive));
        }
    }
}
