/*
 * Logs two order events to an Elasticsearch event group, then reads them back by reference number
 * and by ID and prints each result on its own line.
 */
using System;
using Common.ServiceInfrastructure.Logging;
using Nest;

// A first command-line argument overrides the local default address.
var elasticSearchUri = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:9200");
var logger = new MethodCallLogger("shop-events", elasticSearchUri, "Shop");
await logger.LogMethodCall("PlaceOrder", new OrderPlaced { ID = "order-1", ReferenceNumber = "REF-1", Total = 12.5m });
// Same reference number as the first event, so the reference query below returns both events.
await logger.LogMethodCall("PlaceOrder", new OrderPlaced { ID = "order-2", ReferenceNumber = "REF-1", Total = 3m });

var query = new EventLogQuery("shop-events", elasticSearchUri, new[] { typeof(OrderPlaced).Assembly });
Console.WriteLine(string.Join(Environment.NewLine, await query.GetByReferenceNumber("REF-1")));
Console.WriteLine(string.Join(Environment.NewLine, await query.GetByID("order-1", "shop-events")));

public class OrderPlaced
{
    [Keyword(Name = "ID")]
    public string ID { get; set; }
    public string ReferenceNumber { get; set; }
    public decimal Total { get; set; }
}
