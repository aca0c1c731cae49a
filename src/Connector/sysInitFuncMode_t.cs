namespace Connector
{
    /// <summary>
    /// Function mode of AirHeads, carried in Arg1 of the GET_FUNC_INFO answer.
    /// </summary>
    public enum sysInitFuncMode_t
    {
        /// <summary>
        /// Commissioned with the local commissioning tool.
        /// </summary>
        SYS_INIT_FUNC_MODE_LOCAL = 0,

        /// <summary>
        /// Commissioned with the Airnet commissioning tool.
        /// </summary>
        SYS_INIT_FUNC_MODE_AIRNET = 1,

        /// <summary>
        /// Invalid mode.
        /// </summary>
        SYS_INIT_FUNC_MODE_INVALID = 2
    }
}
