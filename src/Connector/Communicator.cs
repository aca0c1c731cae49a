/*
 * Requests a function mode from a device over TCP without blocking the caller:
 * startToGetFuncModeInfo packs the target address and fixed port into a CommunicationProperty and
 * hands DoStartToGetFuncModeInfo to a single AsyncCommunicationWorker, which runs it on a
 * background thread. Only one request can be in flight, and a second one made while the worker is
 * busy is answered at once with Busy. Every outcome, success or failure, is reported through
 * OnFinishGettingFuncModeInfo.
 */
using Connector.Private;

namespace Connector
{
    /// <summary>
    /// Communicator with AirHeads.
    /// </summary>
    public class Communicator
    {
        #region Delegates

        public delegate void GetFuncModeEventHandler(object sender, GetFuncModeInformationEventArgs e);
        #endregion

        #region Constants

        private const int BIPS_TRIAL_REQ_NSC_GET_FUNC_INFO = 0x9C57; // GET_FUNC_INFO
        /// <summary>
        /// A reply is accepted only when its command equals the request command plus 100.
        /// </summary>
        private const int BIPS_TRIAL_ANS_NSC_GET_FUNC_INFO = BIPS_TRIAL_REQ_NSC_GET_FUNC_INFO + 100; // GET_FUNC_INFO + 100
        private const int DESTINATION_PORT_NO = 20001;

        #endregion

        #region Fields

        /// <summary>
        /// Event handler about function mode.
        /// </summary>
        public event GetFuncModeEventHandler OnFinishGettingFuncModeInfo = (sender, e) => { };

        /// <summary>
        /// Worker for asynchronous communication.
        /// </summary>
        private AsyncCommunicationWorker asyncCommunicationWorker = new AsyncCommunicationWorker();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A default constructor.
        /// </summary>
        public Communicator()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Start to get function mode of AirHeads.
        /// </summary>
        /// <param name="ipAddress">IP addr assigned to AirHeads</param>
        public void startToGetFuncModeInfo(string ipAddress)
        {
            lock (this)
            {
                CommunicationProperty commProperty = new CommunicationProperty()
                {
                    IpAddress = ipAddress,
                    PortNo = DESTINATION_PORT_NO
                };

                // The worker refuses while its BackgroundWorker is still busy; the Busy event then
                // fires synchronously on the calling thread, while a normal result fires later on
                // the worker's background thread.
                if (!asyncCommunicationWorker.RequestToAsyncCommunication(this.DoStartToGetFuncModeInfo, new SocketHandler(), commProperty))
                {
                    OnFinishGettingFuncModeInfo(this, new GetFuncModeInformationEventArgs(CommunicationResult.Busy));
                }
            }
        }

        private void DoStartToGetFuncModeInfo(ICommunicate communicationHandler, CommunicationProperty communicationProperty, params object[] args)
        {
            CommunicationData sendData = new CommunicationData()
            {
                Command = BIPS_TRIAL_REQ_NSC_GET_FUNC_INFO,
            };

            CommunicationData recvData;
            CommunicationResult result = communicationHandler.Communicate(communicationProperty, sendData, out recvData);
            // Transport errors keep their own result; only a reply with a mismatched command is
            // turned into a failure here.
            if ((result == CommunicationResult.Success) && (recvData.Command != BIPS_TRIAL_ANS_NSC_GET_FUNC_INFO))
            {
                result = CommunicationResult.EncountedUnknownProblem;
            }

            // The mode is cast from Arg1 whatever the result, so handlers should check CommResult
            // before using FuncMode.
            sysInitFuncMode_t funcMode = (sysInitFuncMode_t)recvData.Arg1;
            OnFinishGettingFuncModeInfo(this, new GetFuncModeInformationEventArgs(result, funcMode));
        }
        #endregion
    }
}
