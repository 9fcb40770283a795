namespace telneno.HWMonitor
{
    /// <summary>
    /// The various events to enummerate.
    /// </summary>
    public enum ComponentEvent
    {
        /// <summary>
        /// The numeric values are explicit, so entries should not be renumbered.
        /// </summary>
        ADD = 0,
        REMOVE = 1,
        STATUS_UPDATED = 2
    };
}
