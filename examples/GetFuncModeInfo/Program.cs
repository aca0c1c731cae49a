// Asks the device at an IP address for its function mode: dotnet run --project examples/GetFuncModeInfo -- <ip address>
using System;
using System.Threading;
using Connector;

namespace GetFuncModeInfo
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Communicator communicator = new Communicator();
            GetFuncModeInformationEventArgs result = null;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            // The event comes from the worker thread.
            communicator.OnFinishGettingFuncModeInfo += (sender, e) => { result = e; finished.Set(); };

            communicator.startToGetFuncModeInfo(args[0]);
            finished.Wait();

            Console.WriteLine("CommResult: {0}", result.CommResult);
            Console.WriteLine("FuncMode: {0}", result.FuncMode);
        }
    }
}
