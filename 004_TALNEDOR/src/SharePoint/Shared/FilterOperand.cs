/*
 * Tells whether the values of a filter are joined with And or with Or.
 */
namespace TALNEDOR.SharePoint.Shared
{
	public enum FilterOperand
	{
		And,
		Or
	}
}
