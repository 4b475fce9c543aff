/*
 * Kinds of filter a field supports; FieldHyperlink reports Unknown.
 */
using System;

namespace TALNEDOR.SharePoint.Shared
{
	public enum FilterType
	{
		Text,
		User,
		Lookup,
		Boolean,
		Number,
		Currency,
		Unknown,
		DateTime
	}
}
