/*
 * Provides two shared comparers that order SiteObject items by Name, ascending or descending.
 */
using System;
using System.Collections.Generic;

namespace TALNEDOR.SharePointObjects
{
	internal sealed class SiteObjectComparer
	{
		private static IComparer<SiteObject>
			_compareByName = new _sortName(false);
		private static IComparer<SiteObject>
			_compareByNameDesc = new _sortName(true);

		public static IComparer<SiteObject> CompareByName
		{
			get { return _compareByName; }
		}

		public static IComparer<SiteObject> CompareByNameDesc
		{
			get { return _compareByNameDesc; }
		}

		private class _sortName :
			IComparer<SiteObject>
		{
			private bool _reverse;
			public _sortName(bool reverse)
			{
				_reverse = reverse;
			}
			public int Compare(SiteObject x, SiteObject y)
			{
				// Descending order just swaps the operands. string.CompareTo is culture-sensitive,
				// and a null Name on the left side throws.
				if (_reverse)
					return y.Name.CompareTo(x.Name);
				return x.Name.CompareTo(y.Name);
			}
		}
	}
}
