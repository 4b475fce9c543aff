/*
 * Comparison operators for filters: text-style ones, ordering ones for numeric kinds, and None.
 */
namespace TALNEDOR.SharePoint.Shared
{
	public enum FilterOperator
	{
		#region Common
		Equals,
		Contains,
		BeginsWith,
		EndsWith,
		NotEqual,
		Like,
		#endregion

		#region Numeric kind
		Bigger,
		BiggerOrEqual,
		Smaller,
		SmallerOrEqual,
		None
		#endregion
	}
}
