// Stand-in for the phone: what Android and MAUI's Android platform layer give the app. MAUI's plain
// net10.0 build has no platform, so this class installs one: a main (UI) thread with its dispatcher
// and SynchronizationContext, MainThread, FileSystem (AppDataDirectory is the folder it is given),
// Preferences kept in a file in that folder, handler stand-ins for the window and each page shown
// (no native view, nothing is drawn), and alerts, which are printed and answered with their accept
// button. It starts the app as MainApplication and MainActivity do, sends Appearing to the page
// that becomes current, and hands typing and taps to the pages as the touch screen would.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace CarRental.AndroidHost;

public sealed class AndroidPlatform
{
    private readonly MainLooper _looper = new();
    private readonly TextWriter _out;
    private IMauiContext? _context;

    public Window? Window { get; private set; }
    public Shell? Shell => Window?.Page as Shell;
    /// <summary>The page on screen: the one that last got Appearing.</summary>
    public Page? CurrentPage { get; private set; }
    /// <summary>Every alert shown, as "Title: message".</summary>
    public List<string> Alerts { get; } = new();

    public AndroidPlatform(string dataDirectory, TextWriter? output = null)
    {
        Directory.CreateDirectory(dataDirectory);
        _out = output ?? Console.Out;
        _looper.AfterEach = ShowCurrentPage;
        DispatcherProvider.SetCurrent(new LooperDispatcherProvider(_looper));
        CallInternal(typeof(MainThread), "SetCustomImplementation",
            (Func<bool>)(() => _looper.IsCurrent), (Action<Action>)_looper.Post);
        CallInternal(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(dataDirectory));
        CallInternal(typeof(Preferences), "SetDefault",
            new FilePreferences(Path.Combine(dataDirectory, "preferences.json")));
    }

    private static void CallInternal(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, args);

    // ── The app's life, as Android drives it ─────────────────
    public void Start() => Invoke(() =>
    {
        var services = MauiProgram.CreateMauiApp().Services;   // MainApplication.CreateMauiApp
        var app = services.GetRequiredService<IApplication>();
        _context = new MauiContext(new PhoneServices(services, ShowAlertAsync));
        Window = (Window)app.CreateWindow(new ActivationState(new MauiContext(services)));
        Window.Handler = new StandInHandler(_context);
        Window.Page!.Handler = new StandInHandler(_context);
        ((IWindow)Window).Created();
    });

    /// <summary>The app leaves the screen (App.OnSleep).</summary>
    public void Stop() => Invoke(() => ((IWindow)Window!).Stopped());

    /// <summary>The app comes back to the screen (App.OnResume).</summary>
    public void Resume() => Invoke(() => ((IWindow)Window!).Resumed());

    // ── The main thread ───────────────────────────────────────
    /// <summary>Runs the work on the main thread and returns once it and the page change it makes are done.</summary>
    public T Invoke<T>(Func<T> work)
    {
        if (_looper.IsCurrent) return work();
        var done = new TaskCompletionSource<T>();
        _looper.Post(() =>
        {
            try
            {
                var result = work();
                ShowCurrentPage();
                done.SetResult(result);
            }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action work) => Invoke(() => { work(); return true; });

    private void ShowCurrentPage()
    {
        if (Shell?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
        var page = Shell?.CurrentPage;
        if (page == CurrentPage) return;
        CurrentPage?.SendDisappearing();
        CurrentPage = page;
        if (page == null) return;
        page.Handler ??= new StandInHandler(_context!);
        page.SendAppearing();
    }

    private Task<bool> ShowAlertAsync(Page page, AlertArguments alert)
    {
        var buttons = string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null));
        lock (Alerts) Alerts.Add($"{alert.Title}: {alert.Message}");
        _out.WriteLine($"[alert] {alert.Title}: {alert.Message} [{buttons}]");
        // This stub answers each alert at once, with true when it has an accept button, and only
        // records and prints it. On a phone, DisplayAlert waits until the user taps a button.
        return Task.FromResult(alert.Accept != null);
    }

    // ── The screen and touch ──────────────────────────────────
    public Task Tab(string title) => Invoke(() =>
    {
        var content = Shell!.Items.SelectMany(i => i.Items).SelectMany(s => s.Items)
            .FirstOrDefault(c => c.Title == title);
        if (content == null) { _out.WriteLine($"no tab {title}"); return Task.CompletedTask; }
        return Shell.GoToAsync("//" + content.Route);
    });

    public Task Back() => Invoke(() =>
    {
        var navigation = CurrentPage!.Navigation;
        if (navigation.NavigationStack.Count > 1) return navigation.PopAsync();
        _out.WriteLine("nothing to go back to");
        return Task.CompletedTask;
    });

    public void Type(string name, string text) => Invoke(() =>
    {
        switch (CurrentPage?.FindByName(name))
        {
            case DatePicker picker:
                picker.Date = DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                break;
            case InputView input: input.Text = text; break;
            default: _out.WriteLine($"no field {name}"); break;
        }
    });

    /// <summary>Taps the button or toolbar item with that text; item picks one in a list (from 1).</summary>
    public void Tap(string text, int? item = null) => Invoke(() =>
    {
        var page = CurrentPage!;
        var buttons = item == null
            ? Views(page).OfType<Button>()
            : Views(page).OfType<CollectionView>().SelectMany(list => ItemViews(list).Skip(item.Value - 1).Take(1))
                .SelectMany(Views).OfType<Button>();
        var button = buttons.FirstOrDefault(b => b.Text == text && IsShown(b));
        if (button != null)
        {
            if (button.IsEnabled) button.SendClicked();
            else _out.WriteLine($"{text} is disabled");
        }
        else if (item == null && page.ToolbarItems.FirstOrDefault(t => t.Text == text) is { } toolbarItem)
            ((IMenuItemController)toolbarItem).Activate();
        else _out.WriteLine($"no button {text}");
    });

    /// <summary>Pull-to-refresh on the page's list.</summary>
    public void Pull() => Invoke(() =>
    {
        if (Views(CurrentPage!).OfType<RefreshView>().FirstOrDefault() is { } refresh) refresh.IsRefreshing = true;
        else _out.WriteLine("nothing to pull");
    });

    /// <summary>What the screen shows: title, toolbar, labels, fields, buttons and list items.</summary>
    public string Show() => Invoke(() =>
    {
        var page = CurrentPage!;
        var lines = new List<string> { $"== {page.Title} ==" };
        lines.AddRange(page.ToolbarItems.Select(t => $"[{t.Text}]"));
        foreach (var view in Views(page).Where(IsShown))
        {
            if (view is CollectionView list)
            {
                var items = ItemViews(list).ToList();
                if (items.Count == 0) lines.Add("  (no items)");
                for (int i = 0; i < items.Count; i++)
                    lines.Add($"  {i + 1}. " + string.Join("  ", Views(items[i]).Where(IsShown).Select(Describe).OfType<string>()));
            }
            else if (Describe(view) is { } line) lines.Add(line);
        }
        return string.Join(Environment.NewLine, lines);
    });

    private static string? Describe(Element view) => view switch
    {
        Label label when !string.IsNullOrEmpty(label.Text) => label.Text,
        Button button => $"({button.Text}{(button.IsEnabled ? "" : ", disabled")})",
        Entry { IsPassword: true } entry => $"{entry.StyleId}: [{new string('•', entry.Text?.Length ?? 0)}]",
        DatePicker picker => $"{picker.StyleId}: {picker.Date:yyyy-MM-dd}",
        InputView input => $"{input.StyleId}: [{input.Text}]",
        _ => null
    };

    private static IEnumerable<Element> Views(Element root) =>
        ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<Element>();

    /// <summary>Each item of the list as its item template shows it, bound to that item.</summary>
    private static IEnumerable<View> ItemViews(CollectionView list) =>
        (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(item =>
        {
            var view = (View)list.ItemTemplate.CreateContent();
            view.BindingContext = item;
            return view;
        });

    private static bool IsShown(Element element)
    {
        for (var e = element; e != null; e = e.Parent)
            if (e is VisualElement { IsVisible: false }) return false;
        return true;
    }
}

// ── The main (UI) thread: runs what is posted to it, one at a time ──
internal sealed class MainLooper : SynchronizationContext
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    public Action? AfterEach;

    public MainLooper()
    {
        // In this stub the main thread is an ordinary background thread of the process, draining a
        // queue one item at a time. On Android, MAUI's main thread is the app's own UI looper
        // thread.
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;
    public void Post(Action work) => _queue.Add(work);
    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            work();
            AfterEach?.Invoke();
        }
    }
}

internal sealed class LooperDispatcherProvider(MainLooper looper) : IDispatcherProvider
{
    private readonly IDispatcher _dispatcher = new LooperDispatcher(looper);
    public IDispatcher GetForCurrentThread() => _dispatcher;
}

internal sealed class LooperDispatcher(MainLooper looper) : IDispatcher
{
    public bool IsDispatchRequired => !looper.IsCurrent;
    public bool Dispatch(Action action) { looper.Post(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => looper.Post(action));
        return true;
    }
    /// <summary>
    /// Asking for a timer throws in this stub, whereas MAUI's Android dispatcher returns a working
    /// IDispatcherTimer.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no timers on this stand-in");
}

// ── Storage ───────────────────────────────────────────────
internal sealed class PhoneFileSystem(string appDataDirectory) : IFileSystem
{
    public string AppDataDirectory => appDataDirectory;
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(appDataDirectory, "cache")).FullName;
    /// <summary>
    /// In this stub, package files are read from the running program's base directory. On Android,
    /// MAUI reads them from the assets inside the app package.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Preferences in a JSON file, so they last from one start to the next.</summary>
internal sealed class FilePreferences : IPreferences
{
    private readonly string _file;
    private readonly Dictionary<string, string> _values;

    public FilePreferences(string file)
    {
        _file = file;
        // Values are kept as invariant-culture text in one JSON file and converted back on Get. On
        // Android, MAUI keeps Preferences in SharedPreferences instead.
        _values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!
            : new();
    }

    private static string Key(string key, string? sharedName) => $"{sharedName}|{key}";

    public bool ContainsKey(string key, string? sharedName)
    {
        lock (_values) return _values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string? sharedName) => Change(v => v.Remove(Key(key, sharedName)));

    public void Clear(string? sharedName) =>
        Change(v => { foreach (var k in v.Keys.Where(k => k.StartsWith($"{sharedName}|")).ToList()) v.Remove(k); });

    public void Set<T>(string key, T value, string? sharedName) => Change(v =>
    {
        if (value == null) v.Remove(Key(key, sharedName));
        else v[Key(key, sharedName)] = Convert.ToString(value, CultureInfo.InvariantCulture)!;
    });

    public T Get<T>(string key, T defaultValue, string? sharedName)
    {
        lock (_values)
            return _values.TryGetValue(Key(key, sharedName), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
    }

    private void Change(Action<Dictionary<string, string>> change)
    {
        lock (_values)
        {
            change(_values);
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }
    }
}

// ── Handlers: no native view; they carry the MauiContext that alerts come through ──
internal sealed class PhoneServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert)
    : IServiceProvider, IKeyedServiceProvider
{
    private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

    public object? GetService(Type serviceType) => app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        AlertKey.Equals(serviceKey) ? alert : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
        ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}");
}

internal sealed class StandInHandler(IMauiContext context) : IViewHandler
{
    public IMauiContext? MauiContext { get; private set; } = context;
    public IElement? VirtualView { get; private set; }
    IView? IViewHandler.VirtualView => VirtualView as IView;
    public object? PlatformView => null;
    public bool HasContainer { get; set; }
    public object? ContainerView => null;

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args) { }
    public void DisconnectHandler() => VirtualView = null;
    /// <summary>
    /// Every view measures as zero size, and arranging does nothing, because this handler has no
    /// native view. Real handlers measure and lay out the native control.
    /// </summary>
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}
