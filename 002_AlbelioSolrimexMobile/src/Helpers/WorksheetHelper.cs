/*
 * Saves a worksheet and its child records to local repositories, archives finished worksheets as
 * JSON folders on disk, and sends a worksheet with its pictures to the server. SaveWorksheet uses
 * each record's RecordStatus to choose between a repository add and an update, gives out LocalGuid
 * keys, and links new children to their parent through GuidReference. SyncWorksheet later loads
 * those children by the parent's LocalGuid, uploads the pictures, and then posts the worksheet.
 * After the server succeeds, it replaces local keys with server keys and calls WriteToFolder,
 * which stores the view model and its pictures in a dated folder, deletes folders older than 21
 * days, and removes the worksheet from the repository. GetSendWorksheets and GetWorksheet read
 * those archive folders back from under AlbelioCache in the app data directory.
 */
using AutoMapper;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Factories;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.Mobile.ViewModels;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Helpers
{
    /// <summary>
    /// Holds only static methods and no state of its own, so data is shared only through the
    /// repositories and the files under AlbelioCache.
    /// </summary>
    public class WorksheetHelper
    {
        /// <summary>
        /// Writes the view model's worksheet, transits, units, pictures, markers, hour lines and
        /// item lines to their repositories. RecordStatus Updated leads to an update, New leads to
        /// an add with fresh keys, and any other status is not written. Written records go back to
        /// Original so the next save skips them, except NewGWA item lines. The worksheet is handled
        /// first because new children copy its LocalGuid, No and service order.
        /// </summary>
        public static void SaveWorksheet(WorksheetViewModel viewModel)
        {
            FSWorksheet saveWorksheet = viewModel.Worksheet;

            // The language is copied only when the preference exists; otherwise LanguageISO keeps
            // its current value.
            if (Preferences.ContainsKey("CurrentLanguage")) { saveWorksheet.LanguageISO = Preferences.Get("CurrentLanguage", ""); }

            // Line counts and the modified date are refreshed only in this branch. A worksheet in
            // Original status keeps its stored counts, although its lines below are still saved.
            if (viewModel.Worksheet.RecordStatus == LocalRecordStatus.Updated)
            {
                saveWorksheet.No_of_Hour_Lines = viewModel.HoursLines.Count;
                saveWorksheet.No_of_Item_Lines = viewModel.ItemLines.Count;
                saveWorksheet.No_of_Transit_Lines = viewModel.Transits.Count;

                saveWorksheet.Date_Modified = System.DateTime.Now;
                saveWorksheet.Work_Order_Finished = viewModel.Work_Order_Finished;

                WorksheetRepository.Update(saveWorksheet);
            }
            else if (viewModel.Worksheet.RecordStatus == LocalRecordStatus.New)
            {
                // A new worksheet gets a 32-character hex LocalGuid, which is a Guid without
                // hyphens. It is also used as Key and InternalKey until SyncWorksheet replaces
                // them with the server's keys.
                saveWorksheet.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                saveWorksheet.Key = saveWorksheet.LocalGuid;
                saveWorksheet.InternalKey = saveWorksheet.Key;
                saveWorksheet.Date_Created = System.DateTime.Now;
                saveWorksheet.Date_CreatedSpecified = true;
                saveWorksheet.Date_Modified = System.DateTime.Now;
                saveWorksheet.Date_ModifiedSpecified = true;
                saveWorksheet.No_of_Hour_Lines = viewModel.HoursLines.Count;
                saveWorksheet.No_of_Hour_LinesSpecified = true;
                saveWorksheet.No_of_Item_Lines = viewModel.ItemLines.Count;
                saveWorksheet.No_of_Item_LinesSpecified = true;
                saveWorksheet.No_of_Transit_Lines = viewModel.Transits.Count;
                saveWorksheet.No_of_Transit_LinesSpecified = true;
                // Only the flag is set here; no index date is assigned, so Price_Book_Index_Date
                // keeps whatever value the view model already had.
                saveWorksheet.Price_Book_Index_DateSpecified = true;
                saveWorksheet.Worksheet_Date = System.DateTime.Now;
                saveWorksheet.Worksheet_DateSpecified = true;
                // A null service order number is stored as an empty string, and the child records
                // below copy that value.
                saveWorksheet.Service_Order_No = viewModel.Service_Order_No ?? "";
                // The status is set to Original before Add, so a later save does not add the
                // stored worksheet again.
                saveWorksheet.RecordStatus = LocalRecordStatus.Original;
                saveWorksheet.Work_Order_Finished = viewModel.Work_Order_Finished;


                WorksheetRepository.Add(saveWorksheet);
            }

            // A transit with a blank or whitespace Code is skipped as a whole, and its units,
            // pictures and marker are not saved either.
            var validTransits = viewModel.Transits.FindAll(x => !string.IsNullOrWhiteSpace(x.Transit.Code));

            foreach (TransitInputViewModel transit in validTransits)
            {
                // Every kept transit takes the view model's location code, whether or not the
                // transit itself is then written.
                transit.Transit.Location_code = viewModel.LocationCode;

                if (transit.Transit.RecordStatus == LocalRecordStatus.Updated)
                {
                    // Only a Synced record moves to LocalUpdated, so a LocalNew record that was
                    // never sent stays new for the server. Units, pictures, markers and lines
                    // below follow the same rule.
                    if (transit.Transit.SyncStatus == SyncStatus.Synced) transit.Transit.SyncStatus = SyncStatus.LocalUpdated;
                    transit.Transit.RecordStatus = LocalRecordStatus.Original;
                    transit.Transit.Service_Order_No = saveWorksheet.Service_Order_No;
                    TransitRepository.UpdateInput(transit.Transit);
                }
                else if (transit.Transit.RecordStatus == LocalRecordStatus.New)
                {
                    transit.Transit.SyncStatus = SyncStatus.LocalNew;
                    transit.Transit.RecordStatus = LocalRecordStatus.Original;
                    transit.Transit.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                    // GuidReference ties the transit to the worksheet's LocalGuid, and
                    // SyncWorksheet later looks up the worksheet's transits by that value.
                    transit.Transit.GuidReference = saveWorksheet.LocalGuid;
                    transit.Transit.Key = transit.Transit.LocalGuid;
                    transit.Transit.InternalKey = transit.Transit.Key;
                    transit.Transit.Worksheet_No = saveWorksheet.No;
                    transit.Transit.Service_Order_No = saveWorksheet.Service_Order_No;
                    TransitRepository.AddInput(transit.Transit);
                }

                // Each unit is stamped with the transit code, worksheet, service order and price
                // book data, and linked to the transit's LocalGuid, before its own status is
                // decided.
                foreach (var unitInput in transit.UnitsInputs)
                {
                    unitInput.Transit_Code = transit.Transit.Code;
                    unitInput.Worksheet_No = saveWorksheet.No;
                    unitInput.Service_Order_No = saveWorksheet.Service_Order_No;
                    unitInput.Pricebook_code = saveWorksheet.Price_Book_Code;
                    unitInput.Pricebook_index_date = saveWorksheet.Price_Book_Index_Date;
                    unitInput.GuidReference = transit.Transit.LocalGuid;

                    // A finished transit finishes every open unit except those whose Status is "M"
                    // in any case, and stamps them with the current time. An unfinished transit
                    // clears Finished on its units. Both cases raise Original to Updated so the
                    // branch below writes the change. Example: an Original unit with Finished
                    // false and Status "m" stays unfinished and is not written.
                    if (transit.Transit.Status == TransitStatus.Finished)
                    {
                        if (!unitInput.Finished && unitInput.Status.ToUpper() != "M")
                        {
                            unitInput.Finished = true;
                            unitInput.Date_Finished = System.DateTime.Now;
                            if (unitInput.RecordStatus == LocalRecordStatus.Original) unitInput.RecordStatus = LocalRecordStatus.Updated;
                        }
                    }
                    if (transit.Transit.Status != TransitStatus.Finished)
                    {
                        if (unitInput.Finished)
                        {
                            unitInput.Finished = false;
                            if (unitInput.RecordStatus == LocalRecordStatus.Original) unitInput.RecordStatus = LocalRecordStatus.Updated;
                        }
                    }

                    if (unitInput.RecordStatus == LocalRecordStatus.Updated)
                    {
                        if (unitInput.SyncStatus == SyncStatus.Synced) unitInput.SyncStatus = SyncStatus.LocalUpdated;
                        unitInput.RecordStatus = LocalRecordStatus.Original;
                        UnitRepository.UpdateInput(unitInput);
                    }
                    else if (unitInput.RecordStatus == LocalRecordStatus.New)
                    {
                        unitInput.SyncStatus = SyncStatus.LocalNew;
                        // An existing LocalGuid is kept, whereas new transits and lines always get
                        // a fresh one. Key and InternalKey follow the LocalGuid.
                        if (string.IsNullOrWhiteSpace(unitInput.LocalGuid)) unitInput.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                        unitInput.Key = unitInput.LocalGuid;
                        unitInput.InternalKey = unitInput.LocalGuid;
                        unitInput.RecordStatus = LocalRecordStatus.Original;
                        unitInput.SyncStatus = SyncStatus.LocalNew;
                        UnitRepository.AddInput(unitInput);
                    }
                }

                foreach (var picture in transit.Pictures)
                {
                    // Transit code, worksheet and location are written to every picture of the
                    // transit, whatever its status.
                    picture.Transit = transit.Transit.Code;
                    picture.Worksheet = saveWorksheet.No;
                    picture.ServiceLocationNoFixed = viewModel.LocationCode;

                    if (picture.RecordStatus == LocalRecordStatus.Updated)
                    {
                        if (picture.SyncStatus == SyncStatus.Synced) picture.SyncStatus = SyncStatus.LocalUpdated;
                        picture.Transit = transit.Transit.Code;
                        picture.RecordStatus = LocalRecordStatus.Original;
                        TransitPictureRepository.UpdateInput(picture);
                    }
                    else if (picture.RecordStatus == LocalRecordStatus.New)
                    {
                        picture.SyncStatus = SyncStatus.LocalNew;
                        picture.GuidReference = transit.Transit.LocalGuid;
                        // Key and InternalKey combine the transit code, the document type and the
                        // current tick count. For example, code "T1", type "PIC" and ticks 123
                        // give "T1PIC123".
                        picture.Key = picture.Transit + picture.Document_Type + DateTime.Now.Ticks;
                        picture.InternalKey = picture.Transit + picture.Document_Type + DateTime.Now.Ticks;
                        picture.RecordStatus = LocalRecordStatus.Original;
                        picture.SyncStatus = SyncStatus.LocalNew;
                        picture.Transit = transit.Transit.Code;
                        TransitPictureRepository.AddInput(picture);
                    }
                }

                if (transit.Marker != null)
                {
                    // A finished transit always marks its marker full, independent of the marker's
                    // own status; a stored marker is written again with its new state.
                    if (transit.Transit.Status == TransitStatus.Finished && transit.Marker.MarkerState != MarkerState.full)
                    {
                        transit.Marker.MarkerState = MarkerState.full;
                        if (transit.Marker.RecordStatus == LocalRecordStatus.Original) transit.Marker.RecordStatus = LocalRecordStatus.Updated;
                    }
                    // The marker always takes the transit's code and LocalGuid and gets its own
                    // LocalGuid if it has none, so it can be found by the transit and matched
                    // later by its own LocalGuid.
                    transit.Marker.TransitCode = transit.Transit.Code;
                    transit.Marker.GuidReference = transit.Transit.LocalGuid;
                    if (string.IsNullOrWhiteSpace(transit.Marker.LocalGuid)) transit.Marker.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");

                    if (transit.Marker.RecordStatus == LocalRecordStatus.Updated)
                    {
                        if (transit.Marker.SyncStatus == SyncStatus.Synced) transit.Marker.SyncStatus = SyncStatus.LocalUpdated;
                        transit.Marker.RecordStatus = LocalRecordStatus.Original;
                        Repositories.MarkerRepository.Update(transit.Marker);
                    }
                    else if (transit.Marker.RecordStatus == LocalRecordStatus.New)
                    {
                        transit.Marker.RecordStatus = LocalRecordStatus.Original;
                        transit.Marker.SyncStatus = SyncStatus.LocalNew;
                        Repositories.MarkerRepository.Add(transit.Marker);
                    }
                }
            }

            // Hour lines are saved even when the worksheet was neither New nor Updated. New hour
            // lines are linked to the worksheet's LocalGuid and take its Resource_No.
            foreach (FSWorksheetHourline hourLine in viewModel.HoursLines)
            {
                if (hourLine.RecordStatus == LocalRecordStatus.Updated)
                {
                    if (hourLine.SyncStatus == SyncStatus.Synced) hourLine.SyncStatus = SyncStatus.LocalUpdated;
                    hourLine.RecordStatus = LocalRecordStatus.Original;
                    WorksheetRepository.UpdateHourLine(hourLine);
                }
                else if (hourLine.RecordStatus == LocalRecordStatus.New)
                {
                    hourLine.SyncStatus = SyncStatus.LocalNew;
                    hourLine.GuidReference = saveWorksheet.LocalGuid;
                    hourLine.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                    hourLine.Key = hourLine.LocalGuid;
                    hourLine.InternalKey = hourLine.LocalGuid;
                    hourLine.Resource_No = saveWorksheet.Resource_No;
                    hourLine.RecordStatus = LocalRecordStatus.Original;
                    hourLine.SyncStatus = SyncStatus.LocalNew;
                    WorksheetRepository.AddHourLine(hourLine);
                }
            }

            foreach (FSWItemLine itemLine in viewModel.ItemLines)
            {
                // QuantitySpecified is set to true on every item line, whether or not the line is
                // then written.
                itemLine.QuantitySpecified = true;
                if (itemLine.RecordStatus == LocalRecordStatus.Updated)
                {
                    if (itemLine.SyncStatus == SyncStatus.Synced) itemLine.SyncStatus = SyncStatus.LocalUpdated;
                    itemLine.RecordStatus = LocalRecordStatus.Original;
                    WorksheetRepository.UpdateItemLine(itemLine);
                }
                else if (itemLine.RecordStatus == LocalRecordStatus.New)
                {
                    itemLine.SyncStatus = SyncStatus.LocalNew;
                    itemLine.GuidReference = saveWorksheet.LocalGuid;
                    itemLine.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                    itemLine.Key = itemLine.LocalGuid;
                    itemLine.InternalKey = itemLine.LocalGuid;
                    itemLine.RecordStatus = LocalRecordStatus.Original;
                    itemLine.SyncStatus = SyncStatus.LocalNew;
                    WorksheetRepository.AddItemLine(itemLine);
                }
                else if (itemLine.RecordStatus == LocalRecordStatus.NewGWA)
                {
                    // NewGWA lines are stored as LocalOnly and keep the NewGWA status instead of
                    // returning to Original.
                    itemLine.SyncStatus = SyncStatus.LocalOnly;
                    itemLine.GuidReference = saveWorksheet.LocalGuid;
                    itemLine.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                    itemLine.Key = itemLine.LocalGuid;
                    itemLine.InternalKey = itemLine.LocalGuid;
                    itemLine.RecordStatus = LocalRecordStatus.NewGWA;
                    itemLine.SyncStatus = SyncStatus.LocalOnly;
                    WorksheetRepository.AddItemLine(itemLine);
                }
            }
        }

        /// <summary>
        /// Builds a view model from the stored worksheet through the factory and archives it with
        /// the overload below.
        /// </summary>
        public static async Task<bool> WriteToFolder(FSWorksheet fsworksheet)
        {
            return await WriteToFolder(WorksheetViewModelFactory.Build(fsworksheet, false));
        }

        /// <summary>
        /// Archives a view model as worksheet.json plus copies of its pictures, in a folder named
        /// after today's date and the worksheet number. It then deletes archive folders older than
        /// 21 days and removes the worksheet from the repository. It returns false only for a null
        /// view model; file errors are not caught here.
        /// </summary>
        public static async Task<bool> WriteToFolder(WorksheetViewModel vm)
        {
            if (vm == null) { return false; }

            var rootPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/worksheets";
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }

            // The folder name is the date in yyyy-MM-dd form, two underscores, then the worksheet
            // No. Archiving the same worksheet twice on one day reuses the folder and overwrites
            // the JSON.
            string worksheetPath = Path.Combine(rootPath, DateTime.Now.ToString("yyyy-MM-dd") + "__" + vm.Worksheet.No);
            if (!Directory.Exists(worksheetPath))
            {
                Directory.CreateDirectory(worksheetPath);
            }

            string jsonPath = Path.Combine(worksheetPath, "worksheet.json");

            // Null values are left out, output is compact, dates use ISO 8601 and DecimalConverter
            // handles decimals. MissingMemberHandling only matters when reading, so it has no
            // effect on this serialize call.
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            settings.Formatting = Formatting.None;
            settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;

            IList<JsonConverter> converters = new List<JsonConverter>();
            converters.Add(new DecimalConverter());
            settings.Converters = converters;
            string json = JsonConvert.SerializeObject(vm, settings);

            File.WriteAllText(jsonPath, json);

            // Pictures are copied from the location's cache folder, overwriting earlier copies. A
            // picture whose file is missing is skipped without an error.
            foreach (var transit in vm.Transits)
            {
                foreach (var picture in transit.Pictures)
                {
                    string cache = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/" + vm.LocationCode;
                    if (File.Exists(Path.Combine(cache, picture.File)))
                    {
                        File.Copy(Path.Combine(cache, picture.File), Path.Combine(worksheetPath, picture.File), true);
                    }
                }
            }

            // Cleanup scans every archive folder, including the one just written. The path is
            // split at '/' to get the folder name, that name at '_' to get the date part, and the
            // date part at '-' to get year, month and day. A folder whose date is more than 21
            // days before now is deleted with its contents: one dated 22 days ago goes, one dated
            // 20 days ago stays.
            foreach (var item in Directory.EnumerateDirectories(rootPath))
            {
                var folderName = item.Split('/').Last();
                var dateName = folderName.Split('_').First().Split('-');
                // The && checks run left to right, so the date is built only when the name
                // contains both '-' and '_'.
                if (folderName.Contains("-") && folderName.Contains("_") && new DateTime(int.Parse(dateName[0]), int.Parse(dateName[1]), int.Parse(dateName[2]), 0, 0, 0) < DateTime.Now.AddDays(-21))
                {
                    Directory.Delete(item, true);

                    Console.WriteLine("Removed: " + item);
                }
            }

            // This runs only after the archive is written, so the worksheet leaves the repository
            // only once its copy is on disk.
            WorksheetRepository.Remove(vm.Worksheet, true);

            return true;
        }

        /// <summary>
        /// Reads back every worksheet.json under the archive root and creates the root if it is
        /// missing. Folders without the file, or with a blank file, are skipped. Each result
        /// records its folder in LocalWorksheetPath, and the list is sorted by worksheet No as
        /// strings in descending order.
        /// </summary>
        public static List<WorksheetViewModel> GetSendWorksheets()
        {
            var worksheets = new List<WorksheetViewModel>();

            var rootPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/worksheets";
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }

            foreach (var item in Directory.GetDirectories(rootPath))
            {
                string jsonPath = Path.Combine(item, "worksheet.json");

                if (File.Exists(jsonPath))
                {
                    string json = File.ReadAllText(jsonPath);

                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        // The passed instance only supplies the target type, so a new
                        // WorksheetViewModel is built with default settings, without the
                        // DecimalConverter used when writing.
                        var worksheet = JsonConvert.DeserializeAnonymousType(json, new WorksheetViewModel());
                        worksheet.LocalWorksheetPath = item;

                        worksheets.Add(worksheet);
                    }

                }
            }

            return worksheets.OrderByDescending(x => x.Worksheet.No).ToList();
        }

        public static WorksheetViewModel GetWorksheet(string path)
        {
            // Only the last non-empty segment of path is used, so any full path or bare folder
            // name resolves inside the archive root. For example, "a/b/folder/" gives "folder".
            // The method returns null when the file is missing or blank.
            var folder = path.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

            string rootpath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/worksheets";

            string jsonPath = Path.Combine(rootpath, folder, "worksheet.json");

            if (File.Exists(jsonPath))
            {
                string json = File.ReadAllText(jsonPath);

                if (!string.IsNullOrWhiteSpace(json))
                {
                    var worksheet = JsonConvert.DeserializeAnonymousType(json, new WorksheetViewModel());
                    worksheet.LocalWorksheetPath = Path.Combine(rootpath, folder);

                    return worksheet;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends one stored worksheet with its unsent transits and, on success, swaps local keys
        /// for server keys and archives the worksheet. Pictures are uploaded before the worksheet
        /// is posted. It returns false only when a picture upload fails or a non-copied picture
        /// cannot be found. A null worksheet, a failed send or a server error still end with true
        /// after status messages. uniqueServiceLocations may be replaced by the worksheet's service
        /// location.
        /// </summary>
        public static async Task<bool> SyncWorksheet(Action<string> showStatus, Albelio.Solrimex.Mobile.Models.FSWorksheet worksheetToSync, List<string> uniqueServiceLocations)
        {
            if (worksheetToSync != null)
            {
                // The single worksheet is wrapped in a list, so the loop body runs once.
                List<FSWorksheet> worksheets = new List<FSWorksheet>();
                worksheets.Add(worksheetToSync);

                foreach (FSWorksheet worksheet in worksheets)
                {
                    showStatus(AlbelioTranslations.AppResources.PrepareWorksheet);

                    // Preparing Worksheet
                    ApiFSWorkSheetFull worksheetFull = new ApiFSWorkSheetFull();
                    worksheetFull.AppVersion = ServiceSettings.Version;
                    worksheetFull.WorkSheet = MapperInstance.Instance.Mapper.Map<ApiFSWorksheet>(worksheet);
                    // Hour and item lines are loaded by the worksheet's LocalGuid, and all of them
                    // are sent, whatever their SyncStatus.
                    worksheetFull.HourLines = MapperInstance.Instance.Mapper.Map<List<ApiFSWHourline>>(WorksheetRepository.FindHoursByWorksheet(worksheet.LocalGuid));
                    worksheetFull.Products = MapperInstance.Instance.Mapper.Map<List<ApiFSWItemLines>>(WorksheetRepository.FindFSWItemsLinesByWorksheet(worksheet.LocalGuid));
                    worksheetFull.LanguageISO = worksheet.LanguageISO;

                    worksheetFull.TransitInputs = new List<ApiTransitInputFull>();
                    var transitInputs = TransitRepository.FindInputByWorksheet(worksheet.LocalGuid);

                    // The transit count covers every transit of the worksheet, but only the
                    // transits not yet Synced are added to TransitInputs below.
                    worksheetFull.WorkSheet.No_of_Transit_Lines = transitInputs.Count;
                    worksheetFull.WorkSheet.No_of_Transit_LinesSpecified = true;

                    foreach (TransitInput transit in transitInputs.FindAll(x => x.SyncStatus != SyncStatus.Synced))
                    {
                        ApiTransitInputFull transitFull = new ApiTransitInputFull();
                        transitFull.Transit = MapperInstance.Instance.Mapper.Map<ApiTransitInput>(transit);
                        // The transit code is trimmed and stripped of CRLF and LF line breaks
                        // before it is sent.
                        transitFull.Transit.Code = transitFull.Transit.Code.Trim().Replace("\r\n", "").Replace("\n", "");
                        // Units, pictures and the marker are loaded by the transit's LocalGuid,
                        // which SaveWorksheet stores on them as GuidReference.
                        var unitInputs = UnitRepository.FindInputByGuid(transit.LocalGuid);
                        transitFull.UnitsInputs = MapperInstance.Instance.Mapper.Map<List<ApiUnitInput>>(unitInputs);
                        var transitPictures = TransitPictureRepository.FindInputByGuid(transit.LocalGuid);
                        transitFull.Pictures = MapperInstance.Instance.Mapper.Map<List<ApiTransitPicture>>(transitPictures);
                        var marker = MarkerRepository.FindByGuid(transit.LocalGuid);
                        if (marker != null)
                        {
                            // A marker stored without a LocalGuid gets one and is saved before
                            // mapping, so the server's reply can be matched back to it.
                            if (string.IsNullOrWhiteSpace(marker.LocalGuid))
                            {
                                marker.LocalGuid = Guid.NewGuid().ToString().Replace("-", "");
                                MarkerRepository.Update(marker);
                            }
                            transitFull.Marker = MapperInstance.Instance.Mapper.Map<ApiMarker>(marker);
                        }
                        // A sensor is attached only when group and MAC are non-blank and the port
                        // is above zero; port 0, for example, leaves SenbaseSensor unset.
                        if (!string.IsNullOrWhiteSpace(transit.SenbasedGroup) && !string.IsNullOrWhiteSpace(transit.SenbasedMac) && transit.SenbasedPort > 0)
                        {
                            transitFull.SenbaseSensor = new ApiSenbaseSensor() { Group = transit.SenbasedGroup, Mac = transit.SenbasedMac, Port = transit.SenbasedPort };
                        }

                        worksheetFull.TransitInputs.Add(transitFull);
                    }


                    ApiFSWorkSheetFull updatedWorksheet = null;

                    // Every picture of every transit being sent must be uploaded before the
                    // worksheet is posted. The first picture that fails returns false, and the
                    // worksheet is not sent.
                    foreach (var transit in worksheetFull.TransitInputs)
                    {
                        foreach (var picture in transit.Pictures)
                        {
                            var folder = Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/" + transit.Transit.Location_code;
                            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                            var path = Path.Combine(folder, picture.File);
                            if (File.Exists(path) == false)
                            {
                                // A missing file is first downloaded from the server into the
                                // location's cache folder. The download result is not checked,
                                // because the file test below decides what happens.
                                var result = await DownloadService.GetNavFile("/ServiceLocaties/" + transit.Transit.Location_code + "/Sparingen/" + picture.File, folder, false);
                            }

                            // Try to find new serviceNo
                            if (!File.Exists(path))
                            {
                                // If the file is still missing, cache folders whose names start
                                // with "sl" in any case are searched in order, and the first one
                                // that holds the file wins. If none does, path holds the last
                                // candidate and the check below fails.
                                foreach (var item in Directory.GetDirectories(Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache"))
                                {
                                    var folderSL = item.Split('/').Last();
                                    if (folderSL.ToLower().StartsWith("sl"))
                                    {
                                        path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory + "/AlbelioCache/" + folderSL, picture.File);
                                        if (File.Exists(path)) break;
                                    }
                                }
                            }

                            if (File.Exists(path))
                            {
                                showStatus(AlbelioTranslations.AppResources.UploadImage);

                                DateTime start = DateTime.Now;

                                // A failed upload is logged with the file name and ends the whole
                                // sync with false.
                                bool done = await ApiClient.UploadFile(path, transit.Transit.Location_code);
                                if (done == false)
                                {
                                    ErrorService.Add("WorksheetHelper, SyncWorksheet", "Foto kan niet worden geupload. filename: " + picture.File);

                                    return false; // Break when image is not uploaded
                                }
                            }
                            else
                            {
                                // A copied picture with no local file is logged and skipped; any
                                // other missing picture stops the sync with false.
                                if (picture.IsCopied)
                                {
                                    ErrorService.Add("WorksheetHelper, SyncWorksheet", "Foto kopie lokaal niet gevonden. filename: " + (picture.File ?? "-") + " SL: " + transit.Transit.Location_code);
                                    // Continue
                                }
                                else
                                {
                                    ErrorService.Add("WorksheetHelper, SyncWorksheet", "Foto lokaal niet gevonden. filename: " + (picture.File ?? "-") + " SL: " + transit.Transit.Location_code);
                                    return false; // Break when image is not uploaded
                                }
                            }

                        }
                    }

                    showStatus(AlbelioTranslations.AppResources.SendWorksheet);

                    // Sending worksheet
                    if (worksheet.SyncStatus == SyncStatus.LocalNew)
                    {
                        updatedWorksheet = await WorksheetService.Add(worksheetFull);
                        if (updatedWorksheet != null)
                        {
                            // Remove LocalGuid worksheet
                            Albelio.Solrimex.Mobile.Repositories.WorksheetRepository.Remove(worksheet, false);

                            // Set new data
                            worksheet.Key = updatedWorksheet.WorkSheet.Key;
                            // The server Key is split at ';' and its second part becomes
                            // InternalKey; for example, "A;B" gives "B". The local row removed
                            // above is added again once its keys and number have changed.
                            var internalKey = updatedWorksheet.WorkSheet.Key.Split(';')[1];
                            worksheet.InternalKey = internalKey;
                            worksheet.No = updatedWorksheet.WorkSheet.No;

                            worksheet.RecordStatus = LocalRecordStatus.Original;
                            worksheet.SyncStatus = SyncStatus.Synced;
                            worksheet.Transmission_Status = updatedWorksheet.WorkSheet.Transmission_Status;
                            // A server-side Error puts the worksheet back to LocalNew with no No,
                            // so a later sync posts it again as new.
                            if (worksheet.Transmission_Status == Transmission_Status.Error)
                            {
                                worksheet.SyncStatus = SyncStatus.LocalNew;
                                worksheet.No = null;
                            }

                            // Insert new item
                            Albelio.Solrimex.Mobile.Repositories.WorksheetRepository.Add(worksheet);
                        }
                    }

                    // Processing worksheet
                    if (updatedWorksheet != null)
                    {
                        showStatus(AlbelioTranslations.AppResources.ProcessingWorksheet.Replace("{WorksheetNumber}", updatedWorksheet.WorkSheet.No));

                        // On success, child rows that the server marks Added get their server Key
                        // written to the local row found by LocalGuid. A transit's units, marker
                        // and pictures are handled only when the transit itself has a Key. The
                        // marker gets the server Id instead, and only when that Id is above zero
                        // and it has a LocalGuid. Errors while updating pictures are ignored.
                        if (updatedWorksheet.WorkSheet.Transmission_Status == Transmission_Status.Success)
                        {
                            // Update SyncStatus when done
                            foreach (var hour in updatedWorksheet.HourLines.FindAll(x => x.SyncStatus == SyncStatus.Added))
                            {
                                if (!string.IsNullOrEmpty(hour.Key)) { DBSyncUpdate.UpdateKeyByLocalGuid<FSWorksheetHourline>(hour.Key, hour.LocalGuid); }
                            }
                            foreach (var item in updatedWorksheet.Products.FindAll(x => x.SyncStatus == SyncStatus.Added))
                            {
                                if (!string.IsNullOrEmpty(item.Key)) { DBSyncUpdate.UpdateKeyByLocalGuid<FSWItemLine>(item.Key, item.LocalGuid); }
                            }
                            foreach (var transit in updatedWorksheet.TransitInputs.FindAll(x => x.Transit.SyncStatus == SyncStatus.Added))
                            {
                                if (!string.IsNullOrEmpty(transit.Transit.Key))
                                {
                                    DBSyncUpdate.UpdateKeyByLocalGuid<TransitInput>(transit.Transit.Key, transit.Transit.LocalGuid);
                                    foreach (var item in transit.UnitsInputs.FindAll(x => x.SyncStatus == SyncStatus.Added))
                                    {
                                        if (!string.IsNullOrEmpty(item.Key)) { DBSyncUpdate.UpdateKeyByLocalGuid<UnitInput>(item.Key, item.LocalGuid); }
                                    }
                                    if (transit.Marker != null && transit.Marker.SyncStatus == SyncStatus.Added)
                                    {
                                        var existingMarker = transit.Marker;
                                        if (existingMarker.Id > 0 && !string.IsNullOrWhiteSpace(existingMarker.LocalGuid)) { DBSyncUpdate.UpdateIdByLocalGuid<Marker>(existingMarker.Id, existingMarker.LocalGuid); }
                                    }
                                    foreach (var picture in transit.Pictures.FindAll(x => x.SyncStatus == SyncStatus.Added))
                                    {
                                        // Update only when key is set
                                        if (!string.IsNullOrEmpty(picture.Key))
                                        {
                                            try
                                            {
                                                DBSyncUpdate.UpdateKeyByLocalGuid<TransitPicture>(picture.Key, picture.LocalGuid);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }

                            // Find serviceLocation and set
                            try
                            {
                                // If a matching service order has a location, the caller's list is
                                // cleared so that it holds only that location. If no order
                                // matches, the null access throws and the catch leaves the list
                                // unchanged.
                                var serviceOrder = ServiceOrderRepository.All().Find(x => x.No == updatedWorksheet.WorkSheet.Service_Order_No);
                                if (!string.IsNullOrWhiteSpace(serviceOrder.Service_Location_No))
                                {
                                    uniqueServiceLocations.Clear();
                                    uniqueServiceLocations.Add(serviceOrder.Service_Location_No);
                                }
                            }
                            catch
                            {
                            }

                            // Archiving also removes the worksheet from the repository; the bool
                            // it returns is not checked.
                            await WriteToFolder(worksheet);
                        }
                        else
                        {
                            // A result other than Success is shown and logged with the work order
                            // and status, then the method waits five seconds.
                            showStatus(AlbelioTranslations.AppResources.ProblemWhileSending + $" ({worksheet.Work_Order_No} {worksheet.Transmission_Status})");
                            ErrorService.Add("WorksheetHelper, SyncWorksheet", $"Probleem met verwerken van de werkstaat op de server ({worksheet.Work_Order_No} {worksheet.Transmission_Status})");

                            await Task.Delay(5000);
                            worksheetToSync = null;
                        }
                    }
                    else
                    {
                        // Reached when the server returned nothing or the worksheet was not
                        // LocalNew; the message stays on screen for three seconds.
                        ErrorService.Add("WorksheetHelper, SyncWorksheet", "Werkstaat niet goed verstuurd door de app of goed ontvangen door de server.");
                        showStatus(AlbelioTranslations.AppResources.ProblemWhileSending); // "Probleem tijdens het versturen"

                        await Task.Delay(3000);
                        worksheetToSync = null;
                    }
                }
                // Every path that reaches this point ends with a three-second waiting status and
                // then returns true.
                showStatus(AlbelioTranslations.AppResources.WaitingForProcessing); // "Wachten op verwerking";
                await Task.Delay(3000);
                worksheetToSync = null;
            }

            return true;
        }
    }
}
