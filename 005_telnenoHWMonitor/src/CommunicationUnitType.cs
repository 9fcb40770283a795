namespace telneno.HWMonitor
{
    /// <summary>
    /// The communication unit type 
    /// </summary>
    public enum CommunicationUnitType
    {
        /// <summary>
        /// The value for type "None"
        /// </summary>
        None = 0,

        /// <summary>
        /// The value for type "KAI"
        /// </summary>
        KAI = 1,

        /// <summary>
        /// The value for type "KCU"
        /// </summary>
        KCU = 2,

        /// <summary>
        /// The value for type "Scorpion"
        /// </summary>
        Scorpion = 3,

        /// <summary>
        /// The value for type "GenericAudio"
        /// </summary>
        GenericAudio = 4,

        /// <summary>
        /// The value for type "Unknown"
        /// </summary>
        Unknown = 100
    }
}
