/*
 * A field type that cannot be filtered: it keeps the base Id constructors and always reports
 * FilterType.Unknown as its filter type.
 */
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    public class FieldInvalid : Field
    {
        public FieldInvalid()
        {
        }
        public FieldInvalid(string Id):base(Id)
        {
        }

        public override FilterType FilterType
        {
	        get 
	        { 
		        return FilterType.Unknown;
	        }
        }

    }
}
