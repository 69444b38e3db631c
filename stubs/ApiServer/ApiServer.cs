// Stand-in for the app's REST server (api-spec.md §1): an ASP.NET Core minimal API over the in-memory Store,
// started from a seed file. Every endpoint the app calls is here and no other (§1g's uncalled ones are left
// out). JSON is System.Text.Json with fields included both ways, names matched without regard to case,
// PascalCase out and enums as numbers. Routes match without regard to case. All calls but the anonymous ones
// (Connectivity, Languages, Session/Login, Session/ForgotPassword, Error, Content/*) need
// "Authorization: Basic {token from Session/Login}" and answer 401 without it. Lists are always 200 with a
// JSON array; a single record that is not there is 404.
//
// Start: ApiServer.Create(args).Run(), args "--urls http://127.0.0.1:5080" and optionally "--seed file"
// (default: ApiServerSeed/seed.json beside the program, a copy of stubs/ApiServer/seed.json). Files are served
// from the files/ folder beside the seed. A test reaches the store with app.Services.GetRequiredService<Store>().
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Albelio.Solrimex.Api;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;

namespace Albelio.Solrimex.ApiStandIn
{
    public static class ApiServer
    {
        /// <summary>The JSON settings of requests, replies and the seed file.</summary>
        public static readonly JsonSerializerOptions JsonOptions = Apply(new JsonSerializerOptions());

        public static JsonSerializerOptions Apply(JsonSerializerOptions o)
        {
            o.IncludeFields = true;
            o.PropertyNameCaseInsensitive = true;
            o.PropertyNamingPolicy = null;
            o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            o.ReadCommentHandling = JsonCommentHandling.Skip;
            o.AllowTrailingCommas = true;
            return o;
        }

        /// <summary>ApiServerSeed/seed.json in the program's folder.</summary>
        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "ApiServerSeed", "seed.json");

        /// <summary>Builds the server (not started). args: "--urls URL" and "--seed PATH", as on the command
        /// line.</summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var seed = SeedArgument(args);
            var store = Store.Load(string.IsNullOrWhiteSpace(seed) ? DefaultSeedPath : seed, JsonOptions);
            builder.Services.AddSingleton(store);
            builder.Services.ConfigureHttpJsonOptions(o => Apply(o.SerializerOptions));
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 200L * 1024 * 1024);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var app = builder.Build();
            Map(app, store);
            return app;
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>"--seed PATH" or "--seed=PATH" from the arguments themselves (not from configuration,
        /// which would also take an environment variable named seed).</summary>
        private static string SeedArgument(string[] args)
        {
            args ??= Array.Empty<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], "--seed", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length) return args[i + 1];
                if (args[i].StartsWith("--seed=", StringComparison.OrdinalIgnoreCase)) return args[i]["--seed=".Length..];
            }
            return null;
        }

        private static Session Auth(HttpContext ctx, Store store)
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            if (string.IsNullOrWhiteSpace(header) || !AuthenticationHeaderValue.TryParse(header, out var value)) return null;
            if (!string.Equals(value.Scheme, "Basic", StringComparison.OrdinalIgnoreCase)) return null;
            return store.FindSession(value.Parameter);
        }

        /// <summary>Serializes under the store's lock, so a reply never sees a half-made change.</summary>
        private static IResult Json(Store store, Func<object> produce)
        {
            lock (store.Sync)
            {
                var value = produce();
                if (value == null) return Results.NotFound();
                return Results.Content(JsonSerializer.Serialize(value, value.GetType(), JsonOptions), "application/json", Encoding.UTF8);
            }
        }

        private static async Task<T> Body<T>(HttpContext ctx) where T : class
        {
            try { return await ctx.Request.ReadFromJsonAsync<T>(JsonOptions); }
            catch (JsonException) { return null; }
            catch (InvalidOperationException) { return null; }
        }

        /// <summary>A query value taken raw: everything after "name=" to the end, unescaped with
        /// Uri.UnescapeDataString. The app puts file names and paths into the query unescaped (so '&amp;' and
        /// '+' stay as they are) and sends no other parameter with them.</summary>
        private static string RawQuery(HttpRequest req, string name)
        {
            var q = req.QueryString.Value?.TrimStart('?');
            if (string.IsNullOrEmpty(q)) return null;
            var key = name + "=";
            int at;
            if (q.StartsWith(key, StringComparison.OrdinalIgnoreCase)) at = 0;
            else if ((at = q.IndexOf("&" + key, StringComparison.OrdinalIgnoreCase)) >= 0) at++;
            else return null;
            return Uri.UnescapeDataString(q.Substring(at + key.Length));
        }

        /// <summary>The first part of the multipart body the app sends (one part, no name or filename, a
        /// wrong content type, and the location as part header "SeviceLocationNumber"). Read with
        /// MultipartReader, not as a form, so the bytes stay intact. A body that is not multipart is taken as
        /// the file itself.</summary>
        private static async Task<(byte[] Bytes, string ServiceLocation)> ReadUpload(HttpRequest req)
        {
            string sl = req.Headers["SeviceLocationNumber"].ToString();
            if (MediaTypeHeaderValue.TryParse(req.ContentType, out var mt)
                && string.Equals(mt.MediaType, "multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                var boundary = mt.Parameters.FirstOrDefault(p => string.Equals(p.Name, "boundary", StringComparison.OrdinalIgnoreCase))?.Value?.Trim('"');
                if (string.IsNullOrEmpty(boundary)) return (null, null);
                var reader = new MultipartReader(boundary, req.Body);
                var section = await reader.ReadNextSectionAsync();
                if (section == null) return (null, null);
                var header = section.Headers.FirstOrDefault(h => string.Equals(h.Key, "SeviceLocationNumber", StringComparison.OrdinalIgnoreCase));
                if (header.Key != null) sl = header.Value.ToString();
                using var part = new MemoryStream();
                await section.Body.CopyToAsync(part);
                return (part.ToArray(), string.IsNullOrWhiteSpace(sl) ? null : sl.Trim());
            }
            using var ms = new MemoryStream();
            await req.Body.CopyToAsync(ms);
            return (ms.ToArray(), string.IsNullOrWhiteSpace(sl) ? null : sl.Trim());
        }

        private static readonly FileExtensionContentTypeProvider ContentTypes = new();

        private static IResult FileResult(byte[] bytes, string name)
        {
            if (bytes == null || bytes.Length == 0) return Results.NotFound();
            if (!ContentTypes.TryGetContentType(name ?? "", out var type)) type = "application/octet-stream";
            return Results.File(bytes, type);
        }

        private static bool Contains(string field, string text) =>
            field != null && field.Contains(text, StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<string> Split(string csv) =>
            (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        private static bool TryDate(string s, out DateTime date) =>
            DateTime.TryParseExact(s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);

        // ---------------------------------------------------------------- routes

        private static void Map(WebApplication app, Store store)
        {
            var log = app.Logger;
            var d = store.Data;

            // With a session: 401 without one.
            void Get(string pattern, Func<HttpContext, Session, IResult> handler) =>
                app.MapGet(pattern, (HttpContext ctx) => Auth(ctx, store) is { } s ? handler(ctx, s) : Results.Unauthorized());
            void Send(string method, string pattern, Func<HttpContext, Session, Task<IResult>> handler) =>
                app.MapMethods(pattern, new[] { method }, async (HttpContext ctx) => Auth(ctx, store) is { } s ? await handler(ctx, s) : Results.Unauthorized());

            // §1a Connectivity, session, auth
            app.MapGet("api/Connectivity", () => Results.Ok(true));
            app.MapGet("Api/Languages", () => Json(store, () => d.Languages));
            app.MapPost("Api/Session/Login", async (HttpContext ctx) =>
            {
                var auth = await Body<ApiAuthenticate>(ctx);
                var s = auth == null ? null : store.Login(auth);
                return s == null ? Results.Unauthorized() : Json(store, () => store.AuthenticationResult(s));
            });
            Get("Api/Session/My", (ctx, s) => Json(store, () => store.AuthenticationResult(s)));
            // Open question 17: the stand-in sends no mail; true when the user exists.
            app.MapPost("api/Session/ForgotPassword", async (HttpContext ctx) =>
            {
                var auth = await Body<ApiAuthenticate>(ctx);
                return Results.Content(store.ForgotPassword(auth?.Username) ? "true" : "false", "application/json");
            });

            // §1b Reference data. Open question 7: texts are sent in the session's language only.
            Get("Api/Options", (ctx, s) => Json(store, () => d.Options));
            Get("Api/TextValues", (ctx, s) => Json(store, () => d.TextValues.FindAll(x => x.Language == store.LanguageOf(s))));
            Get("Api/Products", (ctx, s) => Json(store, () => d.Products));
            Get("Api/UrenBuitendienst", (ctx, s) => Json(store, () => d.UrenBuitendienst));
            Get("Api/InspectionCategories", (ctx, s) => Json(store, () => d.InspectionCategories));
            Get("Api/Solutions/LastModified", (ctx, s) => Json(store, () =>
                d.Solutions.Count == 0 ? null : d.Solutions.Max(x => x.Last_Modified).ToString("yyyy-MM-dd'T'HH:mm:ss")));
            Get("Api/Solutions", (ctx, s) => Json(store, () => d.Solutions));
            Get("Api/Solutions/Descriptions", (ctx, s) => Json(store, () => d.SolutionDescriptions));
            Get("Api/Solutions/TextValues", (ctx, s) => Json(store, () => d.SolutionTextValues.FindAll(x => x.Language == store.LanguageOf(s))));

            // §1c Base data, price books, wizards. Open question 6: GET and POST answer alike; so=/wo= add those
            // orders (the app's open worksheets) even when not, or no longer, assigned.
            IResult MyBaseData(HttpContext ctx, Session s) =>
                Json(store, () => store.MyBaseData(s, Split(ctx.Request.Query["so"]), Split(ctx.Request.Query["wo"])));
            Get("Api/MyBaseData", MyBaseData);
            Send("POST", "Api/MyBaseData", (ctx, s) => Task.FromResult(MyBaseData(ctx, s)));
            app.MapGet("Content/sqlite/{file}", (string file) =>
            {
                const string suffix = ".sqlite.zip";
                if (!file.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) return Results.NotFound();
                var zip = store.WizardZip(file[..^suffix.Length]);
                return zip == null ? Results.NotFound() : Results.File(zip, "application/zip", file);
            });
            Get("Api/InternalBudgetLines/FindByPricebook/{code}/{date}", (ctx, s) => Json(store, () =>
            {
                var code = (string)ctx.Request.RouteValues["code"];
                return TryDate((string)ctx.Request.RouteValues["date"], out var date)
                    ? store.FindPriceBook(code, date)?.InternalBudgetLines.FindAll(x => Store.Same(x.Price_Book_Code, code) && x.Index_Date.Date == date) ?? new()
                    : new List<ApiInternalBudgetLine>();
            }));
            Get("Api/UnitPriceBooks/FindByPricebook/{book}/{date}", (ctx, s) => Json(store, () =>
            {
                var code = (string)ctx.Request.RouteValues["book"];
                return TryDate((string)ctx.Request.RouteValues["date"], out var date)
                    ? store.FindPriceBook(code, date)?.UnitPriceBooks.FindAll(x => Store.Same(x.Price_Book_Code, code) && x.Index_Date.Date == date) ?? new()
                    : new List<ApiUnitPricebook>();
            }));
            Get("Api/UnitWizardItem/Survey", (ctx, s) => Json(store, () =>
                d.PriceBooks.Where(x => x.Survey).Select(x => store.WizardDate(x.Code, x.IndexDate)).ToList()));

            // §1d Locations, transits, service orders, agenda, PoC, resource orders. Open question 5: "mine"
            // is by the user's ResourceNo (work orders' Resource_No, PoC's POC_Manager, resource orders'
            // Resource_No); the searches look through all records, in the fields named below, ignoring case.
            Get("Api/ServiceLocation/Full/{no}", (ctx, s) => Json(store, () => store.LocationFull((string)ctx.Request.RouteValues["no"])));
            Get("Api/ServiceLocation/find/{**text}", (ctx, s) => Json(store, () =>
            {
                var text = ((string)ctx.Request.RouteValues["text"] ?? "").Trim();
                return d.ServiceLocations.Select(x => x.ServiceLocation).Where(x => text.Length == 0
                    || Contains(x.No, text) || Contains(x.Name, text) || Contains(x.Description, text)
                    || Contains(x.Address, text) || Contains(x.Post_Code, text) || Contains(x.City, text)).ToList();
            }));
            Get("Api/ServiceLocation/Transit/{**code}", (ctx, s) => Json(store, () =>
                d.ServiceLocations.Find(l => l.Transits.Any(t => Store.Same(t.Transit.Code, (string)ctx.Request.RouteValues["code"])))?.ServiceLocation));
            Get("Api/Transit/FindDefByCode/{**code}", (ctx, s) => Json(store, () =>
                d.ServiceLocations.SelectMany(l => l.Transits).Where(t => Store.Same(t.Transit.Code, (string)ctx.Request.RouteValues["code"])).ToList()));
            Get("Api/ServiceOrders/Flat", (ctx, s) => Json(store, () => store.ServiceOrdersOf(s.User).Select(x => x.ServiceOrder).ToList()));
            Get("Api/ServiceOrders/FlatSearch/{**text}", (ctx, s) => Json(store, () =>
            {
                var text = ((string)ctx.Request.RouteValues["text"] ?? "").Trim();
                return d.ServiceOrders.Select(x => x.ServiceOrder).Where(x => text.Length == 0
                    || Contains(x.No, text) || Contains(x.Description, text) || Contains(x.Customer_Name, text)
                    || Contains(x.Address, text) || Contains(x.Post_Code, text) || Contains(x.City, text)
                    || Contains(x.Service_Location_No, text)).ToList();
            }));
            Get("Api/ServiceOrders/Full/{no}", (ctx, s) => Json(store, () => store.FindServiceOrder((string)ctx.Request.RouteValues["no"])));
            Send("POST", "Api/WorkOrders/SetServiceOrderInactive/{so}", (ctx, s) =>
                Task.FromResult(store.SetInactive(s, (string)ctx.Request.RouteValues["so"]) ? Results.Ok(true) : Results.NotFound()));
            Get("Api/WorkOrders", (ctx, s) => Json(store, () => store.WorkOrdersOf(s.User)));
            Get("Api/NonWorking", (ctx, s) => Json(store, () => d.NonWorking));
            Get("Api/MyHours", (ctx, s) => Json(store, () => store.MyHours(s.User)));
            Get("Api/PoC", (ctx, s) => Json(store, () => d.PoC.FindAll(x => Store.Same(x.POC_Manager, s.User.ResourceNo))));
            // Open question 15: the app reads a reply body as one ApiG3PoC, so the answer has none (204).
            Send("POST", "Api/Poc", async (ctx, s) =>
            {
                var rows = await Body<List<ApiG3PoC>>(ctx);
                if (rows == null) return Results.BadRequest();
                store.ReceivePoc(s, rows);
                return Results.NoContent();
            });
            Get("Api/ResourceOrderItems", (ctx, s) => Json(store, () => d.ResourceOrderItems));
            Get("Api/ResourceOrders", (ctx, s) => Json(store, () => d.ResourceOrders.FindAll(x => Store.Same(x.Order.Resource_No, s.User.ResourceNo))));
            // All orders placed for the service order, whoever placed them.
            Get("Api/ResourceOrders/FindBySo/{so}", (ctx, s) => Json(store, () =>
                d.ResourceOrders.FindAll(x => Store.Same(x.Order.Service_Order_No, (string)ctx.Request.RouteValues["so"]))));

            // §1e What the app sends. Refusals are answered 200 with the status in the body, as the app reads it.
            Send("PUT", "Api/ResourceOrders", async (ctx, s) =>
            {
                var ro = await Body<ApiResourceOrderFull>(ctx);
                return ro == null ? Results.BadRequest() : Json(store, () => store.ReceiveResourceOrder(s, ro));
            });
            async Task<IResult> Worksheet(HttpContext ctx, Session s, bool survey)
            {
                var sheet = await Body<ApiFSWorkSheetFull>(ctx);
                if (sheet?.WorkSheet == null) return Results.BadRequest();
                return Json(store, () =>
                {
                    var answer = store.ReceiveWorksheet(s, sheet, survey);
                    if (answer.WorkSheet.Transmission_Status != Transmission_Status.Success)
                        log.LogWarning("{Kind} refused: {Reason}", survey ? "Survey" : "Worksheet", store.RefusedWorksheets.LastOrDefault()?.Reason);
                    return answer;
                });
            }
            Send("PUT", "Api/Worksheets", (ctx, s) => Worksheet(ctx, s, false));
            Send("PUT", "Api/Survey", (ctx, s) => Worksheet(ctx, s, true));
            Send("PUT", "Api/InspectionLine", async (ctx, s) =>
            {
                var full = await Body<ApiInspectionLineFull>(ctx);
                return full?.Inspection == null ? Results.BadRequest() : Json(store, () => store.ReceiveInspection(s, full));
            });
            // Open question 16: a refused declaration is still answered 200 (any other status crashes the
            // app), with SyncStatus.New instead of Saved.
            Send("PUT", "Api/Declaration", async (ctx, s) =>
            {
                var dec = await Body<ApiDeclaration>(ctx);
                return dec == null ? Results.BadRequest() : Json(store, () => store.ReceiveDeclaration(s, dec));
            });
            app.MapPut("Api/Error", async (HttpContext ctx) =>
            {
                var e = await Body<ApiError>(ctx);
                if (e == null) return Results.BadRequest();
                if (store.ReceiveError(e))
                    log.LogWarning("App error from {User} at {Location}: {Message}", e.User, e.Location, e.Message);
                return Results.Ok();
            });

            // §1f Files. Uploads answer exactly 200 (the app takes any other status, 204 too, as failure).
            async Task<IResult> Upload(HttpContext ctx, string kind)
            {
                var id = RawQuery(ctx.Request, "id");
                if (string.IsNullOrWhiteSpace(id)) return Results.BadRequest();
                var (bytes, sl) = await ReadUpload(ctx.Request);
                if (bytes == null) return Results.BadRequest();
                store.ReceiveUpload(kind, id, kind == "file" ? sl : null, bytes);
                return Results.Ok(true);
            }
            Send("POST", "api/file", (ctx, s) => Upload(ctx, "file"));
            Send("POST", "Api/File/PostResourceOrder", (ctx, s) => Upload(ctx, "resourceorder"));
            Send("POST", "Api/File/DeclarationLine", (ctx, s) => Upload(ctx, "declarationline"));
            Get("Api/File/NavFile", (ctx, s) =>
            {
                var path = RawQuery(ctx.Request, "path");
                return FileResult(store.ReadFile(path), path);
            });
            // Open question 12: maxWidth is not applied; the plan is sent as stored.
            Get("Api/File/ForPlan/{planId:int}", (ctx, s) =>
            {
                ApiPlan plan;
                lock (store.Sync) plan = store.FindPlan(int.Parse((string)ctx.Request.RouteValues["planId"]));
                if (plan == null) return Results.NotFound();
                var path = $"/ServiceLocaties/{plan.ServiceLocationNumber}/Tekeningen/{plan.Path}";
                var bytes = store.ReadFile(path);
                return bytes == null ? Results.NotFound() : Results.File(bytes, "image/jpeg");
            });
            Get("api/file/ContentFile", (ctx, s) =>
            {
                var path = RawQuery(ctx.Request, "path");
                return FileResult(store.ReadFile(path), path);
            });
        }
    }
}
