using System;

namespace TALNEDOR.WebParts
{
    /// <summary>
    /// Wrapper class, which is representing a tag
    /// </summary>
    [Serializable()]
    public class Tag : IComparable
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Tag()
        {
            // Empty strings rather than null keep CompareTo from throwing on a default-built tag.
            Name = string.Empty;
            Value = string.Empty;
            Count = 0;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="name">Tag name</param>
        /// <param name="count">Tag occurrences on item</param>
        /// <param name="value">Tag value</param>
        public Tag(string name, int count, string value)
        {
            // Values are stored unchecked, so a null name reaches CompareTo.
            Name = name;
            Count = count;
            Value = value;
        }

        #region Properties

        /// <summary>
        /// Gets or sets value which indicates the tag name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets value that indicates the tag's value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets value which indicates the tag's count of occurrence
        /// </summary>
        public int Count { get; set; }

        #endregion

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer 
        /// that indicates whether the current instance precedes, follows, or occurs in the same position 
        /// in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// Less than zero if this object precedes obj in the sort order. Zero if this object has the same position in the sort order as obj. Greater than zero if this object follows obj in the sort order.
        /// </returns>
        /// <exception cref="System.InvalidCastException">object is not a TALNEDOR.WebParts.Tag.</exception>
        public int CompareTo(Object obj)
        {
            // A null obj passes the cast, and reading its Name then throws NullReferenceException;
            // any other non-Tag throws InvalidCastException.
            var another = (Tag)obj;
            // Culture-sensitive comparison on Name alone, so tags with equal names compare as zero
            // whatever their Value or Count. A null Name on this tag throws.
            return Name.CompareTo(another.Name);
        }
    }
}
