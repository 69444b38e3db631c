/*
 * Keeps declarations as JSON files in AlbelioCache/declarations under the app data directory,
 * which StorageInit creates. WriteToFolder stores one declaration and prunes old files.
 * GetSendDeclarations loads every stored declaration except the current one, newest first.
 * GetOpenDeclaration returns the declaration from currentdeclaration.json or a freshly built one.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Albelio.Solrimex.Api;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class DeclarationHelper
    {
        public static async Task<bool> WriteToFolder(ApiDeclaration vm, string name = null)
        {
            // A null input returns false. Otherwise the result is true, and file errors surface as
            // exceptions.
            if (vm == null) { return false; }
            var folder = $"{Microsoft.Maui.Storage.FileSystem.AppDataDirectory}/AlbelioCache/declarations";
            // A given name overrides the Guid, so "currentdeclaration" writes
            // currentdeclaration.json.
            var fileName = !string.IsNullOrWhiteSpace(name) ? name : vm.Guid;
            var filepath = Path.Combine(folder, $"{fileName}.json");
            // Null properties are left out of the file, and decimals pass through
            // DecimalConverter.
            var settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Formatting = Formatting.None,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                Converters = new List<JsonConverter>() { new DecimalConverter() }
            };
            var content = JsonConvert.SerializeObject(vm, settings);
            File.WriteAllText(filepath, content);

            var files = Directory.EnumerateFiles(folder);
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                // Pruning checks every file in the folder after the write, so the file just
                // written survives. currentdeclaration.json is also deleted once it has gone
                // untouched for 90 days.
                if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-90))
                {
                    File.Delete(file);
                }
            }

            return true;
        }

        public static List<ApiDeclaration> GetSendDeclarations()
        {

            var result = new List<ApiDeclaration>();
            var folder = $"{Microsoft.Maui.Storage.FileSystem.AppDataDirectory}/AlbelioCache/declarations";
            var filePaths = Directory.GetFiles(folder, "*.json");
            foreach (var filePath in filePaths)
            {
                // The check runs on the full path, so any path containing "currentdeclaration" is
                // skipped.
                if (filePath.Contains("currentdeclaration")) { continue; }
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    if (!string.IsNullOrWhiteSpace(json))
                    {

                        // The empty instance only supplies the type, so the JSON is read as an
                        // ApiDeclaration.
                        var declaration = JsonConvert.DeserializeAnonymousType(json, new ApiDeclaration());
                        result.Add(declaration);
                    }
                }
            }
            // Sorting uses DeclartionDate, newest first.
            return result.OrderByDescending(x => x.DeclartionDate).ToList();
        }

        /// <summary>
        /// The fresh declaration gets a new Guid, the current time and an empty line list. It is
        /// saved only when currentdeclaration.json exists but is blank. With createNew, or when no
        /// file exists, it is returned unsaved.
        /// </summary>
        public static async Task<ApiDeclaration> GetOpenDeclaration(bool createNew = false)
        {
            var declaration = new ApiDeclaration();
            declaration.Guid = System.Guid.NewGuid().ToString("N");
            declaration.DeclartionDate = DateTime.Now;
            declaration.DeclarationLines = new List<ApiDeclarationLine>();

            var filePath = Path.Combine($"{Microsoft.Maui.Storage.FileSystem.AppDataDirectory}/AlbelioCache/declarations", $"currentdeclaration.json");
            if (File.Exists(filePath) && !createNew)
            {
                var json = File.ReadAllText(filePath);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    declaration = JsonConvert.DeserializeAnonymousType(json, new ApiDeclaration());
                }
                else { await WriteToFolder(declaration, $"currentdeclaration"); }
            }

            return declaration;
        }
    }
}
