/*
 * Holds theme definitions read from an XML element: Themes.GetFromXml turns each namespaced Theme
 * child into a Theme object and replaces its list, and Theme.Validate checks one entry before it
 * is used. LCID is stored as an integer but exposed as a string, so a non-numeric value fails as
 * soon as it is assigned during parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Xml.Linq;
using System.Diagnostics;

namespace TALNEDOR.DemoCode.Domain
{
    public class Theme
    {
        /// <summary>
        /// Every element that GetFromXml reads must be in this namespace, or it is not matched.
        /// </summary>
        public const string XmlNameSpaceThemes = "http://schemas.example/themes/2010/03";
        /// <summary>
        /// Stays 0 until LCID is set, and Validate rejects 0.
        /// </summary>
        private int _lcid;


        public Theme() 
        { 
        }

        public string TemplateID
        {
            get;
            set;
        }

        public string LCID
        {
            get
            {
                return _lcid.ToString();
            }

            set
            {
                int number = 0;
                // Parses on assignment, e.g. "1033" stores 1033 while "en-US" throws. TemplateID
                // appears in the message only if it was assigned first, as the initializer in
                // GetFromXml does.
                if (!int.TryParse(value, out number))
                {
                    throw new Exception(string.Format("Value for attribute LCID in theme {0} is invalid: '{1}'.", TemplateID, value));
                }
                _lcid = number;
            }
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Thumbnail { get; set; }
        public string Preview { get; set; }

        /// <summary>
        /// Reports failure by throwing SPException, so it only ever returns true; Description is
        /// the one field it does not check.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(this.TemplateID))
            {
                throw new SPException("TemplateID cannot be empty.");
            }
            if (string.IsNullOrEmpty(this.DisplayName))
            {
                throw new SPException("DisplayName cannot be empty.");
            }
            if (string.IsNullOrEmpty(this.Thumbnail))
            {
                throw new SPException( "Thumbnail cannot be empty.");
            }
            if (string.IsNullOrEmpty(this.Preview))
            {
                throw new SPException( "Preview cannot be empty.");
            }
            if (this._lcid <= 0)
            {
                throw new SPException("LCID must be a number greater than zero.");
            }
            return true;
        }

    }

    public class Themes
    {
        private List<Theme> _themes;

        public Themes()
        {
            _themes = new List<Theme>();
        }

        public List<Theme> ThemeList
        {
            get
            {
                return _themes;
            }
        }

        public bool GetFromXml(XElement xmlNode)
        {
            Trace.WriteLine("Read themes from XML.");
            if (xmlNode == null)
            {
                Trace.WriteLine("No themes found.");
                return false;
            }
            var ns = XNamespace.Get(Theme.XmlNameSpaceThemes);
            // Every listed child element must exist in the namespace, because .Value is read
            // directly on each lookup. TemplateID is assigned before LCID, so a bad LCID message
            // can name the theme.
            var themes = xmlNode.Elements(ns + "Theme").Select(
                t => new Theme()
                {
                    TemplateID = t.Element(ns + "TemplateID").Value,
                    DisplayName = t.Element(ns + "DisplayName").Value,
                    Description = t.Element(ns + "Description").Value,
                    Thumbnail = t.Element(ns + "Thumbnail").Value,
                    Preview = t.Element(ns + "Preview").Value,
                    LCID = t.Element(ns + "LCID").Value
                }
                );

            // ToList runs the lazy query here, so parse errors surface from this call, and the
            // previous list is replaced rather than appended to.
            _themes = themes.ToList();
            return true;
        }

    }
}
