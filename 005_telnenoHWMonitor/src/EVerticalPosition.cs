namespace telneno.HWMonitor
{
    /// <summary>
    /// Values of the Vertical Position of a remote unit
    /// </summary>
    public enum EVerticalPosition
    {
        /// <summary>
        /// Zero is the default, so an unset position reads as undefined.
        /// </summary>
        eUndefined = 0,
        eFront,
        eCenter,
        eBack
    };
}
