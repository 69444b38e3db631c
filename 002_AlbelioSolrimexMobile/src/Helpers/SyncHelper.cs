/*
 * Pulls reference and work data from the server services into local tables, reporting progress as
 * text through a caller-supplied callback. Most methods fetch a list, map each API object to a
 * local model with the shared mapper, and hand it to DBModelMerger. TruncateAndAdd replaces the
 * rows keyed on "Key" or "Id", optionally only those matching a where clause; Merge does not
 * truncate. Files go to AlbelioCache under the app data directory: solution images, price book
 * wizard ".sqlite" packages and plan images. CleanUp prunes order folders and wizard packages no
 * longer referenced. ResetSQLiteFiles deletes the cached ".sqlite" files, and SyncWizards
 * downloads any package whose file is missing.
 */
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Api;
using Albelio.Solrimex.Mobile.DB;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Repositories;
using Albelio.Solrimex.Mobile.Services;
using Albelio.Solrimex.MobileMaui;
using AlbelioTranslations;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Albelio.Solrimex.Mobile.Helpers
{
    /// <summary>
    /// Stateless set of static sync steps; all shared state lives in the database, the
    /// repositories, the version records kept by VersionHelper and the cache folder.
    /// </summary>
    public class SyncHelper
    {
        /// <summary>
        /// Replaces the transit definitions for one location, together with rows that have no
        /// location code, then handles pictures, units and last inspection lines batch by batch.
        /// Only the pictures and units of transits in the current batch are replaced, because each
        /// batch builds its own where clause from its own transit codes.
        /// </summary>
        public static void SyncListOfTransitDefFull(List<ApiTransitDefFull> transitsFull, Action<string> showStatus, string location)
        {
            showStatus(AppResources.ProcessLocation.Replace("{Location}", location));
            // Update (merge) the target database
            DBModelMerger<TransitDef>.TruncateAndAdd(transitsFull.Select(x => MapperInstance.Instance.Mapper.Map<TransitDef>(x.Transit)).ToList(), "Key", "Location_Code = '" + location?.Replace("'", "''") + "' OR Location_Code IS NULL OR Location_Code = ''");
            // Declared outside the batch loop, so it gathers distinct last service order numbers
            // across all batches.
            List<string> orderNos = new List<string>();
            int batchSize = 900;
            // Batches hold at most 900 entries, so one where clause has at most 900 OR terms. For
            // 2000 entries, i is 0, 900 and 1800, giving ranges 900, 900 and 200. With 900 or
            // fewer entries the first branch takes the whole list in one pass.
            for (var i = 0; i < transitsFull.Count; i += batchSize)
            {
                var range = batchSize;
                if (transitsFull.Count <= batchSize)
                {
                    range = transitsFull.Count;
                }
                else if (i + batchSize > transitsFull.Count)
                {
                    range = transitsFull.Count - i;
                }
                // GetRange needs i + range to stay within Count, which the range adjustment above
                // ensures.
                var currentBatch = transitsFull.GetRange(i, range);

                List<string> transitCodes = new List<string>();
                List<TransitPicture> transitPictures = new List<TransitPicture>();
                List<UnitDef> units = new List<UnitDef>();
                foreach (var transitFull in currentBatch)
                {
                    // Each entry must have a non-null Transit, UnitsDefs and Pictures; the Select
                    // calls below enumerate the last two directly.
                    if (!orderNos.Contains(transitFull.Transit.Last_Service_Order_No))
                        orderNos.Add(transitFull.Transit.Last_Service_Order_No);
                    units.AddRange(transitFull.UnitsDefs.Select(x => MapperInstance.Instance.Mapper.Map<UnitDef>(x)).ToList());
                    // Codes are upper-cased and trimmed and kept once per batch, so "ab " and "AB"
                    // yield a single term "AB" in the where clause.
                    if (!transitCodes.Contains(transitFull.Transit.Code.ToUpper().Trim()))
                        transitCodes.Add(transitFull.Transit.Code.ToUpper().Trim());

                    transitPictures.AddRange(transitFull.Pictures.Select(x => MapperInstance.Instance.Mapper.Map<TransitPicture>(x)).ToList());

                    //Save last inspection for archive and send to workorderlist screen
                    if (transitFull.LastInspectionLine != null)
                    {
                        // Merged one line at a time with Merge rather than TruncateAndAdd, so
                        // inspection lines already stored for other transits stay in place.
                        DBModelMerger<InspectionLine>.Merge(new List<InspectionLine>() { MapperInstance.Instance.Mapper.Map<InspectionLine>(transitFull.LastInspectionLine) }, "Key");
                    }
                }
                showStatus(AppResources.ProcessLocationWithPictures.Replace("{Location}", location));
                if (transitCodes.Count > 0)
                {
                    // Builds a clause such as "(Transit LIKE 'A1' OR Transit LIKE 'B2') AND Key
                    // LIKE '%;%'". Quotes in codes are doubled to keep the literal intact, and no
                    // wildcard is added, so each term matches the whole code.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("(");
                    var index = 0;
                    foreach (string key in transitCodes)
                    {
                        if (index > 0)
                            sb.Append(" OR ");
                        sb.Append("Transit LIKE '");
                        sb.Append(key.Replace("'", "''"));
                        sb.Append("'");
                        index++;
                    }
                    sb.Append(") AND ");
                    sb.Append("Key LIKE '%;%'"); // is nooit null dus checken op een ;
                    DBModelMerger<TransitPicture>.TruncateAndAdd(transitPictures, "Key", sb.ToString());

                    // Reuses the picture clause for units by renaming the column. The codes were
                    // upper-cased, so the case-sensitive Replace can't match the mixed-case
                    // "Transit" inside a quoted code value; only the column names change.
                    string unitQuery = sb.ToString().Replace("Transit", "Transit_Code");
                    DBModelMerger<UnitDef>.TruncateAndAdd(units, "Key", unitQuery);
                }
            }
        }

        /// <summary>
        /// The only sync step whose status callback may be null; each status call is guarded.
        /// </summary>
        public static async Task SyncOptions(Action<string>? showStatus)
        {
            if (showStatus != null)
                showStatus(AppResources.SyncOptions);
            var optionsList = await OptionsService.All();
            if (showStatus != null)
                showStatus(AppResources.ProcessOptions);
            DBModelMerger<Option>.TruncateAndAdd(optionsList.Select(x => MapperInstance.Instance.Mapper.Map<Option>(x)).ToList(), "Key");
            // Clear is called only after the table has been replaced, so whatever the repository
            // loads next comes from the new option rows.
            OptionRepository.Instance.Clear();
            var markerColors = OptionRepository.Instance.MarkerColors;
            var markerNew = markerColors.Find(x => x.Code.Equals("NEW"));
        }

        /// <summary>
        /// Replaces all text values with the server's full list, then clears the text value
        /// repository.
        /// </summary>
        public static async Task SyncText(Action<string> showStatus)
        {
            showStatus(AppResources.SyncText);
            var textValue = await TextValuesService.All();
            showStatus(AppResources.ProcessText);
            DBModelMerger<TextValue>.TruncateAndAdd(textValue.Select(x => MapperInstance.Instance.Mapper.Map<TextValue>(x)).ToList(), "Key");
            TextValueRepository.Instance.Clear();
            var textValueCount = TextValueRepository.Instance.TextValues.Count();
        }

        /// <summary>
        /// Full replacement of the product table; no repository is cleared here.
        /// </summary>
        public static async Task SyncProducts(Action<string> showStatus)
        {
            showStatus(AppResources.SyncProducts);
            var productList = await ProductService.All();
            showStatus(AppResources.ProcessProducts);
            DBModelMerger<Product>.TruncateAndAdd(productList.Select(x => MapperInstance.Instance.Mapper.Map<Product>(x)).ToList(), "Key");
        }

        /// <summary>
        /// Replaces the field-service hour rows and clears the static HoursRepository afterwards.
        /// </summary>
        public static async Task SyncFieldservice(Action<string> showStatus)
        {
            showStatus(AppResources.SyncFieldService);
            var fieldserviceList = await BuitendienstUrenService.All();
            showStatus(AppResources.ProcessFieldService);
            DBModelMerger<UrenBuitendienst>.TruncateAndAdd(fieldserviceList.Select(x => MapperInstance.Instance.Mapper.Map<UrenBuitendienst>(x)).ToList(), "Key");
            HoursRepository.Clear();
        }

        /// <summary>
        /// Replaces every inspection category with the server list, then clears the category
        /// repository.
        /// </summary>
        public static async Task SyncInspectionCategories(Action<string> showStatus)
        {
            showStatus(AppResources.SyncFieldService);
            var inspectionCategoriesList = await InspectionCategoriesService.All();
            showStatus(AppResources.ProcessInspectionCategories);
            DBModelMerger<InspectionCategory>.TruncateAndAdd(inspectionCategoriesList.Select(x => MapperInstance.Instance.Mapper.Map<InspectionCategory>(x)).ToList(), "Key");
            InspectionCategoryRepository.Instance.Clear();
        }

        /// <summary>
        /// Downloads solutions only when VersionHelper reports a newer version under the key
        /// "solutions". Both Full and Partial download types lead to the same complete replacement
        /// of solutions, descriptions and text values.
        /// </summary>
        public static async Task SyncSolutions(Action<string> showStatus)
        {
            showStatus(AppResources.SyncSolutions);
            DateTime lastSolutionDate = await Services.SolutionService.LastModified();
            // Proceeds only when the server date is after 2019 or is DateTime.MinValue. A date in
            // 2018, for example, skips the whole step, including the repository clear at the end.
            if (lastSolutionDate.Year > 2019 || lastSolutionDate == DateTime.MinValue)
            {
                // The date just read from the server is compared with the version stored under
                // "solutions" to pick the download type.
                VersionToDownload versionToDownlaod = VersionHelper.ShouldDownload("solutions", lastSolutionDate);
                if (versionToDownlaod.DownloadType == DownloadType.Full || versionToDownlaod.DownloadType == DownloadType.Partial)
                {
                    List<ApiSolution> solutions = await Services.SolutionService.AllSolutions();
                    showStatus(AppResources.ProcessSolutions);
                    DBModelMerger<Solution>.TruncateAndAdd(solutions.Select(x => MapperInstance.Instance.Mapper.Map<Solution>(x)).ToList(), "Key");
                    DBModelMerger<SolutionDescription>.TruncateAndAdd((await Services.SolutionService.AllDescriptions()).Select(x => MapperInstance.Instance.Mapper.Map<SolutionDescription>(x)).ToList(), "Key");
                    DBModelMerger<SolutionTextValue>.TruncateAndAdd((await Services.SolutionService.AllTextValues()).Select(x => MapperInstance.Instance.Mapper.Map<SolutionTextValue>(x)).ToList(), "Key");

                    showStatus("Verwerken solution afbeeldingen");
                    string cacheFolder = Path.Combine(FileSystem.AppDataDirectory, "AlbelioCache/solutions/");
                    // An image is fetched only when the solution names one and that file is not
                    // yet in the cache folder. A public URL is preferred; otherwise the file is
                    // taken from the "/Solutions/" path by name.
                    foreach (ApiSolution solution in solutions.AsParallel())
                    {
                        if (!string.IsNullOrWhiteSpace(solution.image_name) && !System.IO.File.Exists(Path.Combine(cacheFolder, solution.image_name)))
                        {
                            if (!string.IsNullOrWhiteSpace(solution.ImageUrl))
                            {
                                await DownloadService.GetPublicFile(solution.ImageUrl, solution.image_name ?? "", cacheFolder);
                            }
                            else
                            {
                                await DownloadService.GetNavFile("/Solutions/" + solution.image_name, Path.Combine(FileSystem.AppDataDirectory, "AlbelioCache/solutions"), false);
                            }
                        }
                    }
                    // Recorded only after every image call has returned, so an exception earlier
                    // leaves the old version stored and the next sync tries again.
                    VersionHelper.UpdateDownload("solutions", lastSolutionDate);
                }
                // Runs whether or not anything was downloaded, as long as the date check above
                // passed.
                showStatus(AppResources.SyncSolutions);
                SolutionRepository.Clear();
            }
        }

        /// <summary>
        /// Removes cached service order folders, service location folders and wizard packages that
        /// the latest sync no longer references. The two "before sync" lists are extended in place
        /// with folder names found on disk. A null wizard date list only skips the wizard check;
        /// the other four lists must be non-null or nothing happens.
        /// </summary>
        public static async Task CleanUp(Action<string> showStatus, List<ApiServiceOrderFull> serviceOrders, List<string> soOrdersBeforeSync, List<ApiWizardDate> wizardDates, List<string> serviceLocations, List<string> slOrdersBeforeSync)
        {
            // Directory.GetDirectories and GetFiles below throw if AlbelioCache does not exist, so
            // this needs an existing cache folder.
            if (soOrdersBeforeSync != null && serviceOrders != null && serviceLocations != null && slOrdersBeforeSync != null)
            {
                showStatus(AppResources.CleanUp);
                //WIZARD
                string albelioCachePath = FileSystem.AppDataDirectory + "/AlbelioCache";
                var dirInCache = Directory.GetDirectories(albelioCachePath);
                foreach (var dir in dirInCache)
                {
                    // Takes the part after the last '/' as the folder name; names starting with
                    // "SO" or "SL" are added to the matching list unless already present.
                    var dirName = dir.Split('/', StringSplitOptions.None).Last();
                    if (dirName.StartsWith("SO"))
                    {
                        if (!soOrdersBeforeSync.Contains(dirName))
                            soOrdersBeforeSync.Add(dirName);
                    }
                    if (dirName.StartsWith("SL"))
                    {
                        if (!slOrdersBeforeSync.Contains(dirName))
                            slOrdersBeforeSync.Add(dirName);
                    }
                }

                // Wizard packages are files named "<pricebook>_<yyyyMMdd>.sqlite" at the top of
                // the cache folder, the same form SyncWizards builds.
                if (wizardDates != null && wizardDates.Count > 0)
                {
                    var files = Directory.GetFiles(albelioCachePath);
                    foreach (var file in files)
                    {
                        if (file.EndsWith(".sqlite"))
                        {
                            try
                            {
                                //We have found a Wizard, lets check the date codes
                                var fileSys = file.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                // Takes the text before the first dot, so
                                // "mainbook_yyyyMMdd.sqlite" gives "mainbook_yyyyMMdd".
                                var fileName = fileSys.Last().Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).First();

                                if (fileName.Contains("_"))
                                {
                                    var fileNameParts = fileName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                                    var tempStr = fileNameParts.Last();
                                    // The price book name is everything before the last
                                    // underscore, so names that contain underscores stay whole.
                                    string priceBookName = fileName.Substring(0, fileName.LastIndexOf("_"));
                                    // The date part must be longer than 7 characters, and price
                                    // books whose name contains "opname" in any case are never
                                    // removed.
                                    if (!string.IsNullOrWhiteSpace(tempStr) && tempStr.Length > 7 && !priceBookName.ToLower().Contains("opname"))
                                    {
                                        // Reads year, month and day from the first eight
                                        // characters; a non-numeric or impossible date throws and
                                        // is swallowed by the surrounding catch, keeping the file.
                                        DateTime pbDate = new DateTime(int.Parse(tempStr.Substring(0, 4)), int.Parse(tempStr.Substring(4, 2)), int.Parse(tempStr.Substring(6, 2)));

                                        // Matches the way SyncWizards names packages: the code
                                        // lower-cased with spaces removed, plus the same calendar
                                        // date.
                                        var currentWizard = wizardDates.Find(x => x.PriceBookCode.ToLower().Replace(" ", "").Equals(priceBookName.ToLower()) && x.PriceBookDate.Date == pbDate.Date);
                                        if (currentWizard == null)
                                        {
                                            //remove so it is not in the cache anymore. Therefore it probably is outdated and we want the refresh it
                                            //We can't find the wizard, therefore we delete it
                                            List<string> filesToDelete = files.ToList().FindAll(x => x.Contains(fileName) && x.Contains("sqlite"));
                                            // Deletes every listed file whose path contains the
                                            // file name and "sqlite", so related files with the
                                            // same prefix go too; each delete failure is ignored.
                                            foreach (string fileToDelete in filesToDelete)
                                            {
                                                try
                                                {
                                                    File.Delete(fileToDelete);
                                                }
                                                catch { }
                                            }
                                            continue;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //silent fail on wizards
                            }
                        }
                    }

                }

                //He has books to be deleted
                foreach (var so in soOrdersBeforeSync)
                {
                    // Service order folders with no matching order number in this sync are deleted
                    // recursively, whatever their age.
                    var currentSoInCacheInApi = serviceOrders.Find(x => x.ServiceOrder.No.Equals(so));
                    //Is the current service order not in the latest so login
                    if (currentSoInCacheInApi == null)
                    {
                        var pathToDelete = FileSystem.AppDataDirectory + "/AlbelioCache/" + so;
                        if (Directory.Exists(pathToDelete))
                            Directory.Delete(pathToDelete, true);
                    }
                }

                // AddRange changes the caller's list before the Distinct reassignment, so the
                // caller also sees the locations from inspection lines and surveys.
                serviceLocations.AddRange(InspectionLineRepository.All().Select(x => x.SL));
                serviceLocations.AddRange(SurveyRepository.All().Select(x => x.Location_code));
                // Reassignment yields a new list local to this method; the caller's list keeps any
                // duplicates.
                serviceLocations = serviceLocations.Distinct().ToList();

                // With no known service locations at all, no service location folder is deleted.
                if (slOrdersBeforeSync.Count > 0 && serviceLocations.Count > 0)
                {
                    //Service Locations
                    //We can delete a folder if this is not required anymore AND it is older then 1 week.
                    foreach (var sl in slOrdersBeforeSync)
                    {
                        //Do we still have a order for this SL?
                        var currentSlInCacheInCurrentServiceLogin = serviceLocations.Find(x => x.Equals(sl));
                        //Is the current service order not in the latest so login
                        if (currentSlInCacheInCurrentServiceLogin == null)
                        {
                            var pathToDelete = FileSystem.AppDataDirectory + "/AlbelioCache/" + sl;
                            if (Directory.Exists(pathToDelete))
                            {
                                var pathToDeleteInfo = new DirectoryInfo(pathToDelete);
                                // Only folders last written more than seven days ago are removed;
                                // newer unreferenced folders stay until a later run.
                                if (pathToDeleteInfo.LastWriteTime < DateTime.Now.AddDays(-7))
                                {
                                    Directory.Delete(pathToDelete, true);
                                }
                            }
                        }
                    }
                }
                // Runs last, after the folder and wizard pruning above.
                CleanUpHelper.CleanUp();
            }
        }

        /// <summary>
        /// Merges the service orders and their transit indications and logbook extra fields, and
        /// appends the distinct non-blank service location numbers to the caller's list. Nothing
        /// happens when the order list is null.
        /// </summary>
        public static async Task SyncServiceOrders(Action<string> showStatus, List<ApiServiceOrderFull> serviceOrders, List<string> uniqueServiceLocations)
        {
            if (serviceOrders != null)
            {
                showStatus(AppResources.ProcessServiceOrders);
                // Merge with true returns a list of merged orders, searched by number in the loop.
                var servOrderList = DBModelMerger<ServiceOrder>.Merge(serviceOrders.Select(x => MapperInstance.Instance.Mapper.Map<ServiceOrder>(x.ServiceOrder)).ToList(), "Key", true);
                // Distinct applies only to this call's numbers; values already in the caller's
                // list can appear twice.
                uniqueServiceLocations.AddRange(serviceOrders.FindAll(x => !string.IsNullOrWhiteSpace(x.ServiceOrder.Service_Location_No)).Select(x => x.ServiceOrder.Service_Location_No).Distinct().ToList());
                foreach (ApiServiceOrderFull so in serviceOrders)
                {
                    showStatus(AppResources.ProcessServiceOrdersWithNumber.Replace("{Number}", so.ServiceOrder.No));
                    var currentServiceOrder = servOrderList.Find(x => x.No == so.ServiceOrder.No);
                    // Merged per order without truncation, so indications of orders not in this
                    // sync stay stored.
                    DBModelMerger<TransitIndication>.Merge(MapperInstance.Instance.Mapper.Map<List<TransitIndication>>(so.TransitIndications).ToList(), "Key");
                    DBModelMerger<ExtraFieldsLogbook>.Merge(MapperInstance.Instance.Mapper.Map<List<ExtraFieldsLogbook>>(so.ExtraFieldsLogbook).ToList(), "Key");
                }
            }
        }

        /// <summary>
        /// Per price book, ensures the wizard package file is present and up to date, then replaces
        /// that price book's budget lines and unit prices when the version check calls for it.
        /// </summary>
        public static async Task SyncWizards(Action<string> showStatus, List<ApiWizardDate> wizardDates)
        {
            showStatus(AppResources.SyncWizard);
            var cacheFolder = Path.Combine(FileSystem.AppDataDirectory, "AlbelioCache/");
            foreach (var wizardDate in wizardDates)
            {
                // Code "Main Book" gives "mainbook_yyyyMMdd", the name CleanUp parses back.
                var packageName = wizardDate.PriceBookCode.ToLower().Replace(" ", "") + "_" + wizardDate.PriceBookDate.ToString("yyyyMMdd");
                var wizardUrl = App.CustomerSettings.ServerApiAddress + "/Content/sqlite/" + packageName + ".sqlite.zip";
                // The last URL segment without ".zip" is the expected local file name,
                // "mainbook_yyyyMMdd.sqlite".
                var wizardFileName = wizardUrl.Split('/', StringSplitOptions.None).Last().Replace(".zip", "");

                var wizardFullPath = Path.Combine(cacheFolder, wizardFileName);

                // The version key joins the code with the default DateTime string, so its form
                // follows the current culture.
                var shouldDownload = VersionHelper.ShouldDownload(wizardDate.PriceBookCode + wizardDate.PriceBookDate.ToString(), wizardDate.LastModified);
                // A missing file forces a download even when the version check says Skip, which
                // restores packages removed by CleanUp or ResetSQLiteFiles.
                if (shouldDownload.DownloadType == DownloadType.Full || shouldDownload.DownloadType == DownloadType.Partial || !File.Exists(wizardFullPath))
                {
                    showStatus(AppResources.SyncFullWizard.Replace("{PriceBookCode}", wizardDate.PriceBookCode));
                    await DownloadService.GetWizardZip(App.CustomerSettings.ServerApiAddress + "/Content/sqlite/" + packageName + ".sqlite.zip");
                }
                // Stored on every pass, whether or not a download happened.
                VersionHelper.UpdateDownload(wizardDate.PriceBookCode + wizardDate.PriceBookDate.ToString(), wizardDate.LastModified);

                //WIZARD CONTENT/PRODUCTEN


                if (shouldDownload.DownloadType != DownloadType.Skip)
                {
                    // Product lines are fetched only when the version check did not return Skip; a
                    // package re-fetched only because its file was missing does not refresh these
                    // lines.
                    showStatus(AppResources.SyncProductsOfPriceBook.Replace("{PriceBookCode}", wizardDate.PriceBookCode));
                    var ibLines = await InternalBudgetLinesService.ByPricebook(wizardDate.PriceBookCode, wizardDate.PriceBookDate.ToString("yyyy-MM-dd"));
                    if (ibLines != null)
                    {
                        showStatus(AppResources.ProcessProductsOfPriceBook.Replace("{PriceBookCode}", wizardDate.PriceBookCode));
                        // Only rows with this price book code and index date are replaced; other
                        // price books stay untouched.
                        DBModelMerger<InternalBudgetLine>.TruncateAndAdd(ibLines.Select(x => MapperInstance.Instance.Mapper.Map<InternalBudgetLine>(x)).ToList(), "Key", string.Format("Price_Book_Code = '{0}' AND date(Index_Date) = date('{1}')", wizardDate.PriceBookCode?.Replace("'", "''"), wizardDate.PriceBookDate.ToString("yyyy-MM-dd")));
                    }

                    showStatus(AppResources.SyncPriceBookWithCode.Replace("{PriceBookCode}", wizardDate.PriceBookCode));
                    var unitPriceBookLines = await UnitPricebookService.FindByPricebook(wizardDate.PriceBookCode, wizardDate.PriceBookDate.ToString("yyyy-MM-dd"));
                    if (unitPriceBookLines != null)
                    {
                        showStatus(AppResources.ProcessPriceBookWithCode.Replace("{PriceBookCode}", wizardDate.PriceBookCode));
                        DBModelMerger<UnitPricebook>.TruncateAndAdd(unitPriceBookLines.Select(x => MapperInstance.Instance.Mapper.Map<UnitPricebook>(x)).ToList(), "Key", string.Format("Price_Book_Code = '{0}' AND date(Index_Date) = date('{1}')", wizardDate.PriceBookCode?.Replace("'", "''"), wizardDate.PriceBookDate.ToString("yyyy-MM-dd")));
                    }
                }
            }
        }

        /// <summary>
        /// Stores the component tree, plans and markers of one service location and downloads its
        /// image plans. Nothing is done when the location has no component list.
        /// </summary>
        public static async Task SyncLocationComponents(Action<string> showStatus, ApiServiceLocationFull serviceLocationFull)
        {
            showStatus(AppResources.SyncMarkers);
            if (serviceLocationFull.LocationComponents != null)
            {
                await DownloadService.GetContentFile("/Content/Templates/plan.html", "planviewer.html");
                List<ApiLocationComponent> components = new List<ApiLocationComponent>();
                List<ApiMarker> markers = new List<ApiMarker>();
                // Flattens the tree into components and the markers of all their plans.
                AddChildsToGlobalList(serviceLocationFull.LocationComponents, components, markers);

                // Replaces only the rows for this service location number, keyed on "Id".
                DBModelMerger<LocationComponent>.TruncateAndAdd(MapperInstance.Instance.Mapper.Map<List<LocationComponent>>(components), "Id", "ServiceLocationNumber = '" + serviceLocationFull.ServiceLocation.No?.Replace("'", "''") + "'");

                List<ApiPlan> plans = new List<ApiPlan>();
                components.ForEach(x => plans.AddRange(x.Plans));
                DBModelMerger<Plan>.TruncateAndAdd(MapperInstance.Instance.Mapper.Map<List<Plan>>(plans), "Id", "ServiceLocationNumber = '" + serviceLocationFull.ServiceLocation.No?.Replace("'", "''") + "'");

                if (plans.Count > 0)
                {
                    // Local markers on these plans with a sync state above zero hold local edits
                    // and must survive the replacement.
                    var localMarkersToKeep = MarkerRepository.FindByPlansAndSyncStateGeaterThan0(string.Join(',', plans.Select(x => x.Id)));

                    //ONLY SYNC MARKERS WHICH NEW, have Sequence is unknown, no sequence can be better then an CascadeIssue because users edit it partly.
                    markers.RemoveAll(x => localMarkersToKeep.Find(l => l.Id == x.Id) != null);
                    // Incoming copies of kept markers were removed above, and the delete clause
                    // touches only rows with a positive Id and SyncStatus 0, so local markers are
                    // neither overwritten nor deleted.
                    DBModelMerger<Marker>.TruncateAndAdd(MapperInstance.Instance.Mapper.Map<List<Marker>>(markers), "Id", "Plan_Id IN (" + string.Join(',', plans.Select(x => x.Id)) + ") AND Id > 0 AND SyncStatus = 0");


                    //Download Plans
                    foreach (var plan in plans)
                    {
                        // Plan images go to "<location>/plans" in the cache, created on first use.
                        var plansFolder = FileSystem.AppDataDirectory + "/AlbelioCache/" + serviceLocationFull.ServiceLocation.No + "/plans";
                        if (!Directory.Exists(plansFolder))
                            Directory.CreateDirectory(plansFolder);

                        //Only download plans that are images.
                        if (plan.Path.ToLower().Contains(".jpg"))
                        {
                            // Only paths containing ".jpg" in any case are fetched, through the
                            // resize call.
                            await DownloadService.ResizeNavFile(plan.Id, "/ServiceLocaties/" + serviceLocationFull.ServiceLocation.No + "/Tekeningen/" + plan.Path, plansFolder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk that adds each component before its subcomponents and collects the
        /// markers of every plan. Plans and SubComponents must be non-null; recursion stops at an
        /// empty subcomponent list.
        /// </summary>
        public static void AddChildsToGlobalList(List<ApiLocationComponent> components, List<ApiLocationComponent> allList, List<ApiMarker> allMarkers)
        {
            foreach (var component in components)
            {
                allList.Add(component);
                foreach (var plan in component.Plans)
                {
                    allMarkers.AddRange(plan.Markers);
                }
                AddChildsToGlobalList(component.SubComponents, allList, allMarkers);
            }
        }

        /// <summary>
        /// Deletes an existing file and folder within the cache folder.
        /// </summary>
        /// <param name="showStatus">Reports progress.</param>
        /// <param name="SyncLargeData">Called with true when the cache is reset.</param>
        public static async Task ResetSQLiteFiles(Action<string> showStatus, Action<bool> SyncLargeData)
        {
            // Acts only when VersionHelper reports that the re-index version from ServiceSettings
            // calls for it.
            int reindexAfterVersion = ServiceSettings.ReIndexVersion;
            if (VersionHelper.ReIndexAfterUpdateVersion(reindexAfterVersion))
            {
                showStatus(AppResources.InitUpdate.Replace("{Version}", reindexAfterVersion.ToString()));
                await Task.Delay(1000);
                // The callback runs before any file is deleted.
                SyncLargeData(true);

                var cachePath = FileSystem.AppDataDirectory + "/AlbelioCache/";

                // Only top-level files whose path contains "sqlite" are deleted; subfolders
                // remain, and SyncWizards downloads the missing packages again.
                foreach (var file in Directory.GetFiles(cachePath))
                {
                    if (file.Contains("sqlite"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
