/*
 * Carries the outcome of one function-mode request; FuncMode stays SYS_INIT_FUNC_MODE_INVALID
 * unless a mode is passed, as on the Busy path.
 */
using System;

namespace Connector
{
    /// <summary>
    /// Result get function mode information.
    /// </summary>
    public class GetFuncModeInformationEventArgs : EventArgs
    {
        public CommunicationResult CommResult { get; private set; }
        public sysInitFuncMode_t FuncMode { get; private set; }

        public GetFuncModeInformationEventArgs(CommunicationResult commResult,
            sysInitFuncMode_t funcMode = sysInitFuncMode_t.SYS_INIT_FUNC_MODE_INVALID)
        {
            this.CommResult = commResult;
            this.FuncMode = funcMode;
        }
    }
}
