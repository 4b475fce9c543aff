/*
 * Counts tags for one page. RegisterTag adds a tag with count 1, or increments the count of an
 * existing tag with the same name, compared case-insensitively. The page URL is stored without its
 * query string, and MaxCount gives the highest count.
 */
using System;
using System.Collections.Generic;

namespace TALNEDOR.WebParts
{
    [Serializable]
    public class TagList
    {
        #region Fields (2)

        private List<Tag> _tags;
        private string _pageUrl;

        #endregion Fields



        public TagList(string pageUrl) 
        {
            _tags = new List<Tag>();
            string cleanedPageUrl = pageUrl;
            // pageUrl must not be null. IndexOf > 0 keeps a URL that starts with "?" whole, while
            // "page.aspx?a=1" becomes "page.aspx".
            if (cleanedPageUrl.IndexOf("?") > 0) 
            {
                cleanedPageUrl = cleanedPageUrl.Substring(0, cleanedPageUrl.IndexOf("?"));
            }
            _pageUrl = cleanedPageUrl;
        }

        public List<Tag> Tags 
        {
            get { return _tags; }
        }

        public string PageUrl 
        {
            get { return _pageUrl; }
        }

        public Tag GetTagByName(string name) 
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (Tag tag in Tags) 
            {
                if (String.Compare(tag.Name, name, true) == 0) 
                {
                    return tag;
                }
            }
            return null;
        }

        /// <summary>
        /// Left out of XML serialization because it is computed from Tags; it is 0 when the list is
        /// empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal int MaxCount 
        {
            get 
            {
                int max = 0;
                foreach (Tag tag in Tags) 
                {
                    if (tag.Count > max) 
                    {
                        max = tag.Count;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// A later registration under the same name keeps the first tag's value. An empty or null
        /// text always adds a new tag, because GetTagByName returns null for it.
        /// </summary>
        internal void RegisterTag(string text, string value) 
        {
            if (this.GetTagByName(text) == null) 
            {
                Tags.Add(new Tag(text, 1, value));
            }
            else 
            {
                GetTagByName(text).Count++;
            }
        }

        internal void Sort() 
        {
            _tags.Sort();
        }
    }
}
