/*
 * Maps a SharePoint SPField to the matching Field wrapper by switching on its SPFieldType. It then
 * copies the field's internal name, braced GUID and title onto the wrapper. Some wrappers receive
 * the SPField itself, sometimes cast to its concrete class. Others receive only the field's GUID
 * string. Types the switch does not list fall back to a plain Field.
 */
using System;
using Microsoft.SharePoint;

namespace TALNEDOR.SharePoint.Shared
{
    public static class FieldFactory
    {
        /// <summary>
        /// Expects a non-null SPField. Each case of the switch below assigns a new wrapper.
        /// </summary>
        public static Field GetField(SPField field)
        {
            Field result = null;

            switch (field.Type)
            {
                // A Counter field is passed as the plain SPField, without the SPFieldNumber cast
                // that the Number case applies.
                case SPFieldType.Counter: result = new WSSFieldNumber(field); break;
                case SPFieldType.Number: result = new WSSFieldNumber((SPFieldNumber)field); break;
                case SPFieldType.Currency: result = new WSSFieldCurrency((SPFieldCurrency)field); break;
                case SPFieldType.Boolean: result = new WSSFieldBoolean(field.Id.ToString()); break;
                case SPFieldType.DateTime: result = new WSSFieldDateTime((SPFieldDateTime)field); break;
                case SPFieldType.Lookup: result = new WSSFieldLookup(field.Id.ToString()); break;
                case SPFieldType.Calculated: result = new WSSFieldCalculated((SPFieldCalculated)field); break;
                case SPFieldType.User: result = new WSSFieldUser(field.Id.ToString()); break;
                case SPFieldType.MultiChoice: result = new WSSFieldMultiChoice(field.Id.ToString()); break;
                case SPFieldType.URL: result = new WSSFieldHyperlink(field as SPFieldUrl); break;
                case SPFieldType.File: result = new WSSFieldFile(field.Id.ToString()); break;
                // A field can report the Text type without being an SPFieldText instance. The cast
                // is only attempted after the type test, and other Text fields become
                // FieldInvalid.
                case SPFieldType.Text:
                    if (field is SPFieldText)
                        result = new WSSFieldText((SPFieldText)field);
                    else
                        result = new FieldInvalid(field.Id.ToString());
                    break;
                // TypeAsString is compared case-insensitively, so "invalid" and "INVALID" also
                // select FieldInvalid. Any other type name reported under Invalid is wrapped as
                // WSSFieldCustom with the full SPField.
                case SPFieldType.Invalid:
                    //This also checks for fields which are not installed
                    if (string.Compare(field.TypeAsString, "Invalid", true) == 0)
                    {
                        result = new FieldInvalid(field.Id.ToString());
                    }
                    else
                    {
                        result = new WSSFieldCustom(field);
                    }
                    break;
                // Note fields are treated the same as an unresolved field type.
                case SPFieldType.Note: result = new FieldInvalid(field.Id.ToString()); break;
                default: result = new Field(field.Id.ToString()); break;
            }
            if (result != null)
            {
                // Id and Name both end up as the internal name. The GUID in "B" format, for
                // example "{6a1b...}" with braces and hyphens, goes to InternalId instead.
                result.Id = field.InternalName;
                result.InternalId = field.Id.ToString("B");
                result.Name = field.InternalName;
                // DisplayName takes the user-facing title, which can differ from the internal
                // name.
                result.DisplayName = field.Title;
            }
            return result;
        }
    }
}
