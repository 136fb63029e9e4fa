namespace Ralrivel.MobilePro.Utilities
{
    /// <summary>
    /// Members are numbered implicitly from 0, so Generic is the default type.
    /// </summary>
    public enum StatusMessageType
    {

        /// <summary>
        /// Indicates the message is unspecific type.
        /// </summary>
        Generic,
        /// <summary>
        /// Indicates the message is for server sync related information.
        /// </summary>
        ServerSync,
        /// <summary>
        /// Indicates the message is for data transfer database operation related information.
        /// </summary>
        Sqlite,
        /// <summary>
        /// Indicates the message was thrown by the data entry validation mechanism.
        /// </summary>
        DataEntryValidation,
    }
}
