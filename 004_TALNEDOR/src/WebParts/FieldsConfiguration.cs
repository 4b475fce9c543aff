using System;
using System.Linq;
using System.Web.UI.WebControls;
using TALNEDOR.SharePoint.Shared;

namespace TALNEDOR.WebParts
{
    /// <summary>Chooses the fields the grid shows and the one that links to the item, its list, folder or web.</summary>
    public class FieldsConfiguration : ConfigurationControl
    {
        protected CheckBoxList selectFields;
        protected DropDownList selectItemLink;
        /// <summary>The data source's link column that the link field uses (its values are GridDatasource's link ids).</summary>
        protected DropDownList selectLinkTarget;

        /// <summary>Offers the data source's own fields (not its link fields), checked as the configuration has them.</summary>
        public void ReadConfiguration()
        {
            if (Datasource == null || CurrentConfiguration == null)
            {
                return;
            }
            Fields fields = Datasource.Fields;
            selectFields.Items.Clear();
            selectItemLink.Items.Clear();
            selectItemLink.Items.Add(new ListItem("-- No link --", "-1"));
            foreach (Field field in fields.Cast<Field>().Where(f => !f.IsInternal))
            {
                FieldReference reference = CurrentConfiguration.Fields[field.Id];
                selectFields.Items.Add(new ListItem(field.DisplayName, field.Id) { Selected = reference != null });
                bool links = reference != null && selectLinkTarget.Items.FindByValue(reference.LinkFieldId ?? string.Empty) != null;
                selectItemLink.Items.Add(new ListItem(field.DisplayName, field.Id) { Selected = links });
                if (links)
                {
                    selectLinkTarget.SelectedValue = reference.LinkFieldId;
                }
            }
        }

        /// <summary>
        /// Stores the checked fields in order; the field chosen as link links to the chosen link column,
        /// lookup and user fields keep their own links. Unless keepUnlisted, fields the list does
        /// not offer are dropped from the configuration.
        /// </summary>
        public void WriteConfiguration(bool keepUnlisted)
        {
            if (Datasource == null || CurrentConfiguration == null)
            {
                return;
            }
            Fields fields = Datasource.Fields;
            FieldReferences kept = new FieldReferences();
            foreach (FieldReference reference in CurrentConfiguration.Fields.Where(r => keepUnlisted && selectFields.Items.FindByValue(r.Id) == null))
            {
                kept.Add(reference);
            }
            foreach (ListItem item in selectFields.Items.Cast<ListItem>().Where(i => i.Selected))
            {
                var reference = new FieldReference(fields[item.Value]);
                if (item.Value == selectItemLink.SelectedValue)
                {
                    reference.LinkFieldId = selectLinkTarget.SelectedValue;
                }
                kept.Add(reference);
            }
            CurrentConfiguration.Fields = kept;
        }

        /// <summary>Offers the data source's fields again once a new content type has cleared them.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (selectFields.Items.Count == 0)
            {
                ReadConfiguration();
            }
        }

        public void Clear()
        {
            selectFields.Items.Clear();
            selectItemLink.Items.Clear();
        }
    }
}
