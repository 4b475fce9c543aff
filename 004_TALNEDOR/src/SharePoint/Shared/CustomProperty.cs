using System;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>A named setting of a data source or a field, such as the chosen content type.</summary>
    [Serializable]
    public class CustomProperty : IIdentifiable<string>
    {
        public CustomProperty()
        {
        }

        public CustomProperty(string key, string value)
        {
            Id = key;
            Value = value;
        }

        public string Id { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class CustomProperties : HashList<string, CustomProperty>
    {
    }
}
