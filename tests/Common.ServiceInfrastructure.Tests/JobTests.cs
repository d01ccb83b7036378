/*
 * Integration tests that log order events through MethodCallLogger and read them back with
 * EventLogQuery from a local Elasticsearch stub process. All tests in the class share one stub, so
 * each test tags its events with its own unique ID or reference number to avoid seeing other
 * tests' data. The tests pin the expected index naming, group aliasing and HTML output.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.Logging;
using Nest;
using Xunit;

namespace Common.ServiceInfrastructure.Tests
{
    public class OrderEvent
    {
        [Keyword(Name = "ID")]
        public string ID { get; set; }
        public string ReferenceNumber { get; set; }
    }

    // Starts stubs/elasticsearch.py on a free port for the tests of one class.
    public class ElasticsearchStub : IDisposable
    {
        private readonly Process _process;

        public ElasticsearchStub()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the script
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _process = Process.Start("python3", $"\"{AppContext.BaseDirectory}elasticsearch.py\" {port}");
            Uri = new Uri($"http://127.0.0.1:{port}");
            // Polls until the stub accepts connections. After 100 failed attempts, about ten
            // seconds of sleeps, the filter stops matching and the SocketException fails the
            // fixture.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public Uri Uri { get; }

        public void Dispose()
        {
            _process.Kill();
        }
    }

    public class JobTests : IClassFixture<ElasticsearchStub>
    {
        private readonly Uri _elasticSearchUri;
        /// <summary>
        /// xUnit builds a new instance for each test, so this value differs per test while the stub
        /// stays shared.
        /// </summary>
        private readonly string _unique = Guid.NewGuid().ToString("N");

        public JobTests(ElasticsearchStub stub)
        {
            _elasticSearchUri = stub.Uri;
        }

        private Task Log(string alias, string prefix, string methodName, string id, string referenceNumber)
        {
            return new MethodCallLogger(alias, _elasticSearchUri, prefix)
                .LogMethodCall(methodName, new OrderEvent { ID = id, ReferenceNumber = referenceNumber });
        }

        private EventLogQuery Query(string alias)
        {
            return new EventLogQuery(alias, _elasticSearchUri, new[] { typeof(OrderEvent).Assembly });
        }

        [Theory]
        [InlineData("ShopFront", "shop-front-placeorder")]
        [InlineData(" ", "placeorder")]
        public async Task LogMethodCall_StoresTheEventInTheIndexNamedAfterTheMethod(string prefix, string indexName)
        {
            await Log("shop", prefix, "PlaceOrder", _unique, "R1");

            Assert.Single(await Query("shop").GetByID(_unique, indexName));
        }

        [Fact]
        public async Task GetByID_RendersTheGroupsEventsWithThatIdAsHtml()
        {
            await Log("shop", "Shop", "ShipOrder", _unique, "R<1>");
            await Log("shop", "Shop", "ShipOrder", "other", "R2");

            // Here the second argument is the group alias, not an index name, and the event with
            // ID other must not appear.
            var html = Assert.Single(await Query("shop").GetByID(_unique, "shop"));
            // The title joins the prefix and method as Shop Shiporder, and the angle brackets in
            // R<1> come back encoded.
            Assert.Equal($"<div><h1>Shop Shiporder</h1><div><b>ID</b>: {_unique}</div>"
                + "<div><b>ReferenceNumber</b>: R&lt;1&gt;</div></div>", html);
        }

        [Fact]
        public async Task GetByReferenceNumber_FindsTheAliasEventsInEachIndex()
        {
            await Log("shop", "Shop", "PlaceOrder", "1", _unique);
            await Log("shop", "Shop", "ShipOrder", "2", _unique);
            // This event is logged under the other alias, so the shop query must not count it.
            await Log("other", "Other", "PlaceOrder", "3", _unique);

            Assert.Equal(2, (await Query("shop").GetByReferenceNumber(_unique)).Count());
        }

        [Fact]
        public async Task LogMethodCall_AddsAnExistingIndexToAnotherGroupAlias()
        {
            // Same prefix and method, so both calls target one index; the second call must add
            // that index to the audit alias.
            await Log("shop", "Audit", "PlaceOrder", "1", _unique);
            await Log("audit", "Audit", "PlaceOrder", "2", _unique);

            Assert.Equal(2, (await Query("audit").GetByReferenceNumber(_unique)).Count());
        }

        [Fact]
        public async Task Queries_WithNoMatchOrAnUnknownEventGroup_GiveNoEvents()
        {
            await Log("shop", "Shop", "PlaceOrder", "1", "R1");

            Assert.Empty(await Query("shop").GetByReferenceNumber(_unique));
            Assert.Empty(await Query("shop").GetByID("1", "unknown"));
        }
    }
}
