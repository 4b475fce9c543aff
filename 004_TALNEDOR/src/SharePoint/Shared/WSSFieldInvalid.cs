/*
 * Pairs an SPField with FieldInvalid's Unknown filter type, storing the field and passing its Id
 * as a string to the base.
 */
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    public class WSSFieldInvalid : FieldInvalid
    {
        SPField _field;

        public WSSFieldInvalid()
        {
        }
        public WSSFieldInvalid(string Id) : base(Id)
        {
        }
        public WSSFieldInvalid(SPField field)
            : base(field.Id.ToString())
        {
            _field = field;
        }
    }
}
