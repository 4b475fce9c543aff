namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Defines an object that implements a common identification method "Id"
    /// </summary>
    public interface IIdentifiable
    {
        /// <summary>
        /// The object identifier
        /// </summary>
        object Id
        {
            // Untyped identifier, for callers that do not know the key type.
            get;
        }
    }

    /// <summary>
    /// Defines an object that implements a common identification method "Id"
    /// </summary>
    /// <typeparam name="TKey">The type to use as the objects hashkey</typeparam>
    public interface IIdentifiable<TKey>
    {
        /// <summary>
        /// The object identifier
        /// </summary>
        TKey Id
        {
            // Typed identifier; IHashList uses it as the lookup key.
            get;
        }
    }
}
