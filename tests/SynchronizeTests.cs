using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NSSynchronize;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SynchronizeTests
    {
        [Fact]
        public void ExchangeWithRegisteredService()
        {
            var service = new NSCommonMessageService();
            var seen = new List<string>();
            ServiceDelegate answer = () =>
            {
                foreach (var request in service.GetRequests())
                {
                    seen.Add(request.RequestValue);
                    service.AddMessageBuf(new NSGeoMessage { GeoType = 10086, GeoBuf = "", Layer = "/tmp/a.dwg", TextContent = "answer " + request.RequestValue });
                }
            };
            service.RegisterServiceDelegate(answer);
            NSSynchronizeServer.RegisterService(service);
            var server = new Thread(() => NSSynchronizeServer.StartServer(50070));
            server.Start();
            Thread.Sleep(200);
            try
            {
                var client = NSCommonMessageClient.CreateClientIfNotExist(50070);
                Assert.NotNull(client);
                var replies = client.GetCadObjectStream(new[] { new NSGeoRequest { RequestValue = "一" }, new NSGeoRequest { RequestValue = "two" } });
                Assert.Equal(new[] { "answer 一", "answer two" }, replies.Select(r => r.TextContent));
                var info = new string[2];
                Assert.True(NSCommonMessageService.GetPortRunningInfo(50070, info));
                Assert.Equal("a.dwg", info[1]);
            }
            finally
            {
                service.ShutDownEvtanixServer();
            }
            Assert.True(server.Join(2000));
            Assert.Null(NSCommonMessageClient.CreateClientIfNotExist(50070));
            GC.KeepAlive(answer);
        }
    }
}
