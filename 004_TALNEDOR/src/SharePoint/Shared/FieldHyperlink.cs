/*
 * Describes a hyperlink column in the shared field model: it reports FieldType.Hyperlink and
 * FilterType.Unknown, and carries a RenderAsImage flag that either constructor argument or the
 * property can set.
 */
namespace TALNEDOR.SharePoint.Shared
{
	public class FieldHyperlink : Field
	{
		#region Fields
		private bool _renderAsImage;
		#endregion

		#region Constructors
		public FieldHyperlink()
		{
		}

		public FieldHyperlink(string Id, bool RenderAsImage)
			: base(Id)
		{
			_renderAsImage = RenderAsImage;
		}



		#endregion
		#region Properties
		public override FieldType FieldType
		{
			get
			{
				return FieldType.Hyperlink;
			}
		}

		public override FilterType FilterType
		{
			get { return FilterType.Unknown; }
		}

		public bool RenderAsImage
		{
			get
			{
				return _renderAsImage;
			}
			set
			{
				_renderAsImage = value;
			}
		}
		#endregion

	}
}
