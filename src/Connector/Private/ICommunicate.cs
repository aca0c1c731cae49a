namespace Connector.Private
{
    /// <summary>
    /// Communication API with AirHeads.
    /// </summary>
    public interface ICommunicate
    {
        #region Methods

        /// <summary>
        /// Communicate without receiving data. This only sends message to other.
        /// </summary>
        /// <param name="property">property to communicate</param>
        /// <param name="sendData">data to send</param>
        CommunicationResult Communicate(CommunicationProperty property, CommunicationData sendData);

        /// <summary>
        /// Communicate with receiving data.
        /// </summary>
        /// <param name="property">property to communicate</param>
        /// <param name="sendData">data to send</param>
        /// <param name="recvData">receive data</param>
        CommunicationResult Communicate(CommunicationProperty property, CommunicationData sendData, out CommunicationData recvData);

        #endregion
    }
}
