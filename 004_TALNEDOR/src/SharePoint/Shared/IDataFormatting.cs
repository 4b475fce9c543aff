/*
 * Implemented by objects that expose a read-only data format string.
 */
namespace TALNEDOR.SharePoint.Shared
{
    public interface IDataFormatting
    {
        string DataFormatString
        {
            get;
        }
    }
}
