using System.ComponentModel;
using System.Runtime.ExceptionServices;

namespace Connector.Private
{
    /// <summary>
    /// Worker to execute communication asynchronously.
    /// </summary>
    public class AsyncCommunicationWorker
    {
        #region Fields

        /// <summary>
        /// Backgroud worker.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A default constructor.
        /// </summary>
        public AsyncCommunicationWorker()
        {
            // delegate RunAsync to backgroungWorker.DoWork
            backgroundWorker.DoWork += new DoWorkEventHandler(this.RunAsync);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunCompleted);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Request to do asynchronous communication.
        /// </summary>
        /// <param name="asyncWorkerFunc">Delegate to be executed asynchronously. Do communication by using specified communicator object.</param>
        /// <param name="communicationHandler">Object to communicate with others.</param>
        /// <param name="communicationProperty">Property of communication.</param>
        /// <param name="arguments">argument for asynchronous worker function.</param>
        public bool RequestToAsyncCommunication(AsyncWorkerFunction asyncWorkerFunc, ICommunicate communicationHandler,
            CommunicationProperty communicationProperty, params object[] arguments)
        {
            // BackgroundWorker throws if RunWorkerAsync is called while busy, so IsBusy is checked
            // first and a busy worker is reported as false instead.
            bool result = !backgroundWorker.IsBusy;
            if (result)
            {
                // The order of this array must match ArgsPosition, because RunAsync unpacks it by
                // those indexes.
                backgroundWorker.RunWorkerAsync(
                                new object[] { asyncWorkerFunc, communicationHandler, communicationProperty, arguments });
            }

            return result;
        }

        /// <summary>
        /// Run async communication.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void RunAsync(object sender, DoWorkEventArgs e)
        {
            // RunAsync runs on a thread-pool thread, so the delegate and any event it raises run
            // off the caller's thread.
            object[] args = e.Argument as object[];

            AsyncWorkerFunction asyncFunc = args[(int)ArgsPosition.AsyncFunc] as AsyncWorkerFunction;
            ICommunicate commHandler = args[(int)ArgsPosition.CommHandler] as ICommunicate;
            CommunicationProperty commProp = args[(int)ArgsPosition.CommProperty] as CommunicationProperty;
            object[] funcArgs = args[(int)ArgsPosition.FuncArgs] as object[];

            // If an argument is missing the request ends silently, and no completion event is
            // raised for it.
            if ((asyncFunc == null) ||
                (commHandler == null) ||
                (commProp == null))
            {
                return;
            }

            asyncFunc(commHandler, commProp, funcArgs);
        }

        /// <summary>
        /// Rethrows what the asynchronous function threw, which backgroundWorker would otherwise
        /// keep; backgroundWorker raises this on the synchronization context of the thread that
        /// requested the communication, such as the UI thread.
        /// </summary>
        /// <param name="sender">parameter</param>
        /// <param name="e">parameter</param>
        private void RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ExceptionDispatchInfo.Capture(e.Error).Throw();
            }
        }
        #endregion

        #region Enums

        /// <summary>
        /// Position of arguments
        /// </summary>
        private enum ArgsPosition
        {
            /// <summary>
            /// Indexes into the argument array built in RequestToAsyncCommunication; reordering
            /// these without that array breaks unpacking.
            /// </summary>
            AsyncFunc = 0,
            CommHandler,
            CommProperty,
            FuncArgs,
            ArgCount
        }
        #endregion
    }
}
