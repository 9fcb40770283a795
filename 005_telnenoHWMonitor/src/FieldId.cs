namespace telneno.HWMonitor
{
    /// <summary>
    /// Internal HW/Device state IDs.
    /// </summary>
    public static class FieldId
    {
        /// <summary>
        /// Position ID
        /// </summary>
        public const int Position = 1021;
    }
}
