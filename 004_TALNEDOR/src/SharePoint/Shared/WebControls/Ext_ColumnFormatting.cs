/*
 * Provides GridView template columns that show one data column as formatted text. InstantiateIn
 * adds a Label to each cell. When the grid binds, the label's DataBinding handler finds its
 * GridViewRow through NamingContainer, reads the named column from the row's DataRowView and sets
 * the label text. The grid must therefore be bound to DataView or DataTable rows. DBNull values,
 * or an empty field name, leave the label empty.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Globalization;
using System.Data;

namespace TALNEDOR.SharePoint.Shared.WebControls
{
    /// <summary>
    /// Use this template control to format a GridView column with currency data.
    /// </summary>
    public class CurrencyColumn : ITemplate
    {
        /// <summary>
        /// Column name looked up in each row's DataRowView.
        /// </summary>
        string _fieldName;
        /// <summary>
        /// Culture identifier used for formatting; it stays 0 when the two-argument constructor is
        /// used, and 0 means the current culture.
        /// </summary>
        int _culture;
        /// <summary>
        /// .NET numeric format string; it is set to "C" on the first binding if it is empty, and
        /// that value is kept for later rows.
        /// </summary>
        string _formatting;

        public CurrencyColumn(string fieldName, string formatting)
        {
            _fieldName = fieldName;
            _formatting = formatting;
        }

        public CurrencyColumn(string fieldName, int culture, string formatting)
        {
            _fieldName = fieldName;
            _culture = culture;
            _formatting = formatting;
        }

        /// <summary>
        /// Runs once for each cell; the handler wired here does the work later, when the row is
        /// data bound.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            if (container != null)
            {
                Label tmp = new Label();
                tmp.ID = "CurrencyField_" + _fieldName;
                tmp.DataBinding += new EventHandler(text_DataBinding);
                container.Controls.Add(tmp);
            }
        }

        private void text_DataBinding(object sender, EventArgs e)
        {
            Label target = (Label)sender;

            if (!string.IsNullOrEmpty(_fieldName))
            {
                GridViewRow row = (GridViewRow)target.NamingContainer;
                if (((DataRowView)row.DataItem)[_fieldName] != DBNull.Value)
                {
                    double value;
                    object tempValue = ((DataRowView)row.DataItem)[_fieldName];
                    if (tempValue is string)
                    {
                        // A string that fails to parse leaves value at 0, so it shows as zero
                        // currency rather than an error.
                        double.TryParse(tempValue.ToString(), out value);
                    }
                    else
                    {
                        // Other values are converted, so decimals and integers format as well.
                        value = Convert.ToDouble(((DataRowView)row.DataItem)[_fieldName]);
                    }

                    if (string.IsNullOrEmpty(_formatting)) _formatting = "C";
                    
                    // Example: 1234.5 with culture 1033 and format "C" gives "$1,234.50"; with
                    // culture 0 the thread culture decides the symbol and separators.
                    if (_culture > 0)
                    {
                        CultureInfo currentCulture = new CultureInfo(_culture);
                        target.Text = value.ToString(_formatting, currentCulture);
                    }
                    else
                    {
                        target.Text = value.ToString(_formatting);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Use this template control to format a GridView column with boolean data.
    /// </summary>
    public class BooleanColumn : ITemplate
    {
        string _fieldName;

        public BooleanColumn(string fieldName)
        {
            _fieldName = fieldName;
        }

        public void InstantiateIn(Control container)
        {
            if (container != null)
            {
                Label tmp = new Label();
                tmp.ID = "BooleanColumn_" + _fieldName;
                tmp.DataBinding += new EventHandler(text_DataBinding);
                container.Controls.Add(tmp);
            }
        }

        private void text_DataBinding(object sender, EventArgs e)
        {
            Label target = (Label)sender;

            if (!string.IsNullOrEmpty(_fieldName))
            {
                GridViewRow row = (GridViewRow)target.NamingContainer;
                if (((DataRowView)row.DataItem)[_fieldName] != DBNull.Value)
                {
                    // A bool true gives "True", which matches case-insensitively; every other
                    // text, including "1", shows as "No".
                    string t = ((DataRowView)row.DataItem)[_fieldName].ToString();
                    
                    target.Text = (t.ToLower() == "true" ? "Yes" : "No");
                }
            }
        }
    }
}
