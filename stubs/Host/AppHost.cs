// The host stand-in for Android and MAUI's platform backend: it starts the app as Android would
// (main thread, device services, what MainActivity does, window and lifecycle) and plays the screen
// and the fingers through text commands. Program runs it from standard input; the tests run it in
// process.
using System.Globalization;
using System.Reflection;
using Albelio.Solrimex.MobileMaui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Host;

public sealed class AppHost
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    /// <summary>Screen width in device-independent units, as MainActivity computes it for a common phone.</summary>
    public const double ScreenWidth = 411;
    public const double ScreenHeight = 823;

    private static bool processStarted;

    private readonly Action<string> print;

    public UiLoop Loop { get; }
    public string DataFolder { get; }
    public App App { get; private set; }
    public Window Window { get; private set; }
    public Alerts Alerts { get; }
    public CommandMediaPicker Camera { get; } = new();
    public PrintingLauncher Launcher { get; }
    public Screen Screen { get; }

    private AppHost(string dataFolder, Action<string> print)
    {
        DataFolder = dataFolder;
        this.print = print;
        Loop = new UiLoop();
        Alerts = new Alerts(print);
        Launcher = new PrintingLauncher(print);
        Screen = new Screen(this);
    }

    /// <summary>
    /// Starts the app against the given server, with its files and preferences in the data folder.
    /// </summary>
    public static AppHost Start(string server, string dataFolder, Action<string> print)
    {
        Directory.CreateDirectory(dataFolder);
        if (!processStarted)
        {
            PlatformPatches.Apply();
            ProcessState.Snapshot();
            HttpActivity.Listen();
            Delays.Listen();
            processStarted = true;
        }
        else
            ProcessState.Restore();

        var host = new AppHost(dataFolder, print);

        // 1. The main thread, before CreateMauiApp.
        DispatcherProvider.SetCurrent(host.Loop);
        invokeStatic(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => host.Loop.IsMainThread), new Action<Action>(host.Loop.Post));

        // 2. The device services, on a phone set to Dutch as the app's users' are.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("nl-NL");
        invokeStatic(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
        invokeStatic(typeof(FileSystem), "SetCurrent", new FolderFileSystem(dataFolder));
        invokeStatic(typeof(MediaPicker), "SetDefault", host.Camera);
        invokeStatic(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", host.Launcher);
        invokeStatic(typeof(PhoneDialer), "SetDefault", host.Launcher);
        invokeStatic(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());

        // SolutionImagePage uses MAUI's compatibility RelativeLayout, which the compatibility
        // package's UseMauiCompatibility() switches on; that package isn't served, so the switch is
        // set directly.
        invokeStatic(typeof(Application).Assembly.GetType("Microsoft.Maui.Controls.Hosting.CompatibilityCheck"), "UseCompatibility");

        host.Loop.Invoke(() =>
        {
            // 3. What MainActivity does.
            DependencyService.Register<Localize>();
            DependencyService.Register<Mobile.Interfaces.IImageSizeCalculator, ImageSizeCalculator>();
            DependencyService.Register<Mobile.Interfaces.IImageRotationService, ImageRotationService>();
            DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, AndroidFontNamedSizes>();
            App.ScreenWidth = ScreenWidth;

            // 4. The app, its server and its window.
            var mauiApp = MauiProgram.CreateMauiApp();
            host.App = (App)mauiApp.Services.GetRequiredService<IApplication>();
            App.CustomerSettings.ServerApiAddress = server.TrimEnd('/');
            var context = new MauiContext(mauiApp.Services);
            host.Window = (Window)((IApplication)host.App).CreateWindow(new ActivationState(context));
            host.Window.DescendantAdded += (sender, e) => host.enable(e.Element);
            host.enable(host.Window.Page);

            // 5. Alerts, action sheets and prompts go to the user.
            host.Alerts.Attach(host.Window);

            ((IWindow)host.Window).Created();
            ((IWindow)host.Window).Activated();
        });
        host.WaitForIdle();
        return host;
    }

    private static void invokeStatic(Type type, string method, params object[] arguments)
    {
        type.GetMethods(Any).First(m => m.Name == method && m.GetParameters().Length == arguments.Length).Invoke(null, arguments);
    }

    /// <summary>
    /// A page the platform shows: enabled as the platform would, and laid out on the screen.
    /// </summary>
    private void enable(Element element)
    {
        if (element is Page page)
        {
            typeof(VisualElement).GetProperty("IsPlatformEnabled", Any).SetValue(page, true);
            page.Layout(new Rect(0, 0, ScreenWidth, ScreenHeight));
        }
        if (element is IVisualTreeElement tree)
            foreach (var child in tree.GetVisualChildren().OfType<Page>())
                enable(child);
    }

    /// <summary>
    /// The page on top of the screen: the last modal page, else the window's page, each down to the
    /// page a NavigationPage or TabbedPage shows.
    /// </summary>
    public Page TopPage => Loop.Invoke(() =>
    {
        var modal = Window.Navigation.ModalStack.LastOrDefault();
        return shown(modal ?? Window.Page);
    });

    private static Page shown(Page page)
    {
        switch (page)
        {
            case NavigationPage navigation: return shown(navigation.CurrentPage);
            case TabbedPage tabbed: return shown(tabbed.CurrentPage);
            case FlyoutPage flyout: return shown(flyout.Detail);
            default: return page;
        }
    }

    /// <summary>
    /// Waits until the main thread has nothing to do and no request is on its way (with delays, also
    /// until none of the app's own timed pauses is running and no thread-pool worker is busy), for a
    /// moment in a row.
    /// </summary>
    public bool WaitForIdle(int timeoutMilliseconds = 30000, int quietMilliseconds = 250, bool delays = false)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        var quietSince = DateTime.UtcNow;
        while (DateTime.UtcNow < until)
        {
            Thread.Sleep(25);
            var working = busyWorkers() > 0; // read every time, so the fewest busy stays known
            if (!Loop.IsIdle || HttpActivity.InFlight > 0 || delays && (Delays.Pending > 0 || working))
                quietSince = DateTime.UtcNow;
            else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMilliseconds)
                return true;
        }
        return false;
    }

    private static int fewestBusy = int.MaxValue;

    /// <summary>
    /// The thread pool's workers running work now, beyond the fewest ever seen busy (work that never
    /// ends, such as a test runner's own loop, is not the app's) and not counting the caller.
    /// </summary>
    private static int busyWorkers()
    {
        ThreadPool.GetMaxThreads(out var max, out _);
        ThreadPool.GetAvailableThreads(out var available, out _);
        var busy = max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        fewestBusy = Math.Min(fewestBusy, busy);
        return busy - fewestBusy;
    }

    /// <summary>
    /// Waits until the condition, read on the main thread, holds.
    /// </summary>
    public bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 30000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        while (DateTime.UtcNow < until)
        {
            if (Loop.Invoke(condition))
                return true;
            Thread.Sleep(50);
        }
        return false;
    }

    /// <summary>
    /// Runs one command line and returns what it prints.
    /// </summary>
    public string Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith('#'))
            return "";
        var space = line.IndexOf(' ');
        var command = space < 0 ? line : line[..space];
        var argument = space < 0 ? "" : line[(space + 1)..].Trim();
        string result;
        switch (command)
        {
            case "show": result = Screen.Show(); break;
            case "type": result = Screen.Type(argument); break;
            case "tap": result = Screen.Tap(argument); break;
            case "pick": result = Screen.Pick(argument); break;
            case "select": result = Screen.Select(argument); break;
            case "check": result = Screen.Check(argument); break;
            case "answer": result = Alerts.Answer(argument); break;
            case "scan": result = Screen.Scan(argument); break;
            case "photo": result = photo(argument); break;
            case "back": result = back(); break;
            case "sleep": Loop.Invoke(() => { ((IWindow)Window).Deactivated(); ((IWindow)Window).Stopped(); }); result = ""; break;
            case "resume": Loop.Invoke(() => { ((IWindow)Window).Resumed(); ((IWindow)Window).Activated(); }); result = ""; break;
            case "wait": result = WaitForIdle(60000, 1500, delays: true) ? "" : "still busy"; break;
            case "quit": Loop.Invoke(() => ((IWindow)Window).Destroying()); result = ""; break;
            default: return "unknown command: " + command;
        }
        WaitForIdle(command == "wait" ? 0 : 5000);
        var failure = Loop.TakeFailure();
        if (failure != null)
            result = (result.Length > 0 ? result + "\n" : "") + "the app failed: " + failure.GetType().Name + ": " + failure.Message;
        return result;
    }

    private string photo(string file)
    {
        var path = Path.GetFullPath(file);
        if (!File.Exists(path))
            return "no such file: " + file;
        Camera.Name(path);
        return "";
    }

    /// <summary>
    /// The back key: it closes the camera or an open alert first, else goes to the window.
    /// </summary>
    private string back()
    {
        if (Camera.Cancel())
            return "";
        if (Alerts.Dismiss())
            return "";
        Loop.Invoke(() => ((IWindow)Window).BackButtonClicked());
        return "";
    }
}
