namespace Ralrivel.MobilePro.Utilities
{
    /// <summary>
    /// Values start at 2, so default(MobileProExceptionDisplayType) is 0, which is not a named
    /// member.
    /// </summary>
    public enum MobileProExceptionDisplayType
    {

        /// <summary>
        /// Displays message as defined by the scope of use
        /// </summary>
        DEFAULT = 2,
        /// <summary>
        /// Display message to user
        /// </summary>
        DISPLAY = 3,
        /// <summary>
        /// Display message alone
        /// </summary>
        DISPLAYEXCLUSIVELY = 4

    }
}
