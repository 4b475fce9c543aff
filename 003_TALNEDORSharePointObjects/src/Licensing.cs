/*
 * Turns a license string into a licensing mode and an end date, which the rest of the program
 * reads through the internal properties. The string is an XML element with key, licensedto and
 * enddate attributes. The constructor picks Demo, Expired or FullLicense from which attributes are
 * present and whether the end date has passed. It logs and rethrows when the XML cannot be loaded.
 * GetLicenseXML produces a string of that shape, with an end date two months ahead.
 */
using System;
using System.Xml;
using System.Globalization;

namespace TALNEDOR.SharePointObjects
{
    public class Licensing
    {
        #region Private Fields

        private LicensingMode _mode;
        private DateTime _endDate;

        #endregion Private Fields

        #region Constructors

        internal Licensing(string key)
        {
            // A null or empty key gives mode None and leaves _endDate at its default,
            // DateTime.MinValue.
            if (string.IsNullOrEmpty(key))
            {
                _mode = LicensingMode.None;
                return;
            }
            var doc = new XmlDocument();
            // Without a resolver the parser fetches no external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(key);
                var keyValue = string.Empty;
                var linceseTo = string.Empty;
                // Stays at MaxValue when no enddate attribute is given, so such a demo never
                // expires.
                var endDate = DateTime.MaxValue;
                foreach (XmlAttribute attr in doc.DocumentElement.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "key":
                            keyValue = attr.Value;
                            break;
                        case "licensedto":
                            linceseTo = attr.Value;
                        break;
                        case "enddate":
                        // Parsed with the same culture that GetLicenseXML formats with; a failed
                        // parse sets endDate to DateTime.MinValue.
                        if (!DateTime.TryParse(attr.Value, new CultureInfo(1033), DateTimeStyles.None, out endDate))
                        {
                            _mode = LicensingMode.Unknown;
                        }
                        break;
                        default:
                        break;
                    }
                }
                // Either attribute missing or empty means demo; for example, an enddate in the
                // past turns it into Expired.
                if (string.IsNullOrEmpty(keyValue) || string.IsNullOrEmpty(linceseTo))
                {
                    _mode = LicensingMode.Demo;
                    _endDate = endDate;
                    if (_endDate < DateTime.Now)
                    {
                        _mode = LicensingMode.Expired;
                    }
                }
                else if(KeyIsValid(keyValue))
                {
                    _mode = LicensingMode.FullLicense;
                    _endDate = DateTime.MaxValue;
                }
                else
                {
                    _mode = LicensingMode.None;
                    _endDate = DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteError(string.Format("Error while getting license information: {0}.", ex.Message), "Licensing.Licensing");
                _mode = LicensingMode.Unknown;
                throw ex;
            }
        }

        #endregion Constructors

        #region Static methods

        private static bool KeyIsValid(string key)
        {
            // Only checks that the key is non-empty.
            return (!string.IsNullOrEmpty(key));
        }

        internal static object GetLicenseXML(int version)
        {
            var result = string.Empty;
            result = string.Format(
                "<solicense key=\"ok\" licensedto=\"demo@example.com\" "+
                "enddate=\"{0}\"></solicense>", 
                DateTime.Now.AddMonths(2).ToString(new CultureInfo(1033)));
            return result;
        }

        #endregion Static methods

        #region Internal properties

        internal LicensingMode LicensingMode
        {
            get { return _mode; }
        }

        internal DateTime EndDate
        {
            get { return _endDate; }
        }

        #endregion Internal properties
    }
}
