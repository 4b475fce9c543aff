// Stand-in for SharePoint's web part page interfaces (Microsoft.SharePoint.WebPartPages): the
// filter connection interfaces that filter web parts provide and consumers read.
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum ConsumerParameterCapabilities { None = 0, SupportsSingleValue = 1, SupportsMultipleValues = 2, SupportsAllValue = 4, SupportsEmptyValue = 8 }

    public sealed class ConsumerParameter
    {
        public ConsumerParameter(string name, ConsumerParameterCapabilities capabilities)
        {
            Name = name;
            Capabilities = capabilities;
        }
        public string Name { get; private set; }
        public ConsumerParameterCapabilities Capabilities { get; private set; }
    }

    /// <summary>What a filter provider hands a consumer: a named parameter and its values.</summary>
    public interface ITransformableFilterValues
    {
        bool AllowAllValue { get; }
        bool AllowEmptyValue { get; }
        bool AllowMultipleValues { get; }
        string ParameterName { get; }
        ReadOnlyCollection<string> ParameterValues { get; }
    }

    public interface IDefaultFilterValue
    {
        string DefaultValue { get; }
    }

    /// <summary>A filter as a consumer receives it; SetConsumerParameters tells the provider the parameters the consumer offers.</summary>
    public interface IFilterValues
    {
        string ParameterName { get; }
        ReadOnlyCollection<string> ParameterValues { get; }
        void SetConsumerParameters(ReadOnlyCollection<ConsumerParameter> parameters);
    }
}
