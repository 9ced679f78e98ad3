/*
 * Checks the rules FrontPlugin applies to a task before any order is created on the in-memory
 * front. These cover how a delivery's order type is chosen, refusing a repeated task or order id,
 * the phone a hall customer needs, and refusing unknown ids or amounts that are not above zero.
 * The tests also cover the order of precedence OrderSnapshotMapper uses to pick a snapshot status,
 * a batch kept after the server refused it, and skipping buffering when the org-structure server
 * gives no placement. Each refused task is checked by its exception type or message, and then by
 * the front's order list staying unchanged.
 */
using Newtonsoft.Json.Linq;
using Plugin.App;
using Plugin.App.Services.Orders;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.Tests;

public class RuleTests
{
    [Fact]
    public void A_delivery_takes_its_order_type_by_id_or_the_default_of_its_service_type()
    {
        var front = Harness.Front();
        using var plugin = new FrontPlugin();
        JToken Create(string orderTypeId, string serviceType) =>
            plugin.Task("CreateDelivery", x => (x["orderTypeId"], x["orderServiceType"]) = (orderTypeId, serviceType));

        // An id together with a service type, or neither of them, is an ArgumentException. An id
        // the catalog lacks is an InvalidOperationException instead.
        Assert.Throws<ArgumentException>(() => Create("20000000-0000-0000-0000-000000000002", "DeliveryByCourier"));
        Assert.Throws<ArgumentException>(() => Create(null, null));
        Assert.Throws<InvalidOperationException>(() => Create(Harness.Unknown, null));
        Create(null, "DeliveryByCourier");
        Create("20000000-0000-0000-0000-000000000002", null);

        // Only the last two calls created orders. A service type alone takes that type's default
        // ("Courier"), and an id alone takes the type with that id.
        Assert.Equal(new[] { "Courier", "Courier, slow" }, front.GetOrders().Select(x => x.OrderType.Name));
    }

    [Fact]
    public void The_same_task_twice_is_refused()
    {
        var front = Harness.Front();
        using var plugin = new FrontPlugin();
        var taskId = Guid.NewGuid();
        var orderId = Guid.NewGuid();
        plugin.Task("CreateDelivery", x => x["id"] = orderId, taskId);
        plugin.Task("CreateHall");

        // Reusing a task id is refused, and the message names that id.
        var sameTask = Assert.Throws<InvalidOperationException>(() => plugin.Task("CreateDelivery", taskId: taskId));
        Assert.Contains(taskId.ToString(), sameTask.Message);
        // A new task that reuses an order id already on the front is refused too.
        Assert.Throws<InvalidOperationException>(() => plugin.Task("CreateDelivery", x => x["id"] = orderId));
        // The default hall request carries a fixed order id, so a second CreateHall counts as a
        // repeat.
        Assert.Throws<InvalidOperationException>(() => plugin.Task("CreateHall"));
        Assert.Equal(2, front.GetOrders().Count);
    }

    [Fact]
    public void A_hall_customer_needs_its_own_phone_or_the_orders()
    {
        var front = Harness.Front();
        using var plugin = new FrontPlugin();

        // A phone of only white space counts as missing.
        Assert.Throws<ArgumentException>(() => plugin.Task("CreateHall", x => x["phone"] = " "));
        // With no order phone, the customer's own phone is enough.
        plugin.Task("CreateHall", x => (x["phone"], x["customer"]["phone"]) = (null, "+15550100003"));

        Assert.Single(front.GetOrders());
    }

    [Fact]
    public void Unknown_ids_and_amounts_not_above_zero_are_refused_and_create_nothing()
    {
        var front = Harness.Front();
        using var plugin = new FrontPlugin();
        void Refused(string route, string message, Action<JObject> edit) =>
            Assert.Contains(message, Assert.Throws<ArgumentException>(() => plugin.Task(route, edit)).Message);

        Refused("CreateHall", $"Table not found: {Harness.Unknown}", x => x["tableIds"] = new JArray(Harness.Unknown));
        Refused("CreateHall", $"Product not found: {Harness.Unknown}", x => x["items"][0]["productId"] = Harness.Unknown);
        // An amount of 0 is refused, so the amount must be strictly above zero.
        Refused("CreateHall", "must be above 0", x => x["items"][0]["amount"] = 0);
        Refused("CreateHall", "Payment type not found", x => x["tips"] = new JArray(new JObject { ["paymentTypeId"] = Harness.Unknown }));
        Refused("CreateHall", "Discount type not found", x => x["discountsInfo"] = JObject.Parse($"{{ discounts: [ {{ discountTypeId: '{Harness.Unknown}' }} ] }}"));
        Refused("CreateHall", "Order type not found", x => x["orderTypeId"] = Harness.Unknown);
        // This order type exists but is not of the Common service type, which a hall order
        // requires.
        Refused("CreateHall", "not of the Common service type", x => x["orderTypeId"] = "20000000-0000-0000-0000-000000000003");
        Refused("CreateDelivery", $"User not found: {Harness.Unknown}", x => x["operatorId"] = Harness.Unknown);

        // Every refusal came before anything was created on the front.
        Assert.Empty(front.GetOrders());
    }

    [Fact]
    public void Snapshot_status_is_cancelled_over_closed_over_delivered_over_sent_over_created()
    {
        var order = new DeliveryOrder();
        string Status(OrderStatus status, DeliveryStatus deliveryStatus)
        {
            (order.Status, order.DeliveryStatus) = (status, deliveryStatus);
            // The placement ids and the timestamp are given empty values because the status
            // depends only on the two states. The assertions below fix the order: cancelled (a
            // cancelled delivery or a deleted order) beats closed, which beats delivered, then
            // sent (Waiting or OnWay), then created.
            return new OrderSnapshotMapper().Map(order, Guid.Empty, Guid.Empty, Guid.Empty, 0).Order.Status;
        }

        Assert.Equal("cancelled", Status(OrderStatus.Closed, DeliveryStatus.Cancelled));
        Assert.Equal("cancelled", Status(OrderStatus.Deleted, DeliveryStatus.Delivered));
        Assert.Equal("closed", Status(OrderStatus.Closed, DeliveryStatus.Delivered));
        Assert.Equal("delivered", Status(OrderStatus.New, DeliveryStatus.Delivered));
        Assert.Equal("sent", Status(OrderStatus.New, DeliveryStatus.Waiting));
        Assert.Equal("sent", Status(OrderStatus.New, DeliveryStatus.OnWay));
        Assert.Equal("created", Status(OrderStatus.New, DeliveryStatus.New));
    }

    [Fact]
    public void A_refused_batch_is_kept_and_sent_on_a_later_flush()
    {
        var orgStructureUrl = Harness.FreeUrl();
        using var orgStructure = Harness.Server(orgStructureUrl);
        var ordersUrl = Harness.FreeUrl();
        Harness.Front(ordersUrl, orgStructureUrl, 100);
        using var plugin = new FrontPlugin();
        var posId = (string)plugin.Task("CreateDelivery")["PosId"];
        // The orders URL has nothing listening yet, so flushes in this window fail while the
        // snapshot stays buffered.
        Thread.Sleep(500);

        // The server starts only now, and a later timed flush must still deliver the kept
        // snapshot.
        using var orders = Harness.Server(ordersUrl);

        Harness.WaitFor(() => orders.Orders.ContainsKey(posId));
    }

    [Fact]
    public void Without_a_placement_no_snapshot_is_buffered()
    {
        var url = Harness.FreeUrl();
        var contexts = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.json");
        // A contexts file of an empty object gives the server no placement for the terminal group.
        File.WriteAllText(contexts, "{}");
        using var server = Harness.Server(url, contexts);
        Harness.Front(url);
        var plugin = new FrontPlugin();
        plugin.Task("CreateDelivery");

        plugin.Dispose();

        // Even the flush at Dispose sends nothing, because no snapshot was ever buffered.
        Assert.Empty(server.Orders);
    }
}
