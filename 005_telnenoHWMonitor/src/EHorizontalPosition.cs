namespace telneno.HWMonitor
{
    /// <summary>
    /// Values of the Horizontal Position of a remote unit
    /// </summary>
    public enum EHorizontalPosition
    {
        /// <summary>
        /// Zero is the default, so an unset position reads as undefined.
        /// </summary>
        eUndefined = 0,
        eLeft,
        eCenter,
        eRight
    };
}
