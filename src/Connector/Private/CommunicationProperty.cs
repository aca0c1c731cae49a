namespace Connector.Private
{
    /// <summary>
    /// Property of communication.
    /// </summary>
    public class CommunicationProperty
    {
        /// <summary>
        /// IP Address to communicate.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Port to communicate.
        /// </summary>
        public int PortNo { get; set; }

        /// <summary>
        /// A default constructor
        /// </summary>
        public CommunicationProperty()
        {
            // Placeholder values; callers must set a real address and port, since port -1 is not a
            // valid TCP port.
            IpAddress = "0.0.0.0";
            PortNo = -1;
        }
    }
}
