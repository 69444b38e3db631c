/*
 * Creates the AlbelioCache folder under app data and its four subfolders. CreateDirectory does
 * nothing for folders that already exist, so Init can run on every start. DeclarationHelper
 * depends on the declarations folder.
 */
using System.IO;

namespace Albelio.Solrimex.Mobile.Init
{
    public class StorageInit
    {
        public static void Init()
        {
            var folder = $"{Microsoft.Maui.Storage.FileSystem.AppDataDirectory}/AlbelioCache/";
            if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); }
            Directory.CreateDirectory(Path.Combine(folder, "solutions"));
            Directory.CreateDirectory(Path.Combine(folder, "worksheets"));
            Directory.CreateDirectory(Path.Combine(folder, "resourceorders"));
            Directory.CreateDirectory(Path.Combine(folder, "declarations"));
        }
    }
}
