using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace TALNEDOR.WebParts.Shared.WebControls
{
	/// <summary>
	/// Helper class for ListItem Controls, such as RadioButtonList and CheckBoxLIst
	/// </summary>
	public class ListItemHelper
	{
		#region Methods 
		/// <summary>
		/// Sorts ListItems
		/// </summary>
		/// <param name="items">ListItemCollection to sort</param>
		public static void SortListItems(ListItemCollection items, bool Descending)
		{
			// Items are copied out first, because the collection is cleared before being refilled
			// in sorted order.
			List<ListItem> tempList = new List<ListItem>();

			foreach (ListItem lItem in items)
			{
				tempList.Add(lItem);			
			}
			if (Descending)
			{
				// This uses a culture-sensitive string comparison. List.Sort is not stable, so
				// items with equal text may change order.
				tempList.Sort(delegate(ListItem x, ListItem y)
				{
					return y.Text.CompareTo(x.Text);
				});
			}
			else
			{
				tempList.Sort(delegate(ListItem x, ListItem y)
				{
					return x.Text.CompareTo(y.Text);
				});
			}
			
			items.Clear();
			items.AddRange(tempList.ToArray());
		}
		#endregion Methods
	}
}
