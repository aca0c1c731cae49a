namespace Connector.Private
{
    /// <summary>
    /// Function executed asynchronously by AsyncCommunicationWorker.
    /// </summary>
    /// <param name="communicationHandler">Object to communicate with others.</param>
    /// <param name="communicationProperty">Property of communication.</param>
    /// <param name="args">argument for asynchronous worker function.</param>
    public delegate void AsyncWorkerFunction(ICommunicate communicationHandler, CommunicationProperty communicationProperty, params object[] args);
}
