/*
 * A collection of Field objects with case-insensitive lookups: one gathers every display-name
 * match into a new collection, the other returns the first name match or null.
 */
namespace TALNEDOR.SharePoint.Shared
{
    public class Fields : FieldCollection<Field>
    {
        public Fields()
        {
        }

        public Fields GetFieldsWithDisplayName(string displayname)
        {
            // A fresh collection is returned even when nothing matches, so callers get an empty
            // result rather than null.
            Fields result = new Fields();
            foreach (Field field in this)
            {
                if (string.Compare(field.DisplayName, displayname, true) == 0)
                    result.Add(field);
            }
            return result;
        }

        public Field GetFirstFieldWithName(string name)
        {
            foreach (Field field in this)
            {
                if (string.Compare(field.Name, name, true) == 0)
                    return field;
            }
            return null;
        }
    }
}
