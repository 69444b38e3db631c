// Stand-in for the app's REST server: the in-memory store behind it. It holds the seed (users, reference
// data, locations, service and work orders, price books) and everything the app sends (worksheets, surveys,
// inspection lines, declarations, resource orders, PoC changes, errors, uploaded files, service orders set
// inactive), and answers from both. Every member that reads or changes state takes the lock Sync; a test that
// reads the lists while the server runs should do the same.
using System.Text.Json;
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.ApiStandIn
{
    /// <summary>A login: the token the app sends as "Authorization: Basic {Token}".</summary>
    public sealed class Session
    {
        public string Token { get; init; }
        public SeedUser User { get; init; }
        /// <summary>ApiLanguage.No chosen at login (a seed language; an unknown one becomes the first).</summary>
        public int Language { get; init; }
        public DateTime Created { get; init; }
    }

    /// <summary>A file the app uploaded, kept in memory and served again by Api/File/NavFile under Path.</summary>
    public sealed class UploadedFile
    {
        /// <summary>"file" (api/file), "resourceorder" or "declarationline".</summary>
        public string Kind { get; init; }
        /// <summary>The id query value: the file name.</summary>
        public string FileName { get; init; }
        /// <summary>The SeviceLocationNumber part header, when sent.</summary>
        public string ServiceLocation { get; init; }
        /// <summary>Where it is served: /ServiceLocaties/{SL}/Sparingen/{name} (or /Uploads/{name} without
        /// a location), /ResourceOrders/{name}, /Declarations/{name}.</summary>
        public string Path { get; init; }
        public byte[] Bytes { get; init; }
        public DateTime Received { get; init; }
    }

    /// <summary>A worksheet or survey that was answered with Transmission_Status.Failed, and why.</summary>
    public sealed class RefusedWorksheet
    {
        public ApiFSWorkSheetFull Worksheet { get; init; }
        public string Reason { get; init; }
    }

    public sealed class Store
    {
        public object Sync { get; } = new object();

        /// <summary>The seed as loaded and normalized. Locations, transits, plans, work orders and PoC rows
        /// in it change as the app sends data.</summary>
        public Seed Data { get; }
        public string SeedPath { get; }
        /// <summary>The files/ folder beside the seed: plans, pictures, documents and
        /// Content/Templates/plan.html, by the path the app asks for.</summary>
        public string FilesRoot { get; }

        public Dictionary<string, Session> Sessions { get; } = new(StringComparer.Ordinal);
        /// <summary>Accepted worksheets and surveys, as answered (No, Key and line keys assigned).</summary>
        public List<ApiFSWorkSheetFull> Worksheets { get; } = new();
        public List<RefusedWorksheet> RefusedWorksheets { get; } = new();
        /// <summary>Accepted inspection lines, as answered.</summary>
        public List<ApiInspectionLineFull> InspectionLines { get; } = new();
        /// <summary>Accepted declarations (one per Guid).</summary>
        public List<ApiDeclaration> Declarations { get; } = new();
        /// <summary>The PoC rows received by POST Api/Poc, as sent.</summary>
        public List<ApiG3PoC> PocUpdates { get; } = new();
        public List<ApiError> Errors { get; } = new();
        public List<UploadedFile> Uploads { get; } = new();
        /// <summary>"{ResourceNo}|{ServiceOrderNo}" pairs set by SetServiceOrderInactive.</summary>
        public HashSet<string> InactiveServiceOrders { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>User names sent to Session/ForgotPassword.</summary>
        public List<string> PasswordRequests { get; } = new();

        private readonly Dictionary<string, ApiFSWorkSheetFull> worksheetByOrigin = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ApiInspectionLineFull> inspectionByOrigin = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ApiUnitsDef> unitDefByLocalGuid = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> wizardZips = new(StringComparer.OrdinalIgnoreCase);
        private int worksheetCounter, surveyCounter, resourceOrderCounter, inspectionCounter, pictureCounter, markerCounter;

        private Store(Seed data, string seedPath)
        {
            Data = data;
            SeedPath = seedPath;
            FilesRoot = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(seedPath) ?? ".", "files"));
            Normalize();
        }

        public static Store Load(string seedPath, JsonSerializerOptions options)
        {
            var full = System.IO.Path.GetFullPath(seedPath);
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(full), options)
                ?? throw new InvalidDataException("Empty seed file: " + full);
            return new Store(seed, full);
        }

        // ---------------------------------------------------------------- keys and seed normalization

        /// <summary>The app splits every Key on ';' and uses the second part as its local primary key, so a
        /// Key is kept when it has a ';', prefixed when it has none, and made from the id when empty.</summary>
        internal static string K(string key, string prefix, object id)
        {
            if (string.IsNullOrWhiteSpace(key)) return prefix + ";" + id;
            return key.Contains(';') ? key : prefix + ";" + key;
        }

        internal static bool Same(string a, string b) =>
            string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        private void Normalize()
        {
            var d = Data;
            d.Users ??= new(); d.Languages ??= new(); d.TextValues ??= new(); d.Options ??= new();
            d.Products ??= new(); d.UrenBuitendienst ??= new(); d.InspectionCategories ??= new(); d.NonWorking ??= new();
            d.Solutions ??= new(); d.SolutionDescriptions ??= new(); d.SolutionTextValues ??= new();
            d.ServiceLocations ??= new(); d.ServiceOrders ??= new(); d.WorkOrders ??= new(); d.PriceBooks ??= new();
            d.ResourceOrderItems ??= new(); d.ResourceOrders ??= new(); d.PoC ??= new();

            foreach (var l in d.Languages) { l.Key = K(l.Key, "Language", l.No); l.ISO_code ??= ""; }
            foreach (var t in d.TextValues) t.Key = K(t.Key, "TextValue", $"{t.Language}-{t.Index}");
            for (int i = 0; i < d.Options.Count; i++) d.Options[i].Key = K(d.Options[i].Key, "Option", i + 1);
            foreach (var p in d.Products) p.Key = K(p.Key, "Product", p.No);
            foreach (var h in d.UrenBuitendienst) h.Key = K(h.Key, "UrenBuitendienst", h.Code);
            foreach (var c in d.InspectionCategories) c.Key = K(c.Key, "InspectionCategory", c.Code);
            foreach (var n in d.NonWorking) n.Key = K(n.Key, "NonWorking", n.Date.ToString("yyyyMMdd"));
            foreach (var s in d.Solutions) s.Key = K(s.Key, "Solution", s.Code);
            foreach (var s in d.SolutionDescriptions) s.Key = K(s.Key, "SolutionDescription", $"{s.Solution_description_code}-{s.Line}");
            foreach (var s in d.SolutionTextValues) s.Key = K(s.Key, "SolutionTextValue", $"{s.Language}-{s.Index}");

            // Marker and picture ids continue after the highest seeded one.
            markerCounter = d.ServiceLocations.SelectMany(x => AllPlans(x)).SelectMany(p => p.Markers ?? new()).Select(m => m.Id).DefaultIfEmpty(0).Max();
            foreach (var loc in d.ServiceLocations)
            {
                var sl = loc.ServiceLocation ?? throw new InvalidDataException("A service location in the seed has no ServiceLocation.");
                sl.Key = K(sl.Key, "ServiceLocation", sl.No);
                loc.Transits ??= new(); loc.TransitIndications ??= new(); loc.ExtraFieldsLogbook ??= new();
                foreach (var ti in loc.TransitIndications) ti.Key = K(ti.Key, "TransitIndication", $"{sl.No}-{ti.Code}");
                foreach (var ef in loc.ExtraFieldsLogbook) ef.Key = K(ef.Key, "ExtraFieldsLogbook", $"{sl.No}-{ef.Type}");
                foreach (var t in loc.Transits) NormalizeTransit(sl.No, t);
                if (loc.LocationComponents != null) NormalizeComponents(sl.No, loc.LocationComponents, 0);
            }

            foreach (var full in d.ServiceOrders)
            {
                var so = full.ServiceOrder ?? throw new InvalidDataException("A service order in the seed has no ServiceOrder.");
                so.Key = K(so.Key, "ServiceOrder", so.No);
                full.Files ??= new(); full.TransitIndications ??= new(); full.Documents ??= new();
                full.ExtraFieldsLogbook ??= new(); full.SLSpecLines ??= new(); full.SpecLines ??= "";
                foreach (var ti in full.TransitIndications) { ti.Service_Order_No ??= so.No; ti.Key = K(ti.Key, "TransitIndication", $"{so.No}-{ti.Code}"); }
                foreach (var ef in full.ExtraFieldsLogbook) { ef.Service_Order_No ??= so.No; ef.Key = K(ef.Key, "ExtraFieldsLogbook", $"{so.No}-{ef.Type}"); }
                for (int i = 0; i < full.Documents.Count; i++) full.Documents[i].Key = K(full.Documents[i].Key, "Document", $"{so.No}-{full.Documents[i].No ?? (i + 1).ToString()}");
                foreach (var sp in full.SLSpecLines)
                {
                    sp.Service_Location_No ??= so.Service_Location_No;
                    sp.Type ??= ""; sp.Description ??= "";
                    sp.Key = K(sp.Key, "SLSpecLine", $"{sp.Service_Location_No}-{sp.Line_No}");
                }
            }

            foreach (var wo in d.WorkOrders)
            {
                wo.Key = K(wo.Key, "WorkOrder", wo.No);
                wo.Files ??= new(); wo.SpecLines ??= "";
                var so = FindServiceOrder(wo.Source_No);
                // The agenda reads WorkOrder.ServiceOrder without a null check.
                wo.ServiceOrder = so?.ServiceOrder ?? new ApiServiceOrder { No = wo.Source_No, Key = K(null, "ServiceOrder", wo.Source_No) };
                wo.SLSpecLines ??= so?.SLSpecLines ?? new();
            }

            foreach (var pb in d.PriceBooks)
            {
                if (string.IsNullOrWhiteSpace(pb.Code)) throw new InvalidDataException("A price book in the seed has no Code.");
                pb.UnitPriceBooks ??= new(); pb.InternalBudgetLines ??= new(); pb.WizardItems ??= new();
                if (pb.LastModified == default) pb.LastModified = pb.IndexDate;
                var date = pb.IndexDate.ToString("yyyyMMdd");
                foreach (var u in pb.UnitPriceBooks)
                {
                    u.Price_Book_Code ??= pb.Code;
                    if (u.Index_Date == default) u.Index_Date = pb.IndexDate;
                    u.Key = K(u.Key, "UnitPricebook", $"{pb.Code}-{date}-{u.Code}");
                }
                foreach (var b in pb.InternalBudgetLines)
                {
                    b.Price_Book_Code ??= pb.Code;
                    if (b.Index_Date == default) b.Index_Date = pb.IndexDate;
                    b.Key = K(b.Key, "InternalBudgetLine", $"{pb.Code}-{date}-{b.Unit_Price_Code}-{b.Item_No}");
                }
                for (int i = 0; i < pb.WizardItems.Count; i++)
                {
                    var w = pb.WizardItems[i];
                    w.pricebook_code ??= pb.Code;
                    if (w.pricebook_index_date == default) w.pricebook_index_date = pb.IndexDate;
                    if (w.Line_no == 0) w.Line_no = (i + 1) * 10000;
                    if (w.Last_Modified == default) w.Last_Modified = pb.LastModified;
                    w.Key = K(w.Key, "UnitWizardItem", $"{pb.Code}-{date}-{w.Line_no}");
                }
            }

            foreach (var item in d.ResourceOrderItems)
            {
                item.Key = K(item.Key, "ResourceOrderItem", item.No);
                item.Category ??= "";
                item.UOMs ??= new() { new ApiResourceOrderUOM { Code = item.Base_Unit_of_Measure } };
                foreach (var u in item.UOMs) { u.Item_No ??= item.No; u.Key = K(u.Key, "ResourceOrderUOM", $"{item.No}-{u.Code}"); }
            }
            foreach (var ro in d.ResourceOrders)
            {
                ro.Order ??= new ApiResourceOrders();
                ro.Order.Key = K(ro.Order.Key, "ResourceOrder", ro.Order.No);
                ro.Lines ??= new();
                foreach (var l in ro.Lines) { l.Resource_Order_No ??= ro.Order.No; l.Key = K(l.Key, "ResourceLine", $"{ro.Order.No}-{l.Line}"); }
                ro.IsSaved = true;
            }
            resourceOrderCounter = d.ResourceOrders.Count;
            foreach (var p in d.PoC) p.Key = K(p.Key, "PoC", p.No);
        }

        private void NormalizeTransit(string slNo, ApiTransitDefFull t)
        {
            var tr = t.Transit ?? throw new InvalidDataException($"A transit of {slNo} in the seed has no Transit.");
            if (string.IsNullOrWhiteSpace(tr.Code)) throw new InvalidDataException($"A transit of {slNo} in the seed has no Code.");
            if (string.IsNullOrWhiteSpace(tr.Location_code)) tr.Location_code = slNo;
            tr.Key = K(tr.Key, "TransitDef", $"{slNo}-{tr.Code}");
            t.UnitsDefs ??= new(); t.Pictures ??= new();
            for (int i = 0; i < t.UnitsDefs.Count; i++)
            {
                var u = t.UnitsDefs[i];
                u.Transit_Code ??= tr.Code;
                if (u.Last_Line_No == 0) u.Last_Line_No = (i + 1) * 10000;
                u.Key = K(u.Key, "UnitDef", $"{slNo}-{tr.Code}-{u.Last_Line_No}");
            }
            foreach (var p in t.Pictures)
            {
                p.Transit ??= tr.Code;
                p.ServiceLocationNoFixed ??= slNo;
                p.Key = K(p.Key, "TransitPicture", ++pictureCounter);
            }
            if (t.LastInspectionLine != null)
            {
                var li = t.LastInspectionLine;
                li.Transit_Code ??= tr.Code;
                li.SL ??= slNo;
                if (li.No == 0) li.No = ++inspectionCounter; else inspectionCounter = Math.Max(inspectionCounter, li.No);
                li.Key = K(li.Key, "InspectionLine", li.No);
            }
        }

        private static void NormalizeComponents(string slNo, List<ApiLocationComponent> components, int parentId)
        {
            foreach (var c in components)
            {
                c.ServiceLocationNumber ??= slNo;
                if (c.Parent_Id == 0) c.Parent_Id = parentId;
                c.Plans ??= new(); c.SubComponents ??= new();
                foreach (var p in c.Plans)
                {
                    p.ServiceLocationNumber ??= slNo;
                    p.LocationComponent_Id = c.Id;
                    p.Path ??= "";
                    p.Markers ??= new();
                    foreach (var m in p.Markers) m.Plan_Id = p.Id;
                }
                NormalizeComponents(slNo, c.SubComponents, c.Id);
            }
        }

        private static IEnumerable<ApiPlan> AllPlans(ApiServiceLocationFull loc)
        {
            var stack = new Stack<ApiLocationComponent>(loc.LocationComponents ?? new());
            while (stack.Count > 0)
            {
                var c = stack.Pop();
                foreach (var p in c.Plans ?? new()) yield return p;
                foreach (var s in c.SubComponents ?? new()) stack.Push(s);
            }
        }

        // ---------------------------------------------------------------- sessions

        public Session Login(ApiAuthenticate auth)
        {
            lock (Sync)
            {
                var user = FindUser(auth?.Username);
                // The password is compared exactly; the user name without regard to case.
                if (user == null || auth.Password == null || user.Password != auth.Password) return null;
                var language = Data.Languages.Any(x => x.No == auth.Language) ? auth.Language : Data.Languages.Select(x => x.No).FirstOrDefault();
                var session = new Session { Token = Guid.NewGuid().ToString("N"), User = user, Language = language, Created = DateTime.Now };
                Sessions[session.Token] = session;
                return session;
            }
        }

        public Session FindSession(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) return null;
            lock (Sync) return Sessions.TryGetValue(token.Trim(), out var s) ? s : null;
        }

        public SeedUser FindUser(string username) =>
            string.IsNullOrWhiteSpace(username) ? null : Data.Users.Find(x => Same(x.Username, username));

        public ApiAuthenticationResult AuthenticationResult(Session s)
        {
            var u = s.User;
            return new ApiAuthenticationResult
            {
                Token = s.Token, Name = u.Name, ResourceNo = u.ResourceNo, LoginMode = LoginMode.Direct, Phone = u.Phone,
                Construction = u.Construction, ResourceOrder = u.ResourceOrder, Survey = u.Survey, Inspection = u.Inspection,
                IsGuest = u.IsGuest, SenBased = u.SenBased, Tools = u.Tools, Markers = u.Markers, PoC = u.PoC,
                Expenses = u.Expenses, Agenda = u.Agenda
            };
        }

        /// <summary>ForgotPassword: true when the user exists (the stand-in sends no mail).</summary>
        public bool ForgotPassword(string username)
        {
            lock (Sync)
            {
                PasswordRequests.Add(username ?? "");
                return FindUser(username) != null;
            }
        }

        // ---------------------------------------------------------------- lookups

        public ApiServiceOrderFull FindServiceOrder(string no) =>
            string.IsNullOrWhiteSpace(no) ? null : Data.ServiceOrders.Find(x => Same(x.ServiceOrder.No, no));

        public ApiServiceLocationFull FindLocation(string no) =>
            string.IsNullOrWhiteSpace(no) ? null : Data.ServiceLocations.Find(x => Same(x.ServiceLocation.No, no));

        public ApiWorkOrder FindWorkOrder(string no) =>
            string.IsNullOrWhiteSpace(no) ? null : Data.WorkOrders.Find(x => Same(x.No, no));

        public SeedPriceBook FindPriceBook(string code, DateTime date) =>
            Data.PriceBooks.Find(x => Same(x.Code, code) && x.IndexDate.Date == date.Date);

        public ApiPlan FindPlan(int id) =>
            Data.ServiceLocations.SelectMany(AllPlans).FirstOrDefault(p => p.Id == id);

        /// <summary>The language the session's texts are sent in.</summary>
        public int LanguageOf(Session s) => s?.Language ?? Data.Languages.Select(x => x.No).FirstOrDefault();

        public List<ApiWorkOrder> WorkOrdersOf(SeedUser u) =>
            Data.WorkOrders.FindAll(x => Same(x.Resource_No, u.ResourceNo));

        /// <summary>The service orders with a work order for the user, in seed order.</summary>
        public List<ApiServiceOrderFull> ServiceOrdersOf(SeedUser u)
        {
            var nos = WorkOrdersOf(u).Select(x => x.Source_No).ToList();
            return Data.ServiceOrders.FindAll(x => nos.Any(n => Same(n, x.ServiceOrder.No)));
        }

        public bool IsInactive(SeedUser u, string so) => InactiveServiceOrders.Contains(u.ResourceNo + "|" + so);

        public ApiWizardDate WizardDate(string code, DateTime date) => new ApiWizardDate
        {
            PriceBookCode = code,
            PriceBookDate = date,
            LastModified = FindPriceBook(code, date)?.LastModified ?? date
        };

        /// <summary>MyBaseData: the user's work orders and service orders, less those set inactive, plus the
        /// orders named in so/wo (the app's open worksheets, which it needs even when no longer assigned);
        /// the wizard dates of those service orders' price books; LastAppVersion from the seed.</summary>
        public ApiMyBaseData MyBaseData(Session s, IEnumerable<string> soNos, IEnumerable<string> woNos)
        {
            var u = s.User;
            var wanted = soNos.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            var wantedWo = woNos.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            var workOrders = Data.WorkOrders.FindAll(w =>
                (Same(w.Resource_No, u.ResourceNo) && !IsInactive(u, w.Source_No)) || wantedWo.Any(x => Same(x, w.No)));
            var serviceOrders = Data.ServiceOrders.FindAll(so =>
                workOrders.Any(w => Same(w.Source_No, so.ServiceOrder.No)) || wanted.Any(x => Same(x, so.ServiceOrder.No)));
            // Every service order needs a work order with Source_No = its No: one reached only through so=
            // brings one of its work orders along (the user's if there is one).
            foreach (var so in serviceOrders)
            {
                if (!workOrders.Any(w => Same(w.Source_No, so.ServiceOrder.No)))
                {
                    var wo = Data.WorkOrders.Where(w => Same(w.Source_No, so.ServiceOrder.No))
                        .OrderBy(w => Same(w.Resource_No, u.ResourceNo) ? 0 : 1).FirstOrDefault();
                    if (wo != null) workOrders.Add(wo);
                }
            }
            return new ApiMyBaseData
            {
                WorkOrders = workOrders,
                ServiceOrders = serviceOrders,
                WizardDates = serviceOrders
                    .Where(x => !string.IsNullOrWhiteSpace(x.ServiceOrder.Price_Book_Code))
                    .Select(x => (x.ServiceOrder.Price_Book_Code, x.ServiceOrder.Price_Book_Index_Date.Date))
                    .Distinct()
                    .Select(x => WizardDate(x.Price_Book_Code, x.Date))
                    .ToList(),
                LastAppVersion = Data.LastAppVersion
            };
        }

        /// <summary>ServiceLocation/Full: WizardDates (not read by the app) lists the price books of the
        /// location's service orders.</summary>
        public ApiServiceLocationFull LocationFull(string no)
        {
            var loc = FindLocation(no);
            if (loc == null) return null;
            loc.WizardDates = Data.ServiceOrders
                .Where(x => Same(x.ServiceOrder.Service_Location_No, loc.ServiceLocation.No) && !string.IsNullOrWhiteSpace(x.ServiceOrder.Price_Book_Code))
                .Select(x => (x.ServiceOrder.Price_Book_Code, x.ServiceOrder.Price_Book_Index_Date.Date))
                .Distinct()
                .Select(x => WizardDate(x.Price_Book_Code, x.Date))
                .ToList();
            return loc;
        }

        /// <summary>MyHours: the hour lines of the user's accepted worksheets, one entry per worksheet date (a
        /// plain date, no offset), newest first. A line's title and overtime come from UrenBuitendienst by
        /// Cost_Object. A day counts as Completed when its normal hours reach 8.</summary>
        public List<ApiHoursPerDay> MyHours(SeedUser u)
        {
            var lines = Worksheets
                .Where(w => w.WorkSheet.worksheetType == WorksheetType.Construction && Same(w.WorkSheet.Resource_No, u.ResourceNo))
                .SelectMany(w => (w.HourLines ?? new()).Select(h => (Date: DateTime.SpecifyKind(w.WorkSheet.Worksheet_Date.Date, DateTimeKind.Unspecified), Line: h)))
                .Where(x => string.IsNullOrWhiteSpace(x.Line.Resource_No) || Same(x.Line.Resource_No, u.ResourceNo));
            var result = new List<ApiHoursPerDay>();
            foreach (var day in lines.GroupBy(x => x.Date).OrderByDescending(x => x.Key))
            {
                var entry = new ApiHoursPerDay { Date = day.Key };
                foreach (var (_, h) in day)
                {
                    var type = Data.UrenBuitendienst.Find(x => Same(x.Code, h.Cost_Object));
                    var overtime = type?.Overtime ?? false;
                    entry.Lines.Add(new ApiHoursPerDayLine
                    {
                        Title = type?.Name ?? h.Cost_Object_Name ?? h.Cost_Object,
                        Hours = h.Quantity,
                        ReasonCode = h.Cost_Object,
                        IsOverTime = overtime
                    });
                    if (overtime) entry.OvertimeHours += h.Quantity; else entry.NormalHours += h.Quantity;
                }
                entry.Completed = entry.NormalHours >= 8;
                result.Add(entry);
            }
            return result;
        }

        // ---------------------------------------------------------------- worksheets and surveys

        /// <summary>PUT Api/Worksheets (survey = false) and PUT Api/Survey (survey = true). An accepted sheet
        /// gets a No (WS000001 / OP000001), Key "WorkSheet;{No}" and Transmission_Status.Success; each line
        /// that came without a "prefix;id" key gets one, its Worksheet_No, and SyncStatus.New (the lines the
        /// server added); a marker without an id gets one. Its transits then update the location's transit
        /// definitions, units, pictures and markers, so the next ServiceLocation/Full shows them. A refused
        /// sheet gets Transmission_Status.Failed, no No and Key "WorkSheet;{the key it came with}" (the app
        /// splits the key before it looks at the status). The same sheet sent again (same incoming key) gets
        /// the first answer.</summary>
        public ApiFSWorkSheetFull ReceiveWorksheet(Session s, ApiFSWorkSheetFull sheet, bool survey)
        {
            lock (Sync)
            {
                var ws = sheet.WorkSheet;
                var origin = string.IsNullOrWhiteSpace(ws.Key) ? Guid.NewGuid().ToString("N")
                    : ws.Key.Contains(';') ? ws.Key.Split(';')[1] : ws.Key;
                if (worksheetByOrigin.TryGetValue(origin, out var earlier)) return earlier;

                sheet.HourLines ??= new(); sheet.Products ??= new(); sheet.TransitInputs ??= new();
                foreach (var t in sheet.TransitInputs) { t.UnitsInputs ??= new(); t.Pictures ??= new(); }
                if (survey) ws.worksheetType = WorksheetType.Survey;

                var reason = survey ? CheckSurvey(sheet) : CheckWorksheet(s, sheet);
                if (reason != null)
                {
                    ws.Transmission_Status = Transmission_Status.Failed;
                    ws.No = null;
                    ws.Key = "WorkSheet;" + origin;
                    RefusedWorksheets.Add(new RefusedWorksheet { Worksheet = sheet, Reason = reason });
                    return sheet;
                }

                var u = s.User;
                var no = survey ? $"OP{++surveyCounter:000000}" : $"WS{++worksheetCounter:000000}";
                ws.No = no;
                ws.Key = "WorkSheet;" + no;
                ws.Transmission_Status = Transmission_Status.Success;
                if (string.IsNullOrWhiteSpace(ws.Resource_No)) ws.Resource_No = u.ResourceNo;
                if (string.IsNullOrWhiteSpace(ws.Resource_Name)) ws.Resource_Name = u.Name;
                if (ws.Worksheet_Date == default) { ws.Worksheet_Date = DateTime.Now; ws.Worksheet_DateSpecified = true; }
                ws.No_of_Hour_Lines = sheet.HourLines.Count; ws.No_of_Hour_LinesSpecified = true;
                ws.No_of_Item_Lines = sheet.Products.Count; ws.No_of_Item_LinesSpecified = true;

                for (int i = 0; i < sheet.HourLines.Count; i++)
                {
                    var h = sheet.HourLines[i];
                    h.Worksheet_No = no;
                    if (h.Line_No == 0) { h.Line_No = (i + 1) * 10000; h.Line_NoSpecified = true; }
                    h.SyncStatus = Assign(h.Key, out var key, "HourLine", $"{no}-{i + 1}");
                    h.Key = key;
                    if (string.IsNullOrWhiteSpace(h.Resource_No)) h.Resource_No = ws.Resource_No;
                    if (string.IsNullOrWhiteSpace(h.Cost_Object_Name)) h.Cost_Object_Name = Data.UrenBuitendienst.Find(x => Same(x.Code, h.Cost_Object))?.Name;
                }
                for (int i = 0; i < sheet.Products.Count; i++)
                {
                    var p = sheet.Products[i];
                    p.Worksheet_No = no;
                    if (p.Line_No == 0) { p.Line_No = (i + 1) * 10000; p.Line_NoSpecified = true; }
                    p.SyncStatus = Assign(p.Key, out var key, "ItemLine", $"{no}-{i + 1}");
                    p.Key = key;
                }

                var so = FindServiceOrder(ws.Service_Order_No);
                for (int i = 0; i < sheet.TransitInputs.Count; i++)
                {
                    var ti = sheet.TransitInputs[i];
                    var tr = ti.Transit;
                    if (tr == null) continue;
                    var sl = !string.IsNullOrWhiteSpace(tr.Location_code) ? tr.Location_code : so?.ServiceOrder.Service_Location_No;
                    tr.Location_code = sl;
                    tr.Worksheet_No = no;
                    if (string.IsNullOrWhiteSpace(tr.Service_Order_No)) tr.Service_Order_No = ws.Service_Order_No;
                    if (tr.Line_No == 0) { tr.Line_No = (i + 1) * 10000; tr.Line_NoSpecified = true; }
                    tr.SyncStatus = Assign(tr.Key, out var tkey, "TransitInput", $"{no}-{i + 1}");
                    tr.Key = tkey;
                    for (int j = 0; j < ti.UnitsInputs.Count; j++)
                    {
                        var un = ti.UnitsInputs[j];
                        un.Worksheet_No = no;
                        un.Transit_Code ??= tr.Code;
                        if (string.IsNullOrWhiteSpace(un.Service_Order_No)) un.Service_Order_No = tr.Service_Order_No;
                        if (un.Line_No == 0) { un.Line_No = (j + 1) * 10000; un.Line_NoSpecified = true; }
                        un.SyncStatus = Assign(un.Key, out var ukey, "UnitInput", $"{no}-{i + 1}-{j + 1}");
                        un.Key = ukey;
                    }
                    foreach (var p in ti.Pictures)
                    {
                        p.Worksheet = no;
                        p.Transit ??= tr.Code;
                        p.ServiceLocationNoFixed ??= sl;
                        if (p.Creation_Date == default) p.Creation_Date = DateTime.Now;
                        p.SyncStatus = Assign(p.Key, out var pkey, "TransitPicture", pictureCounter + 1);
                        if (p.SyncStatus == SyncStatus.New) pictureCounter++;
                        p.Key = pkey;
                    }
                    if (ti.Marker != null)
                    {
                        var m = ti.Marker;
                        m.TransitCode ??= tr.Code;
                        if (m.Id <= 0) { m.Id = ++markerCounter; m.SyncStatus = SyncStatus.New; }
                        else m.SyncStatus = SyncStatus.Unchanged;
                        if (m.Modified == default) m.Modified = DateTime.Now;
                    }
                    MergeTransit(sl, ti, survey ? null : ws.Service_Order_No);
                }

                if (!survey && ws.Work_Order_Finished)
                {
                    var wo = FindWorkOrder(ws.Work_Order_No);
                    if (wo != null) { wo.WO_Finished_Field_Service = true; wo.WO_Finished_Field_ServiceSpecified = true; }
                }

                Worksheets.Add(sheet);
                worksheetByOrigin[origin] = sheet;
                return sheet;
            }
        }

        /// <summary>A line that came without a "prefix;id" key is new: it gets one and SyncStatus.New.</summary>
        private static SyncStatus Assign(string incoming, out string key, string prefix, object id)
        {
            if (!string.IsNullOrWhiteSpace(incoming) && incoming.Contains(';')) { key = incoming; return SyncStatus.Unchanged; }
            key = prefix + ";" + id;
            return SyncStatus.New;
        }

        /// <summary>A worksheet is refused when its service order or work order is unknown, the work order is
        /// not of that service order, or it is another resource's.</summary>
        private string CheckWorksheet(Session s, ApiFSWorkSheetFull sheet)
        {
            var ws = sheet.WorkSheet;
            var so = FindServiceOrder(ws.Service_Order_No);
            if (so == null) return $"unknown service order '{ws.Service_Order_No}'";
            var wo = FindWorkOrder(ws.Work_Order_No);
            if (wo == null) return $"unknown work order '{ws.Work_Order_No}'";
            if (!Same(wo.Source_No, so.ServiceOrder.No)) return $"work order {wo.No} is not of service order {so.ServiceOrder.No}";
            if (!Same(wo.Resource_No, s.User.ResourceNo)) return $"work order {wo.No} is not of resource {s.User.ResourceNo}";
            return null;
        }

        /// <summary>A survey is refused when one of its transits names a location the server does not
        /// know.</summary>
        private string CheckSurvey(ApiFSWorkSheetFull sheet)
        {
            foreach (var t in sheet.TransitInputs)
            {
                if (t.Transit == null) continue;
                if (FindLocation(t.Transit.Location_code) == null) return $"unknown location '{t.Transit.Location_code}' of transit {t.Transit.Code}";
            }
            return null;
        }

        /// <summary>Brings one sent transit into its location: the definition (added when new), its units
        /// (matched by Original_Line or by the unit's LocalGuid, else added), pictures (by file name) and
        /// marker (by id, on its plan).</summary>
        private void MergeTransit(string slNo, ApiTransitInputFull ti, string serviceOrderNo)
        {
            var loc = FindLocation(slNo);
            var tr = ti.Transit;
            if (loc == null || string.IsNullOrWhiteSpace(tr.Code)) return;
            var sl = loc.ServiceLocation.No;
            var def = loc.Transits.Find(x => Same(x.Transit.Code, tr.Code));
            if (def == null)
            {
                def = new ApiTransitDefFull
                {
                    Transit = new ApiTransitDef { Code = tr.Code.Trim(), Location_code = sl, Key = $"TransitDef;{sl}-{tr.Code.Trim()}" },
                    UnitsDefs = new(),
                    Pictures = new()
                };
                loc.Transits.Add(def);
            }
            var d = def.Transit;
            if (serviceOrderNo != null) d.Last_Service_Order_No = serviceOrderNo;
            d.Indication = tr.Indication; d.Reference = tr.Reference;
            d.Construction = tr.Construction; d.ConstructionFull = tr.ConstructionFull;
            d.Construction_Category = tr.Construction_Category; d.Construction_Category_Full = tr.Construction_Category_Full;
            d.Fire_Retardancy_Factor = tr.Fire_Retardancy_Factor; d.Fire_Retardancy_FactorFull = tr.Fire_Retardancy_FactorFull;
            d.Floor = tr.Floor; d.Room = tr.Room; d.Comment = tr.Comment;
            d.Status = tr.Status; d.Processed = tr.Processed;
            d.Floor_plan = tr.Floor_plan; d.x_plan = tr.x_plan; d.y_plan = tr.y_plan;
            d.Last_Step = tr.Last_Step; d.Extra1 = tr.Extra1; d.Extra2 = tr.Extra2; d.Original_Code = tr.Original_Code;
            d.Last_Input_date = DateTime.Now; d.Last_Input_dateSpecified = true;

            foreach (var un in ti.UnitsInputs)
            {
                ApiUnitsDef ud = null;
                if (!string.IsNullOrWhiteSpace(un.LocalGuid)) unitDefByLocalGuid.TryGetValue(un.LocalGuid, out ud);
                if (ud == null && un.Original_Line > 0) ud = def.UnitsDefs.Find(x => x.Last_Line_No == un.Original_Line);
                if (ud == null)
                {
                    var line = def.UnitsDefs.Select(x => x.Last_Line_No).DefaultIfEmpty(0).Max() + 10000;
                    ud = new ApiUnitsDef { Last_Line_No = line, Original_Line = un.Original_Line, Key = $"UnitDef;{sl}-{d.Code}-{line}" };
                    def.UnitsDefs.Add(ud);
                }
                if (!string.IsNullOrWhiteSpace(un.LocalGuid)) unitDefByLocalGuid[un.LocalGuid] = ud;
                ud.Service_Order_No = un.Service_Order_No; ud.Transit_Code = d.Code; ud.Transit_Line = un.Transit_Line;
                ud.UnitPriceCode = un.UnitPriceCode; ud.Quantity = un.Quantity;
                ud.Unit_of_Measure = un.Unit_of_Measure; ud.Unit_of_Measure_Description = un.Unit_of_Measure_Description;
                ud.Status = un.Status; ud.Comment = un.Comment;
                ud.Solution_Type = un.Solution_Type; ud.Solution_Code = un.Solution_Code;
                ud.Wizard_Line = un.Wizard_Line; ud.Wizard_LineSpecified = true;
                ud.Processed_in_APP = true;
                ud.Is_Baseunit = un.Is_Baseunit; ud.Is_BaseunitSpecified = true; ud.Unit_Type = un.Unit_Type;
                ud.Pricebook_code = un.Pricebook_code; ud.Pricebook_index_date = un.Pricebook_index_date;
                ud.Unit_description = un.Unit_description; ud.Question_Sequence = un.Question_Sequence;
                ud.Last_Base_Question = un.Last_Base_Question;
                ud.Finished = un.Finished; ud.Date_Finished = un.Date_Finished; ud.Copy_Status = un.Copy_Status;
            }

            foreach (var p in ti.Pictures)
            {
                var copy = Copy(p);
                copy.SyncStatus = SyncStatus.Unchanged;
                copy.RecordStatus = LocalRecordStatus.Unchanged;
                var i = def.Pictures.FindIndex(x => Same(x.File, p.File));
                if (i >= 0) { copy.Key = def.Pictures[i].Key; def.Pictures[i] = copy; }
                else def.Pictures.Add(copy);
            }

            if (ti.Marker != null) PutMarker(loc, ti.Marker);
        }

        /// <summary>Upserts a marker (by Id) on its plan; a marker whose plan is not found is not kept.</summary>
        private void PutMarker(ApiServiceLocationFull loc, ApiMarker m)
        {
            var plan = AllPlans(loc).FirstOrDefault(p => p.Id == m.Plan_Id);
            if (plan == null) return;
            var copy = Copy(m);
            copy.SyncStatus = SyncStatus.Unchanged;
            copy.RecordStatus = LocalRecordStatus.Unchanged;
            var i = plan.Markers.FindIndex(x => x.Id == m.Id);
            if (i >= 0) plan.Markers[i] = copy; else plan.Markers.Add(copy);
        }

        // ---------------------------------------------------------------- inspections

        /// <summary>PUT Api/InspectionLine. Accepted: the line gets a No and Key "InspectionLine;{No}" and
        /// SyncStatus.Unchanged (the app then deletes its copy); it becomes the transit's
        /// LastInspectionLine, "In orde" / "Afwijking" set the transit's status to InspectedPositive /
        /// InspectedNegative, the picture joins the transit's pictures, and the marker gets an id (when it had
        /// none) and SyncStatus.Unchanged. Refused (no transit with that code): SyncStatus.New, so the app
        /// keeps it. The same line sent again (same incoming Key, the app's LocalGuid) gets the first
        /// answer.</summary>
        public ApiInspectionLineFull ReceiveInspection(Session s, ApiInspectionLineFull full)
        {
            lock (Sync)
            {
                var ins = full.Inspection;
                var origin = !string.IsNullOrWhiteSpace(ins.Key) && !ins.Key.Contains(';') ? ins.Key
                    : $"{ins.Transit_Code}|{ins.SL}|{ins.Inspection_Date_Fixed:O}";
                if (inspectionByOrigin.TryGetValue(origin, out var earlier)) return earlier;

                var loc = !string.IsNullOrWhiteSpace(ins.SL) ? FindLocation(ins.SL) : null;
                var def = loc?.Transits.Find(x => Same(x.Transit.Code, ins.Transit_Code));
                if (def == null)
                {
                    loc = Data.ServiceLocations.Find(l => l.Transits.Any(x => Same(x.Transit.Code, ins.Transit_Code)));
                    def = loc?.Transits.Find(x => Same(x.Transit.Code, ins.Transit_Code));
                }
                if (def == null)
                {
                    ins.SyncStatus = SyncStatus.New;
                    return full;
                }

                var u = s.User;
                ins.No = ++inspectionCounter;
                ins.Key = "InspectionLine;" + ins.No;
                ins.SL = loc.ServiceLocation.No;
                if (string.IsNullOrWhiteSpace(ins.Resource)) ins.Resource = u.ResourceNo;
                if (string.IsNullOrWhiteSpace(ins.Name)) ins.Name = u.Name;
                if (ins.Inspection_Date_Fixed == default) ins.Inspection_Date_Fixed = DateTime.Now;
                ins.SyncStatus = SyncStatus.Unchanged;

                if (full.Picture != null)
                {
                    var p = full.Picture;
                    p.Key = "TransitPicture;" + (++pictureCounter);
                    p.Transit ??= def.Transit.Code;
                    p.ServiceLocationNoFixed ??= ins.SL;
                    p.Document_Type ??= "INSPECTION";
                    if (p.Creation_Date == default) p.Creation_Date = ins.Inspection_Date_Fixed;
                    p.SyncStatus = SyncStatus.Unchanged;
                    var copy = Copy(p);
                    var i = def.Pictures.FindIndex(x => Same(x.File, p.File));
                    if (i >= 0) def.Pictures[i] = copy; else def.Pictures.Add(copy);
                    if (string.IsNullOrWhiteSpace(ins.Transit_Picture_File)) ins.Transit_Picture_File = p.File;
                    ins.Transit_Picture_Line = p.Line;
                }

                def.LastInspectionLine = Copy(ins);
                if (Same(ins.Execution_Status, "In orde")) def.Transit.Status = TransitStatus.InspectedPositive;
                else if (Same(ins.Execution_Status, "Afwijking")) def.Transit.Status = TransitStatus.InspectedNegative;

                if (full.Marker != null)
                {
                    var m = full.Marker;
                    if (m.Id <= 0) m.Id = ++markerCounter;
                    m.TransitCode ??= def.Transit.Code;
                    m.SyncStatus = SyncStatus.Unchanged;
                    if (m.Modified == default) m.Modified = DateTime.Now;
                    PutMarker(loc, m);
                }

                InspectionLines.Add(full);
                inspectionByOrigin[origin] = full;
                return full;
            }
        }

        // ---------------------------------------------------------------- declarations, resource orders, PoC, errors

        /// <summary>PUT Api/Declaration. Accepted: ResourceNo/ResourceName become the user's and SyncStatus
        /// Saved; kept once per Guid (a resend replaces it). Refused (no lines, or a line's SoNumber names an
        /// unknown service order): SyncStatus.New, so the app keeps it open. The answer is always 200, since
        /// the app crashes on any other.</summary>
        public ApiDeclaration ReceiveDeclaration(Session s, ApiDeclaration dec)
        {
            lock (Sync)
            {
                dec.DeclarationLines ??= new();
                dec.ResourceNo = s.User.ResourceNo;
                if (string.IsNullOrWhiteSpace(dec.ResourceName)) dec.ResourceName = s.User.Name;
                if (dec.DeclarationLines.Count == 0
                    || dec.DeclarationLines.Any(l => !string.IsNullOrWhiteSpace(l.SoNumber) && FindServiceOrder(l.SoNumber) == null))
                {
                    dec.SyncStatus = SyncStatus.New;
                    return dec;
                }
                if (string.IsNullOrWhiteSpace(dec.Guid)) dec.Guid = Guid.NewGuid().ToString("N");
                foreach (var l in dec.DeclarationLines) { l.Images ??= new(); if (string.IsNullOrWhiteSpace(l.Guid)) l.Guid = Guid.NewGuid().ToString("N"); }
                dec.SyncStatus = SyncStatus.Saved;
                Declarations.RemoveAll(x => x.Guid == dec.Guid);
                Declarations.Add(dec);
                return dec;
            }
        }

        /// <summary>PUT Api/ResourceOrders. Accepted: No RO000001…, Key "ResourceOrder;{No}", the user as
        /// resource, status "ONTVANGEN", today as Date_of_Receipt, line keys and numbers, IsSaved = true; it
        /// then shows in GET Api/ResourceOrders and FindBySo. Refused (a contact or destination field empty,
        /// no lines, or ZAGEN lines on an order whose Order_Type is not 1, as the app checks): IsSaved =
        /// false. The same order sent again (same Order.GuidString) gets the first answer.</summary>
        public ApiResourceOrderFull ReceiveResourceOrder(Session s, ApiResourceOrderFull ro)
        {
            lock (Sync)
            {
                ro.Order ??= new ApiResourceOrders();
                ro.Lines ??= new();
                var o = ro.Order;
                if (!string.IsNullOrWhiteSpace(o.GuidString))
                {
                    var earlier = Data.ResourceOrders.Find(x => x.Order.GuidString == o.GuidString);
                    if (earlier != null) return earlier;
                }
                if (new[] { o.Contact_Name, o.Contact_No, o.Destination_Name, o.Destination_Adress, o.Destination_City }.Any(string.IsNullOrWhiteSpace)
                    || ro.Lines.Count == 0
                    || (o.Order_Type != 1 && ro.Lines.Any(l => Same(l.Order_Type, "ZAGEN"))))
                {
                    ro.IsSaved = false;
                    return ro;
                }
                var no = $"RO{++resourceOrderCounter:000000}";
                o.No = no;
                o.Key = "ResourceOrder;" + no;
                o.Resource_No = s.User.ResourceNo;
                o.Resource_Name = s.User.Name;
                o.Order_Status = "ONTVANGEN";
                o.Order_Status_Description = "Ontvangen";
                o.Date_of_Receipt = DateTime.Today;
                o.Time_of_Receipt = DateTime.Now.ToString("HH:mm");
                for (int i = 0; i < ro.Lines.Count; i++)
                {
                    var l = ro.Lines[i];
                    l.Line = (i + 1) * 10000;
                    l.Resource_Order_No = no;
                    l.Key = $"ResourceLine;{no}-{l.Line}";
                    var item = Data.ResourceOrderItems.Find(x => Same(x.No, l.Item_No));
                    if (item != null)
                    {
                        if (string.IsNullOrWhiteSpace(l.Item_Description)) l.Item_Description = item.Description;
                        if (string.IsNullOrWhiteSpace(l.Unit_of_Measure)) l.Unit_of_Measure = item.Base_Unit_of_Measure;
                    }
                }
                ro.IsSaved = true;
                Data.ResourceOrders.Add(ro);
                return ro;
            }
        }

        /// <summary>POST Api/Poc: each row (found by Key, else by No) takes the sent percentage, with now and
        /// the user's name as modified and modified-by.</summary>
        public void ReceivePoc(Session s, List<ApiG3PoC> rows)
        {
            lock (Sync)
            {
                foreach (var r in rows.Where(x => x != null))
                {
                    PocUpdates.Add(r);
                    var row = Data.PoC.Find(x => !string.IsNullOrWhiteSpace(r.Key) && x.Key == r.Key) ?? Data.PoC.Find(x => Same(x.No, r.No));
                    if (row == null) continue;
                    row.Percentage_of_completion = r.Percentage_of_completion;
                    row.POC_modified = DateTime.Now;
                    row.POC_modified_by = s.User.Name;
                }
            }
        }

        /// <summary>PUT Api/Error: appended, once (the app may send the same report twice). False for a
        /// repeat.</summary>
        public bool ReceiveError(ApiError e)
        {
            lock (Sync)
            {
                if (Errors.Any(x => x.User == e.User && x.Location == e.Location && x.Message == e.Message)) return false;
                Errors.Add(e);
                return true;
            }
        }

        public bool SetInactive(Session s, string so)
        {
            lock (Sync)
            {
                if (FindServiceOrder(so) == null) return false;
                InactiveServiceOrders.Add(s.User.ResourceNo + "|" + FindServiceOrder(so).ServiceOrder.No);
                return true;
            }
        }

        // ---------------------------------------------------------------- files

        /// <summary>Keeps an uploaded file (a second upload of the same path replaces it).</summary>
        public UploadedFile ReceiveUpload(string kind, string fileName, string serviceLocation, byte[] bytes)
        {
            var name = fileName.Replace('\\', '/').Split('/').Last();
            var path = kind switch
            {
                "resourceorder" => "/ResourceOrders/" + name,
                "declarationline" => "/Declarations/" + name,
                _ => string.IsNullOrWhiteSpace(serviceLocation) ? "/Uploads/" + name : $"/ServiceLocaties/{serviceLocation.Trim()}/Sparingen/{name}"
            };
            var up = new UploadedFile { Kind = kind, FileName = name, ServiceLocation = serviceLocation, Path = path, Bytes = bytes, Received = DateTime.Now };
            lock (Sync)
            {
                Uploads.RemoveAll(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
                Uploads.Add(up);
            }
            return up;
        }

        /// <summary>A file by the path the app asks for: an uploaded one first, else the seed's files/ folder
        /// (never outside it). Null when there is none.</summary>
        public byte[] ReadFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            var p = "/" + path.Replace('\\', '/').TrimStart('/');
            lock (Sync)
            {
                var up = Uploads.FindLast(x => string.Equals(x.Path, p, StringComparison.OrdinalIgnoreCase));
                if (up != null) return up.Bytes;
            }
            var full = System.IO.Path.GetFullPath(System.IO.Path.Combine(FilesRoot, p.TrimStart('/')));
            if (!full.StartsWith(FilesRoot + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal)) return null;
            return File.Exists(full) ? File.ReadAllBytes(full) : null;
        }

        /// <summary>The wizard zip of a price book, by its package name "{code without spaces, lower
        /// case}_{yyyyMMdd}"; built once. Null when no price book has that name.</summary>
        public byte[] WizardZip(string package)
        {
            lock (Sync)
            {
                if (wizardZips.TryGetValue(package, out var zip)) return zip;
                var book = Data.PriceBooks.Find(x => string.Equals(WizardPackage.Name(x.Code, x.IndexDate), package, StringComparison.OrdinalIgnoreCase));
                if (book == null) return null;
                zip = WizardPackage.Build(book.WizardItems, WizardPackage.Name(book.Code, book.IndexDate));
                wizardZips[package] = zip;
                return zip;
            }
        }

        private static readonly JsonSerializerOptions copyOptions = new() { IncludeFields = true };
        private static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, copyOptions), copyOptions);
    }
}
