/*
 * Enumerates the column kinds that the shared field classes report through their FieldType
 * property.
 */
using System;

namespace TALNEDOR.SharePoint.Shared
{
	public enum FieldType
	{
		String,
		DateTime,
		Number,
		Currency,
		Person,
		PersonMulti,
		Lookup,
		LookupMulti,
		Url,
		Boolean,
		Choice,
		ChoiceMulti,
		Guid,
		File,
		Hyperlink,
		Picture,
		Calculated
	}
}
