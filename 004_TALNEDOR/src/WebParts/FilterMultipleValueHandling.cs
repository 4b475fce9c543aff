namespace TALNEDOR.WebParts
{
    /// <summary>
    /// The way how to send multiple values to the subscribers
    /// </summary>
    public enum FilterMultipleValueHandling
    {
        /// <summary>
        /// Only the first value is beeing sent
        /// </summary>
        SendFirst,
        /// <summary>
        /// The consumer is beeing called with each value
        /// </summary>
        SendAll,
        /// <summary>
        /// All values are combined to one result delivered to the subscriber
        /// </summary>
        Combine

    }
}
