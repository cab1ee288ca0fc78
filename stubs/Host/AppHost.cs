// Part of the host stand-in (stubs/Host): the start of the app, doing Android's part and no more.
// It creates MainApplication (which builds the MauiApp), MainActivity and the app's Window, drives
// their lifecycle as Android would, shows dialogs, popups, notifications and sounds as text, and
// carries out the user's commands. Tests start the app through this class.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Internals;
using Shiny.Jobs;
using Shiny.Locations;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace fenrator.Stubs.Host;

public sealed class HostOptions
{
    public string DataFolder { get; init; }
    /// <summary>The phone's own number, as its SIM reports it.</summary>
    public string PhoneNumber { get; init; } = "";
    /// <summary>How often registered background jobs run; zero runs them only on demand.</summary>
    public TimeSpan JobInterval { get; init; } = TimeSpan.FromSeconds(30);
    public Action<string> Output { get; init; } = Console.WriteLine;
}

public sealed class AppHost : IDisposable
{
    private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    private const string ActionSheetKey = "Microsoft.Maui.Controls.DisplayActionSheet";
    private const string PromptKey = "Microsoft.Maui.Controls.DisplayPrompt";

    private readonly HostOptions options;
    private readonly Screen screen = new();
    private readonly ConcurrentQueue<string> transcript = new();
    private readonly List<Dialog> dialogs = new();
    private readonly List<IDisposable> subscriptions = new();
    private int httpInFlight;
    private string lastScreen;
    private bool paused;
    private Device device;
    private MainApplication application;
    private MainActivity activity;

    private AppHost(HostOptions options) => this.options = options;

    public UiThread Ui { get; private set; }

    public Window Window { get; private set; }

    public IServiceProvider Services { get; private set; }

    /// <summary>Everything the host has printed, in order.</summary>
    public string Transcript => string.Join(Environment.NewLine, transcript);

    /// <summary>The dialogs waiting for an answer, newest last.</summary>
    public IReadOnlyList<Dialog> Dialogs
    {
        get { lock (dialogs) return dialogs.ToList(); }
    }

    public static AppHost Start(HostOptions options)
    {
        var host = new AppHost(options);
        host.Boot();
        return host;
    }

    private void Boot()
    {
        // Android keeps an app's documents, where the crash log goes, in its data folder.
        Directory.CreateDirectory(Path.Combine(options.DataFolder, "Documents"));
        Environment.SetEnvironmentVariable("HOME", options.DataFolder);
        // The device log, until the app configures its own logging.
        Serilog.Log.Logger = Serilog.LoggerConfigurationXamarinExtensions.AndroidLog(new Serilog.LoggerConfiguration().WriteTo).CreateLogger();
        Ui = new UiThread();
        device = new Device(options.DataFolder, Print);
        device.Install();
        Android.Provider.Settings.Secure.Values[Android.Provider.Settings.Secure.AndroidId] = $"host-{(uint)options.DataFolder.GetHashCode():x8}";
        Android.Telephony.TelephonyManager.DeviceLine1Number = options.PhoneNumber;
        JobManager.Interval = options.JobInterval;
        WatchDevice();

        Ui.Invoke(() =>
        {
            application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            Services = application.Services;
            activity = new MainActivity();
            activity.PerformCreate(null);

            var context = new MauiContext(new HostServices(Services, new Dictionary<string, object>
            {
                [AlertKey] = (Func<Page, AlertArguments, Task<bool>>)((_, a) => Ask("alert", a.Title, a.Message, new[] { a.Accept, a.Cancel }).ContinueWith(t => t.Result == a.Accept)),
                [ActionSheetKey] = (Func<Page, ActionSheetArguments, Task<string>>)((_, a) => Ask("choose", a.Title, null, a.Buttons.Prepend(a.Destruction).Append(a.Cancel).ToArray())),
                [PromptKey] = (Func<Page, PromptArguments, Task<string>>)((_, a) => Ask("prompt", a.Title, a.Message, new[] { a.Accept, a.Cancel }))
            }));
            Window = (Window)application.Application.CreateWindow(new ActivationState(context));
            // On a phone the platform's window handler builds the native window and drives its
            // lifecycle; this one only carries the MauiContext, so the window's created, activated
            // and appearing calls below are made by hand.
            Window.Handler = new WindowHandler(context);
            // A platform window handler connects MAUI's alert manager to its dialogs; this one does so here.
            var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Window)!;
            alerts.GetType().GetMethod("Subscribe", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes)!.Invoke(alerts, null);
            // Pages are shown on a platform: each page gets a handler, which lets it show dialogs.
            Window.DescendantAdded += (_, e) => Show(e.Element as Page);
            Window.ModalPushed += (_, e) => Show(e.Modal);
            Show(Window.Page);
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
            typeof(Window).GetMethod("SendWindowAppearing", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Window, null);
            activity.PerformResume();
        });
        Settle();
        ShowScreen(force: true);
    }

    private void Show(Page page)
    {
        if (page != null && page.Handler == null)
        {
            var handler = new PageHandler();
            handler.SetMauiContext(Window.Handler?.MauiContext);
            page.Handler = handler;
        }

        foreach (var child in (page as IVisualTreeElement)?.GetVisualChildren().OfType<Page>() ?? Enumerable.Empty<Page>())
        {
            Show(child);
        }
    }

    /// <summary>Carries out one command, waits for the app to settle, and returns what was printed.</summary>
    public string Execute(string line)
    {
        var start = transcript.Count;
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return "";
        }

        var argument = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (parts[0].ToLowerInvariant())
            {
                case "show": ShowScreen(force: true); return Since(start);
                case "tap": Tap(argument); break;
                case "pull": Pull(argument); break;
                case "type": Type(argument); break;
                case "pick": Pick(argument); break;
                case "toggle": Toggle(argument); break;
                case "draw": Draw(argument); break;
                case "back": Back(); break;
                case "answer": Answer(argument); break;
                case "gps": Gps(argument); break;
                case "network": Ui.Invoke(() => device.SetNetworkAccess(argument == "off" ? NetworkAccess.None : NetworkAccess.Internet)); break;
                case "notify": Notify(int.Parse(argument, CultureInfo.InvariantCulture)); break;
                case "pause": Pause(); break;
                case "resume": Resume(); break;
                case "run": Run(argument); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture))); break;
                case "quit": Dispose(); return Since(start);
                default: Print($"? unknown command: {parts[0]}"); return Since(start);
            }
        }
        catch (HostException ex)
        {
            Print($"? {ex.Message}");
        }

        Settle();
        ShowScreen(force: false);
        return Since(start);
    }

    /// <summary>The top layer of the screen as text.</summary>
    public string ScreenText() => Ui.Invoke(() => Screen.Render(screen.Visible(Window)));

    /// <summary>Waits until the screen shows the text, or the time is up.</summary>
    public bool WaitFor(string text, double seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < deadline)
        {
            if (ScreenText().Contains(text) || Dialogs.Any(d => d.Text.Contains(text)))
            {
                return true;
            }

            Thread.Sleep(50);
        }

        return false;
    }

    public void Dispose()
    {
        if (activity == null)
        {
            return;
        }

        Ui.Invoke(() =>
        {
            activity.PerformPause();
            activity.PerformStop();
            ((IWindow)Window).Destroying();
            activity.PerformDestroy();
        });
        activity = null;
        var jobs = Services.GetRequiredService<IJobManager>();
        foreach (var job in new[] { "BackgroundOfflineDataSync", "BackgroundSendLocationPing", "BackgroundUpdateTripList" })
        {
            jobs.Cancel(job);
        }

        Services.GetRequiredService<IGpsManager>().StopListener();
        subscriptions.ForEach(s => s.Dispose());
        Ui.Dispose();
    }

    private void Tap(string target)
    {
        // The hamburger button of a page in a flyout opens and closes the menu.
        if (target == "menu" && Window.Page is FlyoutPage flyout)
        {
            Ui.Invoke(() => flyout.IsPresented = !flyout.IsPresented);
            return;
        }

        var element = Find(target, out var row);
        Ui.Invoke(() =>
        {
            switch (element)
            {
                // A tap on a disabled view is reported as an error here; on a phone the same tap
                // would simply do nothing.
                case VisualElement { IsEnabled: false }:
                    throw new HostException($"{target} is disabled");
                case Button button:
                    button.SendClicked();
                    return;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case SKCanvasView canvas:
                    // Only a press at the fixed point (10, 10) is sent, with no release, whereas a
                    // real finger on the canvas also reports a release when it lifts.
                    canvas.OnTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, new SkiaSharp.SKPoint(10, 10), true));
                    return;
            }

            for (var view = element as View; view != null; view = view.Parent as View)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                var single = taps.Where(t => t.NumberOfTapsRequired == 1).ToList();
                if (taps.Count > 0)
                {
                    // The single-tap recognizers fire on one tap, but when the view has only
                    // multi-tap ones, those fire too, which a real double-tap recognizer would not
                    // do after a single touch.
                    var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
                    (single.Count > 0 ? single : taps).ForEach(t => sendTapped.Invoke(t, new object[] { view, null }));
                    return;
                }

                if (view.Parent is CollectionView { SelectionMode: not SelectionMode.None } list)
                {
                    list.SelectedItem = view.BindingContext;
                    return;
                }
            }

            throw new HostException($"nothing happens when {target} is tapped");
        });
    }

    /// <summary>A swipe down on a list that refreshes when pulled.</summary>
    private void Pull(string name)
    {
        if (Find(name, out _) is not RefreshView refresh)
        {
            throw new HostException($"{name} cannot be pulled");
        }

        Ui.Invoke(() => refresh.IsRefreshing = true);
    }

    private void Type(string argument)
    {
        var (name, text) = Split(argument);
        if (name == "row")
        {
            var words = argument.Split(' ', 5);
            (name, text) = (string.Join(' ', words.Take(4)), words.Length > 4 ? words[4] : "");
        }

        var element = Find(name, out _);
        Ui.Invoke(() =>
        {
            switch (element)
            {
                case InputView input: input.Text = text; break;
                default: throw new HostException($"{name} takes no text");
            }
        });
    }

    private void Pick(string argument)
    {
        var (name, choice) = Split(argument);
        if (Find(name, out _) is not Picker picker)
        {
            throw new HostException($"{name} is not a picker");
        }

        Ui.Invoke(() =>
        {
            var index = int.TryParse(choice, out var number) ? number : picker.Items.IndexOf(choice);
            if (index < 0 || index >= picker.Items.Count)
            {
                throw new HostException($"{name} has no {choice}");
            }

            picker.SelectedIndex = index;
        });
    }

    private void Toggle(string name)
    {
        var element = Find(name, out _);
        Ui.Invoke(() =>
        {
            switch (element)
            {
                case Microsoft.Maui.Controls.Switch { IsEnabled: true } toggle: toggle.IsToggled = !toggle.IsToggled; break;
                case CheckBox { IsEnabled: true } check: check.IsChecked = !check.IsChecked; break;
                default: throw new HostException($"{name} cannot be toggled");
            }
        });
    }

    private void Draw(string name)
    {
        if (Find(name, out _) is not DrawingView pad)
        {
            throw new HostException($"{name} is not a drawing pad");
        }

        // The stroke is always the same four points, whatever was asked; a finger on a real pad
        // gives whatever path it traces.
        Ui.Invoke(() => pad.Draw(new[] { new PointF(10, 40), new PointF(60, 10), new PointF(120, 50), new PointF(200, 20) }));
    }

    /// <summary>The hardware back button: the top page handles it or is closed.</summary>
    private void Back()
    {
        Ui.Invoke(async () =>
        {
            if (Popup.Shown.LastOrDefault() is { } popup)
            {
                popup.Close();
                return;
            }

            if (Window.Navigation.ModalStack.LastOrDefault() is { } modal)
            {
                if (!modal.SendBackButtonPressed())
                {
                    await Window.Navigation.PopModalAsync();
                }

                return;
            }

            // Whether or not the page handles it, the app stays open here, whereas Android closes
            // or backgrounds the activity when nothing handles the back button.
            Window.Page.SendBackButtonPressed();
        });
    }

    private void Answer(string text)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        Dialog dialog;
        while ((dialog = Dialogs.LastOrDefault()) == null && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(50);
        }

        if (dialog == null)
        {
            throw new HostException("no dialog to answer");
        }

        var button = dialog.Kind == "prompt" ? text : dialog.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
        if (button == null)
        {
            throw new HostException($"the dialog has no button {text}");
        }

        lock (dialogs)
        {
            dialogs.Remove(dialog);
        }

        Print($"[answered] {button}");
        dialog.Result.TrySetResult(button);
    }

    /// <summary>A reading from the phone's GPS.</summary>
    private void Gps(string argument)
    {
        var values = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        // Only the two coordinates and the optional third number come from the command; every
        // other value of the reading is fixed rather than measured by a location service.
        var reading = new GpsReading(new Position(values[0], values[1]), 5, DateTimeOffset.Now, 0, 0, values.Length > 2 ? values[2] : 0);
        // The reading is handed over in the background, as a location service would; what it sets
        // going (a popup, say) may outlive the handover.
        Task.Run(() => ((GpsManager)Services.GetRequiredService<IGpsManager>()).Report(reading)).Wait(TimeSpan.FromSeconds(2));
    }

    /// <summary>A tap on a notification for the trip: Android brings the app forward with its intent.</summary>
    private void Notify(int tripId)
    {
        var intent = Android.App.NotificationManager.Active.Values
            .Select(n => n.ContentIntent?.Intent)
            .LastOrDefault(i => i?.GetIntExtra("tripID", 0) == tripId)
            ?? new Intent(Android.App.Application.Context, typeof(MainActivity)).PutExtra("tripID", tripId);
        Ui.Invoke(() => activity.PerformNewIntent(intent));
        Resume();
    }

    private void Pause()
    {
        paused = true;
        Ui.Invoke(() =>
        {
            activity.PerformPause();
            activity.PerformStop();
            ((IWindow)Window).Deactivated();
            ((IWindow)Window).Stopped();
        });
    }

    private void Resume()
    {
        Ui.Invoke(() =>
        {
            if (paused)
            {
                activity.PerformRestart();
                ((IWindow)Window).Resumed();
                ((IWindow)Window).Activated();
            }

            activity.PerformResume();
        });
        paused = false;
    }

    private void Run(string job)
    {
        var manager = Services.GetRequiredService<IJobManager>();
        var known = new[] { "BackgroundOfflineDataSync", "BackgroundSendLocationPing", "BackgroundUpdateTripList" };
        var identifier = known.FirstOrDefault(k => k.Contains(job, StringComparison.OrdinalIgnoreCase)) ?? job;
        if (manager.GetJob(identifier) == null)
        {
            throw new HostException($"job {identifier} is not registered");
        }

        manager.Run(identifier).GetAwaiter().GetResult();
    }

    /// <summary>Finds a visible view by x:Name, by its text, or as "row LIST N".</summary>
    private Element Find(string target, out View row)
    {
        row = null;
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (true)
        {
            var found = Ui.Invoke(() =>
            {
                var hits = screen.Visible(Window);
                var words = target.Split(' ', 4);
                var name = target;
                if (words.Length >= 3 && words[0] == "row" && int.TryParse(words[2], out var index))
                {
                    // "row LIST N" is the row; "row LIST N NAME" is a view in it.
                    var start = hits.FindIndex(h => h.Text == $"[row {words[1]} {index}]");
                    if (start < 0 || words.Length == 3)
                    {
                        return start < 0 ? null : hits[start].Element;
                    }

                    var depth = hits[start].Depth;
                    hits = hits.Skip(start + 1).TakeWhile(h => h.Depth > depth).ToList();
                    name = words[3];
                }


                return (hits.FirstOrDefault(h => h.Name == name)
                    ?? hits.FirstOrDefault(h => h.Text.StartsWith($"[{name}]"))
                    ?? hits.FirstOrDefault(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? hits.FirstOrDefault(h => h.Text.EndsWith("] " + name, StringComparison.OrdinalIgnoreCase) || h.Text.EndsWith("] " + name + " (disabled)"))
                    ?? hits.FirstOrDefault(h => h.Text.Contains(name, StringComparison.OrdinalIgnoreCase)))?.Element;
            });
            if (found != null)
            {
                return found;
            }

            if (DateTime.UtcNow > deadline)
            {
                throw new HostException($"{target} is not on the screen");
            }

            Thread.Sleep(50);
        }
    }

    private Task<string> Ask(string kind, string title, string message, string[] buttons)
    {
        var dialog = new Dialog(kind, title, message, buttons.Where(b => b != null).ToArray());
        lock (dialogs)
        {
            dialogs.Add(dialog);
        }

        Print($"[{kind}] {dialog.Text}");
        return dialog.Result.Task;
    }

    /// <summary>Waits until nothing is queued on the UI thread, no request is out and no job runs.</summary>
    private void Settle()
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        var quietSince = DateTime.UtcNow;
        while (DateTime.UtcNow < deadline)
        {
            if (Ui.IsBusy || Volatile.Read(ref httpInFlight) > 0 || JobManager.Running > 0)
            {
                quietSince = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(300))
            {
                return;
            }

            Thread.Sleep(20);
        }

        Print($"[busy] ui {Ui.IsBusy}, requests {httpInFlight}, jobs {JobManager.Running}");
    }

    private void ShowScreen(bool force)
    {
        var text = ScreenText();
        if (force || text != lastScreen)
        {
            lastScreen = text;
            Print(text);
        }
    }

    private void WatchDevice()
    {
        Popup.Opened += OnPopupOpened;
        Android.App.NotificationManager.Posted += OnNotification;
        Plugin.Maui.Audio.AudioManager.Played += OnSound;
        Context.ActivityStarted += OnActivityStarted;
        subscriptions.Add(new Unsubscribe(() =>
        {
            Popup.Opened -= OnPopupOpened;
            Android.App.NotificationManager.Posted -= OnNotification;
            Plugin.Maui.Audio.AudioManager.Played -= OnSound;
            Context.ActivityStarted -= OnActivityStarted;
        }));
        subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                subscriptions.Add(listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    {
                        Interlocked.Increment(ref httpInFlight);
                    }
                    else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    {
                        Interlocked.Decrement(ref httpInFlight);
                    }
                })));
            }
        })));
    }

    private void OnPopupOpened(object sender, Popup popup) => Print($"[popup] {popup.GetType().Name}");

    private void OnNotification(int id, Android.App.Notification n) => Print($"[notification] {(n.Title == null ? "" : n.Title + ": ")}{n.Text}");

    private void OnSound(Plugin.Maui.Audio.IAudioPlayer player) => Print($"[sound] {player.Duration:0.00} s");

    private void OnActivityStarted(Intent intent) => Print($"[open] {intent.Action}");

    private void Print(string line)
    {
        transcript.Enqueue(line);
        options.Output?.Invoke(line);
    }

    private string Since(int start) => string.Join(Environment.NewLine, transcript.Skip(start));

    private static (string, string) Split(string argument)
    {
        var parts = argument.Split(' ', 2);
        return (parts[0], parts.Length > 1 ? parts[1] : "");
    }

    public sealed record Dialog(string Kind, string Title, string Message, string[] Buttons)
    {
        public TaskCompletionSource<string> Result { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public string Text => $"{Title}: {Message} [{string.Join(" / ", Buttons)}]";
    }

    private sealed class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }

    private sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> next;

        public Observer(Action<T> next) => this.next = next;

        public void OnNext(T value) => next(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    private sealed class Unsubscribe : IDisposable
    {
        private readonly Action action;

        public Unsubscribe(Action action) => this.action = action;

        public void Dispose() => action();
    }

    /// <summary>The app's services, with the host's dialog delegates under MAUI's keys.</summary>
    private sealed class HostServices : IServiceProvider, IKeyedServiceProvider
    {
        private readonly IServiceProvider services;
        private readonly Dictionary<string, object> keyed;

        public HostServices(IServiceProvider services, Dictionary<string, object> keyed)
        {
            this.services = services;
            this.keyed = keyed;
        }

        public object GetService(Type serviceType) => services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            serviceKey is string key && keyed.TryGetValue(key, out var value) ? value : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} under {serviceKey}");
    }

    /// <summary>A page's handler: the page is on the platform, and nothing is drawn.</summary>
    private sealed class PageHandler : IViewHandler
    {
        public object PlatformView => null;
        public object ContainerView => null;
        public bool HasContainer { get; set; }
        public IView VirtualView { get; private set; }
        IElement IElementHandler.VirtualView => VirtualView;
        public IMauiContext MauiContext { get; private set; }
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = (IView)view;
        public void UpdateValue(string property) { }
        public void DisconnectHandler() { }

        /// <summary>A navigation page's stack changes at once, as a platform finishing its animation.</summary>
        public void Invoke(string command, object args = null)
        {
            if (command == nameof(IStackNavigation.RequestNavigation) && args is NavigationRequest request && VirtualView is IStackNavigation navigation)
            {
                navigation.NavigationFinished(request.NavigationStack);
            }
        }

        /// <summary>
        /// Every page measures as zero size and arranging does nothing, so sizes and positions
        /// never match what a phone would lay out.
        /// </summary>
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
    }

    /// <summary>The window's handler: it carries the MauiContext and draws nothing.</summary>
    private sealed class WindowHandler : IElementHandler
    {
        public WindowHandler(IMauiContext context) => MauiContext = context;

        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        public IMauiContext MauiContext { get; private set; }
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() { }
    }
}
