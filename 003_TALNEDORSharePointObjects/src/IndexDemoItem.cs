/*
 * Pairs a string id with an integer count, both public writable fields.
 */
namespace TALNEDOR.SharePointObjects
{
    class IndexDemoItem
    {
        public string Id;
        public int Count;

        public IndexDemoItem(string id, int count)
        {
            Id = id;
            Count = count;
        }

    }
}
