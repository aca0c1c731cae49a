namespace Connector
{
    /// <summary>
    /// Result of communication with AirHeads.
    /// </summary>
    public enum CommunicationResult
    {
        /// <summary>
        /// Communication succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// Another request is still in flight.
        /// </summary>
        Busy,

        /// <summary>
        /// Connection could not be opened.
        /// </summary>
        CannotOpenConnection,

        /// <summary>
        /// Connection could not be closed.
        /// </summary>
        CannnotCloseConnection,

        /// <summary>
        /// Sending failed.
        /// </summary>
        SendTimeout,

        /// <summary>
        /// Receiving failed.
        /// </summary>
        ReceiveTimeout,

        /// <summary>
        /// Connection was closed by the other before the whole packet was received.
        /// </summary>
        ConnectionClosed,

        /// <summary>
        /// Received data could not be parsed or was not the expected answer.
        /// </summary>
        EncountedUnknownProblem
    }
}
