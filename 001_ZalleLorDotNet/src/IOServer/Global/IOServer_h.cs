namespace ZalleLor.DotNet.IOServer.Global
{
    public static class IOServer_h
    {
        /// <summary>
        /// Handlers are ranked by number, with 0 the highest priority and 255 the lowest.
        /// </summary>
        public const int PRIO_STATUS = 255;          /* Status handler must be the lowest*/
        /// <summary>
        /// At 254 the Status ON handler runs just before the Status handler.
        /// </summary>
        public const int PRIO_STATUSON = 254;        /* Status ON handler must be the 3.lowest (EC1293) */
        public const int PRIO_ALARM = 0;             /*Sirene handler shoud be the highest */
    }

    /// <summary>
    /// How a channel's signal is shown against its limits (CHANNEL_SET.nSortLimits).
    /// </summary>
    public enum ChannelSignalConfigType
    {
        CHANNEL_SIGNAL_CONFIG_AS_IS = 0
    }
}
