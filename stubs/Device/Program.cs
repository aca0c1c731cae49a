// Starts the stand-in for the controller device: dotnet run --project stubs/Device -- <function mode>
using System;

namespace Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            DeviceStub device = new DeviceStub(uint.Parse(args[0]));
            Console.WriteLine("device stand-in listening on 127.0.0.1:{0}, function mode {1}", DeviceStub.PORT_NO, args[0]);
            device.Run();
        }
    }
}
