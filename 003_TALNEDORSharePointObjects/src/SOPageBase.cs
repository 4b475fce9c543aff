/*
 * Base class for the program's application pages. It adds lazily created access to the
 * SharePointObjectsDatabase and to a VersionInfo built from it. Reading VersionInfo first also
 * creates the database. A database assigned through the setter is the one VersionInfo then uses,
 * if VersionInfo has not been built yet.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;

namespace TALNEDOR.SharePointObjects
{
    public class SOPageBase : LayoutsPageBase
    {
        #region Private Fields

        private SharePointObjectsDatabase _database;
        /// <summary>
        /// Protected, so derived pages can set it directly and bypass the lazy creation in
        /// VersionInfo.
        /// </summary>
        protected VersionInfo _versionInfo;

        #endregion Private Fields

        #region Page Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Called by pages before they render, to show a message about the current user's rights;
        /// the base page has none to show.
        /// </summary>
        protected virtual void SetSecurityMessage()
        {
        }

        #endregion Page Events

        #region Protected Properties

        protected SharePointObjectsDatabase Database
        {
            get
            {
                // Created on first read and reused for the rest of the page's life.
                if (_database == null)
                {
                    _database = SharePointObjectsDatabase.GetDatabase();
                }
                return _database;
            }
            set
            {
                _database = value;
            }
        }

        protected VersionInfo VersionInfo
        {
            get
            {
                if (_versionInfo == null)
                {
                    _versionInfo = new VersionInfo(Database);
                }
                return _versionInfo;
            }
        }

        #endregion Protected Properties
    }
}
