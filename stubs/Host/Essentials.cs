// Part of the host stand-in for Android: the device services the app asks MAUI Essentials for.
// Preferences live in a JSON file in the data folder, files under the data folder; the camera and
// gallery hand out the picture the user names with the `photo` command; the launcher and dialer
// print what they would open.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Host;

public sealed class FilePreferences : IPreferences
{
    private readonly string path;
    private readonly Dictionary<string, JsonObject> stores;

    public FilePreferences(string path)
    {
        this.path = path;
        stores = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonObject>>(File.ReadAllText(path))
            : new Dictionary<string, JsonObject>();
    }

    private JsonObject store(string sharedName)
    {
        lock (stores)
        {
            if (!stores.TryGetValue(sharedName ?? "", out var values))
                stores[sharedName ?? ""] = values = new JsonObject();
            return values;
        }
    }

    private void save()
    {
        lock (stores)
            File.WriteAllText(path, JsonSerializer.Serialize(stores));
    }

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (stores)
            return store(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (stores)
            store(sharedName).Remove(key);
        save();
    }

    public void Clear(string sharedName = null)
    {
        lock (stores)
            store(sharedName).Clear();
        save();
    }

    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (stores)
        {
            if (value == null)
                store(sharedName).Remove(key);
            else
                store(sharedName)[key] = JsonSerializer.SerializeToNode(value);
        }
        save();
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        lock (stores)
        {
            if (!store(sharedName).TryGetPropertyValue(key, out var value) || value == null)
                return defaultValue;
            try
            {
                return value.Deserialize<T>();
            }
            catch (JsonException)
            {
                return defaultValue;
            }
        }
    }
}

public sealed class FolderFileSystem : IFileSystem
{
    public FolderFileSystem(string dataFolder)
    {
        AppDataDirectory = Path.Combine(dataFolder, "files");
        CacheDirectory = Path.Combine(dataFolder, "cache");
        Directory.CreateDirectory(AppDataDirectory);
        Directory.CreateDirectory(CacheDirectory);
    }

    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>
/// Camera and gallery: a request waits until the user names a picture file (`photo file`), or
/// takes the one named before it; `back` while it waits cancels it.
/// </summary>
public sealed class CommandMediaPicker : IMediaPicker
{
    private readonly object gate = new();
    private TaskCompletionSource<FileResult> waiting;
    private string named;

    public bool IsCaptureSupported => true;

    public bool IsWaiting
    {
        get { lock (gate) return waiting != null; }
    }

    /// <summary>
    /// Hands the file to the open camera or gallery, or keeps it for the next one.
    /// </summary>
    public void Name(string file)
    {
        TaskCompletionSource<FileResult> request;
        lock (gate)
        {
            request = waiting;
            waiting = null;
            if (request == null)
                named = file;
        }
        request?.SetResult(new FileResult(file));
    }

    /// <summary>
    /// Closes the open camera or gallery without a picture.
    /// </summary>
    public bool Cancel()
    {
        TaskCompletionSource<FileResult> request;
        lock (gate)
        {
            request = waiting;
            waiting = null;
        }
        request?.SetResult(null);
        return request != null;
    }

    private Task<FileResult> request()
    {
        lock (gate)
        {
            if (named != null)
            {
                var file = named;
                named = null;
                return Task.FromResult(new FileResult(file));
            }
            waiting = new TaskCompletionSource<FileResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            return waiting.Task;
        }
    }

    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => request();

    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => request();

    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null)
    {
        var file = await request();
        return file == null ? new List<FileResult>() : new List<FileResult> { file };
    }

    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => request();

    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => request();

    public async Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null)
    {
        var file = await request();
        return file == null ? new List<FileResult>() : new List<FileResult> { file };
    }
}

/// <summary>
/// Launcher and phone dialer: what the app opens is printed and kept in Opened.
/// </summary>
public sealed class PrintingLauncher : ILauncher, IPhoneDialer
{
    private readonly Action<string> print;

    public PrintingLauncher(Action<string> print) => this.print = print;

    public List<string> Opened { get; } = new();

    private Task<bool> open(string what)
    {
        lock (Opened)
            Opened.Add(what);
        print("opens " + what);
        return Task.FromResult(true);
    }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri) => open(uri.ToString());

    public Task<bool> OpenAsync(OpenFileRequest request) => open(request.File.FullPath);

    public Task<bool> TryOpenAsync(Uri uri) => open(uri.ToString());

    public bool IsSupported => true;

    public void Open(string number) => open("tel:" + number);
}

public sealed class AndroidDeviceInfo : IDeviceInfo
{
    public string Model => "Host";
    public string Manufacturer => "Host";
    public string Name => "Host";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>
/// The sizes Android's backend gives XAML's named font sizes (FontSize="Medium").
/// </summary>
public sealed class AndroidFontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => useOldSizes ? 9 : 10,
        NamedSize.Medium => useOldSizes ? 18 : 17,
        NamedSize.Large => 22,
        NamedSize.Body or NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        NamedSize.Header => 96,
        NamedSize.Title => 24,
        _ => 14
    };
}
