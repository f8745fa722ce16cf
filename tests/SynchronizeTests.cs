/*
 * Exercises the message service and client on local ports. Peer hosts an NSCommonMessageService on
 * its own server thread, answers HealthCheck requests itself and passes other requests to a test
 * callback; tests reach it through the sync or async client. Other tests cover the port monitor,
 * the card creator that posts a data container and waits on a named event, that event across
 * processes, and the JSON names of event arguments. Parallel test runs are switched off for the
 * assembly because the tests share ports, the registered service and the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IPgwRemoteMessageProtocol;
using Newtonsoft.Json;
using NSDataContainer;
using NSSynchronize;
using NSSynchronize.UnsafeNativeMethods;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A service on a port of this process, answering through its delegate.
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        /// <summary>
        /// Public so tests can read the messages that clients sent to it.
        /// </summary>
        public readonly NSCommonMessageService Service = new NSCommonMessageService();
        /// <summary>
        /// Held in a field so Dispose can keep the delegate alive until the server has stopped.
        /// </summary>
        private readonly ServiceDelegate answer;
        private readonly Thread server;

        public Peer(ushort port, Action<NSCommonMessageService, NSGeoRequest> onRequest)
        {
            // Each call drains all pending requests. A HealthCheck gets GeoType 10086 with a name
            // and a drawing path, which is what lets clients accept the port; every other request
            // goes to onRequest, which must add its own reply.
            answer = () =>
            {
                foreach (var request in Service.GetRequests())
                {
                    if (request.RequestValue == "HealthCheck")
                        Service.AddMessageBuf(new NSGeoMessage { GeoType = 10086, GeoBuf = "", Layer = "/tmp/plan.dwg", TextContent = "Peer 1" });
                    else
                        onRequest(Service, request);
                }
            };
            Service.RegisterServiceDelegate(answer);
            // The service is registered with the server before StartServer runs, which blocks on
            // its own thread until shutdown.
            NSSynchronizeServer.RegisterService(Service);
            server = new Thread(() => NSSynchronizeServer.StartServer(port));
            server.Start();
            // Gives the listener time to open before the constructor returns and tests connect.
            Thread.Sleep(200);
        }

        public void Dispose()
        {
            // Shutting the service down makes StartServer return, and Join asserts that this
            // happens within five seconds.
            Service.ShutDownEvtanixServer();
            Assert.True(server.Join(5000));
            // Keeps the delegate reachable until here, so it cannot be collected while the server
            // may still call it.
            GC.KeepAlive(answer);
        }
    }

    public class SynchronizeTests
    {
        [Fact]
        public void ClientAndServiceExchangeRequestsAndMessages()
        {
            using (var peer = new Peer(50070, (service, request) =>
                service.AddMessageBuf(new NSGeoMessage { GeoType = 1, GeoBuf = "{}", Layer = "", TextContent = "answer " + request.RequestValue })))
            {
                var client = NSCommonMessageClient.CreateClientIfNotExist(50070);
                // A second request for the same port returns the cached client.
                Assert.Same(client, NSCommonMessageClient.CreateClientIfNotExist(50070));

                // Two requests in one stream get two replies in order, and a non-ASCII request
                // value survives the round trip.
                var replies = client.GetCadObjectStream(new[] { new NSGeoRequest { RequestValue = "一" }, new NSGeoRequest { RequestValue = "two" } });
                Assert.Equal(new[] { "answer 一", "answer two" }, replies.Select(r => r.TextContent));
                // An empty request array gives null, not an empty result.
                Assert.Null(client.GetCadObjectStream(new NSGeoRequest[0]));

                client.SendCadObjectStream(new List<NSGeoMessage> { new NSGeoMessage { GeoType = 5, GeoBuf = "b", Layer = "L", TextContent = "sent" } });
                var landed = peer.Service.GetMessages();
                Assert.Equal(new[] { (5, "b", "L", "sent") }, landed.Select(m => (m.GeoType, m.GeoBuf, m.Layer, m.TextContent)));
                // Cleared so any later read of the service starts empty.
                peer.Service.ClearMessageBuf();

                var info = new string[2];
                Assert.True(NSCommonMessageService.GetPortRunningInfo(50070, info));
                // The two slots get the peer's TextContent and the file name of its Layer path:
                // "/tmp/plan.dwg" becomes "plan.dwg".
                Assert.Equal(new[] { "Peer 1", "plan.dwg" }, info);
            }
            // Once the peer is gone, no cached client is returned for the port, and the info
            // lookup fails.
            Assert.Null(NSCommonMessageClient.CreateClientIfNotExist(50070));
            Assert.False(NSCommonMessageService.GetPortRunningInfo(50070, new string[2]));
        }

        [Fact]
        public void HealthCheckFailsForAPeerThatAnswersAnotherType()
        {
            var service = new NSCommonMessageService();
            // Every request, the health check included, is answered with GeoType 0, so client
            // creation returns null although the server runs.
            ServiceDelegate answer = () => service.AddMessageBuf(new NSGeoMessage { GeoType = 0, GeoBuf = "", Layer = "", TextContent = "" });
            service.RegisterServiceDelegate(answer);
            NSSynchronizeServer.RegisterService(service);
            var server = new Thread(() => NSSynchronizeServer.StartServer(50071));
            server.Start();
            Thread.Sleep(200);
            Assert.Null(NSCommonMessageClient.CreateClientIfNotExist(50071));
            service.ShutDownEvtanixServer();
            Assert.True(server.Join(5000));
            GC.KeepAlive(answer);
        }

        [Fact]
        public void AsyncClientIsAnsweredOnceAnAsyncServiceIsRegistered()
        {
            using (var peer = new Peer(50072, (service, request) =>
                service.AddMessageBuf(new NSGeoMessage { GeoType = 3, GeoBuf = "", Layer = "", TextContent = "async " + request.RequestValue })))
            {
                var client = NSAsyncCommonMessageClient.CreateAsyncCommonMessageClient(50072);
                var unanswered = new NSGeoMessage();
                // With no async service registered yet, the request goes unanswered and the
                // message keeps its empty TextContent.
                client.GetAsycnCadObject(new NSGeoRequest { RequestValue = "x" }, unanswered);
                Assert.Equal("", unanswered.TextContent);

                // Once an async service is registered, the same request reaches the peer's
                // delegate and gets GeoType 3 with "async x".
                NSSynchronizeServer.RegisterAsyncService(new NSAsyncCommonMessageService());
                var message = new NSGeoMessage();
                client.GetAsycnCadObject(new NSGeoRequest { RequestValue = "x" }, message);
                Assert.Equal((3, "async x"), (message.GeoType, message.TextContent));
            }
        }

        [Fact]
        public void MonitorListsLivePeersAndChoosesTheNextFreePort()
        {
            using (new Peer(50060, (service, request) => { }))
            {
                var ports = new Dictionary<uint, string>();
                // With only this peer running, one port is counted, and it is mapped to this
                // process's ID as a string.
                Assert.Equal(1, ServerMonitor.FindAllOccupiedPorts(ports));
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), ports[50060]);

                var cad = ServerMonitor.GetCurrentPortList("CAD");
                // CAD entries are keyed by a port label, the peer's TextContent, "+" and the
                // drawing's file name, and they map to the process ID.
                Assert.Equal(Process.GetCurrentProcess().Id, cad["10# : Peer 1+plan.dwg"]);
                Assert.Empty(ServerMonitor.GetCurrentPortList("Rhino"));

                int port = 50059;
                // With 50060 taken, a start value of 50059 comes back as 50061; with no peer
                // running, 50051 below comes back unchanged.
                ServerMonitor.GetCurrentNonOccupiedPort("CAD", ref port);
                Assert.Equal(50061, port);
            }
            int free = 50051;
            ServerMonitor.GetCurrentNonOccupiedPort("CAD", ref free);
            Assert.Equal(50051, free);
        }

        private class Card : EvtanixCardCreator<string>
        {
            public Card(Guid card, Guid eventName) : base(card)
            {
                // Sets the inherited field to the event name the engine is expected to set once it
                // has read the card.
                sendEventMessage = eventName;
            }
        }

        [Fact]
        public void CardCreatorSendsTheContainerAndWaitsForTheEngine()
        {
            Guid eventName = Guid.NewGuid(), cardGuid = Guid.NewGuid();
            EvtanixMessageEventArgs received = null;
            // The peer plays the engine: it parses the request as event arguments and then sets
            // the named event so Send can return.
            using (new Peer(52231, (service, request) =>
            {
                received = JsonConvert.DeserializeObject<EvtanixMessageEventArgs>(request.RequestValue);
                IntPtr handle = UnsafeEvtanixEventMethods.OpenEVTANIXEvent(eventName.ToString());
                UnsafeEvtanixEventMethods.SetEVTANIXEvent(handle);
                UnsafeEvtanixEventMethods.CloseEVTANIXEvent(handle);
            }))
            {
                // "a" and "b" are added at path {0;1} and "c" at {2}, so the cable groups them as
                // paths ["{0;1}", "{2}"] with counts [2, 1] and a total of 3.
                var data = new DataContainer<string>();
                data.Add("a", 0, 1);
                data.Add("b", 0, 1);
                data.Add("c", 2);
                // EvtanixId is the port the card posts to, matching the peer's 52231.
                var card = new Card(cardGuid, eventName) { EvtanixId = 52231, TransmitData = data };
                // Send runs on a task with a ten-second limit, so an event that is never set fails
                // the test instead of hanging it.
                Assert.True(Task.Run(() => card.Send()).Wait(10000));

                // The message type is 10001 and carries the card's own GUID and instance GUID.
                Assert.Equal((10001UL, cardGuid, card.EvtanixInstanceGuid), (received.messageType, received.compomentGuid, received.instanceGuid));
                var cable = JsonConvert.DeserializeObject<CableMessage>(received.messageContent);
                Assert.Equal(new[] { "{0;1}", "{2}" }, cable.pathName);
                Assert.Equal(new[] { 2, 1 }, cable.num);
                Assert.Equal(3, cable.totalAmount);
                // Each entry of details is itself a JSON array of the items on that path.
                Assert.Equal(new[] { "a", "b" }, JsonConvert.DeserializeObject<string[]>(cable.details[0]));
            }
        }

        [Fact]
        public void NamedEventIsSetFromAnotherProcess()
        {
            string name = Guid.NewGuid().ToString();
            IntPtr handle = UnsafeEvtanixEventMethods.CreateEVTANIXEvent(name);
            string library = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libNSSynchronizeC.so");
            // A Python process loads the native library through ctypes, opens the event by its
            // name in UTF-16LE with a two-byte terminator, sets it, closes its handle, and exits 0
            // only if the open returned a handle.
            string script = "import ctypes; lib = ctypes.CDLL('" + library + "'); lib.OpenEVTANIXEvent.restype = ctypes.c_void_p; "
                + "h = lib.OpenEVTANIXEvent(ctypes.c_char_p('" + name + "'.encode('utf-16-le') + b'\\0\\0')); "
                + "lib.SetEVTANIXEvent(ctypes.c_void_p(h)); lib.CloseEVTANIXEvent(ctypes.c_void_p(h)); exit(0 if h else 1)";
            // This runs twice, and each set must wake the wait well inside the five-second
            // timeout.
            for (int opener = 0; opener < 2; opener++)
            {
                var other = Process.Start(new ProcessStartInfo("python3", "-c \"" + script + "\"") { UseShellExecute = false });
                other.WaitForExit();
                Assert.Equal(0, other.ExitCode);
                var set = Stopwatch.StartNew();
                UnsafeEvtanixEventMethods.WaitEVTANIXEvent(handle, 5000);
                Assert.True(set.ElapsedMilliseconds < 4000);
            }
            var waited = Stopwatch.StartNew();
            // The final wait runs out the full 200 ms, showing that each earlier wait used up its
            // set instead of leaving the event signalled.
            UnsafeEvtanixEventMethods.WaitEVTANIXEvent(handle, 200);
            Assert.True(waited.ElapsedMilliseconds >= 200);
            UnsafeEvtanixEventMethods.CloseEVTANIXEvent(handle);
        }

        [Fact]
        public void EventArgsWireFormatUsesCapitalisedNamesAndReadsBack()
        {
            Guid component = Guid.NewGuid(), instance = Guid.NewGuid();
            string json = JsonConvert.SerializeObject(new EvtanixMessageEventArgs(7, "content", component, instance, 52233));
            // Properties are written with capitalised names in this order, and reading back fills
            // the lower-case fields.
            Assert.Equal($"{{\"MessageType\":7,\"MessageContent\":\"content\",\"CompomentGuid\":\"{component}\",\"InstanceGuid\":\"{instance}\",\"MessageFromPort\":52233}}", json);
            var back = JsonConvert.DeserializeObject<EvtanixMessageEventArgs>(json);
            Assert.Equal((7UL, "content", component, instance, (ushort)52233), (back.messageType, back.messageContent, back.compomentGuid, back.instanceGuid, back.messageFromPort));

            string cable = JsonConvert.SerializeObject(new CableMessage { totalAmount = 1 });
            // CableMessage keeps its lower-case names, writes unset arrays as null, and writes an
            // unset sendMessageId as the empty GUID.
            Assert.StartsWith("{\"pathName\":null,\"id\":null,\"num\":null,\"details\":null,\"totalAmount\":1,\"sendMessageId\":\"00000000-0000-0000-0000-000000000000\"", cable);
        }
    }
}
