/*
 * Field subclass for multi-choice columns; it only fixes FieldType to ChoiceMulti and inherits
 * everything else from Field.
 */
namespace TALNEDOR.SharePoint.Shared
{
	public class FieldMultiChoice : Field
	{
		#region Constructors
		public FieldMultiChoice()
		{
		}

		public FieldMultiChoice(string Id)
			: base(Id)
		{
		}
		#endregion

		#region Properties

		public override FieldType FieldType
		{
			get
			{
				return FieldType.ChoiceMulti;
			}
		}
		#endregion
	}
}
