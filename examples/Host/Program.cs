// Does only what a MAUI platform does (a UI thread with its dispatcher, Preferences kept in a JSON
// file, a Browser that prints, a window with a handler), then hands over to the app's own classes
// and drives them with typed commands: show, tabs, tab TITLE, tap TEXT [N], switch N on|off, back,
// wait SECONDS, quit.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

// A relative path, so by default the JSON file lands in the working directory.
var preferencesFile = "copa7-preferences.json";
var settings = new Dictionary<string, string>();
// Options are read as name/value pairs, and a final name with no value is ignored. An unknown name
// ends the program with exit code 2 before anything is set up: "--preferences p.json --oops x"
// prints the error for --oops.
for (var i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--preferences": preferencesFile = args[i + 1]; break;
        // Kept aside here and written only after the JSON preferences are installed, so these
        // values go into the file and override what it held.
        case "--scoreboard-url": settings["copa7.espn.scoreboard_url"] = args[i + 1]; break;
        case "--checkout-url": settings["copa7.stripe.checkout_base_url"] = args[i + 1]; break;
        default: Console.Error.WriteLine($"Opcion desconocida: {args[i]}"); return 2;
    }
}

// The main thread becomes the UI thread. Awaits in RunAsync resume through this context, and the
// dispatcher handed to MAUI posts to the same queue.
var loop = new UiLoop();
SynchronizationContext.SetSynchronizationContext(loop);
DispatcherProvider.SetCurrent(new LoopDispatcherProvider(loop));
// Both facades are replaced before any app code runs. This way the first read of
// Preferences.Default or Browser.Default already sees these implementations, and the settings loop
// below writes to the file.
SetDefault(typeof(Preferences), new JsonFilePreferences(preferencesFile));
SetDefault(typeof(Browser), new PrintingBrowser());
foreach (var (key, value) in settings)
{
    Preferences.Default.Set(key, value);
}

// Blocks the main thread, running queued work until RunAsync's task finishes. The exit code is 0
// even if that task faulted; its exception has already been printed by Run.
loop.Run(new Host().RunAsync());
return 0;

// Calls the facade's non-public static SetDefault through reflection. If no such method exists,
// GetMethod returns null and the call throws NullReferenceException.
static void SetDefault(Type facade, object implementation) =>
    facade.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

sealed class Host
{
    private Window window = null!;
    /// <summary>
    /// The page that last received Appearing. SyncCurrentPage compares against it, so each page
    /// change raises the events only once.
    /// </summary>
    private Page? shownPage;

    public async Task RunAsync()
    {
        // CreateWindow(null) gets the window from App, whose first page is the splash; the shell
        // only arrives later, when the splash swaps it in.
        var mauiApp = Mundial2026.MauiProgram.CreateMauiApp();
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        window = (Window)app.CreateWindow(null);
        // The handler gives the window a MauiContext over the app's services and has no platform
        // view behind it.
        window.Handler = new HostElementHandler(new MauiContext(mauiApp.Services), window);
        // Subscribed before Created and Activated, so that a Shell set at any later time,
        // including by the splash, is noticed.
        window.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Window.Page) && window.Page is Shell shell)
            {
                        // After the window has taken the shell as its page, as a platform would.
                shell.Navigated += (_, _) => shell.Dispatcher.Dispatch(SyncCurrentPage);
                // Dispatch queues the sync behind the current work item instead of running it
                // inside the property change. The Navigated hook re-syncs after any navigation the
                // app starts on its own.
                shell.Dispatcher.Dispatch(SyncCurrentPage);
            }
        };
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        // The first sync sends Appearing to the splash, or to whichever page is current, before
        // the first prompt.
        SyncCurrentPage();
        Print(CurrentPage());

        string? line;
        // ReadLine blocks a thread-pool thread rather than the UI thread, so timers and posted
        // work keep running while waiting for input, and the continuation comes back to the loop.
        // End of input (null) stops the loop just as quit does.
        while ((line = await Task.Run(Console.ReadLine)) is not null)
        {
            Console.WriteLine("> " + line);
            // Empty entries are dropped, so "tap   Ver  2" becomes the words tap, Ver and 2.
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }

            // A failing command prints its message, and the host goes on to read the next one.
            try
            {
                if (parts[0] == "quit")
                {
                    break;
                }

                await RunCommandAsync(parts[0], parts[1..]);
                // Syncing after every command keeps Appearing and Disappearing in step with any
                // navigation done by tab, tap or back.
                SyncCurrentPage();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
        }
    }

    private async Task RunCommandAsync(string command, string[] words)
    {
        switch (command)
        {
            case "show":
                Print(CurrentPage());
                break;
            case "tabs":
                foreach (var content in Tabs())
                {
                    Console.WriteLine((IsCurrent(content) ? "* " : "  ") + content.Title);
                }

                break;
            case "tab":
                // The title may contain spaces. It is matched ignoring case against every shell
                // content, in tab order.
                var title = string.Join(' ', words);
                var tab = Tabs().FirstOrDefault(content => string.Equals(content.Title, title, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException($"No hay pestana '{title}'.");
                // A route starting with // is absolute, so the shell switches to that content
                // instead of pushing it on top of the current page.
                await Shell.Current.GoToAsync("//" + tab.Route);
                break;
            case "tap":
                // The last word is taken as an index only if it is numeric and other words come
                // before it. "tap Guardar 2" presses the second "Guardar", while "tap 2" presses
                // the first button whose text is "2".
                var numbered = words.Length > 1 && int.TryParse(words[^1], out _);
                var index = numbered ? int.Parse(words[^1], CultureInfo.InvariantCulture) : 1;
                var text = string.Join(' ', numbered ? words[..^1] : words);
                // Text must match exactly, case included, among the visible buttons and toolbar
                // items, in the order Visible gives.
                var targets = Visible(CurrentPage()).Where(view => ButtonText(view) == text).ToArray();
                if (index < 1 || index > targets.Length)
                {
                    throw new InvalidOperationException($"No hay boton '{text}' numero {index} ({targets.Length} visibles).");
                }

                Press(targets[index - 1]);
                break;
            case "switch":
                // Switches are numbered from 1 in the same visible order, and any word other than
                // "on" turns the chosen one off.
                var switches = Visible(CurrentPage()).OfType<Switch>().ToArray();
                var number = int.Parse(words[0], CultureInfo.InvariantCulture);
                if (number < 1 || number > switches.Length || !switches[number - 1].IsEnabled)
                {
                    throw new InvalidOperationException($"El interruptor {number} no existe o esta desactivado.");
                }

                switches[number - 1].IsToggled = words[1] == "on";
                break;
            case "back":
                // ".." goes back one level from the current shell location.
                await Shell.Current.GoToAsync("..");
                break;
            case "wait":
                // The await hands the UI thread back to the loop, so posted work and timers keep
                // running during the wait. Seconds are parsed with the invariant culture, as in
                // "0.5".
                await Task.Delay(TimeSpan.FromSeconds(double.Parse(words[0], CultureInfo.InvariantCulture)));
                break;
            default:
                throw new InvalidOperationException($"Orden desconocida: {command}");
        }
    }

    private static IEnumerable<ShellContent> Tabs() =>
        Shell.Current.Items.SelectMany(item => item.Items).SelectMany(section => section.Items);

    private static bool IsCurrent(ShellContent content) =>
        Shell.Current.CurrentItem?.CurrentItem?.CurrentItem == content;

    /// <summary>
    /// A pushed page, else the current tab's page (created the way a platform creates it), else the window's page.
    /// </summary>
    private Page CurrentPage()
    {
        if (window.Page is not Shell shell)
        {
            return window.Page!;
        }

        // Index 0 of a section's stack is not treated as a pushed page, so only a count above 1
        // means something was pushed. Otherwise the current content's page is used, created on
        // first use.
        var section = shell.CurrentItem.CurrentItem;
        var stack = section.Navigation.NavigationStack;
        return stack.Count > 1 && stack[^1] is Page pushed
            ? pushed
            : (Page)((IShellContentController)section.CurrentItem).GetOrCreateContent();
    }

    /// <summary>
    /// Runs on every sync, but fires events only when the current page has changed: the old page
    /// gets Disappearing before the new one gets Appearing.
    /// </summary>
    private void SyncCurrentPage()
    {
        var page = CurrentPage();
        if (page == shownPage)
        {
            return;
        }

        // No Disappearing is sent before any page has been shown, nor to a page that is still the
        // window's own page.
        if (shownPage is not null && shownPage != window.Page)
        {
            ((IPageController)shownPage).SendDisappearing();
        }

        shownPage = page;
        ((IPageController)page).SendAppearing();
    }

    private static void Print(Page page)
    {
        Console.WriteLine($"[{page.GetType().Name}] {page.Title}");
        // The tree starts at depth 1, so top-level views print with two spaces; toolbar items are
        // printed after the tree.
        Print(page, 1);
        foreach (var item in page.ToolbarItems)
        {
            Console.WriteLine($"  [{item.Text}]");
        }
    }

    private static void Print(Element element, int depth)
    {
        foreach (var child in Children(element))
        {
            if (child is VisualElement { IsVisible: false })
            {
                continue;
            }

            var text = Describe(child);
            if (text is not null)
            {
                Console.WriteLine(new string(' ', depth * 2) + text);
            }

            // Depth grows only under item lists. Other containers print no line of their own and
            // keep their children at the parent's depth, so a label inside a CollectionView at
            // depth 1 prints with four spaces.
            Print(child, child is ItemsView || BindableLayout.GetItemsSource(child) is not null ? depth + 1 : depth);
        }
    }

    /// <summary>
    /// Returns null for anything not shown, such as labels with empty text, images not loaded from
    /// a file, and plain layouts.
    /// </summary>
    private static string? Describe(Element element) => element switch
    {
        Label label when !string.IsNullOrEmpty(label.Text) => label.Text,
        Button button => $"[{button.Text}]",
        Switch toggle => toggle.IsToggled ? "(on)" : "(off)",
        Image { Source: FileImageSource file } => $"<{file.File}>",
        _ => null
    };

    /// <summary>
    /// A CollectionView's items are built from its ItemTemplate, as the platform would build them.
    /// </summary>
    private static IEnumerable<Element> Children(Element element)
    {
        // Each enumeration builds new views from the template, with each item as its
        // BindingContext, so these views carry no state from earlier calls. A selector picks the
        // template per item, and an item whose template gives no View is skipped. The items view's
        // own visual children are not read.
        if (element is ItemsView { ItemsSource: { } items } itemsView)
        {
            foreach (var item in items)
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, itemsView)
                    : itemsView.ItemTemplate;
                if (template?.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    yield return view;
                }
            }

            yield break;
        }

        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            yield return child;
        }
    }

    /// <summary>
    /// Lists the visible tree depth-first, then the toolbar items; the numbers in tap and switch
    /// commands count in this order.
    /// </summary>
    private static IEnumerable<object> Visible(Page page)
    {
        foreach (var view in Flatten(page))
        {
            yield return view;
        }

        foreach (var item in page.ToolbarItems)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Each element comes before its descendants, and hidden elements are left out along with their
    /// subtrees, matching what Print shows.
    /// </summary>
    private static IEnumerable<Element> Flatten(Element element)
    {
        foreach (var child in Children(element))
        {
            if (child is VisualElement { IsVisible: false })
            {
                continue;
            }

            yield return child;
            foreach (var descendant in Flatten(child))
            {
                yield return descendant;
            }
        }
    }

    private static string? ButtonText(object view) => view switch
    {
        Button button => button.Text,
        ToolbarItem item => item.Text,
        _ => null
    };

    private static void Press(object view)
    {
        switch (view)
        {
            case Button { IsEnabled: false } button:
                throw new InvalidOperationException($"El boton '{button.Text}' esta desactivado.");
            case Button button:
                ((IButtonController)button).SendClicked();
                break;
            case ToolbarItem item:
                ((IMenuItemController)item).Activate();
                break;
        }
    }
}

/// <summary>
/// The window's handler: what a platform gives a window, here only the app's services.
/// </summary>
sealed class HostElementHandler(IMauiContext mauiContext, IElement view) : IElementHandler
{
    /// <summary>
    /// There is no platform view, and UpdateValue and Invoke do nothing, so property changes reach
    /// no platform.
    /// </summary>
    public object? PlatformView => null;
    public IElement? VirtualView { get; private set; } = view;
    public IMauiContext? MauiContext { get; private set; } = mauiContext;
    public void SetMauiContext(IMauiContext context) => MauiContext = context;
    public void SetVirtualView(IElement element) => VirtualView = element;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>
/// The UI thread: everything the app posts runs here, one item at a time.
/// </summary>
sealed class UiLoop : SynchronizationContext
{
    /// <summary>
    /// An unbounded queue of posted callbacks, taken in posting order by Run.
    /// </summary>
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> queue = new();
    /// <summary>
    /// Captured when the loop is created, so the loop must be built on the same thread that later
    /// calls Run.
    /// </summary>
    public int ThreadId { get; } = Environment.CurrentManagedThreadId;

    public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        // Running inline on the loop thread avoids waiting for a queue item that this very thread
        // would have to process.
        if (Environment.CurrentManagedThreadId == ThreadId)
        {
            d(state);
            return;
        }

        using var done = new ManualResetEventSlim();
        // Otherwise the callback is queued and the caller blocks until it has run. If the callback
        // throws, Run reports the error and the finally still releases the caller, which never
        // sees the exception.
        Post(_ => { try { d(state); } finally { done.Set(); } }, null);
        done.Wait();
    }

    public void Run(Task main)
    {
        // Scheduled on the thread pool so it can run while the loop thread is inside the foreach.
        // CompleteAdding lets the foreach end once the queue is drained; after that, any further
        // Post throws InvalidOperationException.
        main.ContinueWith(task =>
        {
            if (task.Exception is not null)
            {
                Console.WriteLine(task.Exception.InnerException);
            }

            queue.CompleteAdding();
        }, TaskScheduler.Default);
        foreach (var (callback, state) in queue.GetConsumingEnumerable())
        {
            try
            {
                // Callbacks run one at a time, in posting order, on the thread that called Run.
                callback(state);
            }
            catch (Exception ex)
            {
                // As on a phone an unhandled error on the UI thread is reported; here the program goes on.
                Console.WriteLine($"Error: {ex.Message}");
            }
        }
    }
}

sealed class LoopDispatcherProvider(UiLoop loop) : IDispatcherProvider
{
    private readonly LoopDispatcher dispatcher = new(loop);
    public IDispatcher? GetForCurrentThread() => dispatcher;
}

sealed class LoopDispatcher(UiLoop loop) : IDispatcher
{
    /// <summary>
    /// True on every thread except the loop's.
    /// </summary>
    public bool IsDispatchRequired => Environment.CurrentManagedThreadId != loop.ThreadId;

    public bool Dispatch(Action action)
    {
        // Always queues, even on the loop thread, so the action runs after the current work item,
        // never inside it.
        loop.Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // The delay runs on the thread pool; only the action itself is queued on the loop.
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);
}

sealed class LoopTimer(LoopDispatcher dispatcher) : IDispatcherTimer
{
    private Timer? timer;
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer is not null;
    public event EventHandler? Tick;

    public void Start()
    {
        // A zero or negative interval falls back to 16 ms.
        var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(16);
        // Because of ??=, calling Start again while running keeps the existing timer and its
        // period. A one-shot timer gets an infinite period and fires once. Each firing queues
        // OnTick on the loop rather than running it on the timer's thread.
        timer ??= new Timer(_ => dispatcher.Dispatch(OnTick), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }

    private void OnTick()
    {
        // A tick that was already queued when Stop ran is dropped.
        if (timer is null)
        {
            return;
        }

        // A one-shot timer stops before raising Tick, so a handler can Start it again.
        if (!IsRepeating)
        {
            Stop();
        }

        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Preferences kept in a JSON file, so favorites, history and billing state survive a restart as on a phone.
/// </summary>
sealed class JsonFilePreferences(string path) : IPreferences
{
    /// <summary>
    /// Read once at construction. A missing file or a file holding JSON null gives an empty map;
    /// malformed JSON makes the constructor throw.
    /// </summary>
    private readonly Dictionary<string, string> values = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
        : [];

    public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey(key);

    public void Remove(string key, string? sharedName = null)
    {
        values.Remove(key);
        Save();
    }

    public void Clear(string? sharedName = null)
    {
        values.Clear();
        Save();
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        // Every change rewrites the whole file at once. Values are stored as invariant-culture
        // text: 1.5 as "1.5", true as "True", and null as an empty string.
        values[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        Save();
    }

    /// <summary>
    /// Converted back with the invariant culture, so "True" reads as true for a bool. Text that
    /// does not fit T throws; the default is returned only when the key is missing.
    /// </summary>
    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        values.TryGetValue(key, out var text)
            ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue;

    private void Save() => File.WriteAllText(path, JsonSerializer.Serialize(values));
}

sealed class PrintingBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Console.WriteLine($"Navegador: abre {uri}");
        // Reports success without opening anything.
        return Task.FromResult(true);
    }
}
