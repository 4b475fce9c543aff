using System.Collections.Generic;

namespace TALNEDOR.SharePoint.Shared
{
	/// <summary>
	/// Provides a collection of items that are identifiable and allow for fast retrieval
	/// if the item identifier is known.
	/// </summary>
	/// <typeparam name="TKey">The type to use as the object hashkey</typeparam>
	public interface IHashList<TKey> : IList<IIdentifiable<TKey>>
	{
		/// <summary>
		/// Determines whether an item is contained in the collection for
		/// the identifier
		/// </summary>
		/// <param name="key">The item identifier to compare with</param>
		/// <returns></returns>
		bool Contains(TKey key);

		/// <summary>
		/// Returns the item for the given item identifier,
		/// or null if the identifier is not part of this collection
		/// </summary>
		/// <param name="key">The item identifier</param>
		/// <returns></returns>
		IIdentifiable<TKey> this [TKey key] {get;}
	}
}
