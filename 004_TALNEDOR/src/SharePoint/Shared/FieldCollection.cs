namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// Generic Collection of Fields that stores fields at runtime.
    /// </summary>
    public class FieldCollection<T> : HashList<string, T> where T : Field
    {
        /// <summary>
        /// Fields are keyed by a string in the underlying HashList.
        /// </summary>
        public FieldCollection()
        {

        }
    }
}
