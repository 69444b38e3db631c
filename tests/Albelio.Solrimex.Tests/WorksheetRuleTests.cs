using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Factories;
using Albelio.Solrimex.Mobile.Helpers;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.ViewModels;
using Albelio.Solrimex.MobileMaui;
using static Albelio.Solrimex.Tests.ConstructionTests;

namespace Albelio.Solrimex.Tests;

/// <summary>
/// The status rules the worksheet jobs rest on: what SaveWorksheet stores for each record status,
/// when SyncWorksheet sends, and what a missing or present photo does to a send.
/// </summary>
public class WorksheetRuleTests
{
    [Fact]
    public void SaveWorksheetWritesTheHeaderAndLinesByTheirRecordStatus()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        var db = App.Database.Connection;
        var vm = Db(app, () => WorksheetViewModelFactory.Build(new FSWorksheet
        {
            Work_Order_No = "WO26001", RecordStatus = LocalRecordStatus.New, SyncStatus = SyncStatus.Waiting, WorksheetType = WorksheetType.Construction
        }, false));
        void save() => app.Host.Loop.Invoke(() => WorksheetHelper.SaveWorksheet(vm));
        FSWorksheet stored() => Db(app, () => db.Table<FSWorksheet>().Single());
        FSWorksheetHourline storedLine() => Db(app, () => db.Table<FSWorksheetHourline>().Single());

        // New: added, and from then on Unchanged (the ReadyForSync that WorksheetPage turns into Draft).
        save();
        Assert.Equal((LocalRecordStatus.ReadyForSync, "SO26001"), (stored().RecordStatus, stored().Service_Order_No));
        Assert.Equal(LocalRecordStatus.ReadyForSync, vm.Worksheet.RecordStatus);

        // Unchanged: the header is left as stored, while a New line is added to it.
        vm.Worksheet.Description = "memo";
        vm.HoursLines.Add(new FSWorksheetHourline { Cost_Object = "NORMAAL", Quantity = 3, RecordStatus = LocalRecordStatus.New, SyncStatus = SyncStatus.Green });
        save();
        Assert.Null(stored().Description);
        Assert.Equal((vm.Worksheet.LocalGuid, SyncStatus.LocalNew, LocalRecordStatus.Original), (storedLine().GuidReference, storedLine().SyncStatus, storedLine().RecordStatus));

        // Draft (Modified): the header is written; an Unchanged line is not, a Modified one is.
        vm.Worksheet.RecordStatus = LocalRecordStatus.Draft;
        vm.Work_Order_Finished = true;
        vm.HoursLines[0].Quantity = 5;
        save();
        Assert.Equal(("memo", true), (stored().Description, stored().Work_Order_Finished));
        Assert.Equal(3, storedLine().Quantity);
        vm.HoursLines[0].RecordStatus = LocalRecordStatus.Modified;
        save();
        Assert.Equal(5, storedLine().Quantity);
        Assert.Single(Worksheets(app));
    }

    /// <summary>
    /// A worksheet made from a project item is stored with SyncStatus None: SyncWorksheet does not
    /// send it as it is; the item's Send marks it Waiting (New) and then it goes.
    /// </summary>
    [Fact]
    public void OnlyAWorksheetMarkedNewIsSent()
    {
        using var app = TestApp.Start(seed: s => s.InactiveServiceOrders.Add("R0001|SO26004"));
        app.OpenWorkspace("Constructie", "DashboardPage");
        app.Steps("tap Projecten");
        app.WaitForScreen("label \"SO26003\"");
        app.Steps("tap Werkstaat");
        app.WaitForScreen("== WorksheetPage");
        app.Steps("tap saveButton", "tap Actief");
        app.WaitForScreen("button syncWorksheet");
        var stored = Worksheets(app).Single();
        Assert.Equal(SyncStatus.None, stored.SyncStatus);

        Assert.True(WorksheetHelper.SyncWorksheet(_ => { }, stored, new List<string>()).GetAwaiter().GetResult());
        lock (app.Store.Sync)
            Assert.Empty(app.Store.Worksheets);
        Assert.Single(Worksheets(app));

        // Order kind R without material asks first; No keeps the worksheet.
        app.Steps("tap Versturen", "answer Nee");
        Assert.DoesNotContain("alert", app.Show());
        Send(app, "Ja");
        lock (app.Store.Sync)
            Assert.Equal("WO26003", Assert.Single(app.Store.Worksheets).WorkSheet.Work_Order_No);
        Assert.Empty(Worksheets(app));
    }

    /// <summary>
    /// A transit photo missing on the phone stops the send before PUT Api/Worksheets; once it is there it
    /// is uploaded and the worksheet sent with it.
    /// </summary>
    [Fact]
    public void APhotoIsUploadedBeforeTheWorksheetAndAMissingOneStopsTheSend()
    {
        using var app = TestApp.Start();
        app.OpenWorkspace("Constructie", "DashboardPage");
        NewWorksheet(app, So1);
        app.Steps("tap saveButton");
        app.WaitForScreen("== DashboardPage");
        // A transit with a photo, stored as the transit wizard stores it.
        app.Host.Loop.Invoke(() =>
        {
            var vm = WorksheetViewModelFactory.Build(WorksheetRepository.FindOpenConstructionWorksheets().Single());
            vm.Transits.Add(new TransitInputViewModel
            {
                Transit = new TransitInput { Code = "A1004", RecordStatus = LocalRecordStatus.New },
                Pictures = { new TransitPicture { File = "A1004-before.jpg", Document_Type = "BEFORE", RecordStatus = LocalRecordStatus.New } }
            });
            WorksheetHelper.SaveWorksheet(vm);
        });

        app.Steps("tap Versturen", "answer Ja");
        app.WaitForScreen("alert \"Afbeelding uploaden\" \"Het uploaden van de foto is mislukt.\"", 60000);
        app.Steps("answer Ok");
        Assert.Contains("== DashboardPage", app.Show());
        lock (app.Store.Sync)
        {
            Assert.Empty(app.Store.Worksheets);
            Assert.Empty(app.Store.Uploads);
            Assert.Contains(app.Store.Errors, e => e.Message.Contains("Foto lokaal niet gevonden. filename: A1004-before.jpg"));
        }
        Assert.Single(Worksheets(app));

        var cache = Path.Combine(app.DataFolder, "files", "AlbelioCache", "SL00001");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "files", "ServiceLocaties", "SL00001", "Sparingen", "A1001-before.jpg"), Path.Combine(cache, "A1004-before.jpg"));
        app.Steps("wait");
        Send(app);
        lock (app.Store.Sync)
        {
            Assert.Equal("/ServiceLocaties/SL00001/Sparingen/A1004-before.jpg", Assert.Single(app.Store.Uploads).Path);
            var transit = Assert.Single(Assert.Single(app.Store.Worksheets).TransitInputs);
            Assert.Equal(("A1004", "A1004-before.jpg"), (transit.Transit.Code, Assert.Single(transit.Pictures).File));
        }
        Assert.Empty(Worksheets(app));
    }
}
