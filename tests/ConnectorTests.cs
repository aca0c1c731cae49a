/*
 * Checks Communicator end to end against a DeviceStub or a Peer on loopback port 20001, and
 * SocketHandler directly against a Peer on a free port. Communicator results arrive as events on
 * its worker thread, so each test gathers them in a thread-safe queue and waits with a bounded
 * timeout. Because those tests share one fixed port, the assembly attribute below runs the tests
 * one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connector;
using Connector.Private;
using Device;
using Xunit;

// Several tests listen on port 20001, the one Communicator uses.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CommunicatorTests
    {
        /// <summary>
        /// Bounds every wait so that a missing event or reply fails the test instead of hanging it.
        /// </summary>
        private const int TIMEOUT_MS = 30000;

        /// <summary>
        /// Collects the events of a communicator; they come from its worker thread.
        /// </summary>
        private static BlockingCollection<GetFuncModeInformationEventArgs> Listen(Communicator communicator)
        {
            var events = new BlockingCollection<GetFuncModeInformationEventArgs>();
            // The handler runs on the worker thread, and BlockingCollection hands each result
            // safely to the test thread.
            communicator.OnFinishGettingFuncModeInfo += (sender, e) => events.Add(e);
            return events;
        }

        private static GetFuncModeInformationEventArgs Next(BlockingCollection<GetFuncModeInformationEventArgs> events)
        {
            // TryTake returns false once TIMEOUT_MS passes with no event, which fails the
            // assertion.
            Assert.True(events.TryTake(out GetFuncModeInformationEventArgs e, TIMEOUT_MS));
            return e;
        }

        [Fact]
        public async Task DeviceStandInAnswersItsFuncMode()
        {
            var device = new DeviceStub((uint)sysInitFuncMode_t.SYS_INIT_FUNC_MODE_AIRNET);
            // Run blocks in its accept loop, so it goes on a pool task while the test drives the
            // communicator.
            Task running = Task.Run(device.Run);
            try
            {
                var communicator = new Communicator();
                var events = Listen(communicator);
                communicator.startToGetFuncModeInfo("127.0.0.1");

                GetFuncModeInformationEventArgs e = Next(events);
                Assert.Equal(CommunicationResult.Success, e.CommResult);
                Assert.Equal(sysInitFuncMode_t.SYS_INIT_FUNC_MODE_AIRNET, e.FuncMode);
            }
            finally
            {
                // Stop makes the pending accept throw, Run catches that, and awaiting running then
                // completes.
                device.Stop();
                await running;
            }
        }

        [Fact]
        public void NothingListeningCannotOpenAndSecondRequestMeanwhileIsBusy()
        {
            var communicator = new Communicator();
            var events = Listen(communicator);
            communicator.startToGetFuncModeInfo("127.0.0.1");
            // Nothing listens on 20001, so the first request fails to connect. The second starts
            // while the first is still in flight. The test expects the Busy event first, then
            // CannotOpenConnection.
            communicator.startToGetFuncModeInfo("127.0.0.1");

            GetFuncModeInformationEventArgs busy = Next(events);
            Assert.Equal(CommunicationResult.Busy, busy.CommResult);
            Assert.Equal(sysInitFuncMode_t.SYS_INIT_FUNC_MODE_INVALID, busy.FuncMode);
            Assert.Equal(CommunicationResult.CannotOpenConnection, Next(events).CommResult);
        }

        [Fact]
        public void AnswerWithAnotherCommandIsUnknownProblem()
        {
            // The reply repeats the request command 0x9C57 rather than the answer command 0x9C57 +
            // 100 = 0x9CBB, so the answer is not the one expected.
            var peer = new Peer(20001, DeviceStub.Packet(0x9C57, 0, new byte[0]));
            var communicator = new Communicator();
            var events = Listen(communicator);
            communicator.startToGetFuncModeInfo("127.0.0.1");

            Assert.Equal(CommunicationResult.EncountedUnknownProblem, Next(events).CommResult);
            // Confirms that the request reached the peer as GET_FUNC_INFO before the answer was
            // rejected.
            Assert.Equal(0x9C57u, DeviceStub.GetField(peer.Received, 1));
        }

        /// <summary>
        /// Runs what is posted to it on the thread pool and keeps what that throws.
        /// </summary>
        private sealed class CallerContext : SynchronizationContext
        {
            public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Catches the handler's exception on the pool thread, so it is recorded for the
                // test instead of ending the process.
                ThreadPool.QueueUserWorkItem(_ => { try { d(state); } catch (Exception ex) { Errors.Add(ex); } });
            }
        }

        [Fact]
        public void HandlerThatThrowsFailsOnTheCallersContext()
        {
            var communicator = new Communicator();
            // The message carries the result, so the assertion below can tell which outcome
            // reached the handler.
            communicator.OnFinishGettingFuncModeInfo += (sender, e) => throw new InvalidOperationException(e.CommResult.ToString());
            var caller = new CallerContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // The context is current only while startToGetFuncModeInfo runs. The test expects the
            // event to be posted to this captured context, not raised bare on the worker.
            SynchronizationContext.SetSynchronizationContext(caller);
            try
            {
                communicator.startToGetFuncModeInfo("127.0.0.1");
            }
            finally
            {
                // Restored so that later tests on this thread do not post to CallerContext.
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.True(caller.Errors.TryTake(out Exception error, TIMEOUT_MS));
            Assert.Equal("CannotOpenConnection", error.Message);
        }
    }

    public class SocketHandlerTests
    {
        private static CommunicationProperty To(Peer peer)
        {
            return new CommunicationProperty() { IpAddress = "127.0.0.1", PortNo = peer.PortNo };
        }

        [Fact]
        public void SendOnlyWritesHeaderInNetworkOrderThenPayload()
        {
            // Port 0 picks a free port. The empty reply makes the peer close after reading the
            // packet.
            var peer = new Peer(0, new byte[0]);
            var sendData = new CommunicationData()
            {
                Command = 0x01020304, Id = 5, Arg1 = 6, Arg2 = 7, Arg3 = 8, Arg4 = 0x0A0B0C0D,
                Data = new byte[] { 0xAA, 0xBB, 0xCC }
            };

            // The time field is seconds since 1970 in UTC, also where the local time zone is not UTC.
            string timeZone = Environment.GetEnvironmentVariable("TZ");
            // Tokyo is UTC+9, so a local-time stamp would land 32400 s ahead and fall outside the
            // range asserted below. ClearCachedData makes TimeZoneInfo.Local pick up the new TZ.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(CommunicationResult.Success, new SocketHandler().Communicate(To(peer), sendData));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", timeZone);
                TimeZoneInfo.ClearCachedData();
            }

            byte[] wire = peer.Received;
            // Size 35 = 32 header bytes + 3 payload bytes, followed by command 0x01020304 and id
            // 5, all big-endian.
            Assert.Equal(new byte[] { 0, 0, 0, 35, 1, 2, 3, 4, 0, 0, 0, 5 }, wire.Take(12));
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Allows up to 60 s between sending and this check.
            Assert.InRange((long)DeviceStub.GetField(wire, 3), now - 60, now);
            // Skips size, command, id and time (16 bytes). Arg4 0x0A0B0C0D comes out as 10, 11,
            // 12, 13 before the payload.
            Assert.Equal(new byte[] { 0, 0, 0, 6, 0, 0, 0, 7, 0, 0, 0, 8, 10, 11, 12, 13, 0xAA, 0xBB, 0xCC }, wire.Skip(16));
        }

        [Fact]
        public void ReplyPayloadComesBackInData()
        {
            var peer = new Peer(0, DeviceStub.Packet(0x9CBB, 1, new byte[] { 7, 8, 9 }));
            var sendData = new CommunicationData() { Command = 0x9C57 };

            CommunicationData recvData;
            Assert.Equal(CommunicationResult.Success, new SocketHandler().Communicate(To(peer), sendData, out recvData));

            // A request with no Data is only the header, so the size field is 32.
            Assert.Equal(32u, DeviceStub.GetField(peer.Received, 0));
            Assert.Equal(32, peer.Received.Length);
            Assert.Equal(0x9CBBu, recvData.Command);
            Assert.Equal(1u, recvData.Arg1);
            Assert.Equal(new byte[] { 7, 8, 9 }, recvData.Data);
        }

        [Fact]
        public void PeerClosingWithoutAnswerIsConnectionClosed()
        {
            // The peer reads the packet and closes without writing, so no answer header arrives.
            var peer = new Peer(0, new byte[0]);

            CommunicationData recvData;
            Assert.Equal(CommunicationResult.ConnectionClosed,
                new SocketHandler().Communicate(To(peer), new CommunicationData(), out recvData));
        }
    }
}
