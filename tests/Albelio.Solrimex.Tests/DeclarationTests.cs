/*
 * Tests the declarations workspace. The open declaration is kept as currentdeclaration.json, and
 * its photos as .jpg files, in AlbelioCache/declarations under the app data directory. The tests
 * drive the screens, read that file back with Json.NET, and check the app's Store for uploads and
 * sent declarations. A send the server accepts moves the declaration to a file named after its
 * Guid and starts a new current one. A refused send leaves the current file as it was.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Helpers;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Albelio.Solrimex.Tests;

public class DeclarationTests
{
    private static string Folder => Path.Combine(FileSystem.AppDataDirectory, "AlbelioCache", "declarations");

    /// <summary>
    /// The file is read again on every call, so polling through WaitFor sees each write the app
    /// makes.
    /// </summary>
    private static ApiDeclaration Current() =>
        JsonConvert.DeserializeObject<ApiDeclaration>(File.ReadAllText(Path.Combine(Folder, "currentdeclaration.json")));

    private static void NewLine(TestApp app, string category)
    {
        app.Steps("tap Toevoegen");
        // The wait holds until the category picker offers "BTW 21%", which shows the categories
        // have loaded.
        app.WaitForScreen("picker picker [] = \"\": BTW 21%");
        // The label is quoted because it contains spaces.
        app.Steps($"select \"Selecteer een categorie\" {category}");
    }

    private static void TakePhoto(TestApp app)
    {
        // Counts the photos before taking one, then waits for exactly one more file.
        var photos = Directory.GetFiles(Folder, "*.jpg").Length;
        app.Steps("tap takePhotoButton", "answer Foto maken", "photo " + ResourceOrderTests.Photo, "wait");
        Assert.True(app.Host.WaitFor(() => Directory.GetFiles(Folder, "*.jpg").Length == photos + 1));
    }

    [Fact]
    public void J40_ALineWithItsPhotoIsKeptAndCanBeEdited()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Declaraties", "DeclarationsDashboardPage");
        NewLine(app, "BTW 21%");
        app.Steps("type Omschrijving Parkeren", "type \"Voer het bedrag in (Incl btw)\" 121", "tap findSoButton");
        app.WaitForScreen("[0] SO26001");
        app.Steps("pick 0", "tap Ok", "answer Ja");
        app.WaitForScreen("= \"SO26001\"");
        TakePhoto(app);
        app.Steps("tap Opslaan");
        app.WaitForScreen("[0] BTW 21% | Parkeren | 1 | 121");

        Assert.True(app.Host.WaitFor(() => Current().DeclarationLines.Count == 1));
        var line = Current().DeclarationLines.Single();
        // The amount 121 including 21% VAT is stored as 100 excluding VAT, because 121 / 1.21 =
        // 100.
        Assert.Equal(("SO26001", 121m, 100m), (line.SoNumber, line.TotalPriceInclTax, line.TotalPriceExclTax));
        var photo = Path.Combine(Folder, line.Images.Single());
        // Kept re-encoded by ImageService.Compress, not as the camera gave it.
        Assert.NotEqual(File.ReadAllBytes(ResourceOrderTests.Photo), File.ReadAllBytes(photo));

        app.Steps("pick 0", "tap Wijzigen");
        app.WaitForScreen("= \"121,00\"");
        app.Steps("type \"Voer het bedrag in (Incl btw)\" 242", "tap Opslaan");
        app.WaitForScreen("| 242");
        // The edit to 242 is recomputed the same way, 242 / 1.21 = 200.
        Assert.True(app.Host.WaitFor(() => Current().DeclarationLines.Single().TotalPriceExclTax == 200m));
    }

    [Fact]
    public void J41_SendingUploadsTheImagesPutsTheDeclarationAndArchivesIt()
    {
        using var app = TestApp.Start();
        var line = new ApiDeclarationLine { Guid = "a1", Category = "BTW 21%", Description = "Parkeren", Amount = 1, TotalPriceInclTax = 121, TotalPriceExclTax = 100, SoNumber = "SO26001" };
        line.Images.Add("a1_1.jpg");
        File.Copy(ResourceOrderTests.Photo, Path.Combine(Folder, "a1_1.jpg"));
        var declaration = new ApiDeclaration { Guid = "d1", DeclartionDate = DateTime.Now, DeclarationLines = new() { line } };
        // The declaration is written to disk before the workspace opens, and Wait blocks until the
        // write is done, so the dashboard loads this line.
        DeclarationHelper.WriteToFolder(declaration, "currentdeclaration").Wait();

        app.OpenWorkspace("Declaraties", "DeclarationsDashboardPage");
        app.WaitForScreen("[0] BTW 21% | Parkeren");
        app.Steps("tap Versturen", "answer Ok");
        app.WaitForScreen("alert \"Versturen\" \"Het versturen is gelukt, bedankt!\"");
        app.Steps("answer Ok");

        lock (app.Store.Sync)
        {
            var upload = app.Store.Uploads.Single();
            Assert.Equal(("declarationline", "a1_1.jpg"), (upload.Kind, upload.FileName));
            var sent = app.Store.Declarations.Single();
            // The server receives the resource number R0001, which the seeded declaration did not
            // carry, and receives the photo under its own file name.
            Assert.Equal(("d1", "R0001", "a1_1.jpg"), (sent.Guid, sent.ResourceNo, sent.DeclarationLines.Single().Images.Single()));
        }
        Assert.DoesNotContain("[0]", app.Show());
        Assert.True(File.Exists(Path.Combine(Folder, "d1.json")));
        // After archiving, the current file holds a new declaration with a different Guid.
        Assert.NotEqual("d1", Current().Guid);

        app.Steps("tap Historie");
        app.WaitForScreen("[0] BTW 21% | Parkeren");
    }

    [Fact]
    public void ALineNeedsACategoryAndAPhotoUnlessKilometresAndTheTotalsFollowTheCategory()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Declaraties", "DeclarationsDashboardPage");
        app.Steps("tap Toevoegen");
        app.WaitForScreen("picker picker");
        app.Steps("tap Opslaan");
        // The first save has no category.
        Assert.Contains("alert \"Niet mogelijk\" \"Kies een categorie\"", app.WaitForScreen("alert \""));
        app.Steps("answer Ok", "select \"Selecteer een categorie\" BTW 21%", "type \"Voer het bedrag in (Incl btw)\" 121", "tap Opslaan");
        // The second save has a category and an amount but still has no photo and no service
        // order.
        Assert.Contains("alert \"Niet mogelijk\" \"Vul alle velden in\"", app.WaitForScreen("alert \""));
        app.Steps("answer Ok");
        TakePhoto(app);
        app.Steps("tap findSoButton");
        app.WaitForScreen("[2] SO26003");
        app.Steps("pick 2", "tap Ok", "answer Ja", "tap Opslaan");

        // Kilometres: the distance times the rate, without VAT, and no photo.
        NewLine(app, "Kilometer");
        app.Steps("type \"Aantal KM\" 12", "tap Opslaan");
        // Twelve kilometres at 0.23 each gives 2,76, with no VAT split.
        app.WaitForScreen("[1] Kilometer | 12 | 2,76");

        // A declaration the server refuses (here: its service order has gone) stays open.
        ApiServiceOrderFull gone;
        lock (app.Store.Sync)
        {
            gone = app.Store.Data.ServiceOrders.Single(x => x.ServiceOrder.No == "SO26003");
            // Removing the service order under the lock makes the server refuse the declaration
            // that points to it.
            app.Store.Data.ServiceOrders.Remove(gone);
        }
        app.Steps("tap Versturen", "answer Ok", "wait");
        Assert.Contains("[1] Kilometer", app.Show());
        // Only the current file exists, so the refused send created no archive.
        Assert.Equal(new[] { "currentdeclaration.json" }, Directory.GetFiles(Folder, "*.json").Select(Path.GetFileName));

        lock (app.Store.Sync)
            app.Store.Data.ServiceOrders.Add(gone);
        app.Steps("tap Versturen", "answer Ok");
        app.WaitForScreen("Het versturen is gelukt");
        lock (app.Store.Sync)
        {
            var sent = app.Store.Declarations.Single();
            // The kilometre line's price including VAT equals its price excluding VAT, since it
            // has no tax.
            Assert.Equal(new[] { (121m, 100m), (2.76m, 2.76m) }, sent.DeclarationLines.Select(l => (l.TotalPriceInclTax, l.TotalPriceExclTax)));
            // The totals add up the lines: 121 + 2.76 = 123.76 and 100 + 2.76 = 102.76, and the
            // difference of 21 is the tax.
            Assert.Equal((123.76m, 102.76m, 21m), (sent.TotalPriceInclTax, sent.TotalPriceExclTax, sent.TotalTax));
        }
    }
}
