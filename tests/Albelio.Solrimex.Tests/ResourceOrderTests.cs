/*
 * Tests of the Bestelling workspace: creating, keeping, sending, listing and validating resource
 * orders. An order being edited is kept as resourceorder.json in its own folder under
 * AlbelioCache/resourceorders in the app data directory. KeptOrder reads that file back to check
 * what the page wrote. Orders are also prepared directly with ResourceOrderHelper.WriteToFolder or
 * seeded in the Store before the app starts. What reached the server is checked in the Store under
 * a lock on Store.Sync.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Albelio.Solrimex.Tests;

public class ResourceOrderTests
{
    /// <summary>A tiny JPEG the camera hands out (also used for declarations).</summary>
    public static readonly string Photo = Path.Combine(AppContext.BaseDirectory, "data", "bon.jpg");

    /// <summary>
    /// Each order gets a subfolder named by its GuidString, as the tests that join it with
    /// order.Order.GuidString show.
    /// </summary>
    private static string OrdersFolder => Path.Combine(FileSystem.AppDataDirectory, "AlbelioCache", "resourceorders");

    /// <summary>
    /// Single() fails the test when no order is kept or more than one is, so its callers rely on
    /// exactly one order in progress.
    /// </summary>
    private static ApiResourceOrderFull KeptOrder() =>
        JsonConvert.DeserializeObject<ApiResourceOrderFull>(File.ReadAllText(Directory.GetFiles(OrdersFolder, "resourceorder.json", SearchOption.AllDirectories).Single()));

    /// <summary>Taps New order; a preferred date within two working days (today + 2 on a weekend) is pointed out first.</summary>
    private static void NewOrder(TestApp app)
    {
        app.Steps("tap \"Nieuwe bestelling\"");
        // The Leverdatum alert comes only when the page shows it, so it is answered only then.
        if (app.WaitForScreen("== NewResourceOrderPage").Contains("alert \"Leverdatum\""))
            app.Steps("answer Ok");
    }

    [Fact]
    public void J37_AnOrderIsKeptInItsFolderOnEachTabChangeAndCanBeEditedAgain()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Bestelling", "ResourceOrdersDashboardPage");
        NewOrder(app);
        // Projectbestelling needs a service order, and tapping soLabel lists them.
        app.Steps("select orderType Projectbestelling", "tap soLabel");
        app.WaitForScreen("[0] SO26001");
        // Ja takes the service order's address into the order.
        app.Steps("pick 0", "tap Ok", "answer Ja");
        // The service order's address: sent there, not picked up.
        var general = app.WaitForScreen("entry [Straatnaam] = \"Stationsplein 1\"");
        Assert.Contains("check pickupCheckbox [ ]", general);
        Assert.Contains("check deliveryCheckbox [x]", general);
        // Bevestiging picks a category, then 2 is typed as the first item's quantity.
        app.Steps("tap Materiaal", "tap Categorie", "answer Bevestiging", "type [0] 2");
        // The unit and category sheets dismissed without a choice change nothing.
        app.Steps("tap [0] DOOS", "back", "tap Categorie", "back");
        // The first line still shows DOOS after the dismissed sheets.
        Assert.Contains("[0] Pluggen 8 mm | DOOS", app.Show());
        app.Steps("tap Speciaal");
        // Changing tab writes the order, so exactly one json file must appear.
        Assert.True(app.Host.WaitFor(() => Directory.GetFiles(OrdersFolder, "*.json", SearchOption.AllDirectories).Length == 1));
        // This second wait lets the kept order reach one line before it is read. Its result is not
        // asserted, because the checks below cover the lines.
        app.Host.WaitFor(() => KeptOrder().Lines.Count == 1);
        var kept = KeptOrder();
        // The values kept after choosing Projectbestelling with delivery are Order_Type 1 and
        // DestinationType 1, with the service order's street.
        Assert.Equal(("SO26001", 1, 1, "Stationsplein 1"), (kept.Order.Service_Order_No, kept.Order.Order_Type, kept.Order.DestinationType, kept.Order.Destination_Adress));
        Assert.Equal(("MATERIAAL", "RI-001", 2, "DOOS"), (kept.Lines[0].Order_Type, kept.Lines[0].Item_No, kept.Lines[0].Order_Quantity, kept.Lines[0].Unit_of_Measure));

        // A special line with a description, quantity 4 and a camera photo. The wait lets the
        // photo arrive before Toevoegen.
        app.Steps("tap Toevoegen", "type Omschrijving Brandmanchet 110 mm", "type 0 4", "tap File: camera", "answer Foto maken", "photo " + Photo, "wait", "tap Toevoegen");
        app.WaitForScreen("[0] Brandmanchet 110 mm | 4");
        app.Steps("tap Sluiten");
        Assert.Contains("[0] SO26001 | ", app.WaitForScreen("Niet verzonden"));
        var special = KeptOrder().Lines.Single(l => l.Order_Type == "SPECIALS");
        // The special line's picture path is relative to the order's own folder.
        Assert.True(File.Exists(Path.Combine(OrdersFolder, kept.Order.GuidString, special.Special_Picture_Path)));

        // Opened again from the list, the order shows what was kept and takes the change.
        app.Steps("tap [0] Open");
        app.WaitForScreen("== NewResourceOrderPage");
        app.Steps("tap Materiaal");
        app.WaitForScreen("[0] Pluggen 8 mm");
        // Changing the quantity to 5 and closing writes the order again, keeping its delivery and
        // address.
        app.Steps("type [0] 5", "tap Sluiten");
        app.WaitForScreen("== ResourceOrdersDashboardPage");
        kept = KeptOrder();
        Assert.Equal((5, 1, "Stationsplein 1"), (kept.Lines.Single(l => l.Item_No == "RI-001").Order_Quantity, kept.Order.DestinationType, kept.Order.Destination_Adress));
    }

    /// <summary>
    /// Builds an order of the given type for SO26001, with contact, address and a preferred date a
    /// week ahead, still marked Niet verzonden.
    /// </summary>
    private static ApiResourceOrderFull OrderToSend(int orderType, params ApiResourceLines[] lines)
    {
        var order = new ApiResourceOrderFull();
        order.Order.Order_Type = orderType;
        order.Order.Service_Order_No = order.Order.Destination_Name = "SO26001";
        (order.Order.Contact_Name, order.Order.Contact_No) = ("Jan de Monteur", "0600000001");
        (order.Order.Destination_Adress, order.Order.Destination_City) = ("Stationsplein 1", "Exampletown");
        order.Order.Prefered_Date = DateTime.Today.AddDays(7);
        order.Order.Order_Status_Description = "Niet verzonden";
        order.Lines.AddRange(lines);
        return order;
    }

    [Fact]
    public void J38_SendingUploadsThePhotosThenPutsTheOrderAndThanks()
    {
        using var app = TestApp.Start();
        var order = OrderToSend(1,
            new ApiResourceLines { Key = "l1", Order_Type = "SPECIALS", Special_Description = "Brandmanchet", Order_Quantity = 4, Special_Picture_Path = "bon.jpg" },
            new ApiResourceLines { Key = "l2", Order_Type = "ZAGEN", Item_No = "RI-003", Length = 1200, Width = 600, Order_Quantity = 2 });
        // Written straight into the orders folder, then its photo is copied in under the name the
        // special line gives.
        ResourceOrderHelper.WriteToFolder(order).Wait();
        File.Copy(Photo, Path.Combine(OrdersFolder, order.Order.GuidString, "bon.jpg"));

        app.OpenWorkspace("Bestelling", "ResourceOrdersDashboardPage");
        app.WaitForScreen("[0] SO26001");
        app.Steps("tap [0] Versturen");
        app.WaitForScreen("alert \"Weet je het zeker?\" \"Wil je de bestelling versturen?\"");
        // Answering Ja uploads the photo and puts the order, which the server numbers RO000001.
        app.Steps("answer Ja");
        Assert.Contains("alert \"Bedankt\" \"Bestelling RO000001 is verstuurd.\"", app.WaitForScreen("alert \"Bedankt\""));
        app.Steps("answer Ok");

        lock (app.Store.Sync)
        {
            var upload = app.Store.Uploads.Single();
            // Only the one photo is uploaded, as kind resourceorder with its bytes unchanged, and
            // the lines keep their order.
            Assert.Equal(("resourceorder", "bon.jpg"), (upload.Kind, upload.FileName));
            Assert.Equal(File.ReadAllBytes(Photo), upload.Bytes);
            var sent = app.Store.Data.ResourceOrders.Single();
            Assert.Equal((order.Order.GuidString, "RO000001"), (sent.Order.GuidString, sent.Order.No));
            Assert.Equal(new[] { "SPECIALS", "ZAGEN" }, sent.Lines.Select(l => l.Order_Type));
        }
        // The sent order and its photo leave the device.
        Assert.False(Directory.Exists(Path.Combine(OrdersFolder, order.Order.GuidString)));
        Assert.DoesNotContain("[0]", app.Show());
    }

    [Fact]
    public void J39_HistoryListsSentOrdersReadOnlyAndSearchesByServiceOrder()
    {
        // Two orders with status Ontvangen, marked IsSaved, are seeded in the Store for the
        // history.
        using var app = TestApp.Start(seed: store =>
        {
            foreach (var (no, so) in new[] { ("RO000101", "SO26001"), ("RO000102", "SO26002") })
            {
                var order = OrderToSend(1, new ApiResourceLines { Line = 10000, Order_Type = "MATERIAAL", Item_No = "RI-001", Item_Description = "Pluggen 8 mm", Order_Quantity = 3 });
                (order.Order.No, order.Order.Service_Order_No, order.Order.Resource_No, order.Order.Order_Status_Description) = (no, so, "R0001", "Ontvangen");
                order.IsSaved = true;
                store.Data.ResourceOrders.Add(order);
            }
        });
        app.OpenWorkspace("Bestelling", "ResourceOrdersDashboardPage");
        app.Steps("tap Historie");
        var history = app.WaitForScreen("No.: RO000101");
        // The history lists SO26002 before SO26001 and offers no Versturen for these orders.
        Assert.True(history.IndexOf("[0] SO26002") < history.IndexOf("[1] SO26001"), history);
        Assert.DoesNotContain("Versturen", history);

        app.Steps("tap [1] Open");
        var detail = app.WaitForScreen("== ResourceOrderDetailPage");
        Assert.Contains("label \"- Pluggen 8 mm\"", detail);
        // In the read-only detail, lines are shown as labels and not as taps.
        Assert.DoesNotContain("tap \"- Pluggen 8 mm", detail);
        app.Steps("tap Sluiten");

        app.WaitForScreen("== ResourceOrdersDashboardPage");
        // Zoeken filters by service order: picking SO26002 leaves only RO000102 listed.
        app.Steps("tap Zoeken");
        app.WaitForScreen("[1] SO26002");
        app.Steps("pick 1", "tap Ok", "answer Ja");
        app.WaitForScreen("== ResourceOrdersDashboardPage");
        var found = app.WaitForScreen("No.: RO000102");
        Assert.DoesNotContain("RO000101", found);
    }

    [Fact]
    public void AnOrderIsNotSentWithoutContactOrWithSawLinesWhenItIsNoProjectOrder()
    {
        // The plate's size written without spaces, as sizes often are: its length is still read.
        using var app = TestApp.Start(seed: store => store.Data.ResourceOrderItems.Single(i => i.No == "RI-003").Dimensions = "1200x600x12 mm");
        app.OpenWorkspace("Bestelling", "ResourceOrdersDashboardPage");
        NewOrder(app);
        // A saw line is added while the order is a project order.
        app.Steps("select orderType Projectbestelling", "tap Zaaglijst", "tap Toevoegen");
        app.WaitForScreen("Brandwerende plaat");
        app.Steps("select productPicker Brandwerende plaat", "type 0 600", "type 0 2", "tap Toevoegen");
        app.WaitForScreen("[0] Brandwerende plaat | 2");
        // The type is then switched to Busvoorraad, so a saw line is left on an order that is not
        // a project order.
        app.Steps("tap Algemeen", "select orderType Busvoorraad", "tap Sluiten");
        app.WaitForScreen("[0] Magazijn");

        app.Steps("tap [0] Versturen");
        // Sending is refused with an alert about zaagartikelen.
        Assert.Contains("alert \"Bestelling\"", app.WaitForScreen("zaagartikelen"));
        app.Steps("answer Ok");

        app.Steps("tap [0] Open");
        app.WaitForScreen("== NewResourceOrderPage");
        // Only a contact name is typed. Closing first asks for an Ok, and sending is still refused
        // for empty fields.
        app.Steps("type \"Jan de Monteur\"", "tap Sluiten", "answer Ok");
        app.WaitForScreen("== ResourceOrdersDashboardPage");
        app.Steps("tap [0] Versturen");
        Assert.Contains("alert \"Vul alle velden in\"", app.WaitForScreen("alert \""));
        app.Steps("answer Ok");

        // Neither refused attempt reached the server.
        lock (app.Store.Sync)
            Assert.Empty(app.Store.Data.ResourceOrders);
        var line = KeptOrder().Lines.Single();
        Assert.Equal(("ZAGEN", 1200), (line.Order_Type, line.Length));
    }
}
